using System;

namespace BELLERO.Tween
{
    /// <summary>
    /// Tweens the alpha of a tweenable between two values.
    /// </summary>
    class AlphaTweener : Tweener
    {
        protected float m_start;
        protected float m_end;

        public AlphaTweener(TweenManager _manager, Tweenable _tweenable, float start, float end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, _tweenable, time, easeType, _delay, _callbackFunctionOrNill)
        {
            m_start = start;
            m_end = end;
        }

        public override void SetValue(float p)
        {
            m_tweenable.TweenAlpha((1 - p) * m_start + p * m_end);
        }

        public override void SetTweenableToBegin()
        {
            m_tweenable.TweenAlpha(m_start);
        }

        protected override void SwitchBeginEndValues()
        {
            float tmp = m_start;
            m_start = m_end;
            m_end = tmp;
        }

        /// <summary>
        /// Runs when the delay expires, so the tween starts from the current alpha.
        /// </summary>
        protected override void SetTweenerToTweenableCurrentTween()
        {
            m_start = m_tweenable.GetTweenAlpha();
        }
    }
}
