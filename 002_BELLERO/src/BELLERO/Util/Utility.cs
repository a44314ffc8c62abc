using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using org.flixel;

namespace BELLERO.Util
{
    /// <summary>
    /// Shared helpers: the parsing culture, digit strings for counters, box tests between actors
    /// and groups, and the guide calls.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Every number of the data documents and saves is written with '.' decimals and parsed
        /// under this culture, whatever the system locale.
        /// </summary>
        public static CultureInfo DefaultCulture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        /// <summary>
        /// The system culture found at start-up, before DefaultCulture replaced it.
        /// </summary>
        public static CultureInfo OriginalCulture { get; set; }

        /// <summary>
        /// "0" to "999", so counters index a ready string instead of building one each frame.
        /// </summary>
        public static string[] ArrayStringDigit = Enumerable.Range(0, 1000).Select(i => i.ToString()).ToArray();

        public static bool GuideIsVisible
        {
            get { return Guide.IsVisible; }
        }

        public static int Clamp(int _value, int _min, int _max)
        {
            return Math.Min(Math.Max(_value, _min), _max);
        }

        /// <summary>
        /// True when the centres are closer than the half widths summed and scaled by _factor. A
        /// factor below 1 asks for more than edge contact.
        /// </summary>
        public static bool IsHorizontallyNearby(float _centerX1, float _width1, float _centerX2, float _width2, float _factor)
        {
            return Math.Abs(_centerX1 - _centerX2) < (_width1 + _width2) * 0.5f * _factor;
        }

        /// <summary>
        /// Drawn box of the actor (hit box widened by its offset on each side, as getRightOffseted
        /// reads it) against the plain box of _area.
        /// </summary>
        public static bool IsActorsVisualOverlappingFast(Actor _actor, FlxSprite _area)
        {
            return _actor.x - _actor.offset.X < _area.x + _area.width && _area.x < _actor.getRightOffseted()
                && _actor.y - _actor.offset.Y < _area.y + _area.height && _area.y < _actor.getBottomOffseted();
        }

        /// <summary>
        /// Hit boxes; boxes that only share an edge do not overlap.
        /// </summary>
        public static bool IsActorsPhysicsOverlappingFast(Actor _a, Actor _b)
        {
            return IsActorsOverlappingFastWithScale(_a, _b, 1.0f);
        }

        /// <summary>
        /// Both hit boxes scaled by _scale about their centres: above 1 touching boxes count, below
        /// 1 a slight overlap does not.
        /// </summary>
        public static bool IsActorsOverlappingFastWithScale(Actor _a, Actor _b, float _scale)
        {
            return Math.Abs(_a.getCenterX() - _b.getCenterX()) < (_a.width + _b.width) * 0.5f * _scale
                && Math.Abs(_a.getCenterY() - _b.getCenterY()) < (_a.height + _b.height) * 0.5f * _scale;
        }

        public static void BelleroU_overlap(BelleroGroup _group, Actor _actor, Behaviour _callbackBehaviour, int _callbackId)
        {
            BelleroU_overlapWithScale(_group, _actor, _callbackBehaviour, _callbackId, 1.0f);
        }

        /// <summary>
        /// Calls the behaviour back once per existing member overlapping _actor, with the member as
        /// Object1 and _actor as Object2, as BlocManager.overlapFast does.
        /// </summary>
        public static void BelleroU_overlapWithScale(BelleroGroup _group, Actor _actor, Behaviour _callbackBehaviour, int _callbackId, float _scale)
        {
            for (int i = 0; i < _group.members.Count; ++i)
            {
                Actor other = _overlappingMember(_group, i, _actor, _scale);
                if (other != null)
                {
                    _callbackBehaviour.onOverlapsCallback(new FlxSpriteCollisionEvent(other, _actor), _callbackId);
                }
            }
        }

        /// <summary>
        /// Same walk with a collision delegate (the editor's); a new event is built per overlap.
        /// </summary>
        public static void BelleroU_overlapWithScale_Garbage(BelleroGroup _group, Actor _actor, SpriteCollisionEvent _collide, float _scale)
        {
            for (int i = 0; i < _group.members.Count; ++i)
            {
                Actor other = _overlappingMember(_group, i, _actor, _scale);
                if (other != null)
                {
                    _collide(_group, new FlxSpriteCollisionEvent(other, _actor));
                }
            }
        }

        public static bool BelleroU_overlapSomething(this BelleroGroup _group, Actor _actor)
        {
            return _group.BelleroU_overlapSomethingWithScale(_actor, 1.0f);
        }

        public static bool BelleroU_overlapSomethingWithScale(this BelleroGroup _group, Actor _actor, float _scale)
        {
            for (int i = 0; i < _group.members.Count; ++i)
            {
                if (_overlappingMember(_group, i, _actor, _scale) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Member i when it is another existing actor overlapping _actor, else null.
        /// </summary>
        private static Actor _overlappingMember(BelleroGroup _group, int _i, Actor _actor, float _scale)
        {
            Actor other = _group.members[_i] as Actor;
            if (other != null && other != _actor && other.exists && IsActorsOverlappingFastWithScale(other, _actor, _scale))
            {
                return other;
            }
            return null;
        }

        /// <summary>
        /// The GamerServices stand-in keeps one local profile signed in on controller one, so
        /// the sign-in pane XNA would open here is never needed.
        /// </summary>
        public static void ShowSignInGuideIfneeded()
        {
        }

        /// <summary>
        /// As ShowSignInGuideIfneeded, without waiting for the guide.
        /// </summary>
        public static void ShowSignInGuideIfneededNotBlocking()
        {
        }

        /// <summary>
        /// The sign-in pane offers only the profile already signed in; confirming it at once, as
        /// the stand-in's dialogs do, changes nothing, so there is nothing to open.
        /// </summary>
        public static void ShowSignInGuideNotBlocking()
        {
        }
    }
}
