using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// An ordered list of objects updated and drawn together, in list order.
    /// </summary>
    public class FlxGroup : FlxObject
    {
        public List<FlxObject> members { get; } = new List<FlxObject>();

        public FlxObject add(FlxObject Object)
        {
            return add(Object, false);
        }

        /// <summary>
        /// An object already held is not added twice. ShareScroll gives it the group's
        /// scrollFactor.
        /// </summary>
        public FlxObject add(FlxObject Object, bool ShareScroll)
        {
            if (!members.Contains(Object))
            {
                members.Add(Object);
            }
            if (ShareScroll)
            {
                Object.scrollFactor = scrollFactor;
            }
            return Object;
        }

        public FlxObject remove(FlxObject Object)
        {
            members.Remove(Object);
            return Object;
        }

        public override void update()
        {
            updateMembers();
        }

        /// <summary>
        /// Updates the members that exist and are active. Indexed, so members may leave the
        /// list during the pass.
        /// </summary>
        protected virtual void updateMembers()
        {
            for (int i = 0; i < members.Count; i++)
            {
                FlxObject o = members[i];
                if (o.exists && o.active)
                {
                    o.update();
                }
            }
        }

        public override void render(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < members.Count; i++)
            {
                FlxObject o = members[i];
                if (o.exists && o.visible)
                {
                    o.render(spriteBatch);
                }
            }
        }

        /// <summary>
        /// Destroys every member and empties the group, which stays usable.
        /// </summary>
        public override void destroy()
        {
            foreach (FlxObject o in members.ToArray())
            {
                o.destroy();
            }
            members.Clear();
        }
    }
}
