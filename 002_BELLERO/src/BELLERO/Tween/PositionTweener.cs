/*
 * Tweener that moves a tweenable's center, through TweenPosition, along a straight line between a
 * start and an end point, with progress p supplied by the base Tweener.
 */
using System;
using Microsoft.Xna.Framework;

namespace BELLERO.Tween
{	
	//--------------------------------------
	//  POSITION TWEENER
	//--------------------------------------
	
	/// <summary>
	/// The most simple tweener, supports position tweens.
	/// </summary>
	internal class PositionTweener : Tweener
	{
		#region <-> Public methods

		/// <summary>
		/// The most simple tweener, supports position tweens.
		/// </summary>
		public PositionTweener(TweenManager _manager, Tweenable tweenable, Vector2 start, Vector2 end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
            : base(_manager, tweenable, time, easeType, _delay, _callbackFunctionOrNill)
		{
			m_start = start;
			m_end = end;
		}
		
		protected void Init(TweenManager _manager, Tweenable tweenable, Vector2 start, Vector2 end, float time, EaseType easeType)
		{}
		
		public override void SetValue(float p)
		{
            // Each axis is interpolated on its own: from (0,100) to (200,0) at p = 0.25 the point
            // is (50,75).
            m_tweenable.TweenPosition((1 - p) * m_start.X + p * m_end.X, (1 - p) * m_start.Y + p * m_end.Y);   
		}

        public override void SetTweenableToBegin()
        {
            // Places the tweenable at the start at once; TweenManager.FromToPosition calls this
            // right after construction so the item jumps to the start before any update.
            m_tweenable.TweenPosition(m_start.X, m_start.Y);
        }
		
		protected override void SwitchBeginEndValues()
		{
			// Exchanges start and end in place, so the next pass runs back toward the old start.
			Vector2 tmp = m_start;
            m_start = m_end;
            m_end = tmp;
		}	
	
		protected override void SetTweenerToTweenableCurrentTween()
		{
			// Only the start is replaced by the current center; the end point is kept.
			m_start = m_tweenable.GetTweenPosition();
		}


		#endregion
		#region <-> Private variables
		
		protected Vector2 m_start;

        protected Vector2 m_end;

		#endregion
	}
}
