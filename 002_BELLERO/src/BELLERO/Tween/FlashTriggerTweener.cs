using System;
using Microsoft.Xna.Framework;
using org.flixel;

namespace BELLERO.Tween
{
    /// <summary>
    /// Has no tweenable. Its only effect is to start a screen flash of the given colour and
    /// duration once, when the tween first begins or first advances after its delay.
    /// </summary>
    class FlashTriggerTweener : Tweener
    {
        private Color m_color;
        private bool m_bTriggered = false;

        public FlashTriggerTweener(TweenManager _manager, float time, Color _color, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, (Tweenable)null, time, EaseType.EASE_INOUTSIN, _delay, _callbackFunctionOrNill)
        {
            m_color = _color;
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
            if (!m_bTriggered)
            {
                FlxG.flash.start(m_color, m_time);

                m_bTriggered = true;
                // Removes itself right away: the flash runs its duration on its own.
                m_manager.Remove(this);
            }
        }

        protected override void SwitchBeginEndValues()
        {
        }

        protected override void SetTweenerToTweenableCurrentTween()
        {
        }
    }
}
