/*
 * Tweener that drives a tweenable's angle by linear interpolation between a start and an end
 * value, with progress p supplied by the base Tweener.
 */
using System;
using Microsoft.Xna.Framework;
namespace BELLERO.Tween
{	
    internal class AngleTweener : Tweener
	{
		public AngleTweener(TweenManager _manager, Tweenable tweenable, float start, float end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, tweenable, time, easeType, _delay, _callbackFunctionOrNill)
		{
			m_start = start;
			m_end = end;
		}
		
		public override void SetValue(float p)
		{
            // p = 0 gives start and p = 1 gives end; from 0 to 90 at p = 0.5 the angle is 45.
            m_tweenable.TweenAngle( (1 - p) * m_start + p * m_end);   
		}

        public override void SetTweenableToBegin()
        {
            m_tweenable.TweenAngle(m_start);
        }
		
		/// <summary>
		/// Exchanges start and end in place, so the next pass runs in the opposite direction.
		/// </summary>
		protected override void SwitchBeginEndValues()
		{
            float tmp = m_start;
            m_start = m_end;
            m_end = tmp;
		}	
	
		protected override void SetTweenerToTweenableCurrentTween()
		{
			// Only the start is replaced with the current angle; the end is kept.
			m_start = m_tweenable.GetTweenAngle();
		}
		protected float m_start;
		protected float m_end;
	}
}
