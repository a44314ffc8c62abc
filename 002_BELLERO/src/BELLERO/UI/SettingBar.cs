/*
 * Draws and edits one screen-correction value held in FlxG.ArrayScreenCorrections: a centred label
 * over a black bar, with a royal-blue fill showing where the value sits between min and max. The
 * constructor reads the current value and builds the sprites on the given layer. While active,
 * update() moves the value with the left stick, clamps it and writes it back to the shared array.
 * setActive only recolours the label, and showHide only toggles visibility.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using org.flixel;

namespace BELLERO.UI
{
    internal class SettingBar
    {
        // ////////////////////////////////////////////////////
        // MEMBERS
        // ////////////////////////////////////////////////////
        private FlxText m_text;
        private FlxSprite m_barBackground;
        private FlxSprite m_barForeGround;
        /// <summary>
        /// Picks both the label and the slot in FlxG.ArrayScreenCorrections that this bar reads and
        /// writes.
        /// </summary>
        private FlxG.eScreenCorrection m_associatedValue;
        private float m_value;
        private float m_defaultValue;
        private float m_min;
        private float m_max;
        private FlxGroup m_layer;
        private bool m_bActive;
        private float m_centerx;
        private float m_centery;

        // ////////////////////////////////////////////////////
        // METHODS
        // ////////////////////////////////////////////////////
        public SettingBar(FlxG.eScreenCorrection _associatedValue, float _min, float _max, FlxGroup _layer, float _centerx, float _centery, float _defaultValue)
        {
            m_associatedValue = _associatedValue;
            m_layer = _layer;
            m_min = _min;
            m_max = _max;
            m_centerx = _centerx;
            m_centery = _centery;
            m_defaultValue = _defaultValue;
            m_value = FlxG.ArrayScreenCorrections[(int)m_associatedValue];
            _build();
        }

        /// <summary>
        /// Enum values not listed in the switch keep the label "none". The background is a quarter
        /// of the screen wide and twice the text height, centred on the label.
        /// </summary>
        protected void _build()
        {
            string __text = "none";

            switch (m_associatedValue)
            {
                case FlxG.eScreenCorrection.Saturation: __text = "Saturation"; break;
                case FlxG.eScreenCorrection.Scale: __text = "Screen Size"; break;
                case FlxG.eScreenCorrection.Brightness: __text = "Brightness"; break;
                case FlxG.eScreenCorrection.Contrast: __text = "Constrast"; break;
                case FlxG.eScreenCorrection.RedBalance: __text = "Red Color Balance"; break;
                case FlxG.eScreenCorrection.GreenBalance: __text = "Green Color Balance"; break;
                case FlxG.eScreenCorrection.BlueBalance: __text = "Blue Color Balance"; break;
            }

            m_text = new FlxText(0f, 0f, FlxG.width, __text);
            m_text.alignment = FlxJustification.Center;
            m_text.x = m_centerx - (m_text.width * 0.5f);
            m_text.y = m_centery - ( m_text.height * 0.5f );

            m_barBackground = new FlxSprite();
            m_barBackground.createGraphic((int)(FlxG.width * 0.25f), (int)(m_text.height * 2), Color.Black);
            m_barBackground.scrollFactor = Vector2.Zero;
            m_barBackground.x = (m_text.x + m_text.width * 0.5f) - (m_barBackground.width * 0.5f);
            m_barBackground.y = (m_text.y + m_text.height * 0.5f) - (m_barBackground.height * 0.5f);

            m_barForeGround = new FlxSprite();
            // The fill starts 0 wide and is 80% of the background's height. Its width is set by
            // _refreshProgressBar.
            m_barForeGround.createGraphic(0, (int)(m_barBackground.height - m_barBackground.height * 0.2f), Color.RoyalBlue);
            m_barForeGround.scrollFactor = Vector2.Zero;

            m_layer.add(m_barBackground);
            m_layer.add(m_barForeGround);
            m_layer.add(m_text);

            _refreshProgressBar();
        }

        public void setActive(bool _bActive)
        {
            m_bActive = _bActive;

            if (_bActive)
            {
                m_text.color = Color.Red;
                return;
            }
            m_text.color = Color.White;
        }

        /// <summary>
        /// Places the fill at the background's left edge, centred vertically, with a width
        /// proportional to the value. With min 0, max 2 and value 0.5, the ratio is 0.25, so the
        /// fill covers a quarter of the background.
        /// </summary>
        protected void _refreshProgressBar()
        {
            m_barForeGround.x = m_barBackground.x;
            m_barForeGround.y = m_barBackground.y + m_barBackground.height * 0.5f - m_barForeGround.height * 0.5f;
            float percX = (m_value - m_min) / (m_max - m_min);
            m_barForeGround.width = percX * m_barBackground.width;
        }

        /// <summary>
        /// Does nothing unless active. Holding left or right changes the value by 0.1 per second,
        /// about 0.0017 per frame at 60 fps. Left wins if both are down.
        /// </summary>
        public void update()
        {
            if (m_bActive)
            {
                // left stick
                bool __change = false;
                float __deltaValue = 0;

                if (Util.InputManager.IsButtonDown(Buttons.LeftThumbstickLeft))
                {
                    __deltaValue = -FlxG.elapsed * 0.1f;
                }
                else if (Util.InputManager.IsButtonDown(Buttons.LeftThumbstickRight))
                {
                    __deltaValue = FlxG.elapsed * 0.1f;
                }

                // X resets to the default and zeroes the delta, so the reset is not nudged or
                // clamped in the same frame.
                if (Util.InputManager.IsNewButtonPress(Buttons.X))
                {
                    m_value = m_defaultValue;
                    __change = true;
                    __deltaValue = 0;
                }

                // apply modification
                if (__deltaValue != 0)
                {
                    m_value += __deltaValue;

                    // Clamping runs only after a stick move, keeping stick-driven values within
                    // [m_min, m_max].
                    if (m_value > m_max)
                    {
                        m_value = m_max;
                    }
                    else if (m_value < m_min)
                    {
                        m_value = m_min;
                    }
                    __change = true;
                }

                // The shared array and the bar change only on frames where the value did.
                if (__change)
                {
                    _refreshProgressBar();
                    FlxG.ArrayScreenCorrections[(int)m_associatedValue] = m_value;
                }
            }
        }

        /// <summary>
        /// Only visibility changes; whether the bar is active stays as it was.
        /// </summary>
        public void showHide(bool _bShow)
        {
            m_text.visible = _bShow;
            m_barBackground.visible = _bShow;
            m_barForeGround.visible = _bShow;
        }
    }
}
