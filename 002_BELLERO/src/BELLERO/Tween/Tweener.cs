/*
 * Base class for tweens run by a TweenManager. Each frame, Update counts the delay down, then
 * advances a timer toward the duration. It eases the normalised progress through the manager and
 * passes the result to the subclass's SetValue. When the delay expires, the subclass reloads its
 * start value from the tweenable. Once the timer reaches the duration, a non-looping tween fires
 * its callback and removes itself from the manager. A looping tween restarts instead, and
 * ping-pong also swaps start and end.
 */
using System;
using org.flixel;

namespace BELLERO.Tween
{
    public abstract class Tweener
    {
        #region Properties

        protected float m_delay;                        // Tween delay
        protected float m_timer;                        // Tween timer
        protected float m_time;                         // Tween duration
        protected EaseType m_easeType;                  // Ease type
        protected Tweenable m_tweenable;                // Tweenable
        protected TweenManager m_manager;               // TweenManager

        /** Quick access to delay */
        public float Delay
        {
            get { return m_delay; }
        }

        /** Quick access to tweenable */
        public Tweenable Tweenable
        {
            get { return m_tweenable; }
        }

        /*
         * If to do pingpong
         */
        protected bool m_bPingpong;


        /*
         * Will it "Loop" after having been triggered
         */
        protected bool m_bLoop;


        /*
         * Do some callback ?
         */
        protected EventHandler<EventArgs> m_callbackFunctionOrNill;

        public bool Pingpong
        {
            get { return m_bPingpong; }
            set { m_bPingpong = value; }
        }

        public bool Loop
        {
            get { return m_bLoop; }
            set { m_bLoop = value; }
        }

        public bool PingPongOrLoop
        {
            get { return Loop || Pingpong; }
        }

        #endregion // Properties


        #region Core

        public Tweener()
        {
        }

        /** Constructor */
        public Tweener(TweenManager _manager, Tweenable _tweenable, float _time, EaseType _easeType, float _delay, EventHandler<EventArgs> _callbackFunctionOrNill)
        {
            m_timer = 0.0F;
            m_time = _time;
            m_easeType = _easeType;
            m_tweenable = _tweenable;
            m_manager = _manager;
            m_delay = _delay;
            m_callbackFunctionOrNill = _callbackFunctionOrNill;

        }

        /// <summary>
        /// Clears both loop flags, so the current cycle becomes the last. A delay still pending is
        /// capped at _maxTime; for example, a delay of 5 with _maxTime 2 becomes 2. Tweens that are
        /// not looping are left unchanged.
        /// </summary>
        public void BreakLoop(float _maxTime)
        {
            if (m_bLoop || m_bPingpong)
            {
                m_bLoop = false;
                m_bPingpong = false;

                if (m_delay > _maxTime)
                {
                    m_delay = _maxTime;
                }
            }
            
        }

        /** Called once per frame */
        public void Update()
        {
            // A tween created with zero delay never reloads its start from the tweenable. On the
            // frame the delay expires, the timer also advances by that frame's full elapsed time.
            if (m_delay > 0)
            {
                m_delay -= FlxG.elapsed;

                if (m_delay <= 0)
                {
                    SetTweenerToTweenableCurrentTween();
                }
            }

            if (m_delay <= 0)
            {
                m_timer += FlxG.elapsed;
                // Clamping stops progress from passing 1. It also means any overshoot is lost when
                // a loop restarts.
                if ( m_timer > m_time )
                    m_timer = m_time;

                // A zero duration yields progress 1 at once, so the tween jumps to its end value
                // and completes that frame.
                float value = (m_time > 0 ? m_timer/m_time : 1);
                value = m_manager.Ease(value, m_easeType);
                SetValue(value);
                if (m_timer >= m_time)
                {
                    if (!m_bLoop && !m_bPingpong)
                    {
                        // The callback runs before removal, and it receives the tweener as sender
                        // with null event args.
                        if (m_callbackFunctionOrNill != null)
                            m_callbackFunctionOrNill(this, null);
                        m_manager.Remove(this);
                    }
                    else
                    {
                        m_timer = 0;
                        if (m_bPingpong)
                        {
                            // Swapping makes the next cycle run backwards. Plain Loop keeps the
                            // same direction and jumps back to the start value.
                            SwitchBeginEndValues();
                        }
                    }
                }
            }
        }

        #endregion // Core

        public abstract void SetValue(float p);
        public abstract void SetTweenableToBegin();
        protected abstract void SetTweenerToTweenableCurrentTween();
        protected abstract void SwitchBeginEndValues();

    }
}
