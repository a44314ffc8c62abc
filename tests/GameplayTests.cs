/*
 * Drives whole levels of the Main chapter through the shared GameFixture. Each test loads a level
 * with play, which waits until the level is built and the player is out of the entrance portal. It
 * then holds or presses keys frame by frame and checks the player's position, modes, collected
 * materials, dialog text, state switches and the save file. Helpers place the player beside a
 * named block and hold the drill keys until a condition holds or a frame limit runs out. Tests
 * that change the shared level database restore it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BELLERO.BTM;
using BELLERO.Behaviours.BTM;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// Playing the levels m01 and m02 of the Main chapter with the gamepad stand-in's keys.
    /// </summary>
    [Collection("Game")]
    public class GameplayTests
    {
        readonly GameFixture m_game;

        public GameplayTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>Plays a Main level and waits until its entrance portal has handed the player over.</summary>
        Level play(string _name)
        {
            // The private flag is read by reflection; while the resources are not loaded, the
            // fixture first walks the game to the main menu, since a PlayState needs them.
            if (!GameFixture.Field<bool>(ResourcesLibrary.Instance, "m_bLoaded"))
            {
                m_game.ReachMainMenu();
            }
            // The wait below checks m_game.State rather than this object, and also requires that
            // the running level carries the requested name.
            FlxG.state = new PlayState(true, false, _name, "Main");
            Assert.True(m_game.RunUntil(() => m_game.State is PlayState state && state.Level != null && state.Level.Name == _name));
            m_game.Frames(10);
            Level level = ((PlayState)m_game.State).Level;
            // Tests start only once the player is visible and the player behaviour no longer has
            // portal control, so that keys act on the player rather than arriving during the
            // entrance.
            Assert.True(m_game.RunUntil(() => level.MainPlayer.visible && !GameFixture.Field<bool>(level.MainPlayerBehaviour, "m_bPortalControl")));
            return level;
        }

        static Actor block(Level _level, string _friendly)
        {
            return _level.LayerPhysics.members.OfType<Actor>().First(a => a.FriendlyName == _friendly);
        }

        /// <summary>Gives the drill of m01's workshop, as a player who reaches m02 has it.</summary>
        static void giveFirstDrill(Level _level)
        {
            // Setting the maximum drillable material id to the first drill step and then
            // reinitialising the player's power gives the upgrade of m01's workshop inside m02.
            GameVars.MaxDrillableMatId = (int)Actor.UpdateDrillStep01;
            _level.MainPlayerBehaviour.reinitPlayerPower();
        }

        /// <summary>Stands the player on the ground just left of the block, as a walk up to it would.</summary>
        static void standLeftOf(Level _level, Actor _block)
        {
            // Puts the player's right edge 2 pixels left of the block's left edge: a block at
            // x=100 and a player 16 wide give x=82, right edge 98. The y line aligns the player's
            // bottom with the block's bottom.
            _level.MainPlayer.x = _block.x - _level.MainPlayer.width - 2;
            _level.MainPlayer.y = _block.y + _block.height - _level.MainPlayer.height;
        }

        /// <summary>Holds right and X against the block until the condition holds.</summary>
        bool drill(Func<bool> _until, int _maxFrames = 300)
        {
            // Right pushes into the block and X drills. Both keys are released even when the wait
            // times out, and the false result is what ABlockAboveTheDrillLevelIsRefused expects.
            m_game.Hold(Keys.Right);
            m_game.Hold(Keys.X);
            bool done = m_game.RunUntil(_until, _maxFrames);
            m_game.Release(Keys.X);
            m_game.Release(Keys.Right);
            return done;
        }

        [Fact]
        public void HoldingRightWalksXRunsAndAJumps()
        {
            Level level = play("m02");
            Actor player = level.MainPlayer;
            PlayerBehaviour behaviour = level.MainPlayerBehaviour;

            float x = player.x;
            m_game.Hold(Keys.Right);
            m_game.Frames(10);
            // Ten frames of walking must move the player more than 20 pixels, over 2 pixels a
            // frame on average.
            Assert.True(player.x > x + 20);
            Assert.True(behaviour.isAnimState(PlayerBehaviour.eAnimState.eAnimState_Walk));
            float walkSpeed = player.velocity.X;

            m_game.Hold(Keys.X);
            // The walking speed is read first, so running is shown by a horizontal velocity at
            // least 1 higher, reached within 30 frames.
            Assert.True(m_game.RunUntil(() => player.velocity.X > walkSpeed + 1, 30));
            m_game.Release(Keys.X);
            m_game.Release(Keys.Right);

            float y = player.y;
            m_game.Press(Keys.Space);
            Assert.True(player.y < y - 10);
        }

        [Fact]
        public void AJumpIsRefusedWhileAirborne()
        {
            Level level = play("m02");
            Actor player = level.MainPlayer;

            m_game.Press(Keys.Space);
            m_game.Frames(4);
            // Four frames after the jump the player still rises, since negative Y is upward. A
            // second press in the air must not restart the jump: gravity has by then made the
            // velocity larger than the value read here.
            float rising = player.velocity.Y;
            Assert.True(rising < 0);
            m_game.Press(Keys.Space);
            Assert.True(player.velocity.Y > rising);
        }

        [Fact]
        public void LeftTriggerHeldPansTheCameraInsteadOfWalking()
        {
            Level level = play("m02");
            PlayerBehaviour behaviour = level.MainPlayerBehaviour;
            // m_moveTarget is read by reflection; in camera mode the stick moves this object
            // instead of the player.
            FlxObject target = GameFixture.Field<FlxObject>(behaviour, "m_moveTarget");

            // Holding G puts the player in camera mode within two frames. Right then moves the
            // target over 50 pixels in 15 frames while the player's x stays equal when rounded to
            // one decimal place, the precision argument of Assert.Equal.
            m_game.Hold(Keys.G);
            m_game.Frames(2);
            Assert.Equal(PlayerBehaviour.ePlayerMode.ePlayerMode_Camera, behaviour.PlayMode);
            float x = level.MainPlayer.x;
            float targetX = target.x;
            m_game.Hold(Keys.Right);
            m_game.Frames(15);
            m_game.Release(Keys.Right);
            Assert.True(target.x > targetX + 50);
            Assert.Equal(x, level.MainPlayer.x, 1);

            m_game.Release(Keys.G);
            m_game.Frames(2);
            Assert.Equal(PlayerBehaviour.ePlayerMode.ePlayerMode_Move, behaviour.PlayMode);
        }

        [Fact]
        public void DrillingABlockAddsItsMaterial()
        {
            Level level = play("m02");
            giveFirstDrill(level);
            // m02 has several iron ore blocks; the one with the largest y, the lowest on screen,
            // is taken.
            Actor ore = level.LayerPhysics.members.OfType<Actor>().Where(a => a.FriendlyName == "ironOreBloc").OrderByDescending(a => a.y).First();
            standLeftOf(level, ore);

            Assert.True(drill(() => level.MainPlayerBehaviour.getCollectableAmount(Actor.eActorMaterial.eActorMaterial_IronOre) == 1));
            Assert.DoesNotContain(ore, level.LayerPhysics.members);
            // The hub's counter array starts at eActorMaterial_Sand, so iron ore's slot is its
            // enum value minus sand's.
            FlxText counter = GameFixture.Field<FlxText[]>(level.MainPlayerBehaviour.MaterialHub, "m_txtCounter")[Actor.eActorMaterial.eActorMaterial_IronOre - Actor.eActorMaterial.eActorMaterial_Sand];
            m_game.Frames(2);
            // After two frames the counter must read "1", be visible and end within the screen
            // height.
            Assert.Equal("1", counter.text);
            Assert.True(counter.visible);
            Assert.True(counter.y + counter.height <= FlxG.height);
        }

        [Fact]
        public void ABlockAboveTheDrillLevelIsRefused()
        {
            Level level = play("m02");
            giveFirstDrill(level);
            // ironBloc is beyond the first drill step. Holding the drill for 120 frames must
            // collect no iron, and the block stays in the physics layer.
            Actor iron = level.LayerPhysics.members.OfType<Actor>().Where(a => a.FriendlyName == "ironBloc").OrderByDescending(a => a.y).First();
            standLeftOf(level, iron);

            Assert.False(drill(() => level.MainPlayerBehaviour.getCollectableAmount(Actor.eActorMaterial.eActorMaterial_Iron) > 0, 120));
            Assert.Contains(iron, level.LayerPhysics.members);
        }

        [Fact]
        public void DrillingAChestGrantsItsContent()
        {
            Level level = play("m02");
            giveFirstDrill(level);
            PlayerBehaviour behaviour = level.MainPlayerBehaviour;
            standLeftOf(level, block(level, "chest"));

            // The chest is drilled like a block. The wait ends when 2 wood have been granted, and
            // 2 iron ore must then have been granted as well.
            Assert.True(drill(() => behaviour.getCollectableAmount(Actor.eActorMaterial.eActorMaterial_Wood) == 2));
            Assert.Equal(2, behaviour.getCollectableAmount(Actor.eActorMaterial.eActorMaterial_IronOre));
        }

        [Fact]
        public void DrillingTheTreasureBlockFindsIt()
        {
            Level level = play("m02");
            giveFirstDrill(level);
            // BTM_Found starts false, so the later wait shows that drilling chestBTM set it.
            Assert.False(level.MainPlayerBehaviour.BTM_Found);
            standLeftOf(level, block(level, "chestBTM"));

            Assert.True(drill(() => level.MainPlayerBehaviour.BTM_Found));
        }

        [Fact]
        public void CrossingTheTriggerOpensTheDialogWhoseAAdvancesAndBSkips()
        {
            Level level = play("m01");
            Assert.False(LevelDataBase.Instance.getLevelInfo(level).Done);
            Actor trigger = level.LayerPlayer.members.OfType<Actor>().First(a => a.FriendlyName == "triggerDialog");
            FlxText text = GameFixture.Field<FlxText>(level.DialogManager, "m_txt");

            // Placing the player 4 pixels past the trigger's right edge crosses it. Within 10
            // frames the dialog must show its first line, fixed to the screen by a zero scroll
            // factor, with the player in dialog mode.
            level.MainPlayer.x = trigger.getRight() + 4;
            Assert.True(m_game.RunUntil(() => text.visible, 10));
            Assert.Equal(TextDataBase.Instance.getText("TXT_DLG_M01_1"), text.text);
            Assert.Equal(Vector2.Zero, text.scrollFactor);
            Assert.Equal(PlayerBehaviour.ePlayerMode.ePlayerMode_Dialog, level.MainPlayerBehaviour.PlayMode);

            // Space shows the second line. V then hides the text and takes the player out of
            // dialog mode.
            m_game.Press(Keys.Space);
            Assert.Equal(TextDataBase.Instance.getText("TXT_DLG_M01_2"), text.text);
            m_game.Press(Keys.V);
            Assert.False(text.visible);
            Assert.NotEqual(PlayerBehaviour.ePlayerMode.ePlayerMode_Dialog, level.MainPlayerBehaviour.PlayMode);
        }

        [Fact]
        public void HoldingBRestartsTheLevelAndAnEarlyReleaseDoesNot()
        {
            Level level = play("m02");
            FlxState first = m_game.State;

            // V held for 40 frames and then released must not restart: 90 frames later the same
            // state object runs. Held without release, V must replace the state within 300 frames,
            // and the new PlayState loads m02 again.
            m_game.Hold(Keys.V);
            m_game.Frames(40);
            m_game.Release(Keys.V);
            m_game.Frames(90);
            Assert.Same(first, m_game.State);

            m_game.Hold(Keys.V);
            Assert.True(m_game.RunUntil(() => m_game.State != first, 300));
            m_game.Release(Keys.V);
            Assert.Equal("m02", ((PlayState)m_game.State).Level.Name);
        }

        [Fact]
        public void TheExitPortalRecordsTheLevelAsDoneUnlocksAndSavesThenPlaysTheNext()
        {
            Level level = play("m02");
            // next is the Main level that targets m03; it is found before the exit so its Unlocked
            // flag can be checked afterwards.
            LevelGroup main = LevelDataBase.Instance.getLevelGroup("Main");
            LevelInfo next = main.LevelInfos.First(i => i.TargetLevelFile == "m03");
            // The exit is the one portal whose EntrancePortal parameter is 0; Single throws if
            // none or several match.
            Actor exit = level.LayerPortal.members.OfType<Actor>().Single(a => a.getBehaviour("portal").getIntParameter("EntrancePortal") == 0);
            try
            {
                // Centres the player on the exit portal.
                level.MainPlayer.x = exit.getCenterX() - level.MainPlayer.width * 0.5f;
                level.MainPlayer.y = exit.getCenterY() - level.MainPlayer.height * 0.5f;
                Assert.True(m_game.RunUntil(() => LevelDataBase.Instance.getLevelInfo(level).Done, 300));
                Assert.True(next.Unlocked);

                // The save path joins the fixture's save container and Slot01. The test polls
                // until the file mentions m03, then checks that the m02 element carries done="1".
                string save = Path.Combine(GameFixture.SaveContainer(m_game.SaveRoot), "Slot01", "BTMsave.sav");
                Assert.True(m_game.RunUntil(() => File.Exists(save) && File.ReadAllText(save).Contains("id=\"m03\""), 300));
                Assert.Matches("<Level id=\"m02\"[^>]* done=\"1\"", File.ReadAllText(save));

                Assert.True(m_game.RunUntil(() => level.MainPlayerBehaviour.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_ShowLevelResultPAR, 300));
                // Presses Space up to 40 times, ten frames apart, while the result screen's level
                // is current; the loop stops once the state is no longer a PlayState holding this
                // level.
                for (int i = 0; i < 40 && m_game.State is PlayState state && state.Level == level; i++)
                {
                    m_game.Press(Keys.Space);
                    m_game.Frames(10);
                }
                Assert.True(m_game.RunUntil(() => m_game.State is PlayState state && state.Level != null && state.Level.Name == "m03", 300));
            }
            finally
            {
                // Reloading the level universe restores the Done and Unlocked flags this test
                // changed in the shared database, even when an assertion fails.
                LevelDataBase.Instance.reloadLevelUniverse();
            }
        }

        [Fact]
        public void AnExitPortalFlaggedGotoPlaysTheLevelItNames()
        {
            Level level = play("m02");
            Actor exit = level.LayerPortal.members.OfType<Actor>().Single(a => a.getBehaviour("portal").getIntParameter("EntrancePortal") == 0);
            Behaviour portal = exit.getBehaviour("portal");
            // The private _initSpecialFlag is invoked by reflection after the parameter changes,
            // so the portal parses "goto m01" before the player enters it.
            portal.setStringParameter("SpecialFlag", "goto m01");
            typeof(PortalBehaviour).GetMethod("_initSpecialFlag", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(portal, null);

            level.MainPlayer.x = exit.getCenterX() - level.MainPlayer.width * 0.5f;
            level.MainPlayer.y = exit.getCenterY() - level.MainPlayer.height * 0.5f;
            // Entering the exit must then play m01 rather than the next Main level.
            Assert.True(m_game.RunUntil(() => m_game.State is PlayState state && state.Level != null && state.Level.Name == "m01", 300));
        }
    }
}
