/*
 * Checks the shared TextDataBase and MusicManager singletons, restoring English text and the
 * default volume in finally blocks so later tests in the collection start from known values.
 */
using BELLERO.Managers;
using BELLERO.Managers.BTM;
using Microsoft.Xna.Framework.Audio;
using org.flixel;
using Xunit;

namespace BELLERO.Tests
{
    [Collection("Game")]
    public class TextAndMusicTests
    {
        /// <summary>
        /// Takes the collection's shared fixture without keeping it.
        /// </summary>
        public TextAndMusicTests(GameFixture _game)
        {
        }

        [Fact]
        public void TextsFollowTheLanguageSwitch()
        {
            {
                TextDataBase texts = TextDataBase.Instance;
                try
                {
                    texts.LangageId("en", false);
                    texts.load();
                    Assert.Equal("Settings", texts.getText("TXT_SETTINGS"));

                    // Switching with true makes the next lookup French without another load call,
                    // unlike the first switch, which is followed by load.
                    texts.LangageId("fr", true);
                    Assert.Equal("fr", texts.LangageId());
                    Assert.Equal("Réglages", texts.getText("TXT_SETTINGS"));
                }
                finally
                {
                    texts.LangageId("en", true);
                }
            }
        }

        [Fact]
        public void UnknownTextIdComesBackAsItself()
        {
            // An id with no entry is returned unchanged instead of throwing or yielding empty
            // text.
            Assert.Equal("TXT_NOT_IN_THE_DOCUMENT", TextDataBase.Instance.getText("TXT_NOT_IN_THE_DOCUMENT"));
        }

        [Fact]
        public void GeneralVolumeStaysInItsRangeAndScalesEverySound()
        {
            MusicManager music = MusicManager.Instance;
            try
            {
                music.setVolumeAutoClamped(1.5f);
                Assert.Equal(music.GeneralVolumeMax, music.GeneralVolume);

                music.setVolumeAutoClamped(-0.5f);
                Assert.Equal(music.GeneralVolumeMin, music.GeneralVolume);

                music.setVolumeAutoClamped(0.5f);
                Assert.Equal(0.5f, music.GeneralVolume);
                // Setting the general volume also sets MonoGame's SoundEffect.MasterVolume to the
                // same value.
                Assert.Equal(0.5f, SoundEffect.MasterVolume);

                // Steps are relative: 0.5 less 0.25 gives 0.25, and 0.25 plus 2.0 is 2.25, which
                // is clamped to the maximum.
                music.increaseGeneralVolumeAutoClamped(-0.25f);
                Assert.Equal(0.25f, music.GeneralVolume);

                music.increaseGeneralVolumeAutoClamped(2.0f);
                Assert.Equal(music.GeneralVolumeMax, music.GeneralVolume);
                Assert.Equal(music.GeneralVolumeMax, SoundEffect.MasterVolume);
            }
            finally
            {
                music.defaultVolume();
            }
        }
    }
}
