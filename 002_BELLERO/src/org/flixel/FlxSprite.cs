using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELLERO.Tween;

namespace org.flixel
{
    /// <summary>
    /// An object drawn from a texture cut into equal frames (row by row), animated through named
    /// frame lists, scaled and rotated about the frame centre, tinted by color and alpha, and
    /// mirrored when facing left.
    /// </summary>
    public class FlxSprite : FlxObject, Tweenable
    {
        /// <summary>
        /// White 2x2 texture that createGraphic stretches and tints, one for all sprites; made
        /// again for a new graphics device.
        /// </summary>
        private static Texture2D s_white;

        protected Texture2D _tex;
        protected Color _color = Color.White;
        protected float _alpha = 1f;
        /// <summary>
        /// Shift from the box (x, y) to the top-left of the drawn frame.
        /// </summary>
        public Vector2 offset;

        private int m_frameWidth;
        private int m_frameHeight;
        /// <summary>
        /// Index of the shown frame in the texture.
        /// </summary>
        private int m_frameIndex;
        /// <summary>
        /// True when _tex is the stretched white texture of createGraphic.
        /// </summary>
        private bool m_bSolid;
        private List<FlxAnim> m_animations = new List<FlxAnim>();
        private List<BelleroAnchorAnimation> m_anchors = new List<BelleroAnchorAnimation>();
        private FlxAnim m_curAnim;
        private int m_curFrame;
        private float m_frameTimer;
        private bool m_bFinished;
        private bool m_bCurFrameJustChanged;

        public float scaleX { get; set; } = 1f;
        public float scaleY { get; set; } = 1f;
        /// <summary>
        /// Sets both axes; reads the X one.
        /// </summary>
        public float scale { get { return scaleX; } set { scaleX = value; scaleY = value; } }
        /// <summary>
        /// The tint; its own alpha is not used, alpha is.
        /// </summary>
        public Color color { get { return _color; } set { _color = value; } }
        public float alpha { get { return _alpha; } set { _alpha = MathHelper.Clamp(value, 0f, 1f); } }
        public Flx2DFacing facing { get; set; } = Flx2DFacing.Right;
        /// <summary>
        /// Draws at whole pixels.
        /// </summary>
        public bool UseRounding { get; set; } = true;
        /// <summary>
        /// Set when a non-looped animation reaches its last frame, or at once for an animation with
        /// no frame rate; a looped one sets it at each wrap.
        /// </summary>
        public bool finished { get { return m_bFinished; } }
        public FlxAnim CurAnim { get { return m_curAnim; } }
        /// <summary>
        /// Position in the current animation's frame list.
        /// </summary>
        public int CurFrame { get { return m_curFrame; } }
        /// <summary>
        /// True when the last update moved the animation to another frame.
        /// </summary>
        public bool CurFrameJustChanged { get { return m_bCurFrameJustChanged; } }
        public List<FlxAnim> animations { get { return m_animations; } }

        public FlxSprite()
        {
        }

        public FlxSprite(float X, float Y)
        {
            x = X;
            y = Y;
        }

        /// <summary>
        /// Shares the texture and the anchors, copies the animations (so their delays can change
        /// apart) and takes over the current animation and frame.
        /// </summary>
        public FlxSprite(FlxSprite Source)
        {
            x = Source.x;
            y = Source.y;
            width = Source.width;
            height = Source.height;
            offset = Source.offset;
            scrollFactor = Source.scrollFactor;
            scaleX = Source.scaleX;
            scaleY = Source.scaleY;
            angle = Source.angle;
            _color = Source._color;
            _alpha = Source._alpha;
            facing = Source.facing;
            UseRounding = Source.UseRounding;
            visible = Source.visible;

            _tex = Source._tex;
            m_bSolid = Source.m_bSolid;
            m_frameWidth = Source.m_frameWidth;
            m_frameHeight = Source.m_frameHeight;
            m_frameIndex = Source.m_frameIndex;
            m_anchors.AddRange(Source.m_anchors);
            foreach (FlxAnim anim in Source.m_animations)
            {
                FlxAnim copy = new FlxAnim(anim.name, anim.frames, 0, anim.looped);
                copy.delay = anim.delay;
                copy.originalDelay = anim.originalDelay;
                m_animations.Add(copy);
                if (anim == Source.m_curAnim)
                {
                    m_curAnim = copy;
                }
            }
            m_curFrame = Source.m_curFrame;
            m_frameTimer = Source.m_frameTimer;
            m_bFinished = Source.m_bFinished;
        }

