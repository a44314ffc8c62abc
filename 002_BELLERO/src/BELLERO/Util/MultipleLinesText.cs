/*
 * Draws a multi-line string as one sprite: the text is split on FlxText.LineDelimiter into one
 * FlxText per line, and the lines are laid out as a block centred vertically on the sprite's y.
 * The sprite's own x, y, scale, alpha and color are the source values; setters and tween methods
 * change them and then copy them onto every line through the protected helpers. As a Tweenable it
 * lets the tween manager animate position, colour, alpha and scale, while angle and volume are
 * ignored.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELLERO.Tween;
using org.flixel;

namespace BELLERO.Util
{
    public class MultipleLinesText : FlxSprite, Tweenable
    {
        private FlxText[] m_texts = null;
        private float m_interline = 0.0f;
        
        public FlxJustification Justification
        {
            get { return m_justification; }
            set { m_justification = value; }
        }
        private FlxJustification m_justification = FlxJustification.Center;

        public MultipleLinesText()
        {
            
        }

        public void updateAttributes(float _x, float _y, float _scale, float _angle, float _alpha)
        {
            // Scale is applied before positioning because line spacing depends on each text's
            // scaled height, so a scale change also forces the lines to be repositioned.
            bool bScaleChanged = scale != _scale;
            if (bScaleChanged)
            {
                scale = _scale;
                _scaleTexts();
            }

            if (x != _x
             || y != _y
             || bScaleChanged)
            {
                x = _x;
                y = _y;
                _positionnateTexts();
            }

            if (alpha != _alpha)
            {
                alpha = _alpha;
                _transparenceTexts();
            }
        }

        /// <summary>
        /// Affects only the lines that already exist; changeText builds new lines with shadows off,
        /// so this has to be called again after the text changes.
        /// </summary>
        public void updateShadowColor(Color _color, float _offset)
        {
            FlxText txt = null;
            for (int i = 0; i < m_texts.Length; i++)
            {
                txt = m_texts[i];
                if (txt != null)
                {
                    txt.UseShadow = true;
                    txt.shadow = _color;
                    txt.ShadowOffset = _offset;   
                }
            }
        }

        public void setAlpha(float _alpha)
        {
            if (alpha != _alpha)
            {
                alpha = _alpha;
                _transparenceTexts();
            }
        }

        /// <summary>
        /// The fields are set before changeText so that the lines it creates pick up the right
        /// scale and layout.
        /// </summary>
        public void initAttributes(string _text, Color _color, float _x, float _y, float _scale, float _alpha, float _interline)
        {
            x = _x;
            y = _y;
            scale = _scale;
            alpha = _alpha;
            color = _color;
            m_interline = _interline;
            
            changeText(_text);
        }
        
        public void changePosition(float _x, float _y)
        {
            x = _x;
            y = _y;

            _positionnateTexts();
        }

        public void changeText(string _text)
        {
            string[] tbl;
            // RemoveEmptyEntries drops blank lines, so consecutive delimiters add no empty row,
            // and an empty string produces no lines, which means nothing is drawn.
            tbl = _text.Split(FlxText.LineDelimiter, StringSplitOptions.RemoveEmptyEntries);
            // The lines are built aside and shown whole: the launcher's loading thread changes
            // this text while the game thread draws it.
            FlxText[] texts = new FlxText[tbl.Length];
            FlxText txt = null;
            for (int i = 0; i < texts.Length; i++)
            {
                // Each line is created as wide as the screen.
                txt = new FlxText(0.0f, 0.0f, FlxG.width);
                txt.text = tbl[i];
                txt.color = _color;
                txt.alpha = _alpha;
                txt.scale = scale;
                txt.UseSpecialBalises = true;
                txt.ComposedText = true;
                txt.UseShadow = false;
                texts[i] = txt;
            }
            m_texts = texts;
            _positionnateTexts();
        }

        public void changeAlpha(float alpha)
        {
            _alpha = alpha;
            _transparenceTexts();
        }

        /// <summary>
        /// All lines use the first line's height and width. Example: three lines of height 20 with
        /// interline 4 give a line height of 24; tY starts at y - (24*2*0.5 - 10) = y - 14, so the
        /// lines sit at y-14, y+10 and y+34. With Center justification x is the horizontal centre,
        /// so the lines are shifted left by half a line width.
        /// </summary>
        protected void _positionnateTexts()
        {
            if (m_texts != null && m_texts.Length > 0)
            {
                float lineHeight = m_texts[0].textHeight + m_interline;
                float tX = m_justification == FlxJustification.Center ? x - m_texts[0].width * 0.5f : x;
                float tY = y;
                tY -= (lineHeight * (m_texts.Length - 1)) * 0.5f - (m_texts[0].height * 0.5f);
                FlxText txt = null;
                for (int i = 0; i < m_texts.Length; i++)
                {
                    txt = m_texts[i];
                    txt.alignment = m_justification;
                    txt.x = tX;
                    txt.y = tY;
                    tY += lineHeight;
                }
            }
        }

        protected void _colorizeTexts()
        {
            if (m_texts != null && m_texts.Length > 0)
            {
                for (int i = 0; i < m_texts.Length; i++)
                {
                    m_texts[i].color = color;
                }
            }
        }

        protected void _transparenceTexts()
        {
            if (m_texts != null && m_texts.Length > 0)
            {
                for (int i = 0; i < m_texts.Length; i++)
                {
                    m_texts[i].alpha = alpha;
                }
            }
        }

        protected void _scaleTexts()
        {
            if (m_texts != null && m_texts.Length > 0)
            {
                for (int i = 0; i < m_texts.Length; i++)
                {
                    m_texts[i].scale = scale;
                }
            }
        }

        /// <summary>
        /// Only the line texts are drawn; the sprite's own graphic never is.
        /// </summary>
        public override void render(SpriteBatch spriteBatch)
        {
            if (m_texts != null && m_texts.Length > 0)
            {
                float lineHeight = m_texts[0].textHeight;
                for (int i = 0; i < m_texts.Length; i++)
                {
                    m_texts[i].render(spriteBatch);
                }
            }
        }

        public void TweenPosition(float _cx, float _cy)
        {
            // The tweener works with centre points, so the centre is converted back to a top-left
            // corner using the sprite's own width and height; GetTweenPosition performs the
            // inverse conversion.
            x = _cx - (width * 0.5f);
            y = _cy - (height * 0.5f);

            _positionnateTexts();
        }

        public void TweenColor(float _r, float _g, float _b)
        {
            color = new Color(_r, _g, _b);

             _colorizeTexts();
        }

        public void TweenAlpha(float _a)
        {
            setAlpha(_a);

            _transparenceTexts();
        }

        public void TweenAngle(float _angle)
        {
            
        }

        public void TweenScale(float _scalex, float _scaley)
        {
            // Scale is uniform: only the x component is used, and the y component is ignored.
            scale = _scalex;

            _scaleTexts();
        }

        public void TweenVolume(float _volume)
        {
            
        }

        public Vector2 GetTweenPosition()
        {
            return new Vector2(x + (width * 0.5f), y + (height * 0.5f));
        }

        public Vector2 GetTweenScale()
        {
            return new Vector2(scaleX, scaleY);
        }

        public float GetTweenAlpha()
        {
            return alpha;
        }

        /// <summary>
        /// There is no sound, so volume always reads as 0.
        /// </summary>
        public float GetTweenVolume()
        {
            return 0.0f;
        }
    }
}
