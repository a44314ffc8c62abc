using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace org.flixel
{
    /// <summary>
    /// States of the four gamepads for this frame and the previous one, read once a frame by
    /// FlxGame through KeyboardGamePad. A controlling player limits a check to that pad; null
    /// checks all four, and the out index tells which one answered.
    /// </summary>
    public class FlxGamepad
    {
        private GamePadState[] m_current = new GamePadState[4];
        private GamePadState[] m_last = new GamePadState[4];

        internal void update()
        {
            for (int i = 0; i < 4; ++i)
            {
                m_last[i] = m_current[i];
                m_current[i] = KeyboardGamePad.GetState((PlayerIndex)i);
            }
        }

        public bool isButtonDown(Buttons Button, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return _check(ControllingPlayer, out PlayerIndex, _i => m_current[_i].IsButtonDown(Button));
        }

        public bool isNewButtonPress(Buttons Button)
        {
            PlayerIndex playerIndex;
            return isNewButtonPress(Button, null, out playerIndex);
        }

        public bool isNewButtonPress(Buttons Button, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return _check(ControllingPlayer, out PlayerIndex, _i => m_current[_i].IsButtonDown(Button) && m_last[_i].IsButtonUp(Button));
        }

        public bool isNewButtonRelease(Buttons Button, PlayerIndex? ControllingPlayer, out PlayerIndex PlayerIndex)
        {
            return _check(ControllingPlayer, out PlayerIndex, _i => m_current[_i].IsButtonUp(Button) && m_last[_i].IsButtonDown(Button));
        }

        /// <summary>
        /// The guide button (BigButton) newly pressed on any pad.
        /// </summary>
        public bool isNewGuidePress()
        {
            return isNewButtonPress(Buttons.BigButton);
        }

        protected static bool _check(PlayerIndex? _controllingPlayer, out PlayerIndex _playerIndex, Func<int, bool> _test)
        {
            for (int i = 0; i < 4; ++i)
            {
                if ((_controllingPlayer == null || _controllingPlayer == (PlayerIndex)i) && _test(i))
                {
                    _playerIndex = (PlayerIndex)i;
                    return true;
                }
            }
            _playerIndex = _controllingPlayer ?? PlayerIndex.One;
            return false;
        }
    }
}
