/*
 * Wraps flixel's gamepad and keyboard queries so the game reads input from one main controller,
 * whose index lives in a static field. The index starts at PlayerIndex.One and changes when a
 * Start press identifies a new main controller. Button checks ask the gamepad first and, when
 * keyboard handling is on, fall back to a key looked up in a button-to-key table. Keyboard helpers
 * scan a fixed key list in order and turn the first newly pressed key into a character or digit
 * for text and number entry. Sign-in and purchase checks look up the signed-in gamer at the main
 * controller's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using org.flixel;
using Microsoft.Xna.Framework.GamerServices;

namespace BELLERO.Util
{
    /// <summary>
    /// All members are static, so the whole program shares one input state, and every query reads
    /// the same stored controller index.
    /// </summary>
    class InputManager
    {
        /// <summary>
        /// Main controller index. It is replaced only by IsMainControllerIdentified, so until then
        /// every query targets PlayerIndex.One.
        /// </summary>
        protected static PlayerIndex m_playerIndex = PlayerIndex.One;
        /// <summary>
        /// Scratch target for the out parameter of every flixel call. Each query overwrites it, and
        /// only IsMainControllerIdentified reads the value back.
        /// </summary>
        protected static PlayerIndex m_outPlayerIndex;
        /// <summary>
        /// Gates the keyboard fallback in IsButtonDown, IsNewButtonPress and IsNewButtonRelease. It
        /// starts false, so those methods report gamepad state alone.
        /// </summary>
        protected static bool m_handleKeyboard = false;
        /// <summary>
        /// Scratch result shared by the button queries. Each method assigns it before reading it,
        /// so the value left between calls carries no meaning.
        /// </summary>
        protected static bool m_tmpBool;

        protected static Dictionary<Buttons, Keys> MappingGamePadKey = new Dictionary<Buttons, Keys>() {{Buttons.A, Keys.Space}, 
                                                                                                        {Buttons.X, Keys.X},
                                                                                                        {Buttons.Y, Keys.C},
                                                                                                        {Buttons.B, Keys.V},
                                                                                                        {Buttons.RightShoulder, Keys.N},
                                                                                                        {Buttons.RightTrigger, Keys.H},
                                                                                                        {Buttons.LeftShoulder, Keys.B},
                                                                                                        {Buttons.LeftTrigger, Keys.G},
                                                                                                        {Buttons.DPadUp,Keys.NumPad8 },
                                                                                                        {Buttons.DPadDown,Keys.NumPad2 },
                                                                                                        {Buttons.DPadLeft,Keys.NumPad4 },
                                                                                                        {Buttons.DPadRight,Keys.NumPad6 },
                                                                                                        {Buttons.RightThumbstickUp, Keys.Z}, 
                                                                                                        {Buttons.RightThumbstickDown, Keys.S}, 
                                                                                                        {Buttons.RightThumbstickLeft, Keys.Q }, 
                                                                                                        {Buttons.RightThumbstickRight, Keys.D },
                                                                                                        {Buttons.LeftThumbstickUp, Keys.Up}, 
                                                                                                        {Buttons.LeftThumbstickDown, Keys.Down}, 
                                                                                                        {Buttons.LeftThumbstickLeft, Keys.Left }, 
                                                                                                        {Buttons.LeftThumbstickRight, Keys.Right },
                                                                                                        {Buttons.Start, Keys.F1 },
                                                                                                        {Buttons.Back, Keys.F2 },
                                                                                                        {Buttons.LeftStick, Keys.LeftControl },
                                                                                                        {Buttons.RightStick, Keys.RightControl },
                                                                                                        {Buttons.BigButton, Keys.F3} };
        /// <summary>
        /// Keys scanned, in this order, by the character and digit readers. When several keys are
        /// newly pressed in one frame, the one earliest in this list decides the result. A key left
        /// out of the list can never be reported by those readers.
        /// </summary>
        private static Keys[] m_listKeys =
        {
            Keys.None,
            Keys.Back,
            Keys.Tab,
            Keys.Enter,
            Keys.Pause,
            Keys.CapsLock,
            Keys.Kana,
            Keys.Kanji,
            Keys.Escape,
            Keys.ImeConvert,
            Keys.ImeNoConvert,
            Keys.Space,
            Keys.PageUp,
            Keys.PageDown,
            Keys.End,
            Keys.Home,
            Keys.Left,
            Keys.Up,
            Keys.Right,
            Keys.Down,
            Keys.Select,
            Keys.Print,
            Keys.Execute,
            Keys.PrintScreen,
            Keys.Insert,
            Keys.Delete,
            Keys.Help,
            Keys.D0,
            Keys.D1,
            Keys.D2,
            Keys.D3,
            Keys.D4,
            Keys.D5,
            Keys.D6,
            Keys.D7,
            Keys.D8,
            Keys.D9,
            Keys.A,
            Keys.B,
            Keys.C,
            Keys.D,
            Keys.E,
            Keys.F,
            Keys.G,
            Keys.H,
            Keys.I,
            Keys.J,
            Keys.K,
            Keys.L,
            Keys.M,
            Keys.N,
            Keys.O,
            Keys.P,
            Keys.Q,
            Keys.R,
            Keys.S,
            Keys.T,
            Keys.U,
            Keys.V,
            Keys.W,
            Keys.X,
            Keys.Y,
            Keys.Z,
            Keys.LeftWindows,
            Keys.RightWindows,
            Keys.Apps,
            Keys.Sleep,
            Keys.NumPad0,
            Keys.NumPad1,
            Keys.NumPad2,
            Keys.NumPad3,
            Keys.NumPad4,
            Keys.NumPad5,
            Keys.NumPad6,
            Keys.NumPad7,
            Keys.NumPad8,
            Keys.NumPad9,
            Keys.Multiply,
            Keys.Add,
            Keys.Separator,
            Keys.Subtract,
            Keys.Decimal,
            Keys.Divide,
            Keys.F1,
            Keys.F2,
            Keys.F3,
            Keys.F4,
            Keys.F5,
            Keys.F6,
            Keys.F7,
            Keys.F8,
            Keys.F9,
            Keys.F10,
            Keys.F11,
            Keys.F12,
            Keys.F13,
            Keys.F14,
            Keys.F15,
            Keys.F16,
            Keys.F17,
            Keys.F18,
            Keys.F19,
            Keys.F20,
            Keys.F21,
            Keys.F22,
            Keys.F23,
            Keys.F24,
            Keys.NumLock,
            Keys.Scroll,
            Keys.LeftShift,
            Keys.RightShift,
            Keys.LeftControl,
            Keys.RightControl,
            Keys.LeftAlt,
            Keys.RightAlt,
            Keys.BrowserBack,
            Keys.BrowserForward,
            Keys.BrowserRefresh,
            Keys.BrowserStop,
            Keys.BrowserSearch,
            Keys.BrowserFavorites,
            Keys.BrowserHome,
            Keys.VolumeMute,
            Keys.VolumeDown,
            Keys.VolumeUp,
            Keys.MediaNextTrack,
            Keys.MediaPreviousTrack,
            Keys.MediaStop,
            Keys.MediaPlayPause,
            Keys.LaunchMail,
            Keys.SelectMedia,
            Keys.LaunchApplication1,
            Keys.LaunchApplication2,
            Keys.OemSemicolon,
            Keys.OemPlus,
            Keys.OemComma,
            Keys.OemMinus,
            Keys.OemPeriod,
            Keys.OemQuestion,
            Keys.OemTilde,
            Keys.ChatPadGreen,
            Keys.ChatPadOrange,
            Keys.OemOpenBrackets,
            Keys.OemPipe,
            Keys.OemCloseBrackets,
            Keys.OemQuotes,
            Keys.Oem8,
            Keys.OemBackslash,
            Keys.ProcessKey,
            Keys.OemCopy,
            Keys.OemAuto,
            Keys.OemEnlW,
            Keys.Attn,
            Keys.Crsel,
            Keys.Exsel,
            Keys.EraseEof,
            Keys.Play,
            Keys.Zoom,
            Keys.Pa1,
            Keys.OemClear
        };

        /// <summary>
        /// Buttons polled by IsAnyButtonPress. The stick-direction, stick-click and trigger entries
        /// are skipped there when analog input is excluded.
        /// </summary>
        private static Buttons[] m_listButtons =
            {
                Buttons.DPadUp, 
                Buttons.DPadDown, 
                Buttons.DPadLeft, 
                Buttons.DPadRight, 
                Buttons.Start, 
                Buttons.Back, 
                Buttons.LeftStick, 
                Buttons.RightStick, 
                Buttons.LeftShoulder, 
                Buttons.RightShoulder, 
                Buttons.BigButton, 
                Buttons.A, 
                Buttons.B, 
                Buttons.X, 
                Buttons.Y, 
                Buttons.LeftThumbstickLeft, 
                Buttons.RightTrigger, 
                Buttons.LeftTrigger, 
                Buttons.RightThumbstickUp,
                Buttons.RightThumbstickDown,
                Buttons.RightThumbstickRight,
                Buttons.RightThumbstickLeft,
                Buttons.LeftThumbstickUp,
                Buttons.LeftThumbstickDown,
                Buttons.LeftThumbstickRight
            };

        /// <summary>
        /// Read-only view of the main controller index, so callers cannot change it except through
        /// a Start press.
        /// </summary>
        public static PlayerIndex PlayerIndex
        {
            get
            {
                return m_playerIndex;
            }
        }

        /// <summary>
        /// True while any of the eight thumbstick directions counts as down. It goes through
        /// IsButtonDown, so the keyboard fallback applies here too when enabled, and it stops at
        /// the first direction found down.
        /// </summary>
        public static bool IsAnyStick()
        {
            return IsButtonDown(Buttons.RightThumbstickUp)
                || IsButtonDown(Buttons.RightThumbstickDown)
                || IsButtonDown(Buttons.RightThumbstickLeft)
                || IsButtonDown(Buttons.RightThumbstickRight)
                || IsButtonDown(Buttons.LeftThumbstickUp)
                || IsButtonDown(Buttons.LeftThumbstickDown)
                || IsButtonDown(Buttons.LeftThumbstickLeft)
                || IsButtonDown(Buttons.LeftThumbstickRight);
        }

        public static bool IsButtonDown(Buttons button)
        {
            // Held-state check on the main controller's pad. The out index flixel writes is stored
            // but not used by this method.
            m_tmpBool = FlxG.gamepads.isButtonDown(button, m_playerIndex , out m_outPlayerIndex);

            // The keyboard is consulted only when the pad says no, so a key can never hide a pad
            // press. A button absent from MappingGamePadKey would throw on this lookup.
            if (m_handleKeyboard && !m_tmpBool)
            {
                m_tmpBool = FlxG.keys.isKeyDown(MappingGamePadKey[button], m_playerIndex, out m_outPlayerIndex);
            }

            // Returns the pad result, or the key result when the pad reported false and the
            // fallback ran.
            return m_tmpBool;
        }

        public static bool IsNewButtonRelease(Buttons button)
        {
            // Follows the same pad-then-keyboard order as IsButtonDown, but is true only in the
            // frame the button goes from down to up.
            m_tmpBool = FlxG.gamepads.isNewButtonRelease(button, m_playerIndex, out m_outPlayerIndex);

            if (m_handleKeyboard && !m_tmpBool)
            {
                m_tmpBool = FlxG.keys.isNewKeyRelease(MappingGamePadKey[button], m_playerIndex, out m_outPlayerIndex);
            }

            return m_tmpBool;
        }

        /// <summary>
        /// Passes straight through to flixel without using the main controller index.
        /// </summary>
        public static bool IsNewGuidePress()
        {
            return FlxG.gamepads.isNewGuidePress();
        }

        public static bool IsNewButtonPress(Buttons button)
        {
            // Edge-triggered press: true only in the frame the button goes down on the main pad.
            // The keyboard fallback runs under the same condition as in IsButtonDown.
            m_tmpBool = FlxG.gamepads.isNewButtonPress(button, m_playerIndex, out m_outPlayerIndex);

            if (m_handleKeyboard && !m_tmpBool)
            {
                m_tmpBool = FlxG.keys.isNewKeyPress(MappingGamePadKey[button], m_playerIndex, out m_outPlayerIndex);
            }

            return m_tmpBool;
        }

        /// <summary>
        /// Returns true as soon as any listed button is newly pressed. With _bExcludeSticks true,
        /// the buttons _isAnalogButton accepts are skipped, so stick nudges, stick clicks and
        /// trigger pulls cannot count. It calls the flixel overload without a player index and
        /// never consults the keyboard.
        /// </summary>
        public static bool IsAnyButtonPress(bool _bExcludeSticks)
        {
            foreach (Buttons button in m_listButtons)
            {
                if (!(_bExcludeSticks && _isAnalogButton(button)))
                {
                    if (FlxG.gamepads.isNewButtonPress(button))
                        return true;
                }
            }

            return false;
        }

        protected static bool _isAnalogButton(Buttons _button)
        {
            // Counts both stick clicks and both triggers as analog, along with the eight stick
            // directions.
            return _button == Buttons.LeftStick
                || _button == Buttons.RightStick
                || _button == Buttons.LeftThumbstickUp
                || _button == Buttons.LeftThumbstickDown
                || _button == Buttons.LeftThumbstickLeft
                || _button == Buttons.LeftThumbstickRight
                || _button == Buttons.RightThumbstickUp
                || _button == Buttons.RightThumbstickDown
                || _button == Buttons.RightThumbstickLeft
                || _button == Buttons.RightThumbstickRight
                || _button == Buttons.LeftTrigger
                || _button == Buttons.RightTrigger;
        }


        /// <summary>
        /// Poll this each frame while waiting for a player to claim the game. It passes null
        /// instead of the stored index. When a Start press is reported, the index flixel writes to
        /// the out parameter becomes the main controller for all later queries.
        /// </summary>
        public static bool IsMainControllerIdentified()
        {
            if (FlxG.gamepads.isNewButtonPress(Buttons.Start, null, out m_outPlayerIndex))
            {
                m_playerIndex = m_outPlayerIndex;
                return true;
            }

            // With no Start press, the stored index is left unchanged.
            return false;
        }

        public static bool IsMainControllerMatchIndex(PlayerIndex _index)
        {
            // True only when _index is the current main controller.
            return _index == m_playerIndex;
        }

        public static bool IsMainControllerLoggedIn()
        {
            // Gamer.SignedInGamers yields null for an index with no signed-in profile, and that
            // case is reported as false.
            SignedInGamer gamer = Gamer.SignedInGamers[m_playerIndex];

            if (gamer == null)
                return false;

            return true;
        }

        public static bool IsMainControllerCanGoToMarketPlace()
        {
            // False when no profile is signed in at the main index. Otherwise it mirrors that
            // profile's AllowPurchaseContent privilege.
            SignedInGamer gamer = Gamer.SignedInGamers[m_playerIndex];

            if (gamer == null)
                return false;

            if (gamer.Privileges.AllowPurchaseContent)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static char GetNewKeyboardReadableKeyPress()
        {
            // Returns the character for the first newly pressed key, in m_listKeys order, that
            // maps to one, or '\0' when none does. Pressed keys without a mapping are passed over
            // and the scan goes on.
            char value = '\0';
            // Shift state is read once before the scan and applies to every key checked.
            bool upper = FlxG.keys.isKeyDown(Keys.RightShift, m_playerIndex, out m_outPlayerIndex) ||
                FlxG.keys.isKeyDown(Keys.LeftShift, m_playerIndex, out m_outPlayerIndex); 

            foreach (Keys key in m_listKeys)
            {
                if (FlxG.keys.isNewKeyPress(key, m_playerIndex, out m_outPlayerIndex))
                {
                    // Shift with D6 and keypad Subtract both give '-'. D6 without shift falls
                    // through to the digit branch and gives '6'.
                    if ((upper && key == Keys.D6) || key == Keys.Subtract)
                    {
                        value = '-';
                        break;
                    }
                    else if (upper && key == Keys.D8)
                    {
                        // Shift with D8 gives '_'. D8 alone yields '8' from the digit branch
                        // below.
                        value = '_';
                        break;
                    }
                    else if ( key == Keys.OemComma)
                    {
                        value = ',';
                        break;
                    }
                    else if (key >= Keys.A && key <= Keys.Z)
                    {
                        // Letter Keys values equal the uppercase ASCII codes (Keys.A is 65), so
                        // the cast gives 'A' to 'Z' whether or not shift is held.
                        value = (char)key;
                        break;
                    }
                    else if (key >= Keys.D0 && key <= Keys.D9)
                    {
                        // Digit-row values match '0' to '9' the same way, since Keys.D0 is 48.
                        value = (char)key;
                        break;
                    }
                    else if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                    {
                        // Keypad values sit 48 above the digit row (Keys.NumPad0 is 96), so
                        // NumPad7, which is 103, becomes 55, or '7'.
                        value = (char)(key - 48);
                        break;
                    }
                }
             
            }

            return value;
        }

        /// <summary>
        /// This method and the next two are thin wrappers over flixel's keyboard state at the main
        /// controller index, with no gamepad involved.
        /// </summary>
        public static bool IsNewKeyPress(Keys _key)
        {
            return FlxG.keys.isNewKeyPress(_key, m_playerIndex, out m_outPlayerIndex);
        }

        public static bool IsNewKeyRelease(Keys _key)
        {
            return FlxG.keys.isNewKeyRelease(_key, m_playerIndex, out m_outPlayerIndex);
        }

        public static bool IsKeyDown(Keys _key)
        {
            return FlxG.keys.isKeyDown(_key, m_playerIndex, out m_outPlayerIndex);
        }

        /// <summary>
        /// Reports the first newly pressed digit, as 0 to 9, in _value. Digit-row keys count only
        /// while shift is held, but keypad digits count regardless. It returns false, with _value
        /// left at 0, when no such key is found.
        /// </summary>
        public static bool IsNewIntergerKeyPress(out int _value)
        {
            _value = 0;
            bool upper = FlxG.keys.isKeyDown(Keys.RightShift, m_playerIndex, out m_outPlayerIndex) ||
                  FlxG.keys.isKeyDown(Keys.LeftShift, m_playerIndex, out m_outPlayerIndex);

            foreach (Keys key in m_listKeys)
            {
                if (FlxG.keys.isNewKeyPress(key, m_playerIndex, out m_outPlayerIndex))
                {
                    if (upper && key >= Keys.D0 && key <= Keys.D9)
                    {
                        // Offset from D0. For example, shift with D3 gives 51 - 48 = 3.
                        _value = (int)key - (int)Keys.D0;
                        return true;
                    }
                    else if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                    {
                        // Offset from NumPad0. For example, NumPad7 gives 103 - 96 = 7.
                        _value = (int)key - (int)Keys.NumPad0;
                        return true;
                    }

                }
            }

            return false;
        }

        public static bool IsNewMinusKeyPress()
        {
            // True in the frame shift+D6 or keypad Subtract goes down, the same pair
            // GetNewKeyboardReadableKeyPress turns into '-'. The Subtract check runs only when the
            // shifted D6 test fails.
            bool upper = FlxG.keys.isKeyDown(Keys.RightShift, m_playerIndex, out m_outPlayerIndex) ||
                 FlxG.keys.isKeyDown(Keys.LeftShift, m_playerIndex, out m_outPlayerIndex);

            if ((upper && FlxG.keys.isNewKeyPress(Keys.D6, m_playerIndex, out m_outPlayerIndex)) ||
                 FlxG.keys.isNewKeyPress(Keys.Subtract, m_playerIndex, out m_outPlayerIndex))
            {
                return true;
            }

            return false;
        }

        public static bool IsNewFloatDotKeyPress()
        {
            // Comma, period and keypad Decimal are all accepted as the decimal separator, so
            // either convention works. The checks stop at the first one that is newly pressed.
            return FlxG.keys.isNewKeyPress(Keys.OemComma, m_playerIndex, out m_outPlayerIndex) ||
                FlxG.keys.isNewKeyPress(Keys.OemPeriod, m_playerIndex, out m_outPlayerIndex) ||
                FlxG.keys.isNewKeyPress(Keys.Decimal, m_playerIndex, out m_outPlayerIndex);
        }

        public static char IsNewCharKeyPress()
        {
            // Text-entry reader that returns '\0' when no newly pressed key in m_listKeys maps to
            // a character. Digit keys are never returned by this method.
            char value = '\0';
            bool upper = FlxG.keys.isKeyDown(Keys.RightShift, m_playerIndex, out m_outPlayerIndex) ||
                   FlxG.keys.isKeyDown(Keys.LeftShift, m_playerIndex, out m_outPlayerIndex);

            foreach (Keys key in m_listKeys)
            {
                if (FlxG.keys.isNewKeyPress(key, m_playerIndex, out m_outPlayerIndex))
                {
                    // Space is checked first and ignores shift.
                    if (key == Keys.Space)
                    {
                        value = ' ';
                        break;
                    }
                    else if (key >= Keys.A && key <= Keys.Z)
                    {
                        // Shift keeps the uppercase code. Without it, adding 32 moves to
                        // lowercase, for example Keys.A (65) + 32 = 97, which is 'a'.
                        if (upper)
                        {
                            value = (char)key;
                        }
                        else
                        {
                            value = (char)(key + 32);
                        }

                        break;
                    }

                    else if (!upper)
                    {
                        // Punctuation maps only without shift: D6 gives '-', D8 gives '_', and
                        // OemComma gives ','. With shift held, any key other than Space and the
                        // letters is ignored and the scan continues.
                        if (key == Keys.D6)
                        {
                            value = '-';
                            break;
                        }
                        else if (key == Keys.D8)
                        {
                            value = '_';
                            break;
                        }
                        else if (key == Keys.OemComma)
                        {
                            value = ',';
                            break;
                        }
                        else if (key == Keys.OemPeriod)
                        {
                            value = ';';
                            break;
                        }
                    }
                }
            }
            
            return value;
        }
      
    }
}
