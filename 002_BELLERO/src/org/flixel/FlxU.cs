using System;

namespace org.flixel
{
    /// <summary>
    /// Random numbers and the separation of two overlapping objects, one axis at a time.
    /// </summary>
    public static class FlxU
    {
        /// <summary>
        /// Overlap across the solved axis below this is taken for touching: float error left by a
        /// previous push must not make a walker bump into the floor it stands on, or land on the
        /// top of the wall it slides along.
        /// </summary>
        private const float Epsilon = 0.01f;

        private static Random s_random = new Random();

        /// <summary>
        /// In [0, 1).
        /// </summary>
        public static float random()
        {
            return (float)s_random.NextDouble();
        }

        /// <summary>
        /// Pushes the objects of the event apart along X (each by half when neither is fixed) and
        /// calls their hitSide with the other's velocity. The boxes are swept along X by the last
        /// move, at the height held before it. True when something was pushed.
        /// </summary>
        public static bool solveXCollision(object Sender, FlxSpriteCollisionEvent Event)
        {
            FlxObject o1 = Event.Object1;
            FlxObject o2 = Event.Object2;
            float v1 = o1.colVector.X;
            float v2 = o2.colVector.X;
            float top1 = o1.y - o1.colVector.Y;
            float top2 = o2.y - o2.colVector.Y;
            if (v1 == v2
             || Math.Min(o1.x, o1.x - v1) >= Math.Max(o2.x, o2.x - v2) + o2.width
             || Math.Min(o2.x, o2.x - v2) >= Math.Max(o1.x, o1.x - v1) + o1.width
             || top1 + Epsilon >= top2 + o2.height
             || top2 + Epsilon >= top1 + o1.height)
            {
                return false;
            }
            // Moving right relative to o2, o1's right edge went into o2's left edge; otherwise its
            // left edge went into o2's right edge, a negative overlap.
            float overlap = v1 > v2 ? o1.x + o1.width - o2.x : o1.x - (o2.x + o2.width);
            if (!_share(o1, o2, v1 > v2, ref overlap))
            {
                return false;
            }
            if (!o1.@fixed)
            {
                o1.x -= overlap;
                o1.colVector.X -= overlap;
            }
            if (!o2.@fixed)
            {
                o2.x += overlap;
                o2.colVector.X += overlap;
            }
            float vel1 = o1.velocity.X;
            o1.hitSide(o2, o2.velocity.X);
            o2.hitSide(o1, vel1);
            return true;
        }

        /// <summary>
        /// As solveXCollision along Y, the boxes swept along Y at their current x. The object
        /// moving down lands on the other (hitBottom); the other is stopped from below.
        /// </summary>
        public static bool solveYCollision(object Sender, FlxSpriteCollisionEvent Event)
        {
            FlxObject o1 = Event.Object1;
            FlxObject o2 = Event.Object2;
            float v1 = o1.colVector.Y;
            float v2 = o2.colVector.Y;
            if (v1 == v2
             || o1.x + Epsilon >= o2.x + o2.width
             || o2.x + Epsilon >= o1.x + o1.width
             || Math.Min(o1.y, o1.y - v1) >= Math.Max(o2.y, o2.y - v2) + o2.height
             || Math.Min(o2.y, o2.y - v2) >= Math.Max(o1.y, o1.y - v1) + o1.height)
            {
                return false;
            }
            float overlap = v1 > v2 ? o1.y + o1.height - o2.y : o1.y - (o2.y + o2.height);
            if (!_share(o1, o2, v1 > v2, ref overlap))
            {
                return false;
            }
            if (!o1.@fixed)
            {
                o1.y -= overlap;
                o1.colVector.Y -= overlap;
            }
            if (!o2.@fixed)
            {
                o2.y += overlap;
                o2.colVector.Y += overlap;
            }
            FlxObject upper = v1 > v2 ? o1 : o2;
            FlxObject lower = v1 > v2 ? o2 : o1;
            float upperVelocity = upper.velocity.Y;
            upper.hitBottom(lower, lower.velocity.Y);
            if (!lower.@fixed)
            {
                lower.velocity.Y = upperVelocity;
            }
            return true;
        }

        /// <summary>
        /// False when the boxes do not really overlap along the axis, or both objects are fixed;
        /// else halves the overlap when both may move, each then moving by that amount.
        /// </summary>
        private static bool _share(FlxObject o1, FlxObject o2, bool _o1Forward, ref float overlap)
        {
            if ((_o1Forward ? overlap <= 0 : overlap >= 0) || (o1.@fixed && o2.@fixed))
            {
                return false;
            }
            if (!o1.@fixed && !o2.@fixed)
            {
                overlap *= 0.5f;
            }
            return true;
        }
    }
}
