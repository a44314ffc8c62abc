/*
 * Hosts the game window. Command-line options are read first, then they set up the graphics device
 * and FlxG's logical size. Initialize adds the flixel game component, picks a platform game API
 * from a build-time macro and, if that API starts, registers achievements.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BELLERO.API;

namespace org.flixel
{
    public class FlxFactory : Game
    {
        private GraphicsDeviceManager _graphics;
        private FlxGame _flixelgame;

        #region Renderer preferences
        private int resX = 1280;
        private int resY = 720;
        /// <summary>
        /// Defaults of 1280x720 full screen, replaced by any values given on the command line.
        /// </summary>
        private bool _fullScreen = true;
        #endregion

        public FlxFactory(string[] args)
        {
            // Must run before the device manager is configured, because the preferences below read
            // resX, resY and _fullScreen.
            _readArgs(args);

            _graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            
            FlxG.width = resX;
            FlxG.height = resY;

            _graphics.PreferMultiSampling = false;
            _graphics.PreferredBackBufferWidth = resX;
            _graphics.PreferredBackBufferHeight = resY;

            // Toggles only when not already full screen, since toggling twice would leave windowed
            // mode.
            if (_fullScreen && !_graphics.IsFullScreen)
                _graphics.ToggleFullScreen();

            _graphics.ApplyChanges();

            FlxG.Game = this;

            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Reads flags that each take the next argument as a number, e.g. "-f 0 -w 1920 -h 1080"
        /// gives windowed 1920x1080. A flag with no following argument keeps the current value, and
        /// unknown arguments are skipped. A non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        protected void _readArgs(string[] args)
        {
            bool    fullScreen = _fullScreen;
            int     width = resX;
            int     height = resY;

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                if (arg == "-f")
                {
                    ++i;

                    if (i < args.Length)
                        fullScreen = System.Convert.ToInt32(args[i]) > 0;
                }
                else if (arg == "-w")
                {
                    ++i;

                    if (i < args.Length)
                        width = System.Convert.ToInt32(args[i]);
                }
                else if (arg == "-h")
                {
                    ++i;

                    if (i < args.Length)
                        height = System.Convert.ToInt32(args[i]);
                }
            }

            _fullScreen = fullScreen;
            resX = width;
            resY = height;
        }
#region Engine
        protected override void Initialize()
        {
            _flixelgame = new FlxGame();
            // Added before base.Initialize so the component is initialized along with the others.
            Components.Add(_flixelgame);

            base.Initialize();

            if (precompiler.MACRO.USE_BLANK_GAME_API)
            {
                GameAPIManager.BuildAPI(eGameAPI.BlankGameAPI);
            }
            else
            {
                GameAPIManager.BuildAPI(eGameAPI.X360GameAPI);
            }

            // Overlay placement and achievement registration happen only when the chosen API
            // reports a successful Init.
            if (GameAPIManager.GameAPI().Init())
            {
				GameAPIManager.GameAPI().SetOverlayNotificationPosition(GameAPIOverlayPosition.PositionTopRight);

                // Register all achievements into gamerservices
                BELLERO.Managers.BTM.AchievementManager.Instance().buildAchievements();
            }


        }  

#endregion
    }
}
