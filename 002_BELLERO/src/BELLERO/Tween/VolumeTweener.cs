/*
 * Tweens a tweenable's volume linearly between a start and an end value. SetValue maps a progress
 * value to a volume. The start can be swapped with the end, or re-read from the tweenable's
 * current volume.
 */
using System;
using Microsoft.Xna.Framework;
using BELLERO.Managers;
using org.flixel;

namespace BELLERO.Tween
{
	class VolumeTweener : Tweener
	{
		protected float m_start;
		protected float m_end;
		
		public VolumeTweener(TweenManager _manager, Tweenable tweenable, float start, float end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
			: base(_manager, tweenable, time, easeType,_delay,_callbackFunctionOrNill)
		{
			m_start = start;
			m_end = end;
		}
		public override void SetValue(float p)
		{
            // Linear blend where p 0 gives m_start and p 1 gives m_end; for example, start 0.2,
            // end 1 and p 0.5 give 0.8×0.2 + 0.5 = 0.6.
            m_tweenable.TweenVolume(((1 - p) * m_start) + (p * m_end));
		}
		public override void SetTweenableToBegin()
		{
            m_tweenable.TweenVolume(m_start);
			
		}

		protected override void SwitchBeginEndValues()
		{
			float t=m_start;
			m_start=m_end;
			m_end=t;
		}

		protected override void SetTweenerToTweenableCurrentTween()
		{
			m_start = m_tweenable.GetTweenVolume();
		}
	}
}
