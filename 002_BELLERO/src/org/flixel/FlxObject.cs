using Microsoft.Xna.Framework;

namespace org.flixel
{
    /// <summary>
    /// A box in the world. Each update moves it by velocity, acceleration and drag (when moves is
    /// set) and keeps that step's displacement so FlxU can separate it from what it ran into.
    /// </summary>
    public class FlxObject : FlxBasic
    {
        public Vector2 velocity;
        public Vector2 acceleration;
        /// <summary>
        /// Slows an axis only while that axis has no acceleration.
        /// </summary>
        public Vector2 drag;
        /// <summary>
        /// Zero on an axis means no cap on that axis.
        /// </summary>
        public Vector2 maxVelocity;
        /// <summary>
        /// How much of the camera scroll applies: (1, 1) moves with the world, (0, 0) stays on
        /// screen.
        /// </summary>
        public Vector2 scrollFactor = Vector2.One;

        /// <summary>
        /// Displacement of the last update, narrowed by FlxU when it pushes the object back; zero
        /// after refreshHulls.
        /// </summary>
        internal Vector2 colVector;

        public float x { get; set; }
        public float y { get; set; }
        public float width { get; set; }
        public virtual float height { get; set; }
        /// <summary>
        /// Degrees.
        /// </summary>
        public float angle { get; set; }
        /// <summary>
        /// Degrees per second.
        /// </summary>
        public float angularVelocity { get; set; }
        public bool solid { get; set; } = true;
        /// <summary>
        /// A fixed object is never pushed by a collision.
        /// </summary>
        public bool @fixed { get; set; }
        public bool moves { get; set; } = true;
        public bool onFloor { get; set; }

        public override void update()
        {
            refreshHulls();
            if (!moves)
            {
                return;
            }
            onFloor = false;

            float elapsed = FlxG.elapsed;
            angle += angularVelocity * elapsed;

            // Half the velocity change is applied before the move and half after, so the distance
            // travelled is that of the mean velocity over the step.
            float delta = (_computeVelocity(velocity.X, acceleration.X, drag.X, maxVelocity.X, elapsed) - velocity.X) * 0.5f;
            velocity.X += delta;
            colVector.X = velocity.X * elapsed;
            velocity.X += delta;

            delta = (_computeVelocity(velocity.Y, acceleration.Y, drag.Y, maxVelocity.Y, elapsed) - velocity.Y) * 0.5f;
            velocity.Y += delta;
            colVector.Y = velocity.Y * elapsed;
            velocity.Y += delta;

            x += colVector.X;
            y += colVector.Y;
        }

        protected static float _computeVelocity(float _velocity, float _acceleration, float _drag, float _max, float _elapsed)
        {
            if (_acceleration != 0)
            {
                _velocity += _acceleration * _elapsed;
            }
            else if (_drag != 0)
            {
                // Drag brings the velocity to zero without crossing it.
                float d = _drag * _elapsed;
                if (_velocity - d > 0)
                {
                    _velocity -= d;
                }
                else if (_velocity + d < 0)
                {
                    _velocity += d;
                }
                else
                {
                    _velocity = 0;
                }
            }
            if (_max != 0)
            {
                _velocity = MathHelper.Clamp(_velocity, -_max, _max);
            }
            return _velocity;
        }

        /// <summary>
        /// Makes the collision hull the current box, forgetting the sweep of the last move: for
        /// objects placed by hand that no update runs on.
        /// </summary>
        public void refreshHulls()
        {
            colVector = Vector2.Zero;
        }

        /// <summary>
        /// Compares the boxes where they are drawn, so objects with different scroll factors
        /// overlap as they appear on screen.
        /// </summary>
        public bool overlaps(FlxObject Object)
        {
            Vector2 p = getScreenXY();
            Vector2 o = Object.getScreenXY();
            return o.X < p.X + width && o.X + Object.width > p.X
                && o.Y < p.Y + height && o.Y + Object.height > p.Y;
        }

        /// <summary>
        /// FlxG.scroll is the camera offset added to world positions, scaled by scrollFactor.
        /// </summary>
        public Vector2 getScreenXY()
        {
            return new Vector2(x + FlxG.scroll.X * scrollFactor.X, y + FlxG.scroll.Y * scrollFactor.Y);
        }

        /// <summary>
        /// Called by FlxU after a push along X; Velocity is the other object's.
        /// </summary>
        public virtual void hitSide(FlxObject Contact, float Velocity)
        {
            if (!@fixed)
            {
                velocity.X = Velocity;
            }
        }

        /// <summary>
        /// Called by FlxU when this object lands on Contact; Velocity is the other object's.
        /// </summary>
        public virtual void hitBottom(FlxObject Contact, float Velocity)
        {
            onFloor = true;
            if (!@fixed)
            {
                velocity.Y = Velocity;
            }
        }
    }
}
