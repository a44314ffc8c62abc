#region File Description
//-----------------------------------------------------------------------------
// Behaviour class to display text bubble when player get close/touch this object
//
//-----------------------------------------------------------------------------
#endregion

#region Using directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using org.flixel;

using BELLERO;
using BELLERO.BTM;
using BELLERO.Managers.BTM;
#endregion
namespace BELLERO.Behaviours.BTM
{
    /// <summary>
    /// Invisible trigger that starts one dialog when the player crosses the owner's centre line or
    /// touches its box. It moves from NotTriggered, optionally through CheckDeferredTriggering, to
    /// Triggered. After that the owner's behaviour updates are switched off.
    /// </summary>
    class TriggerDialogBehaviour : Behaviour
    {
        public enum eTriggerDialogState
        {
            eTriggerDialogState_NotTriggered = 0,
            eTriggerDialogState_CheckDeferredTriggering,
            eTriggerDialogState_Triggering,
            eTriggerDialogState_Triggered,
        }
        protected enum eFlag
        {
            None = 0,
            PuzzleModeEnterTrigger,
        }

        protected eFlag m_flag;

        /// <summary>
        /// When true, _trigger moves to the deferred-check state instead of starting the dialog at
        /// once.
        /// </summary>
        private bool m_bDeferedTriggering;
        private eTriggerDialogState m_dialogState;

        private FlxSound m_sndValid;
        private FlxSound m_sndAppear;
        private FlxSound m_sndDisappear;

        private bool m_bCheckTriggerVertically;
        private bool m_bCheckTriggerHorizontally;
        /// <summary>
        /// Range in tiles, measured along the axis across the crossed line. A value of 0 or less
        /// turns off the range check.
        /// </summary>
        private int m_triggerRange;
        private bool m_bCheckTriggerOnBoxCollision;
        /// <summary>
        /// Player centre from the previous frame, used to spot a crossing between two frames. It
        /// starts at the level's spawn point, so the first frame compares the spawn with the
        /// current position.
        /// </summary>
        private float m_lastPlayerX;
        private float m_lastPlayerY;

        private string m_dialogId = "";

        public TriggerDialogBehaviour( string _id, Actor _owner, Actor.eActorMaterial _material )
            : base( _id, _owner, _material )
        {

        }

        override protected void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = false;
        }

        /// <summary>
        /// Parameters and sounds are loaded only in playable mode. A level already marked Done goes
        /// straight to Triggered, so its dialog does not play again.
        /// </summary>
        override public void init()
        {
            if ( m_owner.Level.PlayableMode == true )
            {
                // char owner is invisible
                m_owner.alpha = 0.0f;

                // default
                LevelInfo levelInfo = LevelDataBase.Instance.getLevelInfo( m_owner.Level );
                // A level with no recorded info counts as not done.
                if ( levelInfo == null || !levelInfo.Done )
                {
                    m_dialogId = getStringParameter( "dialogId" );
                    m_bCheckTriggerVertically       = getIntParameter( "triggerV" ) > 0;
                    m_bCheckTriggerHorizontally     = getIntParameter( "triggerH" ) > 0;
                    m_bCheckTriggerOnBoxCollision   = getIntParameter( "triggerBox" ) > 0;
                    m_triggerRange = getIntParameter( "triggerRange" );
                    m_lastPlayerX = m_owner.Level.PlayerSpawnX;
                    m_lastPlayerY = m_owner.Level.PlayerSpawnY;

      
                    m_sndAppear = new FlxSound(  );
                    m_sndAppear.loadEmbedded( getStringParameter( "SndIncomming" ), false, true, true );

                    m_sndDisappear = new FlxSound(  );
                    m_sndDisappear.loadEmbedded( getStringParameter( "SndOutgoing" ), false, true, true );

                    m_sndValid = new FlxSound(  );
                    m_sndValid.loadEmbedded( getStringParameter( "SndDisplayText" ),false, true, true );

                    string flag = getStringParameter( "Flag" );
                    // Only "puzzle_mode" is recognised. Any other value leaves the trigger
                    // immediate, with no flag.
                    if ( flag != null && flag.Length > 0 )
                    {
                        if ( flag == "puzzle_mode" )
                        {
                            m_bDeferedTriggering = true;
                            m_flag = eFlag.PuzzleModeEnterTrigger;
                        }
                    }
                }
                else
                {
                    _goToTriggered();
                }
            }
        }

        override public void deinit()
        {
        }

