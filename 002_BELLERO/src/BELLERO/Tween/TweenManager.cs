using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Game = org.flixel.FlxG;


namespace BELLERO.Tween
{	
	/// <summary>
	/// Owns the running tweeners. Removal is deferred: Remove only marks a tweener, and it leaves
	/// the active list at the next collect.
	/// </summary>
	public class TweenManager
	{
		public TweenManager()
		{
		}
        #region <-> Public methods

        /// <summary>
        /// Animates all active tweens.
        /// Called every frame by Game.
        /// </summary>
        public void update()
        {
            // While this is set, RemoveTweenable calls made from inside the loop skip collecting,
            // so the list is not shrunk while it is being indexed.
            m_bUpdating = true;
            m_time += Game.elapsed;

            // Count is re-read on each pass, so tweeners added during the loop are also updated in
            // this same frame.
            for (int i = 0; i < m_activeTweeners.Count; i++)
			{
                m_activeTweeners[i].Update();
            }
			// Marked removals are applied only after every tweener has run, so indices stay valid
			// during the loop.
			_garbageCollect();
            m_bUpdating = false;
        }

        protected void _garbageCollect()
        {
            for (int i = 0; i < m_toRemoveTweeners.Count; i++)
            {
                // List.Remove drops only the first match. A tweener marked twice is simply not
                // found the second time.
                m_activeTweeners.Remove(m_toRemoveTweeners[i]);
            }
            m_toRemoveTweeners.Clear();
        }

        /// <summary>
		/// Tweens the Tweenable object to the position specified by (x,y).
		/// </summary>
        /// <param name="_tweenable"></param>
		/// <param name="end">Store position if Tweenable object</param>
		/// <param name="time">Total tweening time</param>
        /// <param name="_delay">Delay in seconds before effect starts</param>
        public void ToPosition(Tweenable _tweenable, Vector2 end, float time, EaseType easeType = EaseType.EASE_INOUTSIN, float _delay = 0, EventHandler<EventArgs> _callbackFunctionOrNill = null)
		{
            // The start is the item's position at the moment of this call.
            PositionTweener tweener = new PositionTweener(this, _tweenable, _tweenable.GetTweenPosition(), end, time, easeType, _delay, _callbackFunctionOrNill); 
            m_activeTweeners.Add(tweener);
        }


