/*
 * Shows a full-screen text-entry overlay: a black backdrop, a caption near the top and the typed
 * text at mid-height, all pinned to the screen. The constructor builds the three sprites once and
 * hides them, and registerLayer must add them to a state before they can draw. beginInput fills
 * the caption and starting text and shows the overlay. update edits the text from key presses each
 * frame and reports Enter or Tab through the callbacks, and endInput hides the overlay and returns
 * the edited string. update does not check Visible itself, so the caller decides when it runs.
 */
using System;
using org.flixel;
using BELLERO.Util;
using Microsoft.Xna.Framework;

namespace BELLERO
{
    namespace UI
    {
        class MenuInputText
        {
            protected bool m_bVisible = false;

            public bool Visible { get { return m_bVisible; } }
            /// <summary>
            /// Edited text. Each change is also copied into m_inputText.text so the string and the
            /// displayed text stay the same.
            /// </summary>
            protected String m_inputTextString = "";

            private FlxText m_inputText;
            private FlxText m_labelText;
            private FlxSprite m_background;

            public OnInputDone OnInputDoneCallback;
            public OnInputCanceled OnInputCanceledCallback;

            public MenuInputText()
            {
                _buildMenu();
                _hide();
            }

            protected void _buildMenu()
            {

                m_background = new FlxSprite();
                m_background.createGraphic(FlxG.width, FlxG.height, Color.Black);
                m_labelText = new FlxText(0, 0, FlxG.width);
                m_labelText.alignment = FlxJustification.Center;
                m_labelText.text = "";
                m_inputText = new FlxText(0, 0, FlxG.width);
                m_inputText.alignment = FlxJustification.Center;
                m_inputText.text = "";
                
                // A zero scroll factor keeps every part of the overlay fixed on screen whatever
                // the camera does.
                m_background.scrollFactor = Vector2.Zero;
                m_labelText.scrollFactor = Vector2.Zero;
                m_labelText.y = 10;
                m_inputText.scrollFactor = Vector2.Zero;
                m_inputText.y = FlxG.height * 0.5f;
            }

            protected void _hide()
            {
                m_background.visible = false;
                m_labelText.visible = false;
                m_inputText.visible = false;
                m_bVisible = false;
            }

            protected void _show()
            {
                m_background.visible = true;
                m_labelText.visible = true;
                m_inputText.visible = true;
                m_bVisible = true;
            }

            /// <summary>
            /// The add order sets the drawing order: the backdrop goes first, so the caption and
            /// input text are drawn over it.
            /// </summary>
            public void registerLayer(FlxState _ownerState)
            {
                _ownerState.add(m_background);
                _ownerState.add(m_labelText);
                _ownerState.add(m_inputText);
            }

            public void beginInput(String _textDesc, String _inputInit) 
            { 
                m_labelText.text = _textDesc;
                m_inputTextString = _inputInit;
                m_inputText.text = _inputInit;
                _show();
            }

            public String endInput()
            {
                _hide();
                return m_inputTextString;
            }

            public void update()
            {
                // The else-if chain handles at most one key per call, checked in this order:
                // Enter, Tab, Backspace, then any readable character.
                if (InputManager.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Enter))
                {
                    if (OnInputDoneCallback != null)
                    {
                        // The callbacks do not hide the overlay or clear the text. Ending the
                        // input is left to endInput.
                        OnInputDoneCallback(this, null);
                        
                    }
                }
                else if (InputManager.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Tab))
                {
                    if (OnInputCanceledCallback != null)
                    {
                        OnInputCanceledCallback(this, null);
                    }
                }
                else if (InputManager.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Back))
                {
                    // Backspace on empty text does nothing. Otherwise one trailing character is
                    // dropped, so "abc" becomes "ab".
                    if (m_inputTextString.Length > 0)
                    {
                        m_inputTextString = m_inputTextString.Substring(0, m_inputTextString.Length - 1);
                        m_inputText.text = m_inputTextString;
                    }
                } else
                {
                    char pressed = InputManager.GetNewKeyboardReadableKeyPress();
                    // '\0' means no readable key was newly pressed this frame, so nothing is
                    // appended.
                    if (pressed != '\0')
                    {
                        m_inputTextString += pressed;
                        m_inputText.text = m_inputTextString;
                    }
                }
            }

        }

    }
}
