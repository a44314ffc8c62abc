/*
 * Keeps a vertical list of buttons on its own layer with a scroll factor of zero, and tracks the
 * highlighted one by both index and reference. Highlighting is done by simulating mouse-over on
 * the new button and mouse-leave on the old one. Moving the selection wraps between the first and
 * last entries. The buttons scroll in 30-pixel steps until the chosen one is fully on screen.
 * Setting Visible shows or hides the whole layer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.flixel;

namespace BELLERO.UI
{
    internal class Menu
    {
        // ////////////////////////////////////////////////////
        // MEMBERS
        // ////////////////////////////////////////////////////
        private List<FlxButton> m_entries = new List<FlxButton>();
        private FlxButton m_currentEntryBtn;
        /// <summary>
        /// -1 until an entry is made current.
        /// </summary>
        private int m_currentEntryIndex = -1;
        private FlxGroup m_layer;
        private bool m_bVisible;

        // ////////////////////////////////////////////////////
        // PROPERTIES
        // ////////////////////////////////////////////////////
        public FlxButton CurrentEntry { get { return m_currentEntryBtn; } }
        public FlxGroup Layer { get { return m_layer; } }
        /// <summary>
        /// Setting true re-activates the current button, so a current entry must exist by then.
        /// </summary>
        public bool Visible { get { return m_bVisible; } set { m_bVisible = value; _showHide(); } }

        // ////////////////////////////////////////////////////
        // METHODS
        // ////////////////////////////////////////////////////
        public Menu()
        {
            m_layer = new FlxGroup();
            m_layer.scrollFactor = Vector2.Zero;
        }

        /// <summary>
        /// Takes each button off the layer, kills it and empties the list.
        /// </summary>
        protected void _destroyButtons()
        {
            foreach (FlxButton __entry in m_entries)
            {
                Layer.remove(__entry);
                __entry.kill();
            }
            m_entries.Clear();
        }

        /// <summary>
        /// Builds a button from two 200x20 images, red normally and white when highlighted, with a
        /// 50-pixel label starting at the image's horizontal middle. The button is centred
        /// horizontally at _y. With _default, the new button becomes current: its index is the list
        /// count before it is added, so the third button added gets index 2.
        /// </summary>
        protected void _addEntry(bool _default, string _text, float _y, FlxButtonClick _callback)
        {
            FlxSprite __img = new FlxSprite();
            __img.loadGraphic(null, false, false, 200, 20);
            __img.color = Color.Red;
            __img.scrollFactor = Vector2.Zero;

            FlxSprite __imgOver = new FlxSprite();
            __imgOver.loadGraphic(null, false, false, 200, 20);
            __imgOver.color = Color.White;
            __imgOver.scrollFactor = Vector2.Zero;

            FlxText __text = new FlxText(0, 0, 50, _text);
            __text.color = Color.Black;
            __text.alignment = FlxJustification.Center;
            __text.scrollFactor = Vector2.Zero;
            __text.x = __img.width * 0.5f;

            FlxButton __btn = new FlxButton(0, 0, _callback);
            __btn.scrollFactor = Vector2.Zero;
            __btn.loadGraphic(__img, __imgOver);
            __btn.loadText(__text, __text);
            __btn.x = FlxG.width * 0.5f - __img.width * 0.5f;
            __btn.y = _y;

            m_layer.add(__btn);

            if (_default)
            {
                if (m_currentEntryBtn != null)
                {
                    m_currentEntryBtn.onSimulateMouseLeft();
                }
                m_currentEntryIndex = m_entries.Count;
                m_currentEntryBtn = __btn;
                m_currentEntryBtn.onSimulateMouseOver();
            }

            m_entries.Add(__btn);
        }

        protected void _hideEntries()
        {
            foreach (FlxButton __entry in m_entries)
            {
                __entry.visible = false;
            }
        }

        /// <summary>
        /// Moves the index by _shift and wraps it once. With 3 entries, +1 from 2 gives 0 and -1
        /// from 0 gives 2. The list must not be empty, because the index is then read from it.
        /// </summary>
        protected void _updateButtonEntry(int _shift)
        {
            m_currentEntryIndex += _shift;
            if (m_currentEntryIndex < 0)
            {
                m_currentEntryIndex = m_entries.Count - 1;
            }
            else if (m_currentEntryIndex >= m_entries.Count)
            {
                m_currentEntryIndex = 0;
            }

            if (m_currentEntryBtn != null)
            {
                m_currentEntryBtn.onSimulateMouseLeft();
            }

            m_currentEntryBtn = m_entries[m_currentEntryIndex];
            m_currentEntryBtn.onSimulateMouseOver();
        }
        
        protected virtual void _showHide()
        {
            m_layer.visible = m_bVisible;
            if (m_bVisible)
            {
                m_currentEntryBtn.active = true;
            }
        }
        /// <summary>
        /// Moves every button vertically by _shiftY and updates it right away.
        /// </summary>
        protected void _shftButtons(float _shiftY)
        {
            foreach (FlxButton __btn in m_entries)
            {
                __btn.shift(0, _shiftY);
                __btn.update();
            }
        }
        /// <summary>
        /// Finds the index by a linear search comparing with Equals. If _btn is not in the list,
        /// the index ends up equal to the entry count.
        /// </summary>
        protected void _makeButtonSelected(FlxButton _btn)
        {
            if (m_currentEntryBtn != null)
            {
                m_currentEntryBtn.onSimulateMouseLeft();
            }
            // get real index
            m_currentEntryIndex = 0;
            foreach (FlxButton __btn in m_entries)
            {
                if (__btn.Equals(_btn))break;
                m_currentEntryIndex++;
            }

            m_currentEntryBtn = _btn;
            m_currentEntryBtn.onSimulateMouseOver();
        }

        protected void _selectFirstEntryByLetter(string _letter)
        {
        }
        /// <summary>
        /// Steps to the next entry (or the previous one when _bDown is false), wrapping at both
        /// ends, then scrolls until it is visible. An empty list does nothing.
        /// </summary>
        protected void _selectNearEntry(bool _bDown)
        {
            if (m_entries.Count > 0)
            {
                int sign = _bDown?1:-1;

                int index = m_currentEntryIndex + sign;
                if (index < 0)
                {
                    index = m_entries.Count - 1;
                }
                else if (index >= m_entries.Count)
                {
                    index = 0;
                }

                if (index >= 0)
                {
                    _makeButtonSelected(m_entries[index]);
                    _makeButtonVisible(m_entries[index]);
                }
            }
        }

        /// <summary>
        /// Scrolls all buttons by 30 pixels per step and recurses until the button's top is at or
        /// below 0 and its bottom is above the screen height. For example, y = -50 takes two steps,
        /// to -20 and then 10.
        /// </summary>
        protected void _makeButtonVisible(FlxButton _btn)
        {
            if (_btn.y < 0)
            {
                _shftButtons(30f);
                _makeButtonVisible(_btn);
                return;
            }

            if (_btn.y + _btn.height >= FlxG.height)
            {
               _shftButtons(-30f);
                _makeButtonVisible(_btn);
                return;
            }

        }

    }
}