        /// <summary>
		/// Tweens the Tweenable object from given position to the position specified by (x,y).
		/// </summary>
        /// <param name="_tweenable"></param>
		/// <param name="start">Start position of the ball (usually off-stage)</param>
		/// <param name="end">Store position if Tweenable object</param>
		/// <param name="time">Total tweening time</param>
        /// <param name="_delay">Delay in seconds before effect starts</param>
		public void FromToPosition(Tweenable _tweenable, Vector2 start, Vector2 end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
		{
            PositionTweener tweener = new PositionTweener(this, _tweenable, start, end, time, easeType, _delay, _callbackFunctionOrNill); 
            // The item jumps to the start immediately, before any delay has passed.
            tweener.SetTweenableToBegin();
            m_activeTweeners.Add(tweener);
		}

        /// <summary>
        /// Updates the scale variables, time, and Values.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <param name="end"></param>
        /// <param name="time"></param>
        /// <param name="_delay">Delay in seconds before effect starts</param>
        public void ToScale(Tweenable _tweenable, Vector2 end, float time, EaseType easeType = EaseType.EASE_INOUTSIN, float _delay = 0, EventHandler<EventArgs> _callbackFunctionOrNill = null)
        {
            ScaleTweener tweener = new ScaleTweener(this, _tweenable, _tweenable.GetTweenScale(), end, time, easeType, _delay, _callbackFunctionOrNill); 
            m_activeTweeners.Add(tweener);
        }

        public void ToScale(Tweenable _tweenable, Vector2 end, float time, EaseType easeType, float _delay, LoopType _loop)
        {
            // Looped variants take no completion callback.
            ScaleTweener tweener = new ScaleTweener(this, _tweenable, _tweenable.GetTweenScale(), end, time, easeType, _delay, null);

            // Any other LoopType leaves the tween as a one-shot.
            if (_loop == LoopType.PingPong)
            {
                tweener.Pingpong = true;
            }
            else if (_loop == LoopType.Loop)
            {
                tweener.Loop = true;
            }
            m_activeTweeners.Add(tweener);
        }

        /// <summary>
        /// Updates the volume variables, time, and Values.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <param name="end"></param>
        /// <param name="time"></param>
        /// <param name="_delay"></param>
        /// <param name="_callbackFunctionOrNill">(object sender, EventArgs e)</param>
        public void ToVolume(Tweenable _tweenable, float end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
        {
            VolumeTweener tweener = new VolumeTweener(this, _tweenable, _tweenable.GetTweenVolume(), end, time, easeType, _delay, _callbackFunctionOrNill); 
            m_activeTweeners.Add(tweener);
        }

        public void ToVolume(Tweenable _tweenable, float end, float time, EaseType easeType, float _delay, LoopType _loop)
        {
            VolumeTweener tweener = new VolumeTweener(this, _tweenable, _tweenable.GetTweenVolume(), end, time, easeType, _delay, null);

            if (_loop == LoopType.PingPong)
            {
                tweener.Pingpong = true;

            }
            else if (_loop == LoopType.Loop)
            {
                tweener.Loop = true;
            }
            m_activeTweeners.Add(tweener);
        }

        /// <summary>
        /// Updates the scale variables, time, and Values.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <param name="end"></param>
        /// <param name="_time"></param>
        /// <param name="_delay"></param>
        /// <param name="_callbackFunctionOrNill">(object sender, EventArgs e) callback called when tween completed</param>
        public void ToAlpha(Tweenable _tweenable, float end, float time, EaseType easeType = EaseType.EASE_INOUTSIN, float _delay = 0, EventHandler<EventArgs> _callbackFunctionOrNill = null)
        {
            AlphaTweener tweener = new AlphaTweener(this, _tweenable, _tweenable.GetTweenAlpha(), end, time, easeType, _delay, _callbackFunctionOrNill); 
            m_activeTweeners.Add(tweener);
        }

        public void ToAlpha(Tweenable _tweenable, float end, float time, EaseType easeType, float _delay, LoopType _loop)
        {
            AlphaTweener tweener = new AlphaTweener(this, _tweenable, _tweenable.GetTweenAlpha(), end, time, easeType, _delay, null);

            if (_loop == LoopType.PingPong)
            {
                tweener.Pingpong = true;

            }
            else if (_loop == LoopType.Loop)
            {
                tweener.Loop = true;
            }
            m_activeTweeners.Add(tweener);
        }

        /// <summary>
        /// Updates the angle variables, time, and Values.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <param name="end"></param>
        /// <param name="_time"></param>
        /// <param name="_delay"></param>
        public void ToAngle(Tweenable _tweenable, float end, float time, EaseType easeType = EaseType.EASE_INOUTSIN, float _delay = 0, EventHandler<EventArgs> _callbackFunctionOrNill = null)
        {
            AngleTweener tweener = new AngleTweener(this, _tweenable, _tweenable.GetTweenAngle(), end, time, easeType, _delay, _callbackFunctionOrNill); 
            m_activeTweeners.Add(tweener);
        }

        public void ToAngle(Tweenable _tweenable, float end, float time, EaseType easeType, float _delay, LoopType _loop)
        {
            AngleTweener tweener = new AngleTweener(this, _tweenable, _tweenable.GetTweenAngle(), end, time, easeType, _delay, null);

            if (_loop == LoopType.PingPong)
            {
                tweener.Pingpong = true;

            }
            else if (_loop == LoopType.Loop)
            {
                tweener.Loop = true;
            }
            m_activeTweeners.Add(tweener);
        }


        /// <summary>
        /// Updates the color variables, time, and Values.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <param name="end"></param>
        /// <param name="time"></param>
        /// <param name="_delay"></param>
        /// <param name="_callbackFunctionOrNill">(object sender, EventArgs e) callback called when tween completed</param>
        public void ToColor(Tweenable _tweenable, Vector3 end, float time, EaseType easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
        {
            ColorTweener tweener = new ColorTweener(this, _tweenable, _tweenable.GetTweenColor(), end, time, easeType, _delay, _callbackFunctionOrNill);
            m_activeTweeners.Add(tweener);
        }

        
        /// <summary>
        /// Special case of the ColorTweener.  Fades a 2D tweenable object to the specified color.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <param name="time"></param>
        /// <param name="_color"></param>
        /// <param name="_delay"></param>
        public void Fade(Tweenable _tweenable, float time, Color _color, bool _fadeIn, float _delay)
        {
            FadeTriggerTweener m_fadeTweener = new FadeTriggerTweener(this, _tweenable, time, _color, _fadeIn, _delay, null);
            m_activeTweeners.Add(m_fadeTweener);

            // With no delay, the first fade step is applied now instead of waiting for the next
            // update().
            if (_delay <= 0)
            {
                m_fadeTweener.Update();
            }
        }

        /// <summary>
        /// Special case of the ColorTweener.  Flashes the entire Game with the color specified.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="_color"></param>
        /// <param name="_delay"></param>
        public void Flash(float time, Color _color, float _delay)
        {
            FlashTriggerTweener tweener = new FlashTriggerTweener(this, time, _color, _delay, null);
            m_activeTweeners.Add(tweener);
        }

        public void TriggerTracks(string _track1OrNil, string _track2OrNil, float time, float _delay)
        {
            TracksTriggerTweener tweener = new TracksTriggerTweener(this, _track1OrNil, _track2OrNil, time, _delay, null);
            m_activeTweeners.Add(tweener);
        }

        public void TriggerSound(string _soundId, float _delay)
        {
            SoundTriggerTweener tweener = new SoundTriggerTweener(this, _soundId, _delay, null);
            m_activeTweeners.Add(tweener);
        }

		/// <summary>
		/// Removes all active tweens without applying their Values.
		/// </summary>
		public void Clear()
		{
            // Also drops pending removals, because the tweeners they refer to are already gone.
            m_activeTweeners.Clear();
            m_toRemoveTweeners.Clear();
        }


        /// <summary>
        /// Breaks all active loops
        /// </summary>
        /// <param name="_maxTime">The maximum time the loop can last after break was called.</param>
        /// <see>RemoveTweenableLooped</see>
        public void BreakLoop(float _maxTime)
        {
            for (int i = 0; i < m_activeTweeners.Count; i++)
            {
                m_activeTweeners[i].BreakLoop(_maxTime);
            }
        }

        /// <summary>
        /// Convert normalized time to Ease time
        /// </summary>
        /// <param name="t"></param>
        /// <param name="easeType"></param>
        /// <returns></returns>
        public float Ease(float t, EaseType easeType)
        {
            // b, c and d are fixed at 0, 1 and 1, so t is expected in 0..1. The result is the
            // eased fraction, 0 at t = 0 and 1 at t = 1.
            float b = 0;
            float c = 1;
            float d = 1;
            float l = t / d;
            switch (easeType)
            {
                case EaseType.EASE_INQUAD:
                    return c * (l) * l + b;
                case EaseType.EASE_OUTQUAD:
                    // Reduces to t(2 - t). For example, t = 0.5 gives 0.75.
                    return -c * (l) * (t - 2) + b;
                case EaseType.EASE_INOUTQUAD:
                    l = t / (d / 2);
                    if (l < 1) return c / 2 * ((l) * l) + b;
                    return -c / 2 * ((--l) * ((l) - 2) - 1) + b;
                case EaseType.EASE_INSIN:
                    return (-c * (float)Math.Cos(t / d * (Math.PI / 2)) + c + b);
                case EaseType.EASE_OUTSIN:
                    return (c * (float)Math.Sin(t / d * (Math.PI / 2)) + b);
                case EaseType.EASE_INOUTSIN:
                    return (-c / 2 * ((float)Math.Cos(Math.PI * t / d) - 1) + b);
                case EaseType.EASE_INBOUNCE:
                    // Mirror of the bounce-out curve: 1 - out(1 - t).
                    return c - Ease(1 - t, EaseType.EASE_OUTBOUNCE) + b;
                case EaseType.EASE_OUTBOUNCE:
                    // Four parabolic segments with breakpoints at about 0.364, 0.727 and 0.909. At
                    // t = 1 the last segment gives 7.5625 × 0.04545² + 0.984375 = 1.
                    if ((l) < (1 / 2.75))
                    {
                        return (c * (7.5625f * (t /= d) * t) + b);
                    }
                    if ((l) < (2 / 2.75))
                    {
                        return (c * (7.5625f * (t -= (1.5f / 2.75f)) * t + .75f) + b);
                    }
                    if ((l) < (2.5 / 2.75))
                    {
                        return (c * (7.5625f * (t -= (2.25f / 2.75f)) * t + .9375f) + b);
                    }
                    return (c * (7.5625f * (t -= (2.625f / 2.75f)) * t + .984375f) + b);
                case EaseType.EASE_INOUTBOUNCE:
                    // The first half is the bounce-in curve squeezed into 0..0.5. The second half
                    // is bounce-out, raised by 0.5.
                    if (t < d / 2)
                    {
                        return Ease(t * 2, EaseType.EASE_INBOUNCE) * .5f + b;
                    }
                    return Ease(t * 2 - d, EaseType.EASE_OUTBOUNCE) * .5f + c * .5f + b;
            }
            // Unknown ease types return t unchanged, which is linear.
            return t;
        }

        /// <summary>
        /// Removes the usage of Tweenable from Tweening.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <see>Break</see>
        public void RemoveTweenableLooped(Tweenable _tweenable)
        {
            // Only ping-pong or looping tweeners on this item are marked. One-shot tweens on it
            // keep running.
            for (int i = 0; i < m_activeTweeners.Count; i++)
            {
                if (m_activeTweeners[i].Tweenable.Equals(_tweenable) && m_activeTweeners[i].PingPongOrLoop)
                {
                    Remove(m_activeTweeners[i]);
                }
            }

            //On evite de collector en cours de route, on sait pas trop ce qui se passe
            if (!m_bUpdating)
            {
                _garbageCollect();
            }
            
        }

        /// <summary>
        /// Removes the usage of Tweenable from Tweening.
        /// </summary>
        /// <param name="_tweenable"></param>
        /// <see>Break</see>
        public void RemoveTweenable(Tweenable _tweenable)
        {
            for (int i = 0; i < m_activeTweeners.Count; i++)
            {
                if (m_activeTweeners[i].Tweenable.Equals(_tweenable))
                {
                    Remove(m_activeTweeners[i]);
                }
            }
            //On evite de collector en cours de route, on sait pas trop ce qui se passe
            if (!m_bUpdating)
            {
                _garbageCollect();
            }
        }

        //mark to remove instead of strait remove
        #region <-> Internal methods
        public void Remove(Tweener _tweener)
        {
            // Marks only. The tweener stays in the active list until the next collect.
            m_toRemoveTweeners.Add(_tweener);
        }
        #endregion

        #endregion
        #region <-> Private variables
        private List<Tweener> m_activeTweeners = new List<Tweener>(100);
        private List<Tweener> m_toRemoveTweeners = new List<Tweener>(100);//avoid re alloc memory everytime!
        private float m_time;
        private bool m_bUpdating;
		#endregion
	}
}
