/*
 * Static wrapper over XACT audio and SoundEffect loading. Initialize must run first, because every
 * other method uses the engine, banks, category or emitter it creates. Update pumps the audio
 * engine each frame. Cues are played directly or positioned in 2D space, and loose sound effects
 * are loaded once and cached by asset name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace org.flixel
{
    static public class FlxSoundManager
    {
        static AudioEngine audioEngine;
        static WaveBank    waveBank;
        static SoundBank soundBank;

        /// <summary>
        /// Tracks the Mute toggle; SetGeneralVolume does not change it.
        /// </summary>
        static bool muted;

        static AudioCategory defaultCategory;

        static AudioListener audioListener;
        static AudioEmitter audioEmitter;

        static uint                        counter = 0;
        static List<SoundEffect> _sounds   = new List<SoundEffect>();


        #region Utilities methods and properties

        public static void Initialize(string _pathContent)
        {
            // The three XACT files are expected side by side in the given folder; the path is
            // joined by plain concatenation, so it needs a trailing separator.
            audioEngine = new AudioEngine(_pathContent + "GameAudioProject.xgs");
            waveBank    = new WaveBank(audioEngine, _pathContent + "Wave Bank.xwb");
            soundBank   = new SoundBank(audioEngine, _pathContent + "Sound Bank.xsb");

            muted = false;

            audioListener = new AudioListener();
            audioEmitter  = new AudioEmitter();

            defaultCategory = audioEngine.GetCategory("Default");
        }

        public static void Update()
        {
            audioEngine.Update();
        }

        public static void SetGeneralVolume(float _volume)
        {
            defaultCategory.SetVolume(_volume);
        }
        #endregion

        #region Functions
        public static void Mute()
        {
            muted = !muted;

            // Unmuting sets the volume to 1.0, not to any level set earlier with SetGeneralVolume.
            defaultCategory.SetVolume(muted == true ? 0.0f : 1.0f);
        }

        public static void playCueSound(String EmbeddedSound)
        {
            soundBank.PlayCue(EmbeddedSound);
        }

        public static void playCueSound3D(String EmbeddedSound, float _sndx, float _sndy, float _micx, float _micy)
        {
            // Divides positions by the screen size and negates y, because screen y grows downward;
            // e.g. (640, 360) on 1280x720 becomes (0.5, -0.5, 0).
            audioEmitter.Position = new Vector3(_sndx /  FlxG.width, _sndy / (-1 * FlxG.height), 0.0f);
            audioListener.Position = new Vector3(_micx / FlxG.width, _micy / (-1 * FlxG.height), 0.0f);

            soundBank.PlayCue(EmbeddedSound, audioListener, audioEmitter);
        }

        public static Cue getCueSound(String EmbeddedSound)
        {
            counter++;

            return soundBank.GetCue(EmbeddedSound);
        }

        public static SoundEffectInstance getSound(String EmbeddedSound)
        {
            for (int i = 0; i < _sounds.Count; ++i)
            {
                // Linear search through the cached effects, matched by the asset name set when
                // each was loaded.
                if (_sounds[i].Name.CompareTo(EmbeddedSound) == 0)
                {
                    return _sounds[i].CreateInstance();
                }
            }

            _sounds.Add(FlxG.Content.Load<SoundEffect>(EmbeddedSound));
            // Sets the Name to the requested asset path so later calls for the same asset find
            // this entry and skip reloading.
            _sounds[_sounds.Count - 1].Name = EmbeddedSound;
            return _sounds[_sounds.Count - 1].CreateInstance();
        }
        #endregion
    }
}
