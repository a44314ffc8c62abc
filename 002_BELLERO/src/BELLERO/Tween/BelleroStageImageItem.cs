/*
 * Sprite used as an anchor for a wrapped sprite, a solid rectangle or multi-line text, and a
 * Tweenable so tween managers can drive it. The anchor's own 20x20 red graphic is drawn only when
 * the static debug flag is set; render centers the wrapped content on the anchor's center and
 * passes angle and scale along. Position tweens address that center rather than the top-left
 * corner. Alpha and color tweens act on the wrapped content, while angle and scale stay on the
 * anchor and are copied at render time. Mouse over and mouse left recolor only the anchor, so the
 * change shows only in debug rendering.
 */
using System;
using Microsoft.Xna.Framework;
using Game = org.flixel.FlxG;


namespace BELLERO.Tween
{	
    internal class BelleroStageImageItem : org.flixel.FlxSprite, Tweenable
    {
        /// <summary>
        /// Chooses which wrapped object is used; the Text constructor fills only the text field,
        /// the other two only the sprite field.
        /// </summary>
        enum Type
        {
            Sprite,
            Rect,
            Text
        };

        Type m_type;

        org.flixel.FlxSprite m_encapsulatedSprite;
        /// <summary>
        /// Static, so it turns anchor drawing on or off for every instance at once.
        /// </summary>
        public static bool RenderDebugAnchor = false;
        BELLERO.Util.MultipleLinesText m_encaptulsatedText;
        static Color ColorDefault = Color.Red;
        static Color ColorSelected = Color.Green;
              

        public BelleroStageImageItem(string _spriteName)
        {
            m_type = Type.Sprite;

            m_encapsulatedSprite = new org.flixel.FlxSprite();
            m_encapsulatedSprite.UseRounding = false;
            m_encapsulatedSprite.loadGraphic(Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(_spriteName));

            // A zero scroll factor keeps both the wrapped sprite and the anchor fixed on screen
            // while the camera scrolls.
            m_encapsulatedSprite.scrollFactor = Vector2.Zero;

            // The 20x20 anchor graphic supplies the width and height used for centering and for
            // TweenPosition.
            createGraphic(20, 20, ColorDefault);
            scrollFactor = Vector2.Zero;
        }

        public BelleroStageImageItem(float _w, float _h, Color _color)
        {
            m_type = Type.Rect;

            m_encapsulatedSprite = new org.flixel.FlxSprite();
            m_encapsulatedSprite.UseRounding = false;
            m_encapsulatedSprite.createGraphic((int)_w, (int)_h, _color);

            m_encapsulatedSprite.scrollFactor = Vector2.Zero;

            createGraphic(20, 20, ColorDefault);
            scrollFactor = Vector2.Zero;
        }

        public BelleroStageImageItem(string _textValue, Color _color, float _interlineOrZero)
        {
            m_type = Type.Text;

            m_encaptulsatedText = new BELLERO.Util.MultipleLinesText();
            m_encaptulsatedText.Justification = org.flixel.FlxJustification.Center;
            // Position is left at zero here; the real position, scale and angle are set on every
            // render.
            m_encaptulsatedText.initAttributes(_textValue, _color, 0, 0, 1, 1, _interlineOrZero);



            m_encaptulsatedText.UseRounding = false;


            scrollFactor = Vector2.Zero;
        }

        /// <summary>
        /// Only text instances have a shadow; for sprite and rectangle items this does nothing.
        /// </summary>
        public void updateShadowColor(Color _color, float _offset)
        {
            if (m_type == Type.Text)
            {
                if (m_encaptulsatedText != null)
                {
                    m_encaptulsatedText.updateShadowColor(_color, _offset);
                }
            }
        }

        public void onMouseOver()
        {
            color = ColorSelected;
        }

        public void onMouseLeft()
        {
            color = ColorDefault;
        }

        public override void render(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {

            if (m_type == Type.Text)
            {
                // Fully transparent content is not drawn at all.
                if (m_encaptulsatedText.alpha > 0)
                {
                    // Text is centered on the anchor the same way as sprites, but only the
                    // horizontal scale is passed, and its own alpha is passed back unchanged.
                    m_encaptulsatedText.updateAttributes(x + (width * 0.5f) - m_encaptulsatedText.width * 0.5f, y + (height * 0.5f) - m_encaptulsatedText.height * 0.5f, scaleX, angle, m_encaptulsatedText.alpha);

                    m_encaptulsatedText.render(spriteBatch);
                }
            }
            else
            {
                if (m_encapsulatedSprite.alpha > 0)
                {
                    // Centering example: anchor x 100 with width 20 and a sprite 64 wide gives 100
                    // + 10 - 32 = 78.
                    m_encapsulatedSprite.x = x + (width * 0.5f) - m_encapsulatedSprite.width * 0.5f;
                    m_encapsulatedSprite.y = y + (height * 0.5f) - m_encapsulatedSprite.height * 0.5f;
                    m_encapsulatedSprite.angle = angle;
                    m_encapsulatedSprite.scaleX = scaleX;
                    m_encapsulatedSprite.scaleY = scaleY;

                    m_encapsulatedSprite.render(spriteBatch);
                }
            }

            if (RenderDebugAnchor)
            {
                base.render(spriteBatch);
            }

        }

        public void TweenPosition(float _cx, float _cy)
        {
            // Converts a center to a top-left corner: center (50,50) with a 20x20 anchor gives
            // (40,40).
            this.x = _cx - width * 0.5f;
            this.y = _cy - height * 0.5f;
        }

        public void TweenColor(float _r, float _g, float _b)
        {
            if (m_type == Type.Text)
            {
                // Components are floats from 0 to 1, the same range GetTweenColor returns.
                m_encaptulsatedText.color = new Microsoft.Xna.Framework.Color(_r, _g, _b);
            }
            else
            {
                m_encapsulatedSprite.color = new Microsoft.Xna.Framework.Color(_r, _g, _b);
            }

        }

        public void TweenAlpha(float _a)
        {
            if (m_type == Type.Text)
            {
                m_encaptulsatedText.setAlpha(_a);
            }
            else
            {
                m_encapsulatedSprite.alpha = _a;
            }
        }

        /// <summary>
        /// Stored on the anchor; render copies it to the wrapped sprite or passes it to the text.
        /// </summary>
        public void TweenAngle(float _angle)
        {
            this.angle = _angle;
        }

        public void TweenScale(float _scalex, float _scaley)
        {
            scaleX = _scalex;
            scaleY = _scaley;
        }

        public Vector2 GetTweenPosition()
        {
            // Inverse of TweenPosition, so a tween started from this value leaves the item where
            // it is.
            return new Vector2(x + width * 0.5f, y + height * 0.5f);
        }

        public Vector2 GetTweenScale()
        {
            return new Vector2(scaleX, scaleY);
        }

        public float GetTweenAlpha()
        {
            if (m_type == Type.Text)
            {
                return m_encaptulsatedText.alpha;
            }
            else
            {
                return m_encapsulatedSprite.alpha;
            }
        }

        public Vector3 GetTweenColor()
        {
            if (m_type == Type.Text)
            {
                // Byte channels are divided by 255 to give 0 to 1; a channel of 255 becomes 1.0.
                return new Vector3(m_encaptulsatedText.color.R / 255.0f, m_encaptulsatedText.color.G / 255.0f, m_encaptulsatedText.color.B / 255.0f);
            }
            else
            {
                return new Vector3(m_encapsulatedSprite.color.R / 255.0f, m_encapsulatedSprite.color.G / 255.0f, m_encapsulatedSprite.color.B / 255.0f);
            }
        }
    }
}
