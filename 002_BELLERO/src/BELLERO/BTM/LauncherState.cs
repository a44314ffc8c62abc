/*
 * Shows a splash screen while a worker thread loads the launcher config, texts, dialogs, resources
 * and level data, then hands control to the main menu or the play state. create() builds every
 * sprite and text before starting that thread, because _loading writes into those objects and the
 * tween manager. Each frame, update() polls flags that the worker threads set last
 * (m_bLoadingDone, then m_bLoadSaveGameDone). Once loading is done it plays the intro animation.
 * When the main controller is identified it starts a second thread for the player save. When the
 * save is loaded and the key is valid, it switches state once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Linq;
using org.flixel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using BELLERO;
using BELLERO.Tween;
using BELLERO.Util;
using Microsoft.Xna.Framework.Input;
using System.Threading;
using BELLERO.States.BTM;
using BELLERO.Managers;
using BELLERO.Managers.BTM;

namespace BELLERO.BTM
{
    /// <summary>
    /// Launcher Application State
    /// takes care of all game parameters
    /// defaults copied from main app
    /// contains all precompiled settings (like dpad on/off, lang ...)
    /// in this state we first load game config
    /// and then game data
    /// </summary>
    public class LauncherState : FlxState
    {
        /// <summary>
        /// _load sets this to true, and update passes it to PlayState when the HUD menu is not
        /// used; outside code reads it through PlayOnStart.
        /// </summary>
        static private bool m_bPlayOnStart = true;

        static public bool PlayOnStart
        {
            get { return m_bPlayOnStart; }
        }

        /// <summary>
        /// _load resets this to false; it is passed to PlayState as the edit permission.
        /// </summary>
        static private bool m_bAllowEdit = false;

        static public bool AllowEdit
        {
            get { return m_bAllowEdit; }
        }

        /// <summary>
        /// Maps version key strings to descriptions; only key membership is ever checked, in
        /// _updateValidKeyAndText.
        /// </summary>
        private Dictionary<string, string> Keys;
        private string m_launcherFilename;
        /// <summary>
        /// m_bValidDone guards the final state switch so it happens once; m_bLoadSaveGameTriggered
        /// makes the save thread start only once.
        /// </summary>
        private bool m_bWaitForInputKey;
        private bool m_bValidDone;
        private bool m_bLoadSaveGameTriggered;
        private bool m_bLoadSaveGameDone;
        private bool m_bValidKey;
        /// <summary>
        /// When true, the launcher switches to MenuMainState; otherwise it goes to PlayState with
        /// m_sequence.
        /// </summary>
        private bool m_bUseHudMenu;
        private string m_sequence;
        private FlxText m_bottomText;
        private FlxText m_pressAny;
        private FlxText m_loadingText;
        private FlxText m_txtTrialInfo;
        private MultipleLinesText m_txtTrialInfoContent;
        private FlxSprite m_background;
        private FlxSprite m_frame;
        private FlxSprite m_logo;
        private FlxSprite m_logoLoading;
        private bool m_bSndTrackLaunched;
        private TweenManager m_tweenManager;
        /// <summary>
        /// Holds the current worker: first the data loading thread, then the player save thread.
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Set as the last step of _loading, so update sees it only after every load call has
        /// returned.
        /// </summary>
        private bool m_bLoadingDone;

        /// <summary>
        /// When loading ends, the frame appears at 1.2 scale and bounces down to 1.0.
        /// </summary>
        private static float FrameInitScale = 1.2f;
        private static float FrameFinalScale = 1.0f;

        /// <summary>
        /// The main logo starts at 0.2 scale, centered at 50% of the width and 20% of the height,
        /// and grows to full scale in update.
        /// </summary>
        private static float MediumLogoScaleBeginTween = 0.2f;
        private static float MediumLogoPosPercX = 0.5f;
        private static float MediumLogoPosPercY = 0.2f;

        /// <summary>
        /// Only fills the key table and the config path; content is loaded later, in create and on
        /// the worker thread.
        /// </summary>
        public LauncherState()
        {
            Dictionary<string, string> l_keys = new Dictionary<string, string>();
            l_keys.Add("<version-key-01>", "Example Studio - Xbox version");
            l_keys.Add("<version-key-02>", "Example Studio - Internal use only");
            l_keys.Add("<version-key-03>", "Example Studio - Nolife version - For evaluation purpose only");
            l_keys.Add("<version-key-04>", "Example Studio - Une version pour Lucas, tiens, oh! une rime!");
            l_keys.Add("<version-key-05>", "Example Studio - Playtest version 1.0");
            l_keys.Add("<version-key-06>", "Blocks That Matter - Joystick version - For evaluation purpose only");
            l_keys.Add("<version-key-07>", "Blocks That Matter - IndieCade version");
            l_keys.Add("<version-key-08>", "Blocks That Matter - Steamworks version");
            l_keys.Add("<version-key-09>", "Blocks That Matter - DreamBuildPlay version");
            l_keys.Add("<version-key-10>", "Blocks That Matter - GamersGate version");
            l_keys.Add("<version-key-11>", "Blocks That Matter - Impulse version");
            l_keys.Add("<version-key-12>", "Blocks That Matter - Desura version");
            l_keys.Add("<version-key-13>", "Blocks That Matter - Rock Paper Shotgun version");

            Keys = l_keys;

            m_launcherFilename = "bellero/editor/launcher";
            m_sequence = "";

        }

        /// <summary>
        /// Centers sprites as (screen - size) / 2; for example, a 1280-wide screen and a 400-wide
        /// frame gives x = 440. Later adds are drawn above earlier ones, so the main logo ends up
        /// on top.
        /// </summary>
        protected void _build()
        {
            m_background = new FlxSprite();
            m_background.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/cinematics/bg3"), false);
            m_background.x = FlxG.width * 0.5f - m_background.width * 0.5f;
            m_background.y = FlxG.height * 0.5f - m_background.height * 0.5f;
            add(m_background);

            m_frame = new FlxSprite();
            m_frame.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_cadre"), false);
            m_frame.x = FlxG.width * 0.5f - m_frame.width * 0.5f;
            m_frame.y = FlxG.height * 0.5f - m_frame.height * 0.5f;
            // Kept transparent until update reveals it after loading.
            m_frame.alpha = 0.0f;
            add( m_frame );

            m_bottomText = new FlxText(0, 0, FlxG.width);
            m_bottomText.text = "";

            m_bottomText.scale = 2.0f;
            // Placed three text heights above the bottom edge.
            m_bottomText.y = FlxG.height - m_bottomText.height * 3.0f;

            m_pressAny = new FlxText(0, 0, FlxG.width );
            m_pressAny.scale = 3.0f;
            m_pressAny.y = FlxG.height * 0.5f - m_pressAny.height * 2.0f;
            // Stays hidden until _loading has filled its text from the text database.
            m_pressAny.visible = false;


            m_loadingText = new FlxText(0, 0, FlxG.width);
            m_loadingText.scale = 2.0f;
            m_loadingText.text = "Loading... please wait!";
            m_loadingText.y = FlxG.height * 0.75f - m_bottomText.height * 2.0f;
            m_loadingText.visible = true;
        
            m_logoLoading = new FlxSprite();
            m_logoLoading.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_logo"), false);
            m_logoLoading.x = FlxG.width * 0.5f - m_logoLoading.width * 0.5f;
            m_logoLoading.y = FlxG.height * 0.5f - m_logoLoading.height * 0.5f;
            
            m_logo = new FlxSprite();
            m_logo.loadGraphic(FlxG.Content.Load<Texture2D>("bellero/textures/menus/menu_logo"), false);
            // Starts transparent and small; update fades it in and scales it to 1.
            m_logo.alpha = 0.0f;
            m_logo.x = FlxG.width * MediumLogoPosPercX - m_logo.width * 0.5f;
            m_logo.y = FlxG.height * MediumLogoPosPercY - m_logo.height * 0.5f;
            m_logo.scale = MediumLogoScaleBeginTween;

            add(m_logoLoading);
            add(m_pressAny);
            add(m_loadingText);
            add(m_bottomText);
            add(m_logo);

            // The trial texts exist only in trial mode, and _loading checks the same flag before
            // touching them.
            if (Guide.IsTrialMode)
            {
                m_txtTrialInfo = new FlxText(0, 0, FlxG.width);
                m_txtTrialInfo.text = "";
                m_txtTrialInfo.scale = 2.0f;
                m_txtTrialInfo.x = FlxG.width * 0.5f - m_txtTrialInfo.width * 0.5f;
                m_txtTrialInfo.y = FlxG.height * 0.62f - m_txtTrialInfo.height * 0.5f;
                m_txtTrialInfo.color = ColorU.YellowSub();
                m_txtTrialInfo.alpha = 0.0f;

                m_txtTrialInfoContent = new MultipleLinesText();
                m_txtTrialInfoContent.Justification = FlxJustification.Center;
                // Centered at half the width and 74% of the height.
                m_txtTrialInfoContent.initAttributes( "", Color.White, FlxG.width * 0.5f, FlxG.height * 0.74f, 2.0f, 0.0f, 3.0f);
                
                add(m_txtTrialInfo);
                add(m_txtTrialInfoContent);
            }

            m_tweenManager = new TweenManager();
            // While loading, the loading logo fades in over 0.2 s and pulses between its size and
            // 1.2 in a ping-pong loop.
            m_logoLoading.alpha = 0.0f;
            m_tweenManager.ToAlpha(m_logoLoading, 1, 0.2f, EaseType.EASE_INOUTSIN, 0, null);
            m_tweenManager.ToScale(m_logoLoading, new Vector2(1.2f), 0.5f, EaseType.EASE_OUTBOUNCE, 0, LoopType.PingPong);

            // Starts a one-second black screen fade.
            FlxG.fade.start(Color.Black, 1.0f, null, true, false );

        }

        /// <summary>
        /// Runs on the worker thread before the text database loads, so the language id is set
        /// before any text is read. It fixes the launch flags to constant values and takes the
        /// language from the lang attribute, falling back to "en".
        /// </summary>
        protected void _load()
        {
            XDocument l_Xml = FlxG.Content.Load<XDocument>(m_launcherFilename);
            if (null != l_Xml)
            {
                XElement l_Element = l_Xml.Descendants("Launcher").First<XElement>();
                if (null != l_Element)
                {

                    m_bWaitForInputKey = true;
                    m_bPlayOnStart = true;
                    m_bAllowEdit = false;
                    m_sequence = "FRIDAY";
                    m_bUseHudMenu = true;
                    m_bValidKey = true;
                }

                XAttribute l_xmlAttribute = l_Element.Attribute("lang");
                if (null != l_xmlAttribute)
                {
                    TextDataBase.Instance.LangageId(l_xmlAttribute.Value, true);
                }
                else
                {
                    TextDataBase.Instance.LangageId("en", true);
                }
            }
        }

        /// <summary>
        /// Only the presence of the key in Keys counts as valid; on a miss, the bottom text shows a
        /// message.
        /// </summary>
        protected void _updateValidKeyAndText( string key )
        {
            if (Keys.ContainsKey(key))
            {
                m_bValidKey = true;
            }
            else
            {
                m_bValidKey = false;
                m_bottomText.text = "Wrong version - please contact Example Studio to obtain a valid version";

            }
        }

        /// <summary>
        /// _build must come before the thread starts, because _loading writes to m_pressAny, the
        /// trial texts and m_tweenManager.
        /// </summary>
        public override void create()
        {
            _build();

            m_thread = new Thread(_loading);
            // Gives the worker the application's default culture, so culture-sensitive parsing and
            // formatting use it rather than the machine's culture.
            m_thread.CurrentUICulture = Utility.DefaultCulture;
            m_thread.CurrentCulture = Utility.DefaultCulture;
            m_thread.Start();
        }

        /// <summary>
        /// The order matters: _load sets the language, then the databases and resources load, then
        /// TXT_PRESS_START can be looked up. m_bLoadingDone is set last.
        /// </summary>
        protected void _loading()
        {
            _load();
            TextDataBase.Instance.load();
            DialogDataBase.Instance.load();
            ResourcesLibrary.Instance.LoadResources();
            LevelDataBase.Instance.load();
            m_pressAny.text = TextDataBase.Instance.getText("TXT_PRESS_START");

            if (Guide.IsTrialMode)
            {
                m_txtTrialInfo.text = TextDataBase.Instance.getText("TXT_TRIAL_INFO");
                m_txtTrialInfoContent.changeText( TextDataBase.Instance.getText("TXT_TRIAL_INFO_CONTENT") );

                m_tweenManager.ToAlpha(m_txtTrialInfo, 1, 0.5f, EaseType.EASE_INOUTSIN, 0, null);
                m_tweenManager.ToAlpha(m_txtTrialInfoContent, 1, 0.5f, EaseType.EASE_INOUTSIN, 0, null);
            }

            m_pressAny.visible = true;
            m_pressAny.alpha = 0.0f;
            // Fades "press start" in over 0.5 s and keeps it blinking with a ping-pong loop.
            m_tweenManager.ToAlpha(m_pressAny, 1, 0.5f, EaseType.EASE_INOUTSIN, 0, LoopType.PingPong);
            
            m_loadingText.visible = false;
            m_bLoadingDone = true;
        }

        /// <summary>
        /// Runs on the second worker thread, started only once the main controller is identified.
        /// The login and slot recovery steps run only when that precompiled option is on.
        /// m_bLoadSaveGameDone is set after the save is loaded.
        /// </summary>
        protected void _loadingPlayerSave()
        {
            TextDataBase.Instance.checkReloadPreferences();

            if (precompiler.MACRO.USE_LOGIN_AND_SLOT)
            {
                SaveManager.Instance.checkOldSave();
                SaveManager.Instance.recoverLastUserName();
            }

            SaveManager.Instance.loadGameDataNotThreaded();
            m_bLoadSaveGameDone = true;

        }

        /// <summary>
        /// Blocks until the current worker thread finishes, then clears the reference; does nothing
        /// when no thread is held.
        /// </summary>
        protected void _endThread()
        {
            if (null != m_thread)
            {
                m_thread.Join();
                m_thread = null;
            }
        }

        public override void destroy()
        {
            base.destroy();
        }

        /// <summary>
        /// Advancing the tween manager here is what animates the tweens queued by the worker
        /// threads.
        /// </summary>
        public override void update()
        {
            base.update();
            m_tweenManager.update();

            if (true == m_bLoadingDone)
            {
                // One-time intro: starts the menu music and swaps the pulsing loading logo for the
                // main logo with a fade and bounce. It also flashes white and bounces the frame
                // from 1.2 to 1.0.
                if (false == m_bSndTrackLaunched)
                {
                    MusicManager.Instance.playTracks("menu01");
                    m_bSndTrackLaunched = true;

                    m_tweenManager.ToAlpha(m_logoLoading, 0.0f, 0.25f, EaseType.EASE_INOUTSIN, 0, null);
                    m_logo.alpha = 0.0f;
                    m_tweenManager.ToAlpha(m_logo, 1, 0.5f, EaseType.EASE_INOUTSIN, 0, null);
                    m_tweenManager.ToScale(m_logo, Vector2.One, 0.5f, EaseType.EASE_OUTBOUNCE, 0, null);
                    FlxG.flash.start(Color.White, 0.2f, null, true);

                    m_frame.alpha = 1.0f;
                    m_frame.scale = FrameInitScale;
                    m_tweenManager.ToScale(m_frame, new Vector2(FrameFinalScale, FrameFinalScale), 0.5f, EaseType.EASE_OUTBOUNCE, 0, null);
                }

                // Drops the reference to the finished loading thread; the field is reused for the
                // save thread below.
                m_thread = null;

                //loading could have been done already, but we need to ensure that the controller is identified
                //after creating state, it could have been disconnected
                if ((InputManager.IsMainControllerIdentified()) && (false == m_bLoadSaveGameTriggered))
                {
                    // The flag is set before the thread starts, so later frames cannot start a
                    // second save thread.
                    m_bLoadSaveGameTriggered = true;
                    m_thread = new Thread(_loadingPlayerSave);
                    m_thread.CurrentUICulture = Utility.DefaultCulture;
                    m_thread.CurrentCulture = Utility.DefaultCulture;
                    m_thread.Start();
                }

                // All three must hold: the save is loaded, the key is valid, and no switch has
                // happened yet. With the values _load sets, m_bUseHudMenu is true, so
                // MenuMainState is chosen.
                if ((false != m_bLoadSaveGameDone) && (false != m_bValidKey) && (false == m_bValidDone))
                {
                    m_thread = null;
                    // Set before assigning the new state so later update calls skip this block.
                    m_bValidDone = true;

                    if (true == m_bUseHudMenu)
                    {
                        FlxG.state = new MenuMainState( false , true );
                    }
                    else
                    {
                        FlxG.state = new PlayState(m_bPlayOnStart, m_bAllowEdit, m_sequence);
                    }
                    FlxG.flash.start(Color.White, 0.2f, null, true);
                }
            }
        }
    }
}
