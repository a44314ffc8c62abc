/*
 * A tweener with no tweenable target that serves as a delayed music trigger. The first time the
 * tween manager sets its begin value or a progress value, it asks MusicManager to play the given
 * tracks, using the tween's duration as the fade time. It then removes itself from the manager.
 */
using System;
using System.Collections.Generic;
using BELLERO.Managers;

namespace BELLERO.Tween
{
    class TracksTriggerTweener : Tweener
    {
        private string m_tracks1OrNil = null;
        private string m_tracks2OrNil = null;
        private bool m_bTriggered = false;

        public TracksTriggerTweener(TweenManager _manager, string _tracks1OrNil, string _tracks2OrNil, float _fadeTime, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, (Tweenable)null, _fadeTime,
            EaseType.EASE_INOUTSIN, _delay, _callbackFunctionOrNill)
        {
            m_tracks1OrNil = _tracks1OrNil;
            m_tracks2OrNil = _tracks2OrNil;
        }

        public override void SetValue(float p)
        {
            _startFlashOnce();
        }

        public override void SetTweenableToBegin()
        {
            _startFlashOnce();
        }

        protected void _startFlashOnce()
        {
            // SetTweenableToBegin and SetValue can both reach this, and SetValue runs repeatedly;
            // the flag makes sure the tracks are requested only once.
            if(!m_bTriggered)
            {
                // m_time, the tween duration given to the constructor as _fadeTime, is passed on
                // as the music fade time.
                MusicManager.Instance.playTracks(m_tracks1OrNil, m_tracks2OrNil, m_time, false);

                m_bTriggered = true;
                m_manager.Remove(this);
            }
        }

        /// <summary>
        /// Left empty because there is no tweenable whose values could be swapped or read back.
        /// </summary>
        protected override void SwitchBeginEndValues()
        {
        }

        protected override void SetTweenerToTweenableCurrentTween()
        {
        }
    }
}