        override public void update()
        {
            switch ( m_dialogState )
            {
                case eTriggerDialogState.eTriggerDialogState_NotTriggered:
                {
                    float owX = m_owner.getCenterX();
                    float owY = m_owner.getCenterY();
                    float plX = m_owner.Level.MainPlayer.getCenterX();
                    float plY = m_owner.Level.MainPlayer.getCenterY();

                    if ( m_bCheckTriggerVertically )
                    {
                        // Fires when the owner's centre Y lies between the player's previous and
                        // current centre Y, bounds included, in either direction. For example,
                        // last Y 100, owner 120, now 130 gives 100 <= 120 <= 130, so it triggers.
                        if ( 	( m_lastPlayerY <= owY && owY <= plY )
							 || ( plY <= owY && owY <= m_lastPlayerY ) )
                        {
                            _trigger();
                        }
                    }

                    // The state is checked again so a trigger already fired by the vertical test
                    // is not repeated by the later tests in the same frame.
                    if ( m_dialogState == eTriggerDialogState.eTriggerDialogState_NotTriggered )
                    {
                        if ( m_bCheckTriggerHorizontally )
                        {
                            if ( 	( m_lastPlayerX <= owX && owX <= plX )
								 || ( plX <= owX && owX <= m_lastPlayerX ) )
                            {
                                _trigger();
                            }
                        }
                    }

                    if ( m_dialogState == eTriggerDialogState.eTriggerDialogState_NotTriggered )
                    {
                        if ( m_bCheckTriggerOnBoxCollision )
                        {
                            if ( m_owner.overlaps( m_owner.Level.MainPlayer ) )
                            {
                                _trigger();
                            }
                        }
                    }

                    // Updated every frame, even when nothing fired, so a crossing counts only
                    // between two frames that follow each other.
                    m_lastPlayerX = plX;
                    m_lastPlayerY = plY;
                    break;
                }

                // Deferred dialogs with the puzzle flag wait until the player is in Bloc play
                // mode. With no flag, the dialog fires on the next frame.
                case eTriggerDialogState.eTriggerDialogState_CheckDeferredTriggering:
                {
                    if ( m_flag == eFlag.PuzzleModeEnterTrigger )
                    {
                        if ( m_owner.Level.MainPlayerBehaviour.PlayMode == PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc )
                        {
                            m_bDeferedTriggering = false;
                            _trigger();
                        }
                    }
                    else
                    {
                        _trigger();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Ignored once Triggered. A trigger rejected by the range check returns without changing
        /// state. From NotTriggered, the player then has to cross again; from the deferred state,
        /// it is retried every frame.
        /// </summary>
        protected void _trigger()
        {
            if ( m_dialogState != eTriggerDialogState.eTriggerDialogState_Triggered )
            {
                //! check for skip
                if ( m_triggerRange > 0 )
                {
                    float distOnOneAxe = 0.0f;
                    if ( m_bCheckTriggerHorizontally == true )
                    {
                        // For a horizontal-line trigger, the range is the vertical distance in
                        // tiles from the owner's bottom up to the player's centre. For a
                        // vertical-line trigger, it is the horizontal distance from the player's x
                        // to the owner's x.
                        distOnOneAxe   = ( m_owner.getBottom() - m_owner.Level.MainPlayer.getCenterY() ) / ( (float)GameVars.TileStep );
                    }
                    else if ( m_bCheckTriggerVertically == true )
                    {
                        distOnOneAxe   = ( m_owner.x - m_owner.Level.MainPlayer.x ) / ( (float)GameVars.TileStep );
                    }

                    // Example: a player 2 tiles above the owner's bottom gives 2.0 and passes a
                    // range of 3. A player below the bottom gives a negative value and is skipped.
                    if ( distOnOneAxe < 0.0f || distOnOneAxe > m_triggerRange )
                    {
                        return;
                    }
                }

                if ( m_bDeferedTriggering == false )
                {
                    // The dialog gets the three loaded sounds: appear, disappear and text display.
                    m_owner.Level.DialogManager.startDialog( m_dialogId, m_sndAppear, m_sndDisappear, m_sndValid );
                    _goToTriggered();
                }
                else
                {
                    _goToDefferedTriggering();
                }
            }
        }

        /// <summary>
        /// Final state. It also clears the owner's CanUpdateBehaviour flag.
        /// </summary>
        protected void _goToTriggered()
        {
            m_dialogState = eTriggerDialogState.eTriggerDialogState_Triggered;
            m_owner.CanUpdateBehaviour = false;
        }

        /// <summary>
        /// Clearing the defer flag here means the next _trigger call, made from the deferred state,
        /// starts the dialog instead of deferring again.
        /// </summary>
        protected void _goToDefferedTriggering()
        {
            m_dialogState = eTriggerDialogState.eTriggerDialogState_CheckDeferredTriggering;
            m_bDeferedTriggering = false;
        }

        override public void checkCollisions()
        {

        }

        override public void onOverlapsCallback( FlxSpriteCollisionEvent _event, int _callbackId )
        {
        }

        override public void render( Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch ) 
        {
        }
    }
}
