/*
 * Tweener with no tweenable that plays a loaded sound once and then queues itself for removal from
 * its manager. Whichever of SetValue and SetTweenableToBegin is called first plays the sound;
 * later calls do nothing because of the flag. A duration of 1 and an ease type are passed to the
 * base, but the sound does not depend on progress.
 */
using System;
using Microsoft.Xna.Framework;

using org.flixel;

namespace BELLERO.Tween
{
    internal class SoundTriggerTweener : Tweener
    {

        FlxSound m_sound;
        /// <summary>
        /// Guards against playing twice, since SetValue may be called again before the removal
        /// takes effect.
        /// </summary>
        bool m_bTriggered = false;

        public SoundTriggerTweener(TweenManager _manager, string _soundId, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, null, 1f, EaseType.EASE_INOUTSIN, _delay, _callbackFunctionOrNill)
        {
            m_sound = new FlxSound();
            m_sound.loadEmbedded(_soundId, false, true, true);
        }

        public override void SetValue(float p)
        {
            _playSoundOnce();
        }

        public override void SetTweenableToBegin()
        {
            _playSoundOnce();
        }

        protected void _playSoundOnce()
        {
            // Remove on the manager only queues the tweener; it leaves the active list after the
            // manager's update loop ends, so calling it from inside an update does not disturb
            // that loop.
            if (!m_bTriggered)
            {
                m_sound.play();
                m_bTriggered = true;

                //Suicide
                m_manager.Remove(this);
            }
        }

        /// <summary>
        /// Empty because there is no value to reverse or read back.
        /// </summary>
        protected override void SwitchBeginEndValues()
        {
        }

        protected override void SetTweenerToTweenableCurrentTween()
        {
        }

    }

}