        /// <summary>
        /// A Width x Height rectangle of Color, drawn from one shared white texture.
        /// </summary>
        public FlxSprite createGraphic(int Width, int Height, Color Color)
        {
            if (s_white == null || s_white.IsDisposed)
            {
                s_white = new Texture2D(FlxG.spriteBatch.GraphicsDevice, 2, 2);
                s_white.SetData(new Color[] { Color.White, Color.White, Color.White, Color.White });
            }
            _tex = s_white;
            m_bSolid = true;
            _color = Color;
            _setFrameSize(Width, Height);
            return this;
        }

        public FlxSprite loadGraphic(Texture2D Graphic)
        {
            return loadGraphic(Graphic, false, false, 0, 0);
        }

        public FlxSprite loadGraphic(Texture2D Graphic, bool Animated)
        {
            return loadGraphic(Graphic, Animated, false, 0, 0);
        }

        /// <summary>
        /// Frames are Width x Height. A zero Width is the texture height when Animated (square
        /// frames in a strip), else the texture width; a zero Height is Width when Animated, else
        /// the texture height. A null Graphic gives a rectangle in the current color. Reverse is
        /// not needed: facing left always mirrors.
        /// </summary>
        public FlxSprite loadGraphic(Texture2D Graphic, bool Animated, bool Reverse, int Width, int Height)
        {
            if (Graphic == null)
            {
                return createGraphic(Width, Height, _color);
            }
            if (Width == 0)
            {
                Width = Animated ? Graphic.Height : Graphic.Width;
            }
            if (Height == 0)
            {
                Height = Animated ? Width : Graphic.Height;
            }
            _tex = Graphic;
            m_bSolid = false;
            _setFrameSize(Width, Height);
            return this;
        }

        private void _setFrameSize(int _width, int _height)
        {
            m_frameWidth = _width;
            m_frameHeight = _height;
            width = _width;
            height = _height;
            m_frameIndex = 0;
        }

        public void addAnimation(string Name, int[] Frames)
        {
            m_animations.Add(new FlxAnim(Name, Frames));
        }

        public void addAnimation(string Name, int[] Frames, int FrameRate, bool Looped)
        {
            m_animations.Add(new FlxAnim(Name, Frames, FrameRate, Looped));
        }

        public void play(string AnimName)
        {
            play(AnimName, false, 0);
        }

        public void play(string AnimName, bool Force)
        {
            play(AnimName, Force, 0);
        }

        /// <summary>
        /// Unless forced, asking again for the animation that is playing (looped, or not yet
        /// finished) changes nothing. An unknown name keeps the current animation.
        /// </summary>
        public void play(string AnimName, bool Force, int StartFrame)
        {
            if (!Force && m_curAnim != null && m_curAnim.name == AnimName && (m_curAnim.looped || !m_bFinished))
            {
                return;
            }
            foreach (FlxAnim anim in m_animations)
            {
                if (anim.name == AnimName)
                {
                    m_curAnim = anim;
                    // The start frame may come from another animation's length.
                    m_curFrame = MathHelper.Clamp(StartFrame, 0, anim.frames.Length - 1);
                    m_frameTimer = 0;
                    m_bFinished = anim.delay <= 0;
                    m_frameIndex = anim.frames[m_curFrame];
                    return;
                }
            }
        }

        public string getAnimName(int Index)
        {
            return m_animations[Index].name;
        }

        public void addAnchorAnimation(string Name, Vector3[] Frames)
        {
            m_anchors.Add(new BelleroAnchorAnimation(Name, Frames));
        }

        /// <summary>
        /// Null when no anchor has that name.
        /// </summary>
        public BelleroAnchorAnimation getAnchor(string Name)
        {
            return m_anchors.Find(a => a.name == Name);
        }

        /// <summary>
        /// The anchor frame of the texture frame shown now; an anchor with fewer frames holds its
        /// last one.
        /// </summary>
        public Vector3 getAnchorSyncWithAnim(BelleroAnchorAnimation Anchor)
        {
            return Anchor.frames[Math.Min(m_frameIndex, Anchor.frames.Length - 1)];
        }

