using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// Global helpers and state shared by the whole game: screen size, frame time, content,
    /// input, screen effects, camera follow, screen corrections and the state to switch to.
    /// FlxGame fills and drives it once a frame.
    /// </summary>
    public static class FlxG
    {
        /// <summary>
        /// Indexes of ArrayScreenCorrections.
        /// </summary>
        public enum eScreenCorrection
        {
            Scale,
            Saturation,
            Contrast,
            Brightness,
            RedBalance,
            GreenBalance,
            BlueBalance
        }

        public static int width { get; set; }
        public static int height { get; set; }
        /// <summary>
        /// Seconds since the previous frame, capped by FlxGame.
        /// </summary>
        public static float elapsed { get; internal set; }
        public static ContentManager Content { get; internal set; }
        public static Game Game { get; set; }
        public static SpriteBatch spriteBatch { get; internal set; }
        public static Color backColor { get; set; }
        public static uint FrameId { get; internal set; }
        public static FlxFade fade { get; internal set; }
        public static FlxFlash flash { get; internal set; }
        public static FlxQuake quake { get; internal set; }
        public static FlxConsole Console { get; internal set; }
        public static FlxKeyboard keys { get; internal set; }
        public static FlxGamepad gamepads { get; internal set; }
        /// <summary>
        /// When false, FlxGame leaves the camera where it is (the level's pause).
        /// </summary>
        public static bool DoFollowAvailable { internal get; set; } = true;
        /// <summary>
        /// Point sampling instead of linear for the whole frame.
        /// </summary>
        public static bool BELLEROUseNearTextureFiltering { internal get; set; }

        /// <summary>
        /// The state FlxGame switches to at the start of the next frame.
        /// </summary>
        public static FlxState state
        {
            set { m_requestedState = value; }
        }
        internal static FlxState m_requestedState;

        /// <summary>
        /// Camera offset added to every object's position times its scrollFactor.
        /// </summary>
        public static Vector2 scroll
        {
            get { return m_scroll; }
        }
        private static Vector2 m_scroll;

        #region Screen corrections
        /// <summary>
        /// Scale, saturation, contrast and brightness are factors (1: unchanged); the colour
        /// balances are added to their channel (0: unchanged).
        /// </summary>
        public static float[] DefaultArrayScreenCorrections { get; } = new float[] { 1f, 1f, 1f, 1f, 0f, 0f, 0f };
        public static float[] ArrayScreenCorrections { get; } = new float[] { 1f, 1f, 1f, 1f, 0f, 0f, 0f };

        public static float RenderingScale
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.Scale]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.Scale] = value; }
        }
        public static float RenderingSaturation
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.Saturation]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.Saturation] = value; }
        }
        public static float RenderingContrast
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.Contrast]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.Contrast] = value; }
        }
        public static float RenderingBrightness
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.Brightness]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.Brightness] = value; }
        }
        public static float RenderingRedBalance
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.RedBalance]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.RedBalance] = value; }
        }
        public static float RenderingGreenBalance
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.GreenBalance]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.GreenBalance] = value; }
        }
        public static float RenderingBlueBalance
        {
            get { return ArrayScreenCorrections[(int)eScreenCorrection.BlueBalance]; }
            set { ArrayScreenCorrections[(int)eScreenCorrection.BlueBalance] = value; }
        }

        public static void ResetRenderingParams()
        {
            DefaultArrayScreenCorrections.CopyTo(ArrayScreenCorrections, 0);
        }
        #endregion

        #region Sounds
        /// <summary>
        /// Sounds started through play; a state switch stops those that are not Unstopable.
        /// </summary>
        private static List<FlxSound> m_sounds = new List<FlxSound>();

        public static FlxSound play(string EmbeddedSound, float Volume, bool Looped, bool Cue)
        {
            FlxSound sound = new FlxSound();
            sound.loadEmbedded(EmbeddedSound, Looped, Cue, false);
            sound.volume = Volume;
            sound.play();
            m_sounds.Add(sound);
            return sound;
        }

        internal static void destroySounds()
        {
            foreach (FlxSound sound in m_sounds)
            {
                if (!sound.Unstopable)
                {
                    sound.destroy();
                }
            }
            m_sounds.RemoveAll(_sound => !_sound.Unstopable);
        }
        #endregion

        public static void log(string Data)
        {
            Console.log(Data);
        }

        #region Camera follow
        private static FlxObject m_followTarget;
        private static float m_followLerp;
        private static Vector2 m_followLead;
        private static Vector2? m_followMin;
        private static Vector2? m_followMax;
        /// <summary>
        /// How far the last doFollow moved the camera.
        /// </summary>
        private static Vector2 m_followMove;

        /// <summary>
        /// Centres the camera on the target at once; doFollow then eases it there each frame,
        /// Lerp being the fraction of the distance covered per second. A null target stops the
        /// follow.
        /// </summary>
        public static void follow(FlxObject Target, float Lerp)
        {
            m_followTarget = Target;
            m_followLerp = Lerp;
            if (Target != null)
            {
                m_scroll = _followScrollTarget();
                doFollow();
            }
        }

        /// <summary>
        /// Leads the camera ahead of the target by its velocity times these factors.
        /// </summary>
        public static void followAdjust(float LeadX, float LeadY)
        {
            m_followLead = new Vector2(LeadX, LeadY);
        }

        /// <summary>
        /// Keeps the screen inside the world rectangle (MinX, MinY)-(MaxX, MaxY).
        /// </summary>
        public static void followBounds(int MinX, int MinY, int MaxX, int MaxY)
        {
            m_followMin = new Vector2(-MinX, -MinY);
            m_followMax = Vector2.Min(new Vector2(-MaxX + width, -MaxY + height), m_followMin.Value);
            doFollow();
        }

        public static void doFollow()
        {
            if (m_followTarget == null)
            {
                return;
            }
            Vector2 previous = m_scroll;
            Vector2 target = _followScrollTarget() - m_followTarget.velocity * m_followLead;
            m_scroll += (target - m_scroll) * m_followLerp * elapsed;
            if (m_followMin.HasValue)
            {
                m_scroll = Vector2.Min(m_scroll, m_followMin.Value);
            }
            if (m_followMax.HasValue)
            {
                m_scroll = Vector2.Max(m_scroll, m_followMax.Value);
            }
            m_followMove = m_scroll - previous;
        }

        /// <summary>
        /// True when the last doFollow moved the camera by less than Epsilon on both axes.
        /// </summary>
        public static bool isFollowNotMove(float Epsilon)
        {
            return System.Math.Abs(m_followMove.X) < Epsilon && System.Math.Abs(m_followMove.Y) < Epsilon;
        }

        /// <summary>
        /// Drops the target, lead and bounds and puts the camera back at the origin, as a state
        /// switch does.
        /// </summary>
        internal static void unfollow()
        {
            m_followTarget = null;
            m_followLead = Vector2.Zero;
            m_followMin = null;
            m_followMax = null;
            m_followMove = Vector2.Zero;
            m_scroll = Vector2.Zero;
        }

        private static Vector2 _followScrollTarget()
        {
            return new Vector2(width * 0.5f - m_followTarget.x - m_followTarget.width * 0.5f,
                               height * 0.5f - m_followTarget.y - m_followTarget.height * 0.5f);
        }
        #endregion
    }
}
