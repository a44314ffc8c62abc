using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// A button driven by simulated mouse events: over shows the highlight image and text, left
    /// shows the normal ones, click calls the callback. Images and texts keep the place they had
    /// relative to the button when loaded.
    /// </summary>
    public class FlxButton : FlxObject
    {
        private FlxButtonClick m_callback;
        private FlxSprite m_image;
        private FlxSprite m_imageHighlight;
        private FlxText m_text;
        private FlxText m_textHighlight;
        private Vector2 m_imageOffset;
        private Vector2 m_imageHighlightOffset;
        private Vector2 m_textOffset;
        private Vector2 m_textHighlightOffset;
        private bool m_bOver;

        public FlxButton(int X, int Y, FlxButtonClick Callback)
        {
            x = X;
            y = Y;
            m_callback = Callback;
        }

        /// <summary>
        /// The text shown while highlighted.
        /// </summary>
        public string OnTextValue { get { return m_textHighlight.text; } }

        /// <summary>
        /// The button takes the normal image's size.
        /// </summary>
        public void loadGraphic(FlxSprite Image, FlxSprite ImageHighlight)
        {
            m_image = Image;
            m_imageHighlight = ImageHighlight;
            m_imageOffset = _offsetOf(Image);
            m_imageHighlightOffset = _offsetOf(ImageHighlight);
            width = Image.width;
            height = Image.height;
        }

        public void loadText(FlxText Text, FlxText TextHighlight)
        {
            m_text = Text;
            m_textHighlight = TextHighlight;
            m_textOffset = _offsetOf(Text);
            m_textHighlightOffset = _offsetOf(TextHighlight);
        }

        private Vector2 _offsetOf(FlxObject _part)
        {
            return new Vector2(_part.x - x, _part.y - y);
        }

        public void shift(float X, float Y)
        {
            x += X;
            y += Y;
        }

        public void onSimulateMouseOver()
        {
            m_bOver = true;
        }

        public void onSimulateMouseLeft()
        {
            m_bOver = false;
        }

        public void onSimulateMouseClick()
        {
            m_callback();
        }

        public override void render(SpriteBatch spriteBatch)
        {
            _renderPart(m_bOver ? m_imageHighlight : m_image, m_bOver ? m_imageHighlightOffset : m_imageOffset, spriteBatch);
            _renderPart(m_bOver ? m_textHighlight : m_text, m_bOver ? m_textHighlightOffset : m_textOffset, spriteBatch);
        }

        private void _renderPart(FlxSprite _part, Vector2 _offset, SpriteBatch spriteBatch)
        {
            if (_part != null)
            {
                _part.x = x + _offset.X;
                _part.y = y + _offset.Y;
                _part.scrollFactor = scrollFactor;
                _part.render(spriteBatch);
            }
        }
    }
}
