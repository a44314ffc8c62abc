using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace org.flixel
{
    /// <summary>
    /// Keyboard state of this frame and the previous one, read once a frame by FlxGame. There is
    /// one keyboard: it answers for any player, and the out index is the controlling player (One
    /// when none is given).
    /// </summary>
    public class FlxKeyboard
    {
        private KeyboardState m_current;
        private KeyboardState m_last;

        internal void update()
        {
            m_last = m_current;
            m_current = Keyboard.GetState();
        }

        public bool isKeyDown(Keys Key, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            PlayerIndex = ControllingPlayer ?? PlayerIndex.One;
            return m_current.IsKeyDown(Key);
        }

        public bool isNewKeyPress(Keys Key, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            PlayerIndex = ControllingPlayer ?? PlayerIndex.One;
            return m_current.IsKeyDown(Key) && m_last.IsKeyUp(Key);
        }

        public bool isNewKeyRelease(Keys Key, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            PlayerIndex = ControllingPlayer ?? PlayerIndex.One;
            return m_current.IsKeyUp(Key) && m_last.IsKeyDown(Key);
        }
    }
}
