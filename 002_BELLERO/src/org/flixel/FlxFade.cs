/*
 * Fades the whole screen to or from a solid color by changing the alpha of one screen-fixed
 * sprite. start sets the color, duration, direction and callback and makes the sprite exist.
 * update then moves alpha by elapsed/Duration each frame and calls the callback once alpha reaches
 * its end value. stop clears exists again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace org.flixel
{
	public class FlxFade : FlxSprite 
    {
		protected float _delay;
		protected EventHandler<FlxEffectCompletedEvent> _complete;
        private bool m_bFadeOut = true;
        FlxEffectCompletedEvent m_fadeOutEvent = new FlxEffectCompletedEvent(EffectType.FadeOut);
        FlxEffectCompletedEvent m_fadeInEvent = new FlxEffectCompletedEvent(EffectType.FadeIn);
		public FlxFade()
            : base(0, 0)
        {
			createGraphic(FlxG.width + 2, FlxG.height + 2, Color.Black);
			scrollFactor.X = scrollFactor.Y = 0;
			UseRounding = false;
			exists = false;
			solid = false;
			@fixed = true;
		}

		public void start(Color Color)
        {
			start(Color, 1, null, false,true);
		}
		
		public void start(Color Color,float Duration)
        {
			start(Color,Duration,null, false,true);
		}

		public void start(Color Color,float Duration,EventHandler<FlxEffectCompletedEvent> FadeComplete, bool Force, bool _bFadeOut)
        {

			// Without Force, a fade that is already running is left alone and the new request is
			// ignored.
			if (!Force && exists)
            {
				return;
            }

            m_bFadeOut = _bFadeOut;
			color = Color;
			_delay = Duration;
			_complete = FadeComplete;
            // A fade-out starts transparent and rises to opaque. A fade-in starts opaque and falls
            // to transparent.
            alpha = m_bFadeOut ? 0 : 1;
			exists = true;
		}

		public void stop()
        {
			exists = false;
		}

		public override void update()
        {
            if (m_bFadeOut)
            {
                _updateFadeOut();
            } else
            {
                _updateFadeIn();
            }
		}

        protected void _updateFadeOut()
        {
			// The step is elapsed/Duration. With Duration 1 at 60 updates per second, alpha rises
			// by about 0.0167 a frame and the fade ends after about a second. A zero Duration
			// makes the step infinite, so the fade ends on the first update.
			alpha += FlxG.elapsed/_delay;
			if (alpha >= 1) 
            {
				alpha = 1;
                // The sprite stays at full alpha, so the callback runs again on every later update
                // until the fade is stopped or restarted.
                if (_complete != null)
                {
                    _complete(this, m_fadeOutEvent);
                }
			}            
        }

        protected void _updateFadeIn()
        {
			alpha -= FlxG.elapsed/_delay;
			if (alpha <= 0) 
            {
				alpha = 0;
                if (_complete != null)
                {
                    _complete(this, m_fadeInEvent);
                }
			}
        }
	}
}
