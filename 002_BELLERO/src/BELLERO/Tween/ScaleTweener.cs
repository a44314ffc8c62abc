/*
 * Blends a Tweenable's X and Y scale linearly between two vectors, using the eased progress from
 * the base Tweener. At the end of the delay, the start scale is reloaded from the tweenable's
 * current scale. Ping-pong swaps the start and end scales.
 */
using Microsoft.Xna.Framework;
using System;

namespace BELLERO.Tween
{
    class ScaleTweener : Tweener
    {
        #region Properties

        protected Vector2 m_start;
        protected Vector2 m_end;

        #endregion // Properties

        /** Constructor */
        public ScaleTweener(TweenManager _manager, Tweenable tweenable, Vector2 start, Vector2 end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, tweenable, time, easeType, _delay, _callbackFunctionOrNill)
        {
            m_start = start;
            m_end = end;
        }

        public override void SetValue(float p)
        {
            // For example, p = 0.5 from (1,1) to (2,3) gives (1.5,2).
            m_tweenable.TweenScale((1 - p) * m_start.X + p * m_end.X, (1 - p) * m_start.Y + p * m_end.Y);
        }

        public override void SetTweenableToBegin()
        {
            m_tweenable.TweenScale(m_start.X, m_start.Y);
        }

        protected override void SwitchBeginEndValues()
        {
            Vector2 tmp = m_start;
            m_start = m_end;
            m_end = tmp;
        }

        protected override void SetTweenerToTweenableCurrentTween()
        {
            // The end scale is left as set in the constructor.
            m_start = m_tweenable.GetTweenScale();
        }

    }
}
