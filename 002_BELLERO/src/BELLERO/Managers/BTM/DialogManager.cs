/*
 * Runs one on-screen dialog as a state machine that update() advances, one state per call.
 * startDialog only loads the dialog and picks its sounds. Each update then moves the state through
 * Starting, Appearing, Dialoging, Disappearing and Ending, then back to Inactive. In Dialoging,
 * steps advance on the A button when the dialog needs validation, and B ends the dialog early;
 * otherwise each step ends after its own timer. The HUD sprites and texts are built once in the
 * constructor and only have their visibility changed later.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using org.flixel;

using BELLERO.Tween;
using BELLERO.Util;

namespace BELLERO.Managers.BTM
{
    public class DialogManager
    {
        static float TextOffsetY = -10f; // because text baseline is lower

        public enum eDialogState // one state need one update done before to goes to the next one
        {
            eDialogState_Inactive = 0, // default start state
            eDialogState_Starting,
            eDialogState_Appearing,
            eDialogState_Dialoging, // the dialog boss, will goes to the next until it is the last one
            eDialogState_Disappearing, // the entire dialog goes away
            eDialogState_Ending, // clean for next time
        }
        /// <summary>
        /// Starts at Inactive (value 0), so update does nothing until startDialog is called.
        /// </summary>
        protected DialogManager.eDialogState m_dialogState;

        // To instanciate ui
        protected Level m_level;
        protected FlxSprite m_bubble;
        protected FlxSprite m_portrait;
        protected FlxSprite m_button;
        protected FlxText m_txt;
        protected FlxText m_txtSkip;
        protected string m_txtSkipStr = "";
        /// <summary>
        /// Copied from the dialog's NeedValidation in Starting. It chooses key mode or timer mode,
        /// and whether the player gets the begin and end control messages.
        /// </summary>
        protected bool m_bWaitForKey = true;

        // To mannage switching
        protected TweenManager m_tweenManager;

        // To handle current dialog
        protected Dialog m_dialog;

        // To handle sound
        protected FlxSound m_sndEntrance;
        protected FlxSound m_sndExit;
        protected FlxSound m_sndValid;
        // To handle default sounds
        protected FlxSound m_sndEntranceDefault;
        protected FlxSound m_sndExitDefault;
        protected FlxSound m_sndValidDefault;

        // To handle timer mode
        private float m_timeMaxElapsed = 0f;
        /// <summary>
        /// In timer mode, this grows by FlxG.elapsed each frame until it passes m_timeMaxElapsed.
        /// </summary>
        private float m_timeElapsed = 0f;

        // To manage step
        protected int m_numDialogStep;
        /// <summary>
        /// Index of the current entry in m_dialog.DialogSteps. It is set to 0 in Starting and
        /// raised only by _nextDialogStep.
        /// </summary>
        protected int m_dialogStep;

        public DialogManager( Level _level )
        {
            m_level = _level;
            _build();
        }

        protected void _build()
        {
            // sounds
            m_sndEntranceDefault = new FlxSound();
            // Used whenever startDialog is given null for a sound, so after startDialog each of
            // the three sound fields holds a sound.
            m_sndEntranceDefault.loadEmbedded( "appel entrant", false, true, true );
            m_sndExitDefault = new FlxSound();
            m_sndExitDefault.loadEmbedded( "appel sortant", false, true, true );
            m_sndValidDefault = new FlxSound();
            m_sndValidDefault.loadEmbedded( "affiche txt", false, true, true );

            // instantiate ui
            m_bubble = m_level.instanciateSprite( "bialog_bubble" );
            m_portrait = m_level.instanciateSprite( "portraits" );
            m_button = m_level.instanciateSprite( "buttons_plalette" );
            m_bubble.scrollFactor = Vector2.Zero;
            m_portrait.scrollFactor = Vector2.Zero;
            m_button.scrollFactor = Vector2.Zero;

            // The bubble is centred horizontally first, because the portrait and the button are
            // placed from its x. For example, FlxG.width 800 and a bubble 600 wide give bubble x
            // 100 and portrait x 140.
            m_bubble.x = FlxG.width * 0.5f - m_bubble.width * 0.5f;
            m_portrait.x = m_bubble.x + 40f;
            m_portrait.y = m_bubble.y - 2f;
            m_button.x = m_bubble.x + m_bubble.width - m_button.width - 5f - 60f;
            m_button.y = m_bubble.y + m_bubble.height - m_button.height - 5f - 80f;

		    // text
            float left = m_portrait.x + m_portrait.width + 5f;
            float right = m_button.x + m_button.width*0.5f;
            // The text box starts 5 pixels right of the portrait and ends at the button's centre,
            // and its width is right minus left. It is placed at the bubble's vertical middle,
            // moved up by TextOffsetY.
            m_txt = new FlxText( left, m_bubble.y + m_bubble.height * 0.5f + TextOffsetY, right - left );
            m_txt.UseSpecialBalises = true;
            m_txt.setFormat(null, 2f, m_txt.color, FlxJustification.Left, m_txt.backColor);

		    // hide all
		    m_bubble.visible = false;
		    m_portrait.visible = false;
		    m_button.visible = false;
		    m_txt.visible = false;

		    // skip text
		    m_txtSkip = new FlxText(m_bubble.x+m_bubble.width*0.5f-150f, m_bubble.y + m_bubble.height * 0.75f, 300f);
		    m_txtSkip.text = "";
		    // The skip label is fetched once here; Appearing puts "(B)" in front of it each time a
		    // dialog is shown.
		    m_txtSkipStr = TextDataBase.Instance.getText("TXT_SKIP_ALL");
		    m_txtSkip.setFormat(null, 1.1f, Color.White, FlxJustification.Center, Color.White);
		    m_txtSkip.visible = false;

		    // add to layer
		    m_level.LayerHud.add(m_bubble);
		    // All parts stay in the HUD layer for the manager's whole life; dialogs only show and
		    // hide them.
		    m_level.LayerHud.add(m_portrait);
		    m_level.LayerHud.add(m_button);
		    m_level.LayerHud.add(m_txt);
		    m_level.LayerHud.add(m_txtSkip);

		    // Tweens
		    m_tweenManager = new TweenManager();
        }

        public void startDialog( string _dialogId, FlxSound _sndEntranceOrNil = null, FlxSound _sndExitOrNil = null, FlxSound _sndValidOrNil = null )
        {
            // Nothing is shown yet. The next update runs Starting, which does the setup. Calling
            // this again during a dialog sends it back to Starting.
            m_dialog = DialogDataBase.Instance.getDialog( _dialogId );
            m_sndEntrance = (_sndEntranceOrNil!=null) ? _sndEntranceOrNil : m_sndEntranceDefault;
            m_sndExit = (_sndExitOrNil!=null) ? _sndExitOrNil : m_sndExitDefault;
            m_sndValid = (_sndValidOrNil!=null) ? _sndValidOrNil : m_sndValidDefault;
            m_dialogState = DialogManager.eDialogState.eDialogState_Starting;
        }

        protected void _initStep()
        {
            // Sets the portrait animation and the text for the current step. The timer is reset
            // only in timer mode, so m_bWaitForKey must already be set, as Starting does before
            // calling this.
            m_portrait.play(m_dialog.DialogSteps[m_dialogStep].PortraitAnimId);
            m_txt.text = TextDataBase.Instance.getText(m_dialog.DialogSteps[m_dialogStep].TextId);

            if( !m_bWaitForKey )
            {
                // reset timer
                m_timeMaxElapsed = m_dialog.DialogSteps[m_dialogStep].Timer;
                m_timeElapsed = 0f;
            }
        }

        /// <summary>
        /// Tweens run only while a dialog is active. The method returns false in every state.
        /// </summary>
        public bool update()
        {
            if (m_dialogState != eDialogState.eDialogState_Inactive)
            {
                m_tweenManager.update();
            }

            switch( m_dialogState )
            {
	        case eDialogState.eDialogState_Starting:
		        m_bubble.visible = false;
		        m_portrait.visible = false;
		        m_button.visible = false;
		        m_txt.visible = false;
		    
		        // A dialog with no steps fails here, because _initStep reads DialogSteps[0].
		        m_numDialogStep = m_dialog.DialogSteps.Count;
		        m_dialogStep = 0;
		        
                m_bWaitForKey = m_dialog.NeedValidation;
		        if( m_bWaitForKey ) 
		        {
			        // Only key-mode dialogs take control from the player. Disappearing checks the
			        // same flag before sending the matching end message.
			        m_level.MainPlayer.handleGenericMessage( Actor.eGenericMessage.eGenericMessage_DialogControlPlayerBegin, null );
		        }

		        if(m_sndEntrance != null)
		        {
			        m_sndEntrance.play();
		        }
		    
		        _initStep();
		        m_dialogState = eDialogState.eDialogState_Appearing;
		        break;
	        case eDialogState.eDialogState_Appearing:
		        m_bubble.visible = true;
		        m_portrait.visible = true;
		        // The validation button is shown only when a key press is expected.
		        m_button.visible = m_bWaitForKey;
		        m_txtSkip.text = "(B)"+m_txtSkipStr;
		        m_txt.visible = true;
		        // tweens
                if( m_bWaitForKey )
                {
			        m_txtSkip.visible = true;
			        // Any earlier tween on the skip text is removed before a new looping fade is
			        // added, so repeated dialogs do not stack tweens.
			        m_tweenManager.RemoveTweenable( m_txtSkip );
			        m_txtSkip.alpha = 0f;
			        m_tweenManager.ToAlpha( m_txtSkip, 0.25f, 1.5f, EaseType.EASE_INOUTSIN, 0.0f, LoopType.PingPong );
                }
		        m_dialogState = eDialogState.eDialogState_Dialoging;
		        break;
	        case eDialogState.eDialogState_Dialoging:
                if ( m_bWaitForKey )
                {
                    // A is checked first, so pressing A and B in the same frame moves on by one
                    // step instead of ending the dialog.
                    if (InputManager.IsNewButtonPress(Buttons.A))
                    {
                        _nextDialogStep( false );
                    }
                    else if (InputManager.IsNewButtonPress(Buttons.B))
                    {
                        _nextDialogStep( true );
                    }
                }
                else
                {
                    m_timeElapsed += FlxG.elapsed;
                    // The step ends only when the elapsed time passes the step's Timer. For
                    // example, with Timer 1.2 and 0.5 seconds per frame, the totals are 0.5, 1.0
                    // and 1.5, so the step changes on the third frame.
                    if( m_timeElapsed > m_timeMaxElapsed )
                    {
                        m_timeElapsed = 0.0f;
                        _nextDialogStep(false);
                    }
                }
		        break;
	        case eDialogState.eDialogState_Disappearing:
		        if( m_bWaitForKey )
		        {
			        // Ends the player control taken in Starting; timer-mode dialogs never took it.
			        m_level.MainPlayer.handleGenericMessage( Actor.eGenericMessage.eGenericMessage_DialogControlPlayerEnd, null );
		        }
		        m_dialogState = eDialogState.eDialogState_Ending;
		        break;
	        case eDialogState.eDialogState_Ending:
                if (m_bWaitForKey)
                {
		            // The looping fade exists only in key mode, so only then is it removed and the
		            // alpha cleared.
		            m_tweenManager.RemoveTweenable( m_txtSkip );
		            m_txtSkip.alpha = 0f;
		        }
		        m_txtSkip.visible = false;
		        m_bubble.visible = false;
		        m_portrait.visible = false;
		        m_button.visible = false;
		        m_txt.visible = false;
		        m_dialogState = eDialogState.eDialogState_Inactive;
		        break;
	        case eDialogState.eDialogState_Inactive:
		        break;
            }
            return false;
        }

        protected void _nextDialogStep( bool _bForceFinish )
        {
            // The index is raised before the bounds check. For example, with 3 steps, leaving step
            // 2 gives 3, which is at least the count, so the dialog ends and plays the exit sound.
            // Passing true ends the dialog from any step.
            m_dialogStep++;
            if( m_dialogStep >= m_dialog.DialogSteps.Count || _bForceFinish )
            {
                m_dialogState = eDialogState.eDialogState_Disappearing;
		        if(m_sndExit!=null )
		        {
			        m_sndExit.play();
		        }
            }
            else
            {
		        if( m_sndValid != null )
		        {
			        m_sndValid.play();
		        }
		        // Only a real next step plays the validation sound and loads its portrait and
		        // text.
		        _initStep();
            }
	    }

    }
}
