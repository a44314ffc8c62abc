using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BELLERO.Managers.BTM;
using BELLERO.States.BTM;

namespace org.flixel
{
    /// <summary>
    /// The game loop. It sets up FlxG (content, sprite batch, input, screen effects, console),
    /// starts on SplashScreenState, switches states between frames, updates and draws the state
    /// and the effects, runs the per-frame parts of sounds and achievements, and applies the screen
    /// corrections to the finished frame.
    /// </summary>
    public class FlxGame : DrawableGameComponent
    {
        /// <summary>
        /// Longest frame time given to the game, so a stall does not make objects jump.
        /// </summary>
        private const float MaxElapsed = 1f / 30f;

        internal FlxState m_state;
        /// <summary>
        /// The frame is drawn here, then copied to the back buffer, scaled and shaken.
        /// </summary>
        private RenderTarget2D m_frame;
        /// <summary>
        /// The frame after the colour corrections, made on the CPU (no shaders on this platform).
        /// </summary>
        private Texture2D m_correctedFrame;
        private Color[] m_pixels;
        /// <summary>
        /// Per channel (red, green, blue), the value each byte becomes after contrast, brightness
        /// and balance.
        /// </summary>
        private byte[] m_channelTables = new byte[3 * 256];

        /// <summary>
        /// Set by the main menu to Guide.IsTrialMode.
        /// </summary>
        public static bool CanCheckForTrialTimeOut { private get; set; }

        public FlxGame()
            : base(FlxG.Game)
        {
        }

        protected override void LoadContent()
        {
            FlxG.Content = Game.Content;
            FlxG.spriteBatch = new SpriteBatch(GraphicsDevice);
            FlxG.keys = new FlxKeyboard();
            FlxG.gamepads = new FlxGamepad();
            FlxG.fade = new FlxFade();
            FlxG.flash = new FlxFlash();
            FlxG.quake = new FlxQuake(1);
            FlxG.Console = new FlxConsole();

            m_frame = new RenderTarget2D(GraphicsDevice, FlxG.width, FlxG.height);
            m_correctedFrame = new Texture2D(GraphicsDevice, FlxG.width, FlxG.height);
            m_pixels = new Color[FlxG.width * FlxG.height];

            // Created in the first Update, after FlxFactory has built the game API.
            FlxG.state = new SplashScreenState();
        }

        public override void Update(GameTime gameTime)
        {
            FlxG.elapsed = Math.Min((float)gameTime.ElapsedGameTime.TotalSeconds, MaxElapsed);
            ++FlxG.FrameId;

            FlxG.keys.update();
            FlxG.gamepads.update();

            if (FlxG.m_requestedState != null)
            {
                _switchState();
            }

            if (FlxG.DoFollowAvailable)
            {
                FlxG.doFollow();
            }
            m_state.update();

            if (FlxG.flash.exists)
            {
                FlxG.flash.update();
            }
            if (FlxG.fade.exists)
            {
                FlxG.fade.update();
            }
            FlxG.quake.update();

            // Sound fades; MusicManager's tracks are FlxSounds, so their fades run here too. A
            // per-frame call of MusicManager itself would go right after this line.
            FlxSound.updateSounds();

            AchievementManager.Instance().update();
        }

        /// <summary>
        /// Resets the camera, the sounds started by FlxG.play and the screen effects, then ends
        /// the old state and creates the new one.
        /// </summary>
        protected void _switchState()
        {
            FlxState next = FlxG.m_requestedState;
            FlxG.m_requestedState = null;

            FlxG.unfollow();
            FlxG.destroySounds();
            FlxG.flash.stop();
            FlxG.fade.stop();
            FlxG.quake.stop();

            if (m_state != null)
            {
                m_state.destroy();
            }
            m_state = next;
            m_state.create();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = FlxG.spriteBatch;

            GraphicsDevice.SetRenderTarget(m_frame);
            GraphicsDevice.Clear(FlxG.backColor);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                              FlxG.BELLEROUseNearTextureFiltering ? SamplerState.PointClamp : SamplerState.LinearClamp,
                              DepthStencilState.None, RasterizerState.CullNone);
            m_state.render(spriteBatch);
            if (FlxG.flash.exists)
            {
                FlxG.flash.render(spriteBatch);
            }
            if (FlxG.fade.exists)
            {
                FlxG.fade.render(spriteBatch);
            }
            AchievementManager.Instance().render();
            FlxG.Console.render(spriteBatch);
            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);

            Texture2D frame = m_frame;
            if (_hasColourCorrections())
            {
                _correctColours();
                frame = m_correctedFrame;
            }

            // Scaled by RenderingScale around the screen centre, offset by the quake.
            Viewport viewport = GraphicsDevice.Viewport;
            float scale = FlxG.RenderingScale;
            Rectangle destination = new Rectangle((int)(viewport.Width * (1f - scale) * 0.5f) + FlxG.quake.x,
                                                  (int)(viewport.Height * (1f - scale) * 0.5f) + FlxG.quake.y,
                                                  (int)(viewport.Width * scale),
                                                  (int)(viewport.Height * scale));
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp,
                              DepthStencilState.None, RasterizerState.CullNone);
            spriteBatch.Draw(frame, destination, Color.White);
            spriteBatch.End();
        }

        protected bool _hasColourCorrections()
        {
            for (int i = (int)FlxG.eScreenCorrection.Saturation; i <= (int)FlxG.eScreenCorrection.BlueBalance; ++i)
            {
                if (FlxG.ArrayScreenCorrections[i] != FlxG.DefaultArrayScreenCorrections[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the frame into m_correctedFrame with the saturation (mixed with the pixel's
        /// luma), then contrast (around mid grey), brightness (a factor) and the colour balances
        /// (added to their channel) applied.
        /// </summary>
        protected void _correctColours()
        {
            float contrast = FlxG.RenderingContrast;
            float brightness = FlxG.RenderingBrightness;
            for (int channel = 0; channel < 3; ++channel)
            {
                float balance = FlxG.ArrayScreenCorrections[(int)FlxG.eScreenCorrection.RedBalance + channel];
                for (int value = 0; value < 256; ++value)
                {
                    float corrected = ((value / 255f - 0.5f) * contrast + 0.5f) * brightness + balance;
                    m_channelTables[channel * 256 + value] = (byte)(MathHelper.Clamp(corrected, 0f, 1f) * 255f + 0.5f);
                }
            }

            float saturation = FlxG.RenderingSaturation;
            m_frame.GetData(m_pixels);
            for (int i = 0; i < m_pixels.Length; ++i)
            {
                Color pixel = m_pixels[i];
                int luma = (pixel.R * 77 + pixel.G * 150 + pixel.B * 29) >> 8;
                m_pixels[i] = new Color(m_channelTables[_saturate(pixel.R, luma, saturation)],
                                        m_channelTables[256 + _saturate(pixel.G, luma, saturation)],
                                        m_channelTables[512 + _saturate(pixel.B, luma, saturation)]);
            }
            m_correctedFrame.SetData(m_pixels);
        }

        protected static int _saturate(int _value, int _luma, float _saturation)
        {
            return Math.Clamp(_luma + (int)((_value - _luma) * _saturation), 0, 255);
        }
    }
}