        public override void update()
        {
            base.update();

            m_bCurFrameJustChanged = false;
            if (m_curAnim != null && m_curAnim.delay > 0 && (m_curAnim.looped || !m_bFinished))
            {
                m_frameTimer += FlxG.elapsed;
                while (m_frameTimer > m_curAnim.delay)
                {
                    m_frameTimer -= m_curAnim.delay;
                    int previous = m_curFrame;
                    if (m_curFrame == m_curAnim.frames.Length - 1)
                    {
                        if (m_curAnim.looped)
                        {
                            m_curFrame = 0;
                        }
                        m_bFinished = true;
                    }
                    else
                    {
                        m_curFrame++;
                    }
                    m_bCurFrameJustChanged |= m_curFrame != previous;
                    m_frameIndex = m_curAnim.frames[m_curFrame];
                }
            }
        }

        /// <summary>
        /// Top-left of the drawn frame on screen.
        /// </summary>
        protected Vector2 _getDrawXY()
        {
            Vector2 p = getScreenXY() - offset;
            if (UseRounding)
            {
                p.X = (float)Math.Floor(p.X);
                p.Y = (float)Math.Floor(p.Y);
            }
            return p;
        }

        public override void render(SpriteBatch spriteBatch)
        {
            // A sprite given no graphic draws nothing.
            if (_tex == null)
            {
                return;
            }
            Vector2 half = new Vector2(m_frameWidth * 0.5f, m_frameHeight * 0.5f);
            Vector2 drawScale = new Vector2(scaleX, scaleY);
            Rectangle? source = null;
            Vector2 origin = Vector2.One;
            if (m_bSolid)
            {
                drawScale *= half;
            }
            else
            {
                int columns = _tex.Width / m_frameWidth;
                source = new Rectangle((m_frameIndex % columns) * m_frameWidth, (m_frameIndex / columns) * m_frameHeight, m_frameWidth, m_frameHeight);
                origin = half;
            }
            spriteBatch.Draw(_tex, _getDrawXY() + half, source, new Color(_color, _alpha), MathHelper.ToRadians(angle), origin, drawScale,
                facing == Flx2DFacing.Left ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
        }

        public bool isVisibleOnScreen()
        {
            return isVisibleOnScreen(1f);
        }

        /// <summary>
        /// Whether the drawn frame, scaled by Scale about its centre, reaches into the screen.
        /// </summary>
        public bool isVisibleOnScreen(float Scale)
        {
            Vector2 p = getScreenXY() - offset;
            float halfW = m_frameWidth * 0.5f;
            float halfH = m_frameHeight * 0.5f;
            float cx = p.X + halfW;
            float cy = p.Y + halfH;
            halfW *= Math.Abs(scaleX) * Scale;
            halfH *= Math.Abs(scaleY) * Scale;
            return cx + halfW > 0 && cx - halfW < FlxG.width && cy + halfH > 0 && cy - halfH < FlxG.height;
        }

        /// <summary>
        /// Tween positions are centres of the box.
        /// </summary>
        public void TweenPosition(float _cx, float _cy)
        {
            x = _cx - width * 0.5f;
            y = _cy - height * 0.5f;
        }

        public void TweenColor(float _r, float _g, float _b)
        {
            color = new Color(_r, _g, _b);
        }

        public void TweenAlpha(float _a)
        {
            alpha = _a;
        }

        public void TweenAngle(float _angle)
        {
            angle = _angle;
        }

        public void TweenScale(float _scalex, float _scaley)
        {
            scaleX = _scalex;
            scaleY = _scaley;
        }

        /// <summary>
        /// A sprite has no volume.
        /// </summary>
        public void TweenVolume(float _volume)
        {
        }

        public Vector2 GetTweenPosition()
        {
            return new Vector2(x + width * 0.5f, y + height * 0.5f);
        }

        public Vector2 GetTweenScale()
        {
            return new Vector2(scaleX, scaleY);
        }

        public Vector3 GetTweenColor()
        {
            return _color.ToVector3();
        }

        public float GetTweenAlpha()
        {
            return alpha;
        }

        public float GetTweenAngle()
        {
            return angle;
        }

        public float GetTweenVolume()
        {
            return 0f;
        }
    }
}
