/*
 * Two screen effects. FlxQuake produces a random per-frame shake offset, scaled by a zoom factor,
 * for a set time. FlxFlash is a fixed, screen-sized solid sprite that fades a color from fully
 * opaque to transparent and can notify a callback when the fade ends.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace org.flixel
{
    public class FlxQuake
    {
        /// <summary>
        /// Multiplies every computed offset, so the shake stays in step with the zoom level given
        /// to the constructor.
        /// </summary>
        protected int _zoom;
        protected float _intensity;
        protected float _timer;

        /// <summary>
        /// The X value of the shake offset.
        /// </summary>
        public int x;
        /// <summary>
        /// The Y value of the shake offset.
        /// </summary>
        public int y;

        public FlxQuake(int Zoom)
        {
            _zoom = Zoom;
            // Starts idle: zero intensity and zero timer, so update leaves the offsets at 0.
            start(0, 0);
        }

        public void start(float Intensity, float Duration)
        {
            stop();
            _intensity = Intensity;
            _timer = Duration;
        }

        public void stop()
        {
            x = 0;
            y = 0;
            _intensity = 0;
            _timer = 0;
        }

        public void update()
        {
            // Once the timer reaches zero the offsets are reset, so the shake stops without a call
            // to stop.
            if (_timer > 0)
            {
                _timer -= FlxG.elapsed;
                if (_timer <= 0)
                {
                    _timer = 0;
                    x = 0;
                    y = 0;
                    return;
                }
                // If FlxU.random spans 0 to 1, the offset spans -I*W to +I*W before zoom, e.g.
                // intensity 0.05 on a 1280-wide screen gives roughly -64..64, times _zoom.
                x = (int)(FlxU.random() * _intensity * FlxG.width * 2 - (_intensity * FlxG.width)) * _zoom;
                y = (int)(FlxU.random() * _intensity * FlxG.height * 2 - (_intensity * FlxG.height)) * _zoom;
            }
        }

        public void changeIntensity(float _newIntensity)
        {
            // Changes only the strength; the remaining shake time is kept.
            _intensity = _newIntensity;
        }
    }

    public class FlxFlash : FlxSprite
    {
        protected float _delay;
        protected EventHandler<FlxEffectCompletedEvent> _complete;

        public FlxFlash()
            : base(0, 0)
        {
            createGraphic(FlxG.width, FlxG.height, Color.Black);
            scrollFactor.X = 0;
            scrollFactor.Y = 0;
            // Stays hidden until start is called.
            exists = false;
            solid = false;
            @fixed = true;
        }

        public void start(Color Color)
        {
            start(Color, 1, null, false);
        }

        public void start(Color Color, float Duration)
        {
            start(Color, Duration, null, false);
        }

        public void start(Color Color, float Duration, EventHandler<FlxEffectCompletedEvent> FlashComplete, bool Force)
        {
            // Unless Force is set, a flash that is still running is left as it is and the new
            // request is dropped.
            if (!Force && exists)
            {
                return;
            }
            color = Color;
            _delay = Duration;
            _complete = FlashComplete;
            alpha = 1;
            exists = true;
        }

        public void stop()
        {
            exists = false;
        }

        public override void update()
        {
            // Fades linearly over Duration seconds, e.g. Duration 0.5 at 1/60 s per frame lowers
            // alpha by 1/30 per frame, reaching 0 after 30 frames.
            alpha -= FlxG.elapsed / _delay;
            if (alpha <= 0)
            {
                // Hides the flash before the callback runs, so the callback can start a new flash
                // without passing Force.
                exists = false;
                if (_complete != null)
                {
                    _complete(this,new FlxEffectCompletedEvent(EffectType.Flash));
                }
            }
        }
    }

}
