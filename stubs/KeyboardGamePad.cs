// Stand-in for the gamepad, a device this machine lacks: when no real pad is connected, pad one is
// read from the keyboard with the keys of BELLERO's InputManager.MappingGamePadKey.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// GamePad.GetState, except that a disconnected pad one is built from the keyboard: Space=A,
    /// V=B, X=X, C=Y, F1=Start, F2=Back, F3=BigButton, B/N=shoulders, G/H=triggers, arrows=left
    /// stick, Z/S/Q/D=right stick (up/down/left/right), left/right Control=stick clicks, numpad
    /// 8/2/4/6=D-pad.
    /// </summary>
    public static class KeyboardGamePad
    {
        public static GamePadState GetState(PlayerIndex _playerIndex)
        {
            GamePadState state = GamePad.GetState(_playerIndex);
            if (state.IsConnected || _playerIndex != PlayerIndex.One)
            {
                return state;
            }

            KeyboardState keys = Keyboard.GetState();
            Buttons buttons = 0;
            _map(keys, Keys.Space, Buttons.A, ref buttons);
            _map(keys, Keys.V, Buttons.B, ref buttons);
            _map(keys, Keys.X, Buttons.X, ref buttons);
            _map(keys, Keys.C, Buttons.Y, ref buttons);
            _map(keys, Keys.F1, Buttons.Start, ref buttons);
            _map(keys, Keys.F2, Buttons.Back, ref buttons);
            _map(keys, Keys.F3, Buttons.BigButton, ref buttons);
            _map(keys, Keys.B, Buttons.LeftShoulder, ref buttons);
            _map(keys, Keys.N, Buttons.RightShoulder, ref buttons);
            _map(keys, Keys.G, Buttons.LeftTrigger, ref buttons);
            _map(keys, Keys.H, Buttons.RightTrigger, ref buttons);
            _map(keys, Keys.LeftControl, Buttons.LeftStick, ref buttons);
            _map(keys, Keys.RightControl, Buttons.RightStick, ref buttons);

            return new GamePadState(
                new GamePadThumbSticks(_stick(keys, Keys.Left, Keys.Right, Keys.Down, Keys.Up),
                                       _stick(keys, Keys.Q, Keys.D, Keys.S, Keys.Z)),
                new GamePadTriggers(keys.IsKeyDown(Keys.G) ? 1f : 0f, keys.IsKeyDown(Keys.H) ? 1f : 0f),
                new GamePadButtons(buttons),
                new GamePadDPad(_button(keys, Keys.NumPad8), _button(keys, Keys.NumPad2),
                                _button(keys, Keys.NumPad4), _button(keys, Keys.NumPad6)));
        }

        private static void _map(KeyboardState _keys, Keys _key, Buttons _button, ref Buttons _buttons)
        {
            if (_keys.IsKeyDown(_key))
            {
                _buttons |= _button;
            }
        }

        private static ButtonState _button(KeyboardState _keys, Keys _key)
        {
            return _keys.IsKeyDown(_key) ? ButtonState.Pressed : ButtonState.Released;
        }

        /// <summary>
        /// Full deflection towards each held key; up is positive Y, as on a pad.
        /// </summary>
        private static Vector2 _stick(KeyboardState _keys, Keys _left, Keys _right, Keys _down, Keys _up)
        {
            return new Vector2((_keys.IsKeyDown(_right) ? 1f : 0f) - (_keys.IsKeyDown(_left) ? 1f : 0f),
                               (_keys.IsKeyDown(_up) ? 1f : 0f) - (_keys.IsKeyDown(_down) ? 1f : 0f));
        }
    }
}
