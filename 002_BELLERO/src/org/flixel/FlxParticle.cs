using Microsoft.Xna.Framework;

namespace org.flixel
{
    public class FlxParticle : FlxSprite
    {
        /**
         * How fast the speed of this particle changes on both axes.
         * Useful for having particles that bounce or have air/fluid resistance.
         */
        protected float _bounce;

        /**
         * Instantiate a new particle.  Like <code>FlxSprite</code>, all meaningful creation
         * happens during <code>loadGraphic()</code> or <code>createGraphic()</code> or whatever.
         */
        public FlxParticle(float Bounce)
        {
            _bounce = Bounce;
        }

        /**
         * Bounces the particle back horizontally, damped by the bounce factor.
         * 
         * @param	Contact		The <code>FlxObject</code> we just ran into.
         * @param	Velocity	How fast the object was moving when it hit the side.
         * 
         */
        public override void hitSide(FlxObject Contact, float Velocity)
        {
            // Reverses the horizontal motion and scales it by the bounce factor; with 0.5, a speed
            // of 80 becomes -40.
            velocity.X = -velocity.X * _bounce;

            if (angularVelocity != 0)
                angularVelocity = -angularVelocity * _bounce;
        }

        /**
         * Bounces the particle back up while it is fast enough, otherwise lets it rest
         * on the floor; horizontal speed is damped by the bounce factor.
         * 
         * @param	Contact		The <code>FlxObject</code> we just ran into.
         * @param	Velocity	How fast the object was moving when it hit the floor.
         * 
         */
        public override void hitBottom(FlxObject Contact, float Velocity)
        {
            onFloor = true;

            // The rest threshold grows with bounce. With 0.5, vertical speeds above 50 bounce and
            // slower hits settle on the floor.
            if (((velocity.Y > 0) ? velocity.Y : -velocity.Y) > _bounce * 100)
            {
                velocity.Y = -velocity.Y * _bounce;
                if (angularVelocity != 0)
                    angularVelocity *= -_bounce;
            }
            else
            {
                angularVelocity = 0;
                // Slow hits fall back to the base landing behaviour and stop spinning.
                base.hitBottom(Contact, Velocity);
            }

            // Every floor contact damps horizontal speed, which acts as ground friction until the
            // particle stops.
            velocity.X *= _bounce;
        }

    }
}
