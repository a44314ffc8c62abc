using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// Root of everything a state or a group holds: whether it exists, is updated and is drawn,
    /// and the update, render, kill and destroy steps that groups run on it.
    /// </summary>
    public class FlxBasic
    {
        public bool exists { get; set; } = true;
        public bool active { get; set; } = true;
        public bool visible { get; set; } = true;
        /// <summary>
        /// Set by kill and never cleared.
        /// </summary>
        public bool dead { get; private set; }

        public virtual void update()
        {
        }

        public virtual void render(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Takes the object out of updates and drawing; its group still holds it.
        /// </summary>
        public virtual void kill()
        {
            exists = false;
            dead = true;
        }

        public virtual void destroy()
        {
        }
    }
}
