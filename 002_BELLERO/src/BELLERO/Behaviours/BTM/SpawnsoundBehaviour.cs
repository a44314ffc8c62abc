/*
 * Starts a level's music from actor parameters and fades an additional music layer in and out as
 * the player's mode changes. In playable mode, init counts this actor as a sound spawner, reads
 * the fade times, starts the base and additional tracks through the music manager and caches the
 * main player's behaviour. update then checks the player's mode each frame. In the editor the
 * actor is only made visible and does nothing else.
 */
using org.flixel;
using BELLERO.UI;
using BELLERO.Util;
namespace BELLERO.Behaviours.BTM
{
    internal class SpawnsoundBehaviour : Behaviour
    {
        private string m_baseTrackSoundIdOrNil;
        private string m_addTrackSoundIdOrNil;
        /// <summary>
        /// Defaults of one second, replaced in init by the FadeInTime and FadeOutTime parameters in
        /// playable mode; both are handed to the music manager as fade durations.
        /// </summary>
        private float m_fadeInTime = 1f;
        private float m_fadeOutTime = 1f;
        private bool m_bNoFadeFirstTime = false;
        /// <summary>
        /// Set only in playable mode, and update reads it only in that mode, so init must run
        /// before update.
        /// </summary>
        private PlayerBehaviour m_playerBehaviour = null;

        public SpawnsoundBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {
        }

        protected override void initOwnerFlixelProperties()
        {
           
        }

        public override void init()
        {
            // Hidden during play, so the spawner marker only shows in the track editor.
            m_owner.visible = !m_owner.Level.PlayableMode; //if not track editor
            if (m_owner.Level.PlayableMode)
            { 
                m_owner.Level.incrementSoundSpawnerCount();

                m_fadeInTime = getFloatParameter("FadeInTime");
                m_fadeOutTime = getFloatParameter("FadeOutTime");
                m_bNoFadeFirstTime = getIntParameter("NoFadeFirstPlay") > 0;

                Managers.MusicManager.Instance.playTracks(
                    getStringParameter("BaseOrNil"),
                    getStringParameter("AddOrNil"),
                    m_fadeInTime,
                    false);

                // update calls into this result every frame in playable mode, so the main player
                // needs a PlayerBehaviour registered under the id "player".
                m_playerBehaviour = m_owner.Level.MainPlayer.getBehaviour("player") as PlayerBehaviour;
            }
        }


        protected void _unstopableSound(FlxSound _snd, bool _bUnstopable)
        {
            if (_snd != null)
            {
                _snd.Unstopable = _bUnstopable;
            }
        }

        protected void _playSound(FlxSound _snd)
        {
            if (_snd != null)
            {
                _snd.play();
            }
        }

        protected void _setSoundVolume(FlxSound _snd, float _volume)
        {
            if (_snd != null)
            {
                _snd.volume = _volume;
            }
        }

        /// <summary>
        /// A fade-in starts only if the sound is not already fading in, and a fade-out only if it
        /// is not already fading out; volume is set to 1 just before either one starts.
        /// </summary>
        protected void _fade(bool _fadeIn, FlxSound _snd)
        {
            if (_snd != null)
            {
                if (_fadeIn && !_snd.IsFadingIn)
                {
                    _snd.volume = 1.0f;
                    _snd.fadeIn(m_fadeInTime);
                }
                else if (!_snd.IsFadingOut)
                {
                    _snd.volume = 1.0f;
                    _snd.fadeOut(m_fadeOutTime);
                }

            }
        }

        /// <summary>
        /// Returns null for an empty id, which the helpers above accept because each of them skips
        /// a null sound.
        /// </summary>
        protected FlxSound _initSound(string _id, float _volume)
        {
            FlxSound snd = null;
            if (_id.Length > 0)
            {
                snd = FlxG.play(_id, _volume, true, true);
            }
            return snd;
        }


        public override void deinit()
        {
        }

        /// <summary>
        /// Works from the mode change that isModeNew reports: Bloc fades the additional track out,
        /// while Camera or Move fade it back in only when the previous mode was Bloc. Example: Move
        /// to Bloc fades out, then Bloc to Camera fades in, but Move to Camera leaves the track as
        /// it is.
        /// </summary>
        public override void update()
        {
            if (m_owner.Level.PlayableMode)
            {
                if (m_playerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc))
                {
                    Managers.MusicManager.Instance.fade(Managers.MusicManager.eTrack.TrackAdditionnal, Managers.MusicManager.eFade.FadeOut, m_fadeOutTime);
                }
                else if(m_playerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Camera))
                {
                    if (m_playerBehaviour.PlayModeOld == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc)
                    {
                        Managers.MusicManager.Instance.fade(Managers.MusicManager.eTrack.TrackAdditionnal, Managers.MusicManager.eFade.FadeIn, m_fadeInTime);
                    }
                }
                else if (m_playerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Move))
                {
                    if (m_playerBehaviour.PlayModeOld == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc)
                    {
                        Managers.MusicManager.Instance.fade(Managers.MusicManager.eTrack.TrackAdditionnal, Managers.MusicManager.eFade.FadeIn, m_fadeInTime);
                    }
                }
            }
        }

        public override void checkCollisions()
        {
            
        }


        //This event callback will be called when overlaps even occur.
        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {
        }
    }
}
