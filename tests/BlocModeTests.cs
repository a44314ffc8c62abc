/*
 * Plays puzzle scenes end to end through the fixture shared by the Game collection. Each test
 * loads a level with play, which sets the puzzle and line powers in GameVars before it builds the
 * PlayState. The test then sends keys through the fixture and checks the player's stock, mode and
 * the bloc manager's grid. give raises stock without pickups, damage reads a private field by
 * reflection, and leaveBlocMode waits before it presses and then polls for Move mode. GameVars is
 * global, so each test sets the powers it needs, and the editor test restores the game mode it
 * changes.
 */
using System.Linq;
using Microsoft.Xna.Framework.Input;
using BELLERO.BTM;
using BELLERO.Behaviours.BTM;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The puzzle side of play on the project's levels m03..m09, driven with the gamepad
    /// stand-in's keys: C = Y (bloc mode), Space = A (place), V = B (remove), X = X (line mode),
    /// B/N = LB/RB (materials), arrows = stick. Grid cells are (column, line), line 0 the bottom row.
    /// </summary>
    [Collection("Game")]
    public class BlocModeTests
    {
        readonly GameFixture m_game;

        /// <summary>
        /// xUnit hands every class in the Game collection the same fixture instance and does not
        /// run those classes in parallel, so tests share one game and its global state.
        /// </summary>
        public BlocModeTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>Loads a level of the Main group and waits until its entrance portal hands the player over.</summary>
        PlayerBehaviour play(string _level, int _puzzle = 1, int _lines = 0)
        {
            // The main menu is reached only while the resource library's private m_bLoaded flag is
            // false, so later tests skip walking the menu.
            if (!GameFixture.Field<bool>(BELLERO.Managers.ResourcesLibrary.Instance, "m_bLoaded"))
            {
                m_game.ReachMainMenu();
            }
            // The powers are set before the state is built: _puzzle 0 denies bloc mode, and _lines
            // 1 grants line mode.
            GameVars.PlayerCanDoPuzzle = _puzzle;
            GameVars.PlayerCanDoLines = _lines;
            PlayState state = new PlayState(true, false, _level, "Main");
            FlxG.state = state;
            Assert.True(m_game.RunUntil(() => m_game.State == state && state.Level.MainPlayer.visible));
            m_game.Frames(2);
            return state.Level.MainPlayerBehaviour;
        }

        /// <summary>
        /// Each call adds one unit, so the stock rises by exactly _count; a _count of 0 leaves it
        /// unchanged.
        /// </summary>
        static void give(PlayerBehaviour _player, Actor.eActorMaterial _material, int _count)
        {
            for (int i = 0; i < _count; i++)
            {
                _player.increaseCollectableStock(_material);
            }
        }

        /// <summary>
        /// Keys are pressed in argument order, one Press each, so Left, Down, Space moves the
        /// cursor before placing.
        /// </summary>
        void keys(params Keys[] _keys)
        {
            foreach (Keys key in _keys)
            {
                m_game.Press(key);
            }
        }

        /// <summary>
        /// Yields the enum member's name as text, which the tests compare with names such as
        /// eDammageState_Electric.
        /// </summary>
        static string damage(PlayerBehaviour _player)
        {
            return GameFixture.Field<object>(_player, "m_dammageState").ToString();
        }

        /// <summary>
        /// The 30 frames let bloc mode settle before _key is read. The method then allows up to 300
        /// frames for the player to return to Move and gives false if that never happens.
        /// </summary>
        bool leaveBlocMode(PlayerBehaviour _player, Keys _key)
        {
            m_game.Frames(30);
            m_game.Press(_key);
            return m_game.RunUntil(() => _player.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Move, 300);
        }

        [Fact]
        public void FourBlocksPlacedInBlocModeBecomeAPiece()
        {
            PlayerBehaviour player = play("m03");
            Level level = player.Level;
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 4);

            m_game.Press(Keys.C);
            Assert.Equal(PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc, player.PlayMode);
            // The cursor starts above the player (2,2); (1,1) rests against the wall and the floor.
            keys(Keys.Left, Keys.Down, Keys.Space, Keys.Up, Keys.Space, Keys.Up, Keys.Space, Keys.Up);
            Assert.Equal(1, player.NumCollectableLeft);
            // getActorInBlocSlot takes the line first, then the column.
            Assert.Null(level.BlocManager.getActorInBlocSlot(1, 1, true));
            m_game.Press(Keys.Space);
            Assert.Equal(0, player.NumCollectableLeft);
            Assert.True(player.BlocSpawner.isScanningOrDestoring());

            Assert.True(leaveBlocMode(player, Keys.C));
            for (int line = 1; line <= 4; line++)
            {
                Actor bloc = level.BlocManager.getActorInBlocSlot(line, 1, true);
                Assert.Equal(Actor.eActorMaterial.eActorMaterial_Wood, bloc.Material);
                Assert.Equal(1.0f, bloc.alpha);
            }
        }

        [Fact]
        public void BRemovesTheLastBlockAndLeavingRefundsAnUnfinishedPiece()
        {
            PlayerBehaviour player = play("m03");
            Level level = player.Level;
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 4);

            // The cursor goes to (1,1), then three blocks go up column 1 and leave stock at 1. V
            // takes back the last one, giving 2, and canUndo stays true because two blocks remain.
            keys(Keys.C, Keys.Left, Keys.Down, Keys.Space, Keys.Up, Keys.Space, Keys.Up, Keys.Space);
            Assert.Equal(1, player.NumCollectableLeft);
            m_game.Press(Keys.V);
            Assert.Equal(2, player.NumCollectableLeft);
            Assert.True(player.BlocSpawner.canUndo());

            // Leaving refunds the two blocks of the unfinished piece, so stock returns to 4 and
            // (1,1) stays empty.
            Assert.True(leaveBlocMode(player, Keys.C));
            Assert.Equal(4, player.NumCollectableLeft);
            Assert.Null(level.BlocManager.getActorInBlocSlot(1, 1, true));
        }

        [Fact]
        public void ShouldersCycleTheMaterialThatIsPlaced()
        {
            PlayerBehaviour player = play("m03");
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 4);
            give(player, Actor.eActorMaterial.eActorMaterial_Sand, 4);

            keys(Keys.C, Keys.Left, Keys.Down);
            // The ids are sorted before the check, so the test holds whichever material is
            // selected first.
            string first = player.getBlocActorId(player.getCollectableSelectedIndex());
            m_game.Press(Keys.N);
            string second = player.getBlocActorId(player.getCollectableSelectedIndex());
            Assert.Equal(new[] { "sandBloc", "woodBloc" }, new[] { first, second }.OrderBy(id => id));
            m_game.Press(Keys.Space);
            // The block is laid from the material selected second, so that stock drops from 4 to
            // 3.
            Assert.Equal(3, player.getCollectableAmount(second == "woodBloc" ? Actor.eActorMaterial.eActorMaterial_Wood : Actor.eActorMaterial.eActorMaterial_Sand));
            m_game.Press(Keys.B);
            // With two materials, one step back with LB returns to the first selection.
            Assert.Equal(first, player.getBlocActorId(player.getCollectableSelectedIndex()));
        }

        [Fact]
        public void PlacementIsRefusedWhereTheBlockTouchesNothingOrOverlaps()
        {
            PlayerBehaviour player = play("m03");
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 4);

            // (2,2) above the player touches no block.
            keys(Keys.C, Keys.Space);
            // Stock stays 4 because nothing was placed, and the cursor cell is reported as
            // unavailable.
            Assert.Equal(4, player.NumCollectableLeft);
            Assert.False(player.BlocSpawner.cursorPoseAvailable());
            // (0,2) is the wall itself.
            keys(Keys.Left, Keys.Left, Keys.Space);
            Assert.Equal(4, player.NumCollectableLeft);
            // canUndo being false shows that neither press placed a block.
            Assert.False(player.BlocSpawner.canUndo());
        }

        [Fact]
        public void BlocModeNeedsThePuzzlePowerAndStockForAFullPiece()
        {
            // With _puzzle 0, C has no effect and the player stays in Move.
            PlayerBehaviour player = play("m03", 0);
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 4);
            m_game.Press(Keys.C);
            Assert.Equal(PlayerBehaviour.ePlayerMode.ePlayerMode_Move, player.PlayMode);

            // This reloads m03 with the puzzle power granted.
            player = play("m03");
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 3);
            keys(Keys.C, Keys.Left, Keys.Down, Keys.Space);
            // With only three units a full piece of four cannot be built, so even the first
            // placement is refused and stock stays 3.
            Assert.Equal(3, player.NumCollectableLeft);
            Assert.False(player.BlocSpawner.canDoFullPiece());
        }

        [Fact]
        public void LineModeDestroysTheCompleteStoneLine()
        {
            PlayerBehaviour player = play("m06", 1, 1);
            Level level = player.Level;
            Assert.All(Enumerable.Range(6, 7), col => Assert.Equal(Actor.eActorMaterial.eActorMaterial_Stone, level.BlocManager.getActorInBlocSlot(3, col, true).Material));

            m_game.Press(Keys.C);
            // The destroy scan can take some frames to become available after entering bloc mode,
            // so the test waits up to 120 frames.
            Assert.True(m_game.RunUntil(() => player.BlocSpawner.isDestroyScanAvailable(), 120));
            Assert.True(leaveBlocMode(player, Keys.X));
            Assert.True(m_game.RunUntil(() => Enumerable.Range(6, 7).All(col => level.BlocManager.getActorInBlocSlot(3, col, true) == null), 120));
        }

        [Fact]
        public void LineModeIsRefusedWithoutTheLinePower()
        {
            PlayerBehaviour player = play("m06", 1, 0);
            Level level = player.Level;

            m_game.Press(Keys.C);
            m_game.Frames(30);
            m_game.Press(Keys.X);
            m_game.Frames(30);
            // Without the line power, X changes nothing. The player stays in Bloc mode, and column
            // 9, inside the stone line, keeps its block.
            Assert.Equal(PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc, player.PlayMode);
            Assert.NotNull(level.BlocManager.getActorInBlocSlot(3, 9, true));
        }

        [Fact]
        public void AWoodBlockOnTheSwitchOpensTheDoor()
        {
            PlayerBehaviour player = play("m09");
            Level level = player.Level;
            give(player, Actor.eActorMaterial.eActorMaterial_Wood, 4);
            // The door is checked as closed first, so the final wait proves that the blocks opened
            // it.
            Assert.False(level.SwitchObserver.allDoorOpen());

            // From (1,2) to (9,1), just above the switch, then along the floor to (12,1).
            m_game.Press(Keys.C);
            keys(Enumerable.Repeat(Keys.Right, 8).ToArray());
            keys(Keys.Down, Keys.Space, Keys.Right, Keys.Space, Keys.Right, Keys.Space, Keys.Right, Keys.Space);
            Assert.True(leaveBlocMode(player, Keys.C));
            Assert.True(m_game.RunUntil(() => level.SwitchObserver.allDoorOpen(), 300));
        }

        [Fact]
        public void TheWorkshopGrantsLinesOnceItsGoldOreIsGathered()
        {
            PlayerBehaviour player = play("m06", 1, 0);
            Level level = player.Level;
            // The two units of gold ore are given directly, with no pickup.
            give(player, Actor.eActorMaterial.eActorMaterial_GoldOre, 2);

            // The camera shows the workshop opening, then gives the player back.
            Assert.True(m_game.RunUntil(() => player.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_ShowElement, 60));
            Assert.True(m_game.RunUntil(() => player.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Move, 300));
            // Over the open hatch (15,3): the player drops in and the upgrade runs.
            level.MainPlayer.x = 15 * GameVars.TileStep + 8;
            Assert.True(m_game.RunUntil(() => GameVars.PlayerCanDoLines == 1, 600));
            // The upgrade uses up the gold ore, leaving none.
            Assert.Equal(0, player.getCollectableAmount(Actor.eActorMaterial.eActorMaterial_GoldOre));
        }

        [Fact]
        public void TheWorkshopOfALevelTriedFromTheEditorOpens()
        {
            // The current mode is saved and restored in finally, so later tests in the shared
            // fixture run in the earlier mode even if an assertion fails.
            GameMode mode = GameVars.GameMode();
            GameVars.GameMode(GameMode.GameMode_LocalLevelEditor);
            try
            {
                PlayerBehaviour player = play("m06", 1, 0);
                give(player, Actor.eActorMaterial.eActorMaterial_GoldOre, 2);
                Assert.True(m_game.RunUntil(() => player.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_ShowElement, 60));
            }
            finally
            {
                GameVars.GameMode(mode);
            }
        }

        [Fact]
        public void TouchingASlimeHurtsAndTheNextTouchExplodes()
        {
            PlayerBehaviour player = play("m05");
            Level level = player.Level;
            // The leftmost enemy by x is used; OfType skips group members that are not Actors.
            Actor slime = level.Ennemies.members.OfType<Actor>().OrderBy(a => a.x).First();

            // Moving the player onto the slime's x, then running three frames, lets the contact
            // register.
            level.MainPlayer.x = slime.x;
            m_game.Frames(3);
            Assert.Equal("eDammageState_BlinkingElectric", damage(player));
            // The hurt state first blinks, then settles into Electric. A second touch in that
            // state makes the player explode.
            Assert.True(m_game.RunUntil(() => damage(player) == "eDammageState_Electric", 120));
            level.MainPlayer.x = slime.x;
            m_game.Frames(3);
            Assert.Equal("eDammageState_Exploding", damage(player));
        }

        [Fact]
        public void SandDroppedOnASlimeSquashesIt()
        {
            PlayerBehaviour player = play("m05");
            Level level = player.Level;
            Actor slime = level.Ennemies.members.OfType<Actor>().OrderBy(a => a.x).First();
            give(player, Actor.eActorMaterial.eActorMaterial_Sand, 4);
            // The player is put 10 pixels into column 6.
            level.MainPlayer.x = 6 * GameVars.TileStep + 10;

            // Sand from the top of the wall (7,2) over the slime's path to (10,2), laid while the
            // slime is under it.
            Assert.True(m_game.RunUntil(() => slime.facing == Flx2DFacing.Left && slime.x > 8.5f * GameVars.TileStep && slime.x < 9.5f * GameVars.TileStep));
            keys(Keys.C, Keys.Right, Keys.Space, Keys.Right, Keys.Space, Keys.Right, Keys.Space, Keys.Right, Keys.Space);
            Assert.True(leaveBlocMode(player, Keys.C));
            // The slime is not dying as soon as bloc mode is left; it dies only once the sand
            // comes down on it.
            Assert.False(slime.Dying);
            Assert.True(m_game.RunUntil(() => slime.Dying, 300));
        }
    }
}
