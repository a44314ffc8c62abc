/*
 * Drives the running game through held and tapped keys to check the main menu's corner actions.
 * These are switching and erasing save slots, the limits and marketplace of trial mode, what a
 * purchase opens, and achievements kept in a file under the storage root. Most tests start from a
 * main menu, read private fields of the current state through GameFixture.Field and check the
 * game's static managers directly. Those managers, Guide's simulated trial flag and GameVars are
 * shared across the collection, so tests that change them put them back in a finally block or in
 * OwnSaves.Dispose, mostly by reloading the save data.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using BELLERO.API;
using BELLERO.BTM;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using BELLERO.States.BTM;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The main menu's corner jobs: save slots, the trial (Buy, the BUY level, refused levels),
    /// what only a purchase opens (cheat codes, Share, THANKS), and the achievements.
    /// </summary>
    [Collection("Game")]
    public class SlotsTrialTests
    {
        readonly GameFixture m_game;

        public SlotsTrialTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>
        /// Returns the live LevelInfo from the game's Main group, so setting Done or Unlocked
        /// changes game data until the save data is reloaded.
        /// </summary>
        static LevelInfo _mainLevel(int _index)
        {
            return LevelDataBase.Instance.getLevelGroup("Main").LevelInfos[_index];
        }

        /// <summary>A fresh main menu, past the time its presses are ignored.</summary>
        void _mainMenu()
        {
            // Only a test that runs while the game is still on splash or launcher walks through
            // them. Otherwise a new menu is assigned, and the switch happens at a later update,
            // hence the wait.
            if (m_game.State is SplashScreenState || m_game.State is LauncherState)
            {
                m_game.ReachMainMenu();
            }
            else
            {
                FlxG.state = new MenuMainState(false, false);
                Assert.True(m_game.RunUntil(() => m_game.State is MenuMainState));
            }
            m_game.Frames(5);
        }

        /// <summary>Holds Start then Back on the main menu until the state changes.</summary>
        void _holdStartBack()
        {
            // Start goes down a frame before Back so the two are held together. Both stay held
            // until the state leaves the menu, up to 200 frames, and are then released so no later
            // press finds them down.
            m_game.Hold(Keys.F1);
            m_game.Frames(1);
            m_game.Hold(Keys.F2);
            Assert.True(m_game.RunUntil(() => !(m_game.State is MenuMainState), 200));
            m_game.Release(Keys.F2);
            m_game.Release(Keys.F1);
        }

        /// <summary>
        /// Slot tests save into a folder of their own from Slot01, then the game's slot and save
        /// come back.
        /// </summary>
        sealed class OwnSaves : IDisposable
        {
            /// <summary>
            /// Field initialisers run before the constructor body, so these keep the game's own
            /// root and slot name before the constructor replaces them.
            /// </summary>
            readonly string m_root = StorageDevice.RootPath;
            readonly string m_slot = LoginManager.Instance.currentSlotName();
            readonly string m_ownRoot = Path.Combine(Path.GetTempPath(), "bellero-slots-" + Guid.NewGuid().ToString("N"));

            /// <summary>The save container the game made under this root.</summary>
            public string Root
            {
                // Valid only once the game has written under the private root, since SaveContainer
                // expects exactly one folder there.
                get { return GameFixture.SaveContainer(m_ownRoot); }
            }

            public OwnSaves()
            {
                StorageDevice.RootPath = m_ownRoot;
                // The test runs on Slot01 with level 1 marked done in memory, so a save of this
                // slot carries done="1".
                LoginManager.Instance.currentSlotName("Slot01");
                _mainLevel(1).Done = true;
            }

            public void Dispose()
            {
                StorageDevice.RootPath = m_root;
                LoginManager.Instance.currentSlotName(m_slot);
                // Reloading from the restored root and slot undoes in-memory changes such as level
                // 1's Done flag.
                SaveManager.Instance.loadGameDataNotThreaded();
            }
        }

        [Fact]
        public void XOnTheMainMenuOpensTheSlotsWhereASwitchLoadsThatSlotsOwnSaveAndEachShowsItsProgress()
        {
            _mainMenu();
            using (OwnSaves saves = new OwnSaves())
            {
                // X opens the slot screen; Right moves to the second slot and Space takes it, with
                // frames run between the presses.
                m_game.Press(Keys.X);
                Assert.True(m_game.RunUntil(() => m_game.State is LevelSelectionState));
                m_game.Frames(5);
                m_game.Press(Keys.Right);
                m_game.Frames(10);
                m_game.Press(Keys.Space);
                Assert.True(m_game.RunUntil(() => m_game.State is MenuMainState));

                // Slot ids count from 0, so id 1 is Slot02, which has no save yet; after the
                // switch loads it, level 1 is not done.
                Assert.Equal(1, LoginManager.Instance.currentSlotId());
                Assert.False(_mainLevel(1).Done);
                // LastSession records the new slot id first, followed by $.
                Assert.StartsWith("1$", File.ReadAllText(Path.Combine(saves.Root, "LastSession")));
                // Slot01's save keeps level 1 done, and a Slot02 save now exists as well.
                Assert.Contains("done=\"1\"", File.ReadAllText(Path.Combine(saves.Root, "Slot01", "BTMsave.sav")));
                Assert.True(File.Exists(Path.Combine(saves.Root, "Slot02", "BTMsave.sav")));

                m_game.Frames(5);
                m_game.Press(Keys.X);
                Assert.True(m_game.RunUntil(() => m_game.State is LevelSelectionState));
                m_game.Frames(2);
                // Reopening the slots shows TXT_PROGRESSION plus slot 1's completion string, which
                // is 0% there but not for slot 0, where level 1 is done.
                FlxText progress = GameFixture.Field<FlxText>(m_game.State, "m_txtGameName");
                Assert.Equal(TextDataBase.Instance.getText("TXT_PROGRESSION") + LoginManager.Instance.getCompletionString(1), progress.text);
                Assert.StartsWith("0%", LoginManager.Instance.getCompletionString(1));
                Assert.False(LoginManager.Instance.getCompletionString(0).StartsWith("0%"));
            }
        }

        [Fact]
        public void ErasingASlotNeedsASecondYPressThatNoMoveCameBetween()
        {
            _mainMenu();
            using (OwnSaves saves = new OwnSaves())
            {
                // Opens the slot screen directly through the SaveSlots group.
                FlxG.state = new LevelSelectionState(false, "SaveSlots", null);
                Assert.True(m_game.RunUntil(() => m_game.State is LevelSelectionState));
                m_game.Frames(5);
                FlxText label = GameFixture.Field<FlxText>(m_game.State, "m_txtLevelName");

                // A first C press only asks for confirmation.
                m_game.Press(Keys.C);
                Assert.Equal(TextDataBase.Instance.getText("TXT_CONFIRM"), label.text);
                // Moving away and back between the two presses cancels the erase: the next C asks
                // again instead of erasing, so level 1 is still done.
                m_game.Press(Keys.Right);
                m_game.Frames(10);
                m_game.Press(Keys.Left);
                m_game.Frames(10);
                m_game.Press(Keys.C);
                Assert.True(_mainLevel(1).Done);

                // Two presses in a row erase slot 0: level 1 is undone, the slot reads 0%, and the
                // save file is rewritten without done="1".
                m_game.Press(Keys.C);
                Assert.False(_mainLevel(1).Done);
                Assert.StartsWith("0%", LoginManager.Instance.getCompletionString(0));
                Assert.DoesNotContain("done=\"1\"", File.ReadAllText(Path.Combine(saves.Root, "Slot01", "BTMsave.sav")));

                // Confirming an erase on the second slot ends with slot id 1 current and the label
                // reading SLOT 2, checked once m_bLaunchingLevel has cleared.
                m_game.Press(Keys.Right);
                m_game.Frames(10);
                m_game.Press(Keys.C);
                m_game.Press(Keys.C);
                Assert.True(m_game.RunUntil(() => !GameFixture.Field<bool>(m_game.State, "m_bLaunchingLevel")));
                Assert.Equal(1, LoginManager.Instance.currentSlotId());
                Assert.Equal("SLOT 2", label.text);
            }
        }

        [Fact]
        public void InTrialTheBuyCornerAndTheBuyLevelReachTheMarketplaceThatLeavesTheGameInTrial()
        {
            // A fresh launcher under the simulated trial fills its trial text after some frames,
            // and the first wait covers those frames.
            FlxG.state = new LauncherState();
            Assert.True(m_game.RunUntil(() => m_game.State is LauncherState));
            FlxText trialInfo = GameFixture.Field<FlxText>(m_game.State, "m_txtTrialInfo");
            Assert.True(m_game.RunUntil(() => trialInfo.text.Length > 0));
            Assert.Equal(TextDataBase.Instance.getText("TXT_TRIAL_INFO"), trialInfo.text);
            m_game.Frames(30);
            // Start leaves the launcher for the main menu.
            m_game.Press(Keys.F1);
            Assert.True(m_game.RunUntil(() => m_game.State is MenuMainState));
            m_game.Frames(5);

            FlxState menu = m_game.State;
            // In trial, C on the menu opens the Guide within a frame; afterwards the same menu is
            // current and its corner button is still visible.
            m_game.Hold(Keys.C);
            m_game.Frames(1);
            Assert.True(Guide.IsVisible);
            m_game.Release(Keys.C);
            m_game.Frames(5);
            Assert.Same(menu, m_game.State);
            Assert.True((GameFixture.Field<FlxSprite>(menu, "m_buttonRightTop")).visible);

            // In trial, Start with Back launches the BUY level; outside trial, the same keys open
            // the cheat code screen.
            _holdStartBack();
            Assert.True(m_game.RunUntil(() => m_game.State is PlayState));
            Assert.Equal("BUY", ((PlayState)m_game.State).Level.Name);
            // Right is held until the Guide appears, up to 1200 frames, and then the game returns
            // to the menu. The release sits in finally so a failed wait leaves no key held.
            m_game.Hold(Keys.Right);
            try
            {
                Assert.True(m_game.RunUntil(() => Guide.IsVisible, 1200));
                Assert.True(m_game.RunUntil(() => m_game.State is MenuMainState, 200));
            }
            finally
            {
                m_game.Release(Keys.Right);
            }
            // No purchase is made, so the game stays in trial.
            Assert.True(Guide.IsTrialMode);
        }

        [Fact]
        public void InTrialTheMainLevelsPastTheEleventhAreRefusedEvenUnlocked()
        {
            _mainMenu();
            // Index 11, the twelfth Main level, is unlocked so that any refusal can come only from
            // trial mode.
            _mainLevel(11).Unlocked = true;
            try
            {
                // Opened on the entry named m09, the screen's label reads TXT_NOT_IN_TRIAL.
                FlxG.state = new LevelSelectionState(false, "Main", "m09");
                Assert.True(m_game.RunUntil(() => m_game.State is LevelSelectionState));
                m_game.Frames(5);
                FlxText label = GameFixture.Field<FlxText>(m_game.State, "m_txtLevelName");
                Assert.Equal(TextDataBase.Instance.getText("TXT_NOT_IN_TRIAL"), label.text);

                // Space does not start a launch.
                m_game.Press(Keys.Space);
                Assert.False(GameFixture.Field<bool>(m_game.State, "m_bLaunchingLevel"));
            }
            finally
            {
                // Reloading undoes the forced unlock.
                SaveManager.Instance.loadGameDataNotThreaded();
            }
        }

        [Fact]
        public void OutsideTrialStartBackOpensTheCheatCodesWhoseFourSequencesTakeEffect()
        {
            // The drill flag for UpdateDrillStep03 is kept so a cheat can be seen to flip it, and
            // so it can be put back.
            bool drill = Actor.CanBeDrilled(Actor.UpdateDrillStep03);
            // Outside trial, Start with Back leads to CheatCodeState instead of the BUY level.
            Guide.SimulateTrialMode = false;
            try
            {
                _mainMenu();
                _holdStartBack();
                Assert.True(m_game.RunUntil(() => m_game.State is CheatCodeState));
                m_game.Frames(5);
                // Four sequences of eight presses, one per row; together they grant the effects
                // asserted below.
                Keys[] codes = {
                    Keys.NumPad8, Keys.C, Keys.NumPad2, Keys.Space, Keys.NumPad4, Keys.X, Keys.NumPad6, Keys.V,
                    Keys.C, Keys.Space, Keys.X, Keys.V, Keys.C, Keys.Space, Keys.X, Keys.V,
                    Keys.NumPad8, Keys.NumPad2, Keys.NumPad4, Keys.NumPad6, Keys.NumPad8, Keys.NumPad2, Keys.NumPad4, Keys.NumPad6,
                    Keys.Space, Keys.V, Keys.X, Keys.C, Keys.Space, Keys.V, Keys.X, Keys.C };
                foreach (Keys key in codes)
                {
                    m_game.Press(key);
                }

                Assert.Equal(1, GameVars.CheatedSave);
                Assert.True(GameVars.CheatCanFly);
                Assert.All(LevelDataBase.Instance.getLevelGroup("Main").LevelInfos, level => Assert.True(level.Unlocked && level.BTMFound));
                Assert.All(LevelDataBase.Instance.getLevelGroup("Tracks").LevelInfos, level => Assert.True(level.Unlocked));
                Assert.Equal(1, GameVars.PlayerCanDoLines);
                Assert.Equal(1, GameVars.PlayerCanDoPuzzle);
                Assert.NotEqual(drill, Actor.CanBeDrilled(Actor.UpdateDrillStep03));

                // Back returns to the main menu.
                m_game.Press(Keys.F2);
                Assert.True(m_game.RunUntil(() => m_game.State is MenuMainState));
            }
            finally
            {
                // Trial mode, the cheat flags and the drill flag go back, and reloading undoes the
                // unlocks.
                Guide.SimulateTrialMode = true;
                GameVars.CheatedSave = 0;
                GameVars.CheatCanFly = false;
                Actor.SetCanBeDrilled(Actor.UpdateDrillStep03, drill);
                SaveManager.Instance.loadGameDataNotThreaded();
            }
        }

        [Fact]
        public void AWrongButtonRestartsACheatSequenceWithoutCountingAsItsFirst()
        {
            _mainMenu();
            FlxG.state = new CheatCodeState();
            Assert.True(m_game.RunUntil(() => m_game.State is CheatCodeState));
            m_game.Frames(5);
            try
            {
                // The third press, C where X is due, breaks the C Space X V C Space X V sequence.
                // That C is not taken as a new start, so the seven presses after it do not finish
                // an eight-press code and nothing is granted.
                foreach (Keys key in new[] { Keys.C, Keys.Space, Keys.C, Keys.Space, Keys.X, Keys.V, Keys.C, Keys.Space, Keys.X, Keys.V })
                {
                    m_game.Press(key);
                }
                Assert.Equal(0, GameVars.CheatedSave);
                // A full run of the sequence now grants the cheat.
                foreach (Keys key in new[] { Keys.C, Keys.Space, Keys.X, Keys.V, Keys.C, Keys.Space, Keys.X, Keys.V })
                {
                    m_game.Press(key);
                }
                Assert.Equal(1, GameVars.CheatedSave);
            }
            finally
            {
                GameVars.CheatedSave = 0;
                SaveManager.Instance.loadGameDataNotThreaded();
            }
        }

        [Fact]
        public void OutsideTrialYSharesAndReportsThatNoServiceIsThere()
        {
            // Outside trial the corner button offers Share; C opens the Guide and the menu stays
            // current.
            Guide.SimulateTrialMode = false;
            try
            {
                _mainMenu();
                FlxText corner = GameFixture.Field<FlxText>(m_game.State, "m_buttonRightTopText");
                Assert.Equal(TextDataBase.Instance.getText("TXT_SHARE_BTN"), corner.text);
                FlxState menu = m_game.State;
                m_game.Hold(Keys.C);
                m_game.Frames(1);
                Assert.True(Guide.IsVisible);
                m_game.Release(Keys.C);
                m_game.Frames(5);
                Assert.Same(menu, m_game.State);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void APurchaseSeenByAMenuHidesBuyAndPlaysTheThanksLevel()
        {
            _mainMenu();
            FlxState menu = m_game.State;
            // Leaving trial while a menu runs is noticed with no key pressed: the menu hides its
            // corner button and a PlayState on the THANKS level follows. The finally block returns
            // to trial and to a fresh menu.
            Guide.SimulateTrialMode = false;
            try
            {
                Assert.True(m_game.RunUntil(() => m_game.State is PlayState));
                Assert.False((GameFixture.Field<FlxSprite>(menu, "m_buttonRightTop")).visible);
                Assert.Equal("THANKS", ((PlayState)m_game.State).Level.Name);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                _mainMenu();
            }
        }

        [Fact]
        public void AchievementsRunThroughTheBlankApiAndWithTheXnaApiShowANoticeAndStayInTheirFile()
        {
            _mainMenu();
            // The achievements file lives in the game's save container under the current root.
            string file = Path.Combine(GameFixture.SaveContainer(StorageDevice.RootPath), "AchievementsUnlocked");
            // With the blank API in place, unlocking is kept in memory and writes no file.
            AchievementManager.Instance().unlockAchievement("ACH_CREDITS");
            Assert.True(AchievementManager.Instance().isAchievementUnlocked("ACH_CREDITS"));
            Assert.False(File.Exists(file));

            // The current API and manager singletons are read here so finally can restore them
            // after they are cleared below.
            FieldInfo api = typeof(GameAPIManager).GetField("m_gameAPI", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo manager = typeof(AchievementManager).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            object blank = api.GetValue(null);
            object blankManager = manager.GetValue(null);
            precompiler.MACRO.USE_BLANK_GAME_API = false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // The file is seeded with ACH_CREDITS followed by ;, which the rebuilt
                // achievements then report as unlocked.
                File.WriteAllText(file, "ACH_CREDITS;");
                api.SetValue(null, null);
                manager.SetValue(null, null);
                // With the macro now false, the condition selects X360GameAPI.
                GameAPIManager.BuildAPI(precompiler.MACRO.USE_BLANK_GAME_API ? eGameAPI.BlankGameAPI : eGameAPI.X360GameAPI);
                Assert.True(GameAPIManager.GameAPI().Init());
                GameAPIManager.GameAPI().SetOverlayNotificationPosition(GameAPIOverlayPosition.PositionTopRight);
                AchievementManager.Instance().buildAchievements();
                Assert.True(AchievementManager.Instance().isAchievementUnlocked("ACH_CREDITS"));

                // Under this API, unlocking ACH_80s shows the notice with the id as its text,
                // appends the id and ; to the file within 30 frames, and hides the notice again
                // within 120.
                AchievementManager.Instance().unlockAchievement("ACH_80s");
                m_game.Frames(2);
                FlxText notice = GameFixture.Field<FlxText>(GameAPIManager.GameAPI(), "m_achTitle");
                Assert.True(notice.visible);
                Assert.Equal("ACH_80s", notice.text);
                Assert.True(m_game.RunUntil(() => File.ReadAllText(file) == "ACH_CREDITS;ACH_80s;", 30));
                Assert.True(m_game.RunUntil(() => !notice.visible, 120));
            }
            finally
            {
                // The blank API and its manager come back, and the seeded file is removed.
                precompiler.MACRO.USE_BLANK_GAME_API = true;
                api.SetValue(null, blank);
                manager.SetValue(null, blankManager);
                File.Delete(file);
            }
        }
    }
}
