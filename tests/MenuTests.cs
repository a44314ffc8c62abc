/*
 * Walks the game's menus through the shared GameFixture. start makes sure the launcher was passed,
 * sets a state and waits for that instance; reach waits for a state type after a key press; step
 * presses a key and lets the hub's slide finish. Tests read private fields by reflection, such as
 * the selected entries, texts and level groups, and check rendering settings, language, save data
 * and the exit request. Unlock flags, trial mode, rendering parameters, language and the exit flag
 * are put back in finally blocks.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using BELLERO.BTM;
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using BELLERO.States.BTM;
using BELLERO.UI;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// The screens the main menu leads to, driven with the gamepad stand-in's keys.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture m_game;

        public MenuTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>Waits for the state, then past the time in which a menu ignores presses.</summary>
        T reach<T>(int _maxFrames = 900) where T : FlxState
        {
            // The default allows 900 frames for the switch; callers pass fewer where it must be
            // quick. The cast cannot fail because the wait checked the type.
            Assert.True(m_game.RunUntil(() => m_game.State is T, _maxFrames));
            m_game.Frames(5);
            return (T)m_game.State;
        }

        /// <summary>Passes the launcher once: it loads the databases and its Start picks the pad.</summary>
        void passLauncher()
        {
            // The launcher is passed only while nothing runs yet or the splash screen or launcher
            // is still current; once another state runs, later calls skip it.
            if (m_game.State == null || m_game.State is SplashScreenState || m_game.State is LauncherState)
            {
                m_game.ReachMainMenu();
            }
        }

        T start<T>(T _state) where T : FlxState
        {
            passLauncher();
            // Waits for this exact instance, then gives 5 frames before any key.
            FlxG.state = _state;
            Assert.True(m_game.RunUntil(() => m_game.State == _state));
            m_game.Frames(5);
            return _state;
        }

        /// <summary>A stick or shoulder step in the hub, then the end of its slide.</summary>
        void step(Keys _key)
        {
            m_game.Press(_key);
            m_game.Frames(10);
        }

        static LevelInfo mainLevel(string _target)
        {
            // Finds a level by its target file in the Main group.
            return LevelDataBase.Instance.getLevelInfo(_target, "Main");
        }

        [Fact]
        public void PlayShowsTheChaptersCompletionAndAOpensTheMainHubThatBLeaves()
        {
            start(new MenuMainState(false, false));
            m_game.Press(Keys.Space);
            MenuChapterSelectionState chapters = reach<MenuChapterSelectionState>();

            LevelGroup tracks = LevelDataBase.Instance.getLevelGroup("Tracks");
            int unlocked = tracks.LevelInfos.FindAll(info => info.Unlocked).Count;
            MainMenuEntry[] entries = GameFixture.Field<MainMenuEntry[]>(chapters, "m_menuEntries");
            // The third entry shows the Tracks chapter's completion as an integer percentage of
            // unlocked tracks, truncated by the cast: 3 of 8 unlocked gives 37.5, shown "37%".
            Assert.Equal((int)(unlocked * 100f / tracks.LevelInfos.Count) + "%", GameFixture.Field<FlxText>(entries[2], "m_text").text);

            // Left from the first chapter wraps to the last, right comes back.
            m_game.Press(Keys.Left);
            // Index 2 is the last chapter, so one Right returns to the first, whose hub opens the
            // Main group.
            Assert.Equal(2, GameFixture.Field<int>(chapters, "m_menuEntrySelected"));
            m_game.Press(Keys.Right);
            m_game.Press(Keys.Space);
            LevelSelectionState hub = reach<LevelSelectionState>();
            Assert.Equal("Main", GameFixture.Field<LevelGroup>(hub, "m_levelGroup").Id);

            // Each V goes back one screen: from the hub to the chapters, then to the main menu.
            m_game.Press(Keys.V);
            reach<MenuChapterSelectionState>();
            m_game.Press(Keys.V);
            reach<MenuMainState>();
        }

        [Fact]
        public void FeaturesAndCommunityOpenTheirHubsFromTheMainMenu()
        {
            start(new MenuMainState(false, false));
            // Right selects the Chocolate hub. Down selects the BonusFeatured hub and also
            // switches the game to online content mode.
            m_game.Press(Keys.Right);
            m_game.Press(Keys.Space);
            Assert.Equal("Chocolate", GameFixture.Field<LevelGroup>(reach<LevelSelectionState>(), "m_levelGroup").Id);
            m_game.Press(Keys.V);
            reach<MenuMainState>();

            m_game.Press(Keys.Down);
            m_game.Press(Keys.Space);
            Assert.Equal("BonusFeatured", GameFixture.Field<LevelGroup>(reach<LevelSelectionState>(), "m_levelGroup").Id);
            Assert.Equal(GameMode.GameMode_OnlineContent, GameVars.GameMode());
            m_game.Press(Keys.V);
            reach<MenuMainState>();
        }

        [Fact]
        public void HubBrowsesWithStickAndShouldersAndAStartsTheLevel()
        {
            LevelSelectionState hub = start(new LevelSelectionState(false, "Main", "m01"));
            // Starting on m01 selects index 1. Right adds one, N jumps five ahead from 2 to 7, and
            // B back to 2 and Left return to 1.
            Assert.Equal(1, GameFixture.Field<int>(hub, "m_selectedLevelId"));

            step(Keys.Right);
            Assert.Equal(2, GameFixture.Field<int>(hub, "m_selectedLevelId"));
            step(Keys.N);
            Assert.Equal(7, GameFixture.Field<int>(hub, "m_selectedLevelId"));
            step(Keys.B);
            step(Keys.Left);
            Assert.Equal(1, GameFixture.Field<int>(hub, "m_selectedLevelId"));

            m_game.Press(Keys.Space);
            PlayState play = reach<PlayState>();
            Assert.Equal("m01", play.Level.Name);
        }

        [Fact]
        public void HubStopsAtItsEndsAndRefusesLockedAndNonTrialLevelsWithTheirText()
        {
            passLauncher();
            LevelInfo locked = mainLevel("m02");
            LevelInfo last = mainLevel("m09");
            bool lockedWas = locked.Unlocked, lastWas = last.Unlocked;
            try
            {
                // m02 is forced locked and m09 unlocked so that the refusals depend on these
                // flags, not on saved progress; the old values return in finally.
                locked.Unlocked = false;
                last.Unlocked = true;
                LevelSelectionState hub = start(new LevelSelectionState(false, "Main", "INTRO"));
                FlxText name = GameFixture.Field<FlxText>(hub, "m_txtLevelName");

                // Left and B at index 0 both keep it at 0: the hub stops at its first entry
                // instead of wrapping.
                step(Keys.Left);
                step(Keys.B);
                Assert.Equal(0, GameFixture.Field<int>(hub, "m_selectedLevelId"));

                // Two Rights reach index 2, m02, which shows TXT_LOCKED; Space must not leave the
                // hub within 40 frames.
                step(Keys.Right);
                step(Keys.Right);
                Assert.Equal(TextDataBase.Instance.getText("TXT_LOCKED"), name.text);
                m_game.Press(Keys.Space);
                m_game.Frames(40);
                Assert.Same(hub, m_game.State);

                // Three N steps go 2, 7, 11 and stay at 11: the jump stops at the last entry. That
                // level is unlocked here, yet it shows the trial refusal and Space again keeps the
                // hub.
                step(Keys.N);
                step(Keys.N);
                step(Keys.N);
                Assert.Equal(11, GameFixture.Field<int>(hub, "m_selectedLevelId"));
                Assert.Equal(TextDataBase.Instance.getText("TXT_NOT_IN_TRIAL"), name.text);
                m_game.Press(Keys.Space);
                m_game.Frames(40);
                Assert.Same(hub, m_game.State);
            }
            finally
            {
                locked.Unlocked = lockedWas;
                last.Unlocked = lastWas;
            }
        }

        [Fact]
        public void TracksChapterPlaysTheChosenTrackThroughTheMusicManager()
        {
            // Trial mode is off only during this test and set back to true in finally.
            Guide.SimulateTrialMode = false;
            try
            {
                LevelSelectionState hub = start(new LevelSelectionState(false, "Tracks", null));
                step(Keys.Right);
                m_game.Press(Keys.Space);

                // The track's target is two ids joined by a pipe. The music manager must hold them
                // split and in order, the track is marked done, and the hub shows
                // TXT_TRACKS_PLAYING followed by its name.
                LevelInfo track = LevelDataBase.Instance.getLevelInfo("level01|level01_add", "Tracks");
                Assert.Equal(new[] { "level01", "level01_add" }, GameFixture.Field<string[]>(MusicManager.Instance, "m_trackIds"));
                Assert.True(track.Done);
                Assert.Equal(TextDataBase.Instance.getText("TXT_TRACKS_PLAYING") + track.BTM.GameName, GameFixture.Field<FlxText>(hub, "m_txtLevelName").text);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }

        [Fact]
        public void SettingChangedAtOnceIsSavedByBAndReadBackOnTheNextLoad()
        {
            try
            {
                start(new SettingsState());
                // Down moves to the saturation setting; holding Left for 15 frames must leave it
                // between 0.7 and 0.9.
                m_game.Press(Keys.Down);
                m_game.Hold(Keys.Left);
                m_game.Frames(15);
                m_game.Release(Keys.Left);
                float saturation = FlxG.RenderingSaturation;
                Assert.InRange(saturation, 0.7f, 0.9f);

                // V leaves the settings. After resetting the rendering parameters, a synchronous
                // load of the game data must bring back the same saturation to 3 decimal places.
                m_game.Press(Keys.V);
                reach<MenuMainState>();
                FlxG.ResetRenderingParams();
                SaveManager.Instance.loadGameDataNotThreaded();
                Assert.Equal(saturation, FlxG.RenderingSaturation, 3);
            }
            finally
            {
                // Resetting in finally keeps the changed saturation out of later tests.
                FlxG.ResetRenderingParams();
            }
        }

        [Fact]
        public void SettingStaysWithinItsBoundsAndAResetsItToItsDefault()
        {
            try
            {
                // SettingsState(2) opens on the contrast entry, matching
                // DefaultArrayScreenCorrections[2]. Right held for 90 frames stops at 2, Space
                // resets to the default, and Left held for 90 frames stops at 0.
                start(new SettingsState(2));
                m_game.Hold(Keys.Right);
                m_game.Frames(90);
                m_game.Release(Keys.Right);
                Assert.Equal(2f, FlxG.RenderingContrast);

                m_game.Press(Keys.Space);
                Assert.Equal(FlxG.DefaultArrayScreenCorrections[2], FlxG.RenderingContrast);

                m_game.Hold(Keys.Left);
                m_game.Frames(90);
                m_game.Release(Keys.Left);
                Assert.Equal(0f, FlxG.RenderingContrast);
            }
            finally
            {
                FlxG.ResetRenderingParams();
            }
        }

        [Fact]
        public void LanguageEntryRebuildsTheMenusInFrenchAndTheNextStartKeepsIt()
        {
            try
            {
                // Index 4 opens on the language entry. A separate entry of type Language shows its
                // label followed by the current code " EN".
                SettingsState before = start(new SettingsState(4));
                MainMenuEntry named = new MainMenuEntry(0, new BelleroGroup(), new BELLERO.Tween.TweenManager(), MainMenuEntry.eType.Language, "TXT_LANGUAGE");
                Assert.Equal(TextDataBase.Instance.getText("TXT_LANGUAGE") + " EN", GameFixture.Field<FlxText>(named, "m_text").text);
                // Right picks French and Space applies it. The settings screen is then rebuilt as
                // a new instance whose title is the French text.
                m_game.Press(Keys.Right);
                m_game.Press(Keys.Space);
                Assert.True(m_game.RunUntil(() => m_game.State is SettingsState && m_game.State != before));
                Assert.Equal("Réglages", GameFixture.Field<FlxText>(m_game.State, "m_txtTitle").text);

                // Setting the id to en in memory and reloading the preferences must bring back fr,
                // which shows the choice was stored. changeLangageId in finally returns to
                // English.
                TextDataBase.Instance.LangageId("en", true);
                TextDataBase.Instance.checkReloadPreferences();
                Assert.Equal("fr", TextDataBase.Instance.LangageId());
            }
            finally
            {
                TextDataBase.Instance.changeLangageId("en", true);
            }
        }

        [Fact]
        public void LanguageTheTextsDoNotHoldIsRefused()
        {
            start(new MenuMainState(false, false));
            // A language without texts is refused with false, and English and its texts stay in
            // place.
            Assert.False(TextDataBase.Instance.changeLangageId("de", true));
            Assert.Equal("en", TextDataBase.Instance.LangageId());
            Assert.Equal("Settings", TextDataBase.Instance.getText("TXT_SETTINGS"));
        }

        [Fact]
        public void StartPausesALevelUnderItsNameAResumesAndBLeavesToTheHub()
        {
            start(new LevelSelectionState(false, "Main", "m01"));
            m_game.Press(Keys.Space);
            PlayState play = reach<PlayState>();
            m_game.Frames(30);
            // F1 pauses the level within 15 frames. The pause title shows m01's friendly name and
            // lies fully within the screen height.
            m_game.Press(Keys.F1);
            m_game.Frames(15);
            Assert.True(play.Level.Pause);
            FlxText title = GameFixture.Field<FlxText>(GameFixture.Field<PauseFakeState>(play.Level, "m_pauseMenu"), "m_title");
            Assert.Equal(mainLevel("m01").FriendlyName, title.text);
            Assert.InRange(title.getScreenXY().Y, 0f, FlxG.height - title.height);

            // Space resumes. Pausing again and pressing V leaves to the hub with m01, index 1,
            // still selected.
            m_game.Press(Keys.Space);
            m_game.Frames(10);
            Assert.False(play.Level.Pause);

            m_game.Press(Keys.F1);
            m_game.Frames(15);
            m_game.Press(Keys.V);
            LevelSelectionState hub = reach<LevelSelectionState>();
            Assert.Equal(1, GameFixture.Field<int>(hub, "m_selectedLevelId"));
        }

        [Fact]
        public void HubCinematicPausesResumesAndIsSkippedToTheNextLevel()
        {
            start(new LevelSelectionState(false, "Main", "INTRO"));
            m_game.Press(Keys.Space);
            CinematicReplayState cinematic = reach<CinematicReplayState>();
            Assert.Equal("INTRO", GameFixture.Field<string>(cinematic, "m_cinematicId"));

            m_game.Press(Keys.F1);
            // The cinematic's remaining duration is read by reflection after pausing. It must stay
            // the same over 15 paused frames and drop after Space resumes.
            object stage = GameFixture.Field<object>(cinematic, "m_cinematic");
            float left = GameFixture.Field<float>(stage, "m_duration");
            m_game.Frames(15);
            Assert.Equal(left, GameFixture.Field<float>(stage, "m_duration"));

            m_game.Press(Keys.Space);
            m_game.Frames(10);
            Assert.True(GameFixture.Field<float>(stage, "m_duration") < left);

            m_game.Press(Keys.F1);
            m_game.Frames(15);
            // V from the pause menu skips the cinematic, and the next level, m01, must start
            // within 60 frames.
            m_game.Press(Keys.V);
            Assert.Equal("m01", reach<PlayState>(60).Level.Name);
        }

        [Fact]
        public void CreditsPlayToTheirEndAndReturnToTheMainMenu()
        {
            start(new MenuMainState(false, false));
            // Two Up presses from the first entry select the credits.
            m_game.Press(Keys.Up);
            m_game.Press(Keys.Up);
            m_game.Press(Keys.Space);
            CinematicReplayState credits = reach<CinematicReplayState>();
            Assert.Equal("CREDITS", GameFixture.Field<string>(credits, "m_cinematicId"));

            // 300 frames must not end the credits, which must then return to the main menu within
            // 300 more.
            m_game.Frames(300);
            Assert.Same(credits, m_game.State);
            reach<MenuMainState>(300);
        }

        [Fact]
        public void BackOnTheMainMenuFadesOutThenExits()
        {
            // _shouldExit is a private field of the XNA Game, read by reflection. F2 must start a
            // fade at once, and the exit request is set only later, within 40 frames.
            FieldInfo exitRequested = typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                start(new MenuMainState(false, false));
                m_game.Press(Keys.F2);
                Assert.True(FlxG.fade.exists);
                Assert.False((bool)exitRequested.GetValue(m_game.Game));
                Assert.True(m_game.RunUntil(() => (bool)exitRequested.GetValue(m_game.Game), 40));
            }
            finally
            {
                // The fixture never runs the game's own loop, the only reader of the request.
                exitRequested.SetValue(m_game.Game, false);
            }
        }
    }
}
