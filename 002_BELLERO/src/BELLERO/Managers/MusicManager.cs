using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using org.flixel;

namespace BELLERO.Managers
{
    /// <summary>
    /// The music: a base track and an additional layer over it, each looped and named by its
    /// sound content name, switched with fades. Also holds the general volume, which scales every
    /// sound of the game.
    /// </summary>
    public class MusicManager
    {
        public enum eTrack
        {
            TrackBase,
            TrackAdditionnal,
        };

        public enum eFade
        {
            FadeIn,
            FadeOut,
        };

        private const float DefaultVolume = 1.0f;

        private static MusicManager m_instance = new MusicManager();
        public static MusicManager Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Indexed by eTrack.
        /// </summary>
        private string[] m_trackIds = new string[2];
        private FlxSound[] m_tracks = new FlxSound[2];

        private float m_generalVolume = DefaultVolume;
        public float GeneralVolume
        {
            get { return m_generalVolume; }
        }
        public float GeneralVolumeMin
        {
            get { return 0.0f; }
        }
        public float GeneralVolumeMax
        {
            get { return 1.0f; }
        }

        public void defaultVolume()
        {
            setVolumeAutoClamped(DefaultVolume);
        }

        public void setVolumeAutoClamped(float _volume)
        {
            m_generalVolume = MathHelper.Clamp(_volume, GeneralVolumeMin, GeneralVolumeMax);
            SoundEffect.MasterVolume = m_generalVolume;
        }

        public void increaseGeneralVolumeAutoClamped(float _delta)
        {
            setVolumeAutoClamped(m_generalVolume + _delta);
        }

        /// <summary>
        /// Null silences a track. A track asked for while it already plays goes on untouched,
        /// unless _bForce restarts it. A track that changes fades out, and its successor fades in,
        /// over _fadeTime seconds (0: at once).
        /// </summary>
        public void playTracks(string _baseTrackOrNil, string _additionalTrackOrNil = null, float _fadeTime = 1.0f, bool _bForce = false)
        {
            _playTrack(eTrack.TrackBase, _baseTrackOrNil, _fadeTime, _bForce);
            _playTrack(eTrack.TrackAdditionnal, _additionalTrackOrNil, _fadeTime, _bForce);
        }

        /// <summary>
        /// Fades a track without changing which one it is; nothing happens on a silent track.
        /// </summary>
        public void fade(eTrack _track, eFade _fade, float _time)
        {
            FlxSound sound = m_tracks[(int)_track];
            if (sound != null)
            {
                if (_fade == eFade.FadeIn)
                {
                    sound.fadeIn(_time);
                }
                else
                {
                    sound.fadeOut(_time);
                }
            }
        }

        private void _playTrack(eTrack _track, string _idOrNil, float _fadeTime, bool _bForce)
        {
            int t = (int)_track;
            if (!_bForce && _idOrNil == m_trackIds[t] && (_idOrNil == null || m_tracks[t].playing))
            {
                return;
            }

            if (m_tracks[t] != null)
            {
                if (_fadeTime > 0.0f)
                {
                    m_tracks[t].fadeOut(_fadeTime);
                }
                else
                {
                    m_tracks[t].stop();
                }
            }

            m_trackIds[t] = _idOrNil;
            m_tracks[t] = null;
            if (_idOrNil != null)
            {
                FlxSound sound = new FlxSound();
                sound.loadEmbedded(_idOrNil, true);
                if (_fadeTime > 0.0f)
                {
                    sound.fadeIn(_fadeTime);
                }
                else
                {
                    sound.play();
                }
                m_tracks[t] = sound;
            }
        }
    }
}
