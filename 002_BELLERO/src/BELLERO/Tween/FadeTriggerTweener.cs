#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.flixel;
using BELLERO.Util;
using BELLERO.Managers.BTM;

#endregion

namespace BELLERO.Tween
{
	/// <summary>
	/// Tweener that alter the tweenable a bit to give a fade trigger effect
	/// to the tweenable, used with a given color
	/// </summary>
	class FadeTriggerTweener: Tweener
	{
		#region Members
		protected float m_start ;
		protected float m_end ;
		private Color m_color;
		private bool m_bFadeIn;
		#endregion

		#region contructor
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="_manager">Manager.</param>
		/// <param name="_tweenable">Tweenable.</param>
		/// <param name="time">Time.</param>
		/// <param name="_color">_color.</param>
		/// <param name="_fadeIn">If set to <c>true</c> fade in, otherwise fade out.</param>
		/// <param name="_delay">Delay.</param>
		public FadeTriggerTweener(TweenManager _manager, Tweenable _tweenable, float time, Color _color, bool _fadeIn, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
			: base(_manager, _tweenable, time, EaseType.EASE_INOUTSIN, _delay, _callbackFunctionOrNill)
		{
			// Fade in goes from transparent to opaque, fade out the reverse; only alpha is
			// tweened, the color is fixed.
			m_start = _fadeIn? 0.0f : 1.0f;
			m_end = _fadeIn? 1.0f : 0.0f;
			m_color = _color ;
			m_bFadeIn = _fadeIn ;
		}
		#endregion

		#region setValue
		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="p">P.</param>
		public override void SetValue(float p)
		{
			// Linear blend between the ends: with start 0 and end 1, p = 0.25 gives alpha 0.25;
			// the easing is applied to p before it gets here.
			m_tweenable.TweenAlpha((1.0f - p) * m_start + p * m_end);
		}
		#endregion

		#region setTweenable
		/// <summary>
		/// Sets the tweenable to an appropriate starting value when 
		/// begining to tween
		/// </summary>
		public override void SetTweenableToBegin()
		{
			// Color bytes are turned into the 0 to 1 range, so 255 becomes 1.0.
			m_tweenable.TweenColor(m_color.R / 255.0f, m_color.G / 255.0f, m_color.B / 255.0f);
			m_tweenable.TweenAlpha(m_start) ;
		}
		#endregion

		#region switchBeginEndValues
		/// <summary>
		/// Switch bedin and end in the tween
		/// </summary>
		protected override void SwitchBeginEndValues()
		{
			// Swapping the ends reverses the fade direction; m_bFadeIn is not updated here.
			float tmp = m_start ;
			m_start = m_end ;
			m_end = tmp;
		}
		#endregion

		#region SetTweenerToTweenable
		/// <summary>
		/// Sets the tweener to tweenable current tween.
		/// </summary>
		protected override void SetTweenerToTweenableCurrentTween ()
		{
		}
		#endregion
	}
}
