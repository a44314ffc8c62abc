/*
 * Runs a pause overlay on top of either a gameplay state or a cinematic replay state, reusing the
 * menu template's frame, logo and corner buttons. create builds a black dimming quad (gameplay
 * only), a level title and a blinking paused label, all hidden; registerLayer puts the overlay's
 * default group into the owner's overall layer. togglePause flips the pause flag and starts the
 * show or hide tweens, and m_bTweenDone blocks further toggles until the frame's scale tween
 * reports completion. update only runs the template logic while paused or mid-tween, and Return
 * leaves to the hub, the main menu or the cinematic's own handler.
 */
using System;
using Microsoft.Xna.Framework;
using org.flixel;
using BELLERO.BTM;
using BELLERO.Managers.BTM;
using BELLERO.Tween;

namespace BELLERO.States.BTM
{
    public class PauseFakeState : TemplateGameMenu
    {
        /// <summary>
        /// Fractions of screen height, e.g. with a height of 720 the title sits at y = 0.025 * 720
        /// = 18; the paused label is centred at 360 over gameplay and at 676.8 over cinematics.
        /// </summary>
        private static float TitlePosPercY = 0.025f;
        private static float PausePosPercYMiddle = 0.5f;
        private static float PausePosPercYBot = 0.94f;

        /// <summary>
        /// Hiding takes half as long as appearing; on show the frame shrinks from 1.2 to 1.0 and
        /// the quad fades from 0 to 0.5 alpha, and hiding reverses both.
        /// </summary>
        private static float TimeAppear = 0.5f;
		private static float TimeDisappear = 0.25f;
        private static float FrameInitScale = 1.2f;
        private static float FrameFinalScale = 1.0f;
        private static float AlphaBackgroundPauseOn = 0.5f;
        private static float AlphaBackgroundPauseOff = 0.0f;
        
