/*
 * Keeps a local list of unlocked achievement IDs, saves it to disk as a semicolon-joined string
 * and shows a fading banner for each new unlock. Init reads and parses the saved file.
 * SetAchievement records an ID, queues it for display and asks for a save. UpdateFrame writes the
 * list on a worker thread and replays IDs that arrived during a save. AlwaysUpdateFrame starts one
 * banner at a time and advances its tweens. Build must run first, since the banner sprites and
 * tween manager stay null until then; the user and cloud members return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using org.flixel;
using Microsoft.Xna.Framework;
using BELLERO.Util;
using BELLERO.Tween;
using BELLERO.Managers.BTM;
using System.Threading;

namespace BELLERO.API
{
    class XnaGameAPI : GameAPI
    {
        /// <summary>
        /// Corner the banner is placed in; changing it through SetOverlayNotificationPosition moves
        /// the graphics at once.
        /// </summary>
        private GameAPIOverlayPosition  m_overlayPositionning                   = GameAPIOverlayPosition.PositionTopRight;
        /// <summary>
        /// The same name is used to read the file in Init and to write it on the save thread.
        /// </summary>
        private string                  m_saveFilename                          = "AchievementsUnlocked";

        /// <summary>
        /// Banners still waiting to be shown; as a stack, the most recent unlock is shown first.
        /// </summary>
        private Stack<string>           m_toDisplay                             = new Stack<string>(40);
        /// <summary>
        /// Unlocked IDs in unlock order, which is also the order they are written in.
        /// </summary>
        private List<string>            m_achievementUnlocked                   = new List<string>(40); 

        private FlxGroup                m_visualElements                        = null;
        private FlxSprite               m_background                            = null;
        private FlxText                 m_achTitle                              = null;

        /// <summary>
        /// True from _buildTween until _tweenDisplayDone, so only one banner is on screen at a
        /// time.
        /// </summary>
        private bool                    m_bDisplaying                           = false;

        private TweenManager            m_tweenManager                          = null;

        private Thread                  m_thread                                = null;
        /// <summary>
        /// Set by the save thread around the write; while true, SetAchievement defers new IDs into
        /// m_toAdd.
        /// </summary>
        private bool                    m_bSaving                               = false;

        /// <summary>
        /// Raised on any change to the unlocked list and consumed by UpdateFrame, which starts one
        /// save thread per request.
        /// </summary>
        private bool                    m_bSaveNextFrame                        = false;

        /// <summary>
        /// IDs received while a save was running, replayed by UpdateFrame once it has finished.
        /// </summary>
        private List<string>            m_toAdd                                 = new List<string>(10);

        public void Build()
        {
            this._createGraphics();
        }
        protected void _createGraphics()
        {
            m_visualElements                                = new FlxGroup();

            m_background                                    = new FlxSprite();
            // A 200 by 120 box; a zero scroll factor keeps it fixed on screen whatever the camera
            // does.
            m_background                                    .createGraphic(200, 120, ColorU.YellowSub());
            m_background                                    .visible                        = false;
            m_background                                    .scrollFactor                   = Vector2.Zero;

            // The width matches the background so that centered text spans the whole box.
            m_achTitle                                      = new FlxText(0f, 0f, 200f);
            m_achTitle                                      .alignment                      = FlxJustification.Center;
            m_achTitle                                      .visible                        = false;
            m_achTitle                                      .scrollFactor                   = Vector2.Zero;
            m_achTitle                                      .color                          = Color.Black;

            m_visualElements                                .add(m_background);
            m_visualElements                                .add(m_achTitle);

            m_tweenManager                                  = new TweenManager();

            // Placement reads the sizes set above, so it must come last.
            this._positionnateGraphics();
        }
        protected void _positionnateGraphics()
        {
            // Only the background is placed per corner, for example top right on a 640-wide screen
            // gives x = 640 - 200 = 440 and y = 0.
            switch(m_overlayPositionning)
            {
                case GameAPIOverlayPosition.PositionBottomLeft:
                    m_background.x                          = 0.0f;
                    m_background.y                          = FlxG.height - m_background.height;
                    break;

                case GameAPIOverlayPosition.PositionBottomRight:
                    m_background.x                          = FlxG.width - m_background.width;
                    m_background.y                          = FlxG.height - m_background.height;
                    break;

                case GameAPIOverlayPosition.PositionTopLeft:
                    m_background.x                          = 0.0f;
                    m_background.y                          = 0.0f;
                    break;

                case GameAPIOverlayPosition.PositionTopRight:
                    m_background.x                          = FlxG.width - m_background.width;
                    m_background.y                          = 0.0f;
                    break;
            }

            // Centers the title on the background: with the box at (440, 0) and a 200-wide title,
            // x = 440 + 100 - 100 = 440 and y = 60 - height / 2.
            m_achTitle.x                                    = m_background.x + m_background.width * 0.5f   - m_achTitle.width * 0.5f;
            m_achTitle.y                                    = m_background.y + m_background.height * 0.5f  - m_achTitle.height * 0.5f;

        }
        /// <summary>
        /// A null or empty file leaves the list untouched; the result is true in every case.
        /// </summary>
        public bool Init()
        {

            String content                                  = SaveManager.Instance.readRawFile(m_saveFilename);
            if(content!=null && content.Length> 0)
            {
                _buildAchievementUnlockedList(content);
            }
            return true;
        }
        protected void _buildAchievementUnlockedList(string contentString)
        {
            m_achievementUnlocked.Clear();

            string          fullString  = contentString;
            // A saved "A;B;" splits into "A", "B" and an empty piece; pieces of one character or
            // fewer are dropped, so the trailing empty piece and one-letter IDs never reach the
            // list.
            string[]        vecWin      = fullString.Split(';');
            if(vecWin != null)
            {
                string str              = null;
                for(int i=0 ; i < vecWin.Length ; ++i)
                {
                    str                 = vecWin[i];
                    if(str != null && str.Length > 1)
                    {
                        m_achievementUnlocked.Add(str);
                    }
                }
            }
        }

        private string _buildContentSerialization()
        {
            // Each ID is followed by a separator, so ["A", "B"] becomes "A;B;", which the parser
            // reads back as the same list.
            string      serial          = "";
            for(int i=0 ; i < m_achievementUnlocked.Count ; ++i)
            {
                serial                  = serial + m_achievementUnlocked[i] + ";";
            }
            return serial;
        }
        public void ShutDown()
        {
        }

        public void SetOverlayNotificationPosition(GameAPIOverlayPosition position)
        {
            // Setting the current position again does nothing.
            if(position != m_overlayPositionning)
            {
                m_overlayPositionning                       = position;
                this._positionnateGraphics();
            }
        }

        public long GetUserID()
        {
            return 0;
        }

        public string GetUserName()
        {
            return "John Doe";
        }
        public bool RequestCurrentStats()
        {
            return true;
        }

        /// <summary>
        /// While a save runs, the ID is only queued, with no duplicate check; the check happens
        /// when UpdateFrame replays it.
        /// </summary>
        public void SetAchievement(string _ID)
        {
            if(m_bSaving == true)
            {
                m_toAdd.Add(_ID);
                return;
            }

            // An ID that is already unlocked gives no banner and no save.
            if( !m_achievementUnlocked.Contains(_ID) )
            {
                m_achievementUnlocked.Add(_ID);
                m_toDisplay.Push(_ID);

                m_bSaveNextFrame        = true;
            }
        }
        public void AlwaysUpdateFrame()
        {
            // A new banner is taken from the stack only when none is showing.
            if(m_bDisplaying == false)
            {
                if(m_toDisplay.Count>0)
                {
                    this._buildTween(m_toDisplay.Pop());
                }
            }
            else
            {
                // Tweens advance only while a banner is showing, and the next banner starts on a
                // later frame, after the completion callback.
                m_tweenManager.update();
            }
        }
        public void UpdateFrame()
        {

            /// SAVING
            if(m_bSaveNextFrame==true && m_bSaving == false)
            {
                // A thread is started only when a save was requested and none is running; it gets
                // the culture from Utility.DefaultCulture.
                m_thread                = new Thread(new ThreadStart(this.threadDelegateSaveRaw));
                m_thread                .CurrentCulture = BELLERO.Util.Utility.DefaultCulture;
                m_thread                .CurrentUICulture = BELLERO.Util.Utility.DefaultCulture;
                
                m_thread.Start();
                // Cleared right after the start, so a later change must raise the flag again to be
                // saved.
                m_bSaveNextFrame        = false;
            }

            if(m_bSaving == false)
            {
                if(m_toAdd.Count>0)
                {
                    // The queue is copied and cleared before replay because SetAchievement may add
                    // to m_toAdd again if a save starts during the loop.
                    string[] pending    = m_toAdd.ToArray();
                    m_toAdd.Clear();
                    for(int i=0 ; i < pending.Length ; ++i)
                    {
                        this.SetAchievement(pending[i]);
                    }
                }
            }
        }
        protected void _buildTween(string ach)
        {
            // Alphas are reset to zero so that each banner fades in from invisible.
            m_bDisplaying                                       = true;
            m_background.visible                                = true;
            m_achTitle.visible                                  = true;

            m_background.alpha                                  = 0.0f;
            m_achTitle.alpha                                    = 0.0f;

            float _toAlpha                                      = 1.0f; 
            float _duration                                     = 0.5f;
            // The fade-in calls pass 0.0 and the fade-out calls pass 2.0 + 0.5 = 2.5 as their
            // fifth argument; each fade lasts 0.5.
            float _betweenDuration                              = 0.5f + 1.5f;
            m_achTitle.text                                     = ach;
            m_tweenManager                                      .ToAlpha(m_background, _toAlpha, _duration,
                                                                            EaseType.EASE_INOUTSIN, 0.0f , null );
            m_tweenManager                                      .ToAlpha(m_achTitle, _toAlpha, _duration, 
                                                                            EaseType.EASE_INOUTSIN , 0.0f , null);
            m_tweenManager                                      .ToAlpha(m_background, 0.0f, _duration, 
                                                                            EaseType.EASE_INOUTSIN, _betweenDuration + _duration , null);
            // Only this last tween carries the callback, so the completion handler runs once per
            // banner.
            m_tweenManager                                      .ToAlpha(m_achTitle, 0.0f, _duration, 
                                                                            EaseType.EASE_INOUTSIN, _betweenDuration + _duration , this._tweenDisplayDone);

        }
        /// <summary>
        /// Hides the banner, drops both sprites from the tween manager and clears the flag so
        /// AlwaysUpdateFrame can start the next one.
        /// </summary>
        protected void _tweenDisplayDone(object sender , object args)
        {
            m_background.visible                                = false;
            m_achTitle.visible                                  = false;

            m_tweenManager                                      .RemoveTweenable(m_background);
            m_tweenManager                                      .RemoveTweenable(m_achTitle);

            m_bDisplaying                                       = false;
        }
        public void RenderFrame()
        {
            m_visualElements                                    .render(FlxG.spriteBatch);
        }

        /// <summary>
        /// Runs on the worker thread and serializes the list as it stands when the thread gets to
        /// it.
        /// </summary>
        protected void threadDelegateSaveRaw()
        {
            m_bSaving                               = true;
            SaveManager.Instance                    .saveRawFile(m_saveFilename, this._buildContentSerialization());
            m_bSaving                               = false;
        }

        public bool IsAchievementAchevied(string _ID)
        {
            // An empty list short-circuits to false without searching.
            if(m_achievementUnlocked.Count>0 && m_achievementUnlocked.Contains(_ID))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// With false nothing changes; with true the list is cleared and a save of an empty string
        /// is scheduled, while banners already queued in m_toDisplay still show.
        /// </summary>
        public void ResetAllStats(bool _bEraseAchievementToo)
        {
            if(_bEraseAchievementToo==true)
            {
                m_achievementUnlocked.Clear();
                m_bSaveNextFrame        = true;
            }
        }
        /// <summary>
        /// This cloud member and the ones after it return zero, false or null and store nothing.
        /// </summary>
        public int GetCloudAvailableSpace()
        {
            return 0;
        }
        public int GetCloudTotalSpace()
        {
            return 0;
        }
        public void SetCloudEnabled(bool value)
        {
        }

        public bool CloudFileExists(string _filename)
        {
            return false;
        }
        public bool CloudFileDelete(string _filename)
        {
            return false;
        }

        public long CloudFileTimestamp(string _filename)
        {
            return 0;
        }
        public int CloudFileSize(string _filename)
        {
            return 0;
        }
        public bool CloudFileWrite(string _filename , byte[] data)
        {
            return false;
        }
        public byte[] CloudFileRead(string _filename)
        {
            return null;
        }

        public bool CorrectlyInitialized()
        {
            return true;
        }
    }
}
