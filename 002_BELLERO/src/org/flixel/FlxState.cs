using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// One screen of the game. Its objects live in defaultGroup; groups added with addOverall
    /// (another state's layer, such as the pause overlay) are drawn above them. FlxGame calls
    /// create when the state starts, update and render once a frame, destroy when it ends.
    /// </summary>
    public class FlxState
    {
        private FlxGroup m_defaultGroup = new FlxGroup();
        private List<FlxGroup> m_overallGroups = new List<FlxGroup>();

        public FlxGroup defaultGroup
        {
            get { return m_defaultGroup; }
        }

        public FlxObject add(FlxObject Core)
        {
            return m_defaultGroup.add(Core);
        }

        /// <summary>
        /// The group is drawn above defaultGroup and destroyed with this state; its owner keeps
        /// updating it.
        /// </summary>
        public void addOverall(FlxGroup Group)
        {
            m_overallGroups.Add(Group);
        }

        public virtual void create()
        {
        }

        public virtual void update()
        {
            m_defaultGroup.update();
        }

        public virtual void destroy()
        {
            m_defaultGroup.destroy();
            foreach (FlxGroup group in m_overallGroups)
            {
                group.destroy();
            }
        }

        internal void render(SpriteBatch _spriteBatch)
        {
            m_defaultGroup.render(_spriteBatch);
            foreach (FlxGroup group in m_overallGroups)
            {
                group.render(_spriteBatch);
            }
        }
    }
}