        //-----------------------------------------------------------------------------------------------------------------------------
        public bool Pause
        {
            // Flips as soon as togglePause starts a transition, before its tween has finished.
            get { return m_bPause; }
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public PauseFakeState(PlayState _playStateOrNil, CinematicReplayState _cinematicStateOrNil)
        {
            m_playStateOrNil = _playStateOrNil;
            m_cinematicState = _cinematicStateOrNil;
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public override void create()
        {
            base.create();
            // Only gameplay gets the dimming quad; cinematics leave it null, and each later use
            // checks for null.
            if (m_playStateOrNil != null)
            {
                m_fullscreenQuad = new FlxSprite();
                m_fullscreenQuad.createGraphic((int)FlxG.width, (int)FlxG.height, Microsoft.Xna.Framework.Color.Black);
                m_fullscreenQuad.scrollFactor = Microsoft.Xna.Framework.Vector2.Zero;
                m_fullscreenQuad.visible = false;
                add(m_fullscreenQuad);
            }
            else
            {
                m_fullscreenQuad = null;
            }
            _templateBuildFrameAndLogo(eLogoPosition.LeftTiny);

            TextDataBase textDataBase = TextDataBase.Instance;

            // Both branches build the same three icons; only the Return label differs, quit over
            // gameplay and skip over cinematics.
            if (m_playStateOrNil != null)
            {
                _templateBuildCornerIcons(
                    eButtonAction.Return,
                    eButtonAction.Select,
                    eButtonAction.Buy);
                _templateChangeIconsTexts(
                    textDataBase.getText("TXT_QUIT"),
                    textDataBase.getText("TXT_RESUME"),
                    textDataBase.getText("TXT_BUY"));
            }
            else
            {
                _templateBuildCornerIcons(
                    eButtonAction.Return,
                    eButtonAction.Select,
                    eButtonAction.Buy);
                _templateChangeIconsTexts(
                    textDataBase.getText("TXT_SKIP"),
                    textDataBase.getText("TXT_RESUME"),
                    textDataBase.getText("TXT_BUY"));
            }

            // Buttons stay hidden until _showUp fades them in.
            _templateHideAllButtons();

            m_title = new FlxText(0f, 0f, FlxG.width);
            m_title.y = TitlePosPercY * FlxG.height;
            m_title.scale = 2f;
            m_title.alignment = FlxJustification.Center;
            m_title.scrollFactor = Vector2.Zero;
            m_title.visible = false;
            add(m_title); 

            // Fixed 200-wide box, centred horizontally from its own width.
            m_paused = new FlxText(0f, 0f, 200);
            m_paused.scale = 2f;
            m_paused.text = TextDataBase.Instance.getText("TXT_PAUSED");
            m_paused.alignment = FlxJustification.Center;
            m_paused.scrollFactor = Vector2.Zero;
            m_paused.x = FlxG.width * 0.5f - m_paused.width * 0.5f;
            m_paused.visible = false;
            // Centred vertically over gameplay; pushed near the bottom over cinematics.
            if (m_playStateOrNil != null)
            {
                m_paused.y = PausePosPercYMiddle * FlxG.height - m_paused.height * 0.5f;
            }
            else
            {
                m_paused.y = PausePosPercYBot * FlxG.height - m_paused.height * 0.5f;
            }
            add(m_paused);
            
            // The frame built by the template stays hidden until the first show.
            m_frame.visible = false; 
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public void updatePauseScreenTitle()
        {
            // Only gameplay has a level title; when no level info is found, the previous text is
            // kept.
            if (m_playStateOrNil != null)
            {  
                LevelInfo info = LevelDataBase.Instance.getLevelInfo(m_playStateOrNil.Level);
                if (info != null)
                {
                    m_title.text = info.FriendlyName; 
                }
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public override void update()
        {
            // While hidden and settled, the base menu update isn't called at all, so the overlay's
            // buttons do nothing between pauses.
            if((m_bTweenDone == false) || (m_bPause == true))
            {
                base.update();
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public override void destroy()
        {
            base.destroy();
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected override void _onReturnPressed()
        {
            if (m_playStateOrNil != null)
            {
                // With no level, Return does nothing; special levels or levels without a group go
                // straight to the main menu, regular ones go back to their hub.
                if (m_playStateOrNil.Level != null)
                {
                    LevelGroup group = m_playStateOrNil.Level.Group;
                    if (group == null || group.Flag == LevelGroup.eSpecialFlag.Specials)
                    {   //IF specials NO HUB
                        m_playStateOrNil.Level.returnToMainMenu(true);
                    }
                    else
                    { //RGULAR LEVELS
                        m_playStateOrNil.Level.returnToLevelHub();
                    }
                }
            }
            else if (m_cinematicState != null)
            {  
                // Cinematics handle Return themselves.
                m_cinematicState.onReturnPressed();
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected override void _onThanks()
        {
            _launchThanksMap();
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected override void _onSelectPressed()
        {
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public void registerLayer() 
        {
            // Gameplay takes precedence; with neither state set, the group is never added
            // anywhere.
            if (m_playStateOrNil != null)
            {
                m_playStateOrNil.addOverall(defaultGroup);
            }
            else
            {
                if(m_cinematicState != null)
                {
                    m_cinematicState.addOverall(defaultGroup);
                }
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        public void togglePause()
        {
            // A toggle during a running transition is dropped rather than queued, so rapid presses
            // can't interrupt a show or hide midway.
            if (m_bTweenDone == true)
            {
                m_bTweenDone = false;
                m_bPause = !m_bPause;
                if (m_bPause == true)
                {
                    _showUp();
                }
                else
                {
                    _hide();
                }
            }
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected void _showUp()
        {
            // The frame's scale tween is the only one with a completion callback, so it alone
            // decides when the transition is over.
            m_bTweenDone = false;
            _templateAllButtonsTransparent();
            m_frame.visible = true;
            m_frame.alpha = 1.0f;
            m_frame.scale = FrameInitScale;
            m_tweenManager.ToScale(m_frame, new Vector2(FrameFinalScale, FrameFinalScale), TimeAppear, EaseType.EASE_OUTBOUNCE, 0.0f, _tweenShowUpDone);
            m_title.visible = true;
            m_title.alpha = 0.0f; 
            m_tweenManager.ToAlpha(m_title, 1.0f, TimeAppear, EaseType.EASE_INOUTSIN, 0.0f, null);
            if (m_fullscreenQuad != null)
            {
                m_fullscreenQuad.visible = true;
                m_fullscreenQuad.alpha = AlphaBackgroundPauseOff;
                m_tweenManager.ToAlpha(m_fullscreenQuad, AlphaBackgroundPauseOn, TimeAppear, EaseType.EASE_INOUTSIN, 0.0f, null);
            }
            m_paused.visible = true;
            m_paused.alpha = 0.0f;
            // Loops its alpha every 0.2 in ping-pong to blink; this tween has no completion
            // callback.
            m_tweenManager.ToAlpha(m_paused, 1.0f, 0.2f, EaseType.EASE_INOUTSIN, 0.0f, LoopType.PingPong);
            _tweenAlphaToButtons(0.0f, 1.0f, TimeAppear);
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected void _hide()
        {
            m_bTweenDone = false; 
            m_frame.visible = true;
            m_frame.scale = FrameFinalScale;
            // Grows back to 1.2 while everything fades; _tweenHideDone then hides the pieces once
            // this tween ends.
            m_tweenManager.ToScale(m_frame, new Vector2(FrameInitScale, FrameInitScale), TimeDisappear, EaseType.EASE_OUTBOUNCE, 0.0f, _tweenHideDone);
            if (m_fullscreenQuad != null)
            {
                m_fullscreenQuad.visible = true;
                m_fullscreenQuad.alpha = AlphaBackgroundPauseOn;
                m_tweenManager.ToAlpha(m_fullscreenQuad, AlphaBackgroundPauseOff, TimeDisappear, EaseType.EASE_INOUTSIN, 0.0f, null);
            }
            // Unlike the frame, the logo is made visible here but never hidden again by
            // _tweenHideDone.
            m_logo.visible = true;
            m_tweenManager.ToAlpha(m_title, 0.0f, TimeDisappear, EaseType.EASE_INOUTSIN, 0.0f, null);
            _tweenAlphaToButtons(1.0f, 0.0f, TimeDisappear);            
			// Given the hide duration; the paused label is only made invisible in _tweenHideDone.
			m_tweenManager.BreakLoop(TimeDisappear);
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected void _tweenShowUpDone(object _sender, EventArgs _e)
        {
            m_bTweenDone = true;
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        protected void _tweenHideDone(object _sender, EventArgs _e)
        {
            // Hiding waits for the tween so that the fades can play out; setting m_bTweenDone
            // afterwards stops update from calling the base logic.
            m_frame.visible = false;
            m_title.visible = false;
            m_paused.visible = false;
            if (m_fullscreenQuad != null)
            {
                m_fullscreenQuad.visible = false;
            }
            m_bTweenDone = true;
            _templateHideAllButtons();
        }
        //-----------------------------------------------------------------------------------------------------------------------------
        private bool m_bPause;
        /// <summary>
        /// Set only from the constructor; a null value sends every branch to the cinematic path.
        /// </summary>
        protected PlayState m_playStateOrNil;
        protected CinematicReplayState m_cinematicState;
        /// <summary>
        /// Starts true so the first togglePause is accepted.
        /// </summary>
        protected bool m_bTweenDone = true;
        protected FlxText m_title; 
        protected FlxText m_paused;
        /// <summary>
        /// Null when the overlay sits over a cinematic.
        /// </summary>
        private FlxSprite m_fullscreenQuad;
    }
}
