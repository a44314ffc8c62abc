using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace org.flixel
{
    /// <summary>
    /// One sound effect loaded by content name, with volume, looping, a distance-attenuated play
    /// and timed fades. FlxGame updates the fading sounds once a frame.
    /// </summary>
    public class FlxSound
    {
        /// <summary>
        /// Sounds with a fade running.
        /// </summary>
        private static List<FlxSound> m_fadingSounds = new List<FlxSound>();

        private string m_id;
        private SoundEffectInstance m_instance;
        private bool m_bAllowMultiplePlay;
        private float m_volume = 1f;
        /// <summary>
        /// Fade factor, from 0 to 1.
        /// </summary>
        private float m_fade = 1f;
        /// <summary>
        /// Distance factor of the last play, from 0 to 1.
        /// </summary>
        private float m_attenuation = 1f;
        private float m_fadeStart;
        private float m_fadeTime;
        private float m_fadeTimer;
        private bool m_bFadingIn;

        public float volume
        {
            get { return m_volume; }
            set
            {
                m_volume = value;
                _applyVolume();
            }
        }

        public bool playing
        {
            get { return m_instance != null && m_instance.State == SoundState.Playing; }
        }

        /// <summary>
        /// A sound started by FlxG.play keeps playing across a state switch when set.
        /// </summary>
        public bool Unstopable { get; set; }

        public bool IsFadingIn
        {
            get { return m_fadeTimer > 0 && m_bFadingIn; }
        }

        public bool IsFadingOut
        {
            get { return m_fadeTimer > 0 && !m_bFadingIn; }
        }

        public FlxSound loadEmbedded(string EmbeddedSound)
        {
            return loadEmbedded(EmbeddedSound, false, false, false);
        }

        public FlxSound loadEmbedded(string EmbeddedSound, bool Looped)
        {
            return loadEmbedded(EmbeddedSound, Looped, false, false);
        }

        /// <summary>
        /// Cue is accepted for the callers' sake: every sound is a plain SoundEffect here.
        /// AllowMultiplePlay lets play overlap a copy while the sound is still playing.
        /// </summary>
        public FlxSound loadEmbedded(string EmbeddedSound, bool Looped, bool Cue, bool AllowMultiplePlay)
        {
            destroy();
            m_id = EmbeddedSound;
            m_instance = FlxSoundManager.getSound(EmbeddedSound);
            m_instance.IsLooped = Looped;
            m_bAllowMultiplePlay = AllowMultiplePlay;
            return this;
        }

        /// <summary>
        /// Starts the sound; while it plays, only a sound that allows multiple play starts an
        /// overlapping copy.
        /// </summary>
        public void play()
        {
            m_attenuation = 1f;
            _play();
        }

        /// <summary>
        /// Plays the sound as heard at the listener: the volume falls linearly with the distance,
        /// one screen width (or height) away being silent.
        /// </summary>
        public void play(float SoundX, float SoundY, float ListenerX, float ListenerY)
        {
            Vector2 distance = new Vector2((SoundX - ListenerX) / FlxG.width, (SoundY - ListenerY) / FlxG.height);
            m_attenuation = MathHelper.Clamp(1f - distance.Length(), 0f, 1f);
            _play();
        }

        protected void _play()
        {
            _applyVolume();
            if (!playing)
            {
                m_instance.Play();
            }
            else if (m_bAllowMultiplePlay)
            {
                FlxG.Content.Load<SoundEffect>(m_id).Play(_finalVolume(), 0f, 0f);
            }
        }

        public void stop()
        {
            if (m_instance != null)
            {
                m_instance.Stop();
            }
            m_fadeTimer = 0;
            m_fade = 1f;
            m_fadingSounds.Remove(this);
        }

        public void destroy()
        {
            stop();
            if (m_instance != null)
            {
                m_instance.Dispose();
                m_instance = null;
            }
        }

        /// <summary>
        /// Raises the sound to its volume over Seconds, from silence if it was not playing.
        /// </summary>
        public void fadeIn(float Seconds)
        {
            _startFade(Seconds, true);
            if (!playing)
            {
                play();
            }
        }

        /// <summary>
        /// Lowers the sound from its current level to silence over Seconds, then stops it.
        /// </summary>
        public void fadeOut(float Seconds)
        {
            _startFade(Seconds, false);
        }

        protected void _startFade(float _seconds, bool _bFadeIn)
        {
            m_bFadingIn = _bFadeIn;
            m_fadeTime = _seconds;
            m_fadeTimer = _seconds;
            if (!m_fadingSounds.Contains(this))
            {
                m_fadingSounds.Add(this);
            }
            if (_bFadeIn && !playing)
            {
                m_fade = 0f;
            }
            m_fadeStart = m_fade;
            _applyVolume();
        }

        protected void _updateFade()
        {
            m_fadeTimer -= FlxG.elapsed;
            float done = m_fadeTime > 0 ? MathHelper.Clamp(1f - m_fadeTimer / m_fadeTime, 0f, 1f) : 1f;
            m_fade = MathHelper.Lerp(m_fadeStart, m_bFadingIn ? 1f : 0f, done);
            _applyVolume();
            if (m_fadeTimer <= 0)
            {
                m_fadeTimer = 0;
                m_fadingSounds.Remove(this);
                if (!m_bFadingIn)
                {
                    m_instance.Stop();
                    m_fade = 1f;
                }
            }
        }

        /// <summary>
        /// Advances every running fade by FlxG.elapsed; FlxGame calls it once a frame.
        /// </summary>
        internal static void updateSounds()
        {
            for (int i = m_fadingSounds.Count - 1; i >= 0; --i)
            {
                m_fadingSounds[i]._updateFade();
            }
        }

        protected float _finalVolume()
        {
            return MathHelper.Clamp(m_volume * m_fade * m_attenuation, 0f, 1f);
        }

        protected void _applyVolume()
        {
            if (m_instance != null)
            {
                m_instance.Volume = _finalVolume();
            }
        }
    }
}
