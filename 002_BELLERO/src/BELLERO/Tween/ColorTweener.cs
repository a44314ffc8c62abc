/*
 * Blends a Tweenable's color linearly between two RGB vectors with channels in 0..1. The base
 * Tweener eases the progress before SetValue receives it. When the delay runs out, the start color
 * is reloaded from the tweenable, so the tween carries on from wherever the item's color is at
 * that moment. Ping-pong swaps the start and end colors.
 */
using Microsoft.Xna.Framework;
using System;


namespace BELLERO.Tween
{
    class ColorTweener : Tweener
    {
        #region Properties

        // Tweening color from red(1,0,0) to blue(0,0,1) will do : M_start = new Vector3(1,0,0) ; M_end = new Vector3(0,0,1)
        protected Vector3 m_start;
        protected Vector3 m_end;

        #endregion // Properties

        /** Constructor */
        public ColorTweener(TweenManager _manager, Tweenable tweenable, Vector3 start, Vector3 end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, tweenable, time, easeType, _delay, _callbackFunctionOrNill)
        {
            m_start = start;
            m_end = end;
        }

        protected void Init(TweenManager _manager, Tweenable tweenable, Vector2 start, Vector2 end, float time, EaseType easeType)
        {

        }

        public override void SetValue(float p)
        {
            // For example, p = 0.25 from (1,0,0) to (0,0,1) gives (0.75,0,0.25).
            m_tweenable.TweenColor((1 - p) * m_start.X + p * m_end.X, (1 - p) * m_start.Y + p * m_end.Y, (1 - p) * m_start.Z + p * m_end.Z);
        }

        public override void SetTweenableToBegin()
        {
            m_tweenable.TweenColor(m_start.X, m_start.Y, m_start.Z);
        }

        protected override void SwitchBeginEndValues()
        {
            Vector3 tmp = m_start;
            m_start = m_end;
            m_end = tmp;
        }

        protected override void SetTweenerToTweenableCurrentTween()
        {
            // Only the start is replaced; the end color set in the constructor is kept.
            m_start = m_tweenable.GetTweenColor();
        }
    }
}
