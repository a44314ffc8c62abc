/*
 * Drives the shared running game from the splash screen to the main menu, and checks the
 * launcher's language fallback apart from frame updates. The first test advances frames until the
 * launcher shows its press-start text, presses F1, and expects the main menu and one save file.
 * The second builds a content folder whose launcher.xml has no lang attribute, points FlxG.Content
 * at it, and restores the game's content manager afterwards.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using BELLERO.BTM;
using BELLERO.Managers.BTM;
using BELLERO.States.BTM;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>
    /// Tests in the "Game" collection run one at a time and share one GameFixture instance.
    /// </summary>
    [Collection("Game")]
    public class StartUpTests
    {
        readonly GameFixture m_game;

        public StartUpTests(GameFixture _game)
        {
            m_game = _game;
        }

        /// <summary>
        /// Exposes LauncherState's _load so the test can load the launcher without running frames.
        /// </summary>
        class LauncherProbe : LauncherState
        {
            public void load()
            {
                _load();
            }
        }

        [Fact]
        public void SplashLeadsToTheLauncherWhoseStartPressOpensTheMainMenuWithASave()
        {
            FlxG.state = new SplashScreenState();
            Assert.True(m_game.RunUntil(() => m_game.State is LauncherState));
            LauncherState launcher = (LauncherState)m_game.State;
            FlxText pressStart = GameFixture.Field<FlxText>(launcher, "m_pressAny");
            Assert.True(m_game.RunUntil(() => pressStart.visible));
            Assert.Equal(TextDataBase.Instance.getText("TXT_PRESS_START"), pressStart.text);

            // Thirty idle frames must leave the launcher in place, so only the key press moves on.
            m_game.Frames(30);
            Assert.Same(launcher, m_game.State);
            m_game.Press(Keys.F1);
            Assert.True(m_game.RunUntil(() => m_game.State is MenuMainState));

            // Single fails when no save or more than one save exists, so exactly one BTMsave.sav
            // must sit in a Slot01 folder.
            string save = Directory.GetFiles(m_game.SaveRoot, "BTMsave.sav", SearchOption.AllDirectories).Single();
            Assert.Equal("Slot01", Path.GetFileName(Path.GetDirectoryName(save)));
            Assert.StartsWith("<Save", File.ReadAllText(save).TrimStart('\uFEFF'));
        }

        [Fact]
        public void LauncherWithoutLangFallsBackToEnglish()
        {
            string source = Path.Combine(Path.GetTempPath(), "bellero-launcher-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "bellero", "editor"));
            File.WriteAllText(Path.Combine(source, "bellero", "editor", "launcher.xml"), "<Launcher/>");
            ContentStep.Program.Main(new[] { source, source + "-out" });
            Directory.CreateDirectory(Path.Combine(source + "-out", "bellero", "metainfos"));
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Content", "bellero", "metainfos", "Texts.xnb"), Path.Combine(source + "-out", "bellero", "metainfos", "Texts.xnb"));
            // French is set first, so reading en afterwards shows the fallback rather than a
            // leftover value.
            TextDataBase.Instance.LangageId("fr", true);

            ContentManager gameContent = FlxG.Content;
            FlxG.Content = new ContentManager(gameContent.ServiceProvider, source + "-out");
            try
            {
                new LauncherProbe().load();
                Assert.Equal("en", TextDataBase.Instance.LangageId());
            }
            finally
            {
                FlxG.Content = gameContent;
            }
        }
    }
}
