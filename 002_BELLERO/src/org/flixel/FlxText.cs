using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// Text in a box of the given width: one line per LineDelimiter, each placed left, centred or
    /// right inside the width, drawn in the sprite's colour, alpha and scale, with an optional
    /// shadow behind. Its height is that of its lines. It is fixed to the screen (scrollFactor
    /// zero) until given another scroll factor.
    /// </summary>
    public class FlxText : FlxSprite
    {
        /// <summary>
        /// The line break that texts carry.
        /// </summary>
        public static string[] LineDelimiter = { "[r]" };

        private static SpriteFont s_defaultFont;

        private SpriteFont m_font;
        private string m_text = "";
        private string[] m_lines = { "" };

        public FlxJustification alignment { get; set; } = FlxJustification.Center;
        public Color shadow { get; set; } = Color.Black;
        public bool UseShadow { get; set; }
        public float ShadowOffset { get; set; } = 1f;
        /// <summary>
        /// The colour drawn behind the glyphs: the shadow's.
        /// </summary>
        public Color backColor { get { return shadow; } }
        public bool UseSpecialBalises { get; set; }
        public bool ComposedText { get; set; }
        public bool antialiasing { get; set; }

        public FlxText(float X, float Y, float Width)
            : this(X, Y, Width, "")
        {
        }

        public FlxText(float X, float Y, float Width, string Text)
            : base(X, Y)
        {
            width = Width;
            text = Text;
            // Texts are screen-fixed unless given a scroll factor (world texts set theirs).
            scrollFactor = Vector2.Zero;
        }

        public string text
        {
            get { return m_text; }
            set
            {
                m_text = value;
                m_lines = value.Split(LineDelimiter, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// The content asset bellero/fonts/default, loaded on first use and again once its
        /// content manager is gone.
        /// </summary>
        private SpriteFont _font
        {
            get
            {
                if (m_font != null)
                {
                    return m_font;
                }
                if (s_defaultFont == null || s_defaultFont.Texture.IsDisposed)
                {
                    s_defaultFont = FlxG.Content.Load<SpriteFont>("bellero/fonts/default");
                }
                return s_defaultFont;
            }
        }

        public float textHeight
        {
            get { return m_lines.Length * _font.LineSpacing * scaleY; }
        }

        public override float height
        {
            get { return textHeight; }
        }

        /// <summary>
        /// A null Font means the default font.
        /// </summary>
        public FlxText setFormat(SpriteFont Font, float Scale, Color Color, FlxJustification Alignment, Color ShadowColor)
        {
            m_font = Font;
            scale = Scale;
            color = Color;
            alignment = Alignment;
            shadow = ShadowColor;
            return this;
        }

        public override void render(SpriteBatch spriteBatch)
        {
            SpriteFont font = _font;
            Vector2 drawScale = new Vector2(scaleX, scaleY);
            Vector2 p = _getDrawXY();
            for (int i = 0; i < m_lines.Length; i++)
            {
                float lineX = p.X;
                if (alignment != FlxJustification.Left)
                {
                    float free = width - font.MeasureString(m_lines[i]).X * scaleX;
                    lineX += alignment == FlxJustification.Center ? free * 0.5f : free;
                }
                if (UseRounding)
                {
                    lineX = (float)Math.Floor(lineX);
                }
                if (UseShadow)
                {
                    spriteBatch.DrawString(font, m_lines[i], new Vector2(lineX + ShadowOffset, p.Y + ShadowOffset), new Color(shadow, _alpha), 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                }
                spriteBatch.DrawString(font, m_lines[i], new Vector2(lineX, p.Y), new Color(_color, _alpha), 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                p.Y += font.LineSpacing * scaleY;
            }
        }
    }
}
