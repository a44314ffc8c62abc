/*
 * Drives the player actor each frame. It reads gamepad input, switches between play modes (move,
 * camera, bloc puzzle, dialog, show-element and results), applies platformer physics to the owner,
 * picks the body animation, animates the drill eye and plays sounds chosen by the material
 * underfoot. Other actors talk to it through handleGenericMessage, and the level's collision pass
 * calls checkCollisions, which routes bloc overlaps back through onOverlapsCallback to
 * _playerCollide. init must run before update and render, because it builds the counters,
 * parameters, bloc spawner, HUD, eye sprites, sounds and emitters that later code uses. The camera
 * follows m_moveTarget, a small sprite placed from the owner's position or moved directly by input
 * and tweens.
 */
using System;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using org.flixel;

using BELLERO;
using BELLERO.Behaviours;
using BELLERO.BTM;
using BELLERO.Managers.BTM;
using BELLERO.Managers.BTM.Particle;
using BELLERO.States.BTM;
using BELLERO.Util;

namespace BELLERO.Behaviours.BTM
{

    /// <summary>
    /// Behaviour attached to the player Actor held in m_owner. Per-frame state lives in the fields
    /// below, and most of it is reset or recomputed inside update, so field values are only
    /// consistent between calls to update.
    /// </summary>
    public class PlayerBehaviour : Behaviour
    {        
        //-------------------------- CONSTANTS ----------------------------//

        private const int CallbackId_PlayerCollide = 0;
                
        //------------------------ PRIVATE MEMBERS --------------------------//

        //************ MECANICS VARIABLES
                
        protected eJumpType m_jumpType                  = eJumpType.eJumpType_MarioBros;        
        /// <summary>
        /// Seconds a direction has been held since the run button was let go. In the MarioBros jump
        /// type, a jump that starts within TimeRunButtonDelay of releasing run still counts as
        /// running; see _checkRunningMode.
        /// </summary>
        private float m_timeSinceJustReleasedRunButton  = 0f;
        /// <summary>
        /// Default only: _reteiveParams replaces it with the TimeRunButtonDelay parameter, as it
        /// does for the other physics values below.
        /// </summary>
        private float TimeRunButtonDelay                = 0.2f;
        
        //*********** ANIM
        
        protected enum eAnimEyeState
        {            
            /// <summary>
            /// Drill eye cycle driven by _checkEyeAnim: idle goes to goOut when the drill is
            /// pressed, goOut goes to turn when its animation finishes, and turn or goOut go to
            /// goIn on release. goIn returns to idle when done. goOut and goIn can reverse into
            /// each other halfway.
            /// </summary>
            eAnimEyeState_idle,
            eAnimEyeState_goOut,
            eAnimEyeState_goIn,
            eAnimEyeState_turn
        }
               
        /// <summary>
        /// Written by _checkAnimState before every test, so after _updateAnimState it holds the
        /// state before this frame's transition, or the current state if nothing changed. Checks of
        /// the form old != X &amp;&amp; new == X therefore detect a transition made this frame.
        /// </summary>
        protected eAnimState m_animStateOld             = eAnimState.eAnimState_Unknow;
        protected eAnimState m_animState                = eAnimState.eAnimState_Unknow;
        protected eAnimEyeState m_eyeAnimState          = eAnimEyeState.eAnimEyeState_idle;
        
        //******************* DAMMAGE

        private eDammageState m_dammageState            = eDammageState.eDammageState_None;
        /// <summary>
        /// Loaded from the InstantKillOnEveryThing parameter. When set, an enemy hit goes straight
        /// to _goToExplode and skips the electric stages.
        /// </summary>
        private bool m_bInstantKillOnEveryThing         = false;
        /// <summary>
        /// Raised by the EnnemyHitPlayer message and consumed by _updateDammageState, which clears
        /// it at the end of every call whatever the state. A hit during the blinking stage is
        /// therefore dropped.
        /// </summary>
        private bool m_bDammageThisFrame                = false;
        /// <summary>
        /// Only the first hit starts the electric sequence. Nothing in this class sets it back to
        /// true, so any later hit from the None state explodes at once.
        /// </summary>
        private bool m_bFirstDammage                    = true;
        /// <summary>
        /// Seconds of blinking invincibility after the first hit, followed by
        /// m_timeVulnerableElectric seconds in which a new hit explodes the player.
        /// </summary>
        private float m_timeInvincibleElectric          = 2f;
        private float m_timeVulnerableElectric          = 2f;
        /// <summary>
        /// Single timer shared by the blinking, electric and exploding stages. It is zeroed at each
        /// stage change, so only one stage uses it at a time.
        /// </summary>
        private float m_timeElapsedDamage               = 0f;
        private float m_blinkElapsed                    = 0f;
        /// <summary>
        /// Seconds between blink toggles. The default 0.02 is replaced by the BlinkTick parameter.
        /// </summary>
        private float m_blinkTick                       = 0.02f;
        private int m_blinkAlphaIndex                   = 0;
        /// <summary>
        /// Alpha values cycled by _updateBlink. With two entries the owner alternates between fully
        /// visible and invisible on every tick.
        /// </summary>
        private float[] m_blinkArrayAlpha               = new float[] { 1f, 0f };

        /// <summary>
        /// Gate for the EnnemyHitPlayer message. Nothing in this class changes it, so enemy hits
        /// are always processed.
        /// </summary>
        private bool m_bCanBeHurt                       = true;
        
        //****************** ANCHOR

        private FlxSprite m_eye                     = null;
        /// <summary>
        /// Three extra sprites of the same eye asset (upgrade overlay, hurt overlay and the main
        /// eye) are drawn at the eye anchor in render. The overlays copy the main eye's position
        /// and angle.
        /// </summary>
        private FlxSprite m_eyeUpgrade              = null;
        /// <summary>
        /// Upgrade overlay level reached: 0 for none, then 2 or 3, matching the
        /// Actor.UpdateDrillStep02/03 values checked in _updateEye.
        /// </summary>
        private int m_eyeUpdgradeLevel              = 0;
        private FlxSprite m_eyeHurt                 = null;
        private FlxSprite m_electricity             = null;
        /// <summary>
        /// Anchor on the owner's animation. Its per-frame X, Y and rotation place the eye in
        /// _updateEyeForRendering.
        /// </summary>
        private BelleroAnchorAnimation m_eyeAnchor      = null;
        /// <summary>
        /// Frame delay given to the eye "turn" animation while drilling only on contact and
        /// touching nothing. A parameter of zero or less becomes float.MaxValue, which in effect
        /// freezes the turn frame.
        /// </summary>
        private float m_eyeDrillTurnIdleFactor      = 3f;
                      
        //****************** INPUT CONF

        public float EditModeMoveStep               = 5f;
        /// <summary>
        /// Multiplier applied to EditModeMoveStep while RightTrigger is held in edit mode. With the
        /// defaults, each frame's nudge grows from 5 to 20 pixels.
        /// </summary>
        public float EditModeMoveAccelFactor        = 4f;

        //****************** MOVE / CAMERA MODE        
        private int JumpPower                       = 370;
        private float AccelerationY                 = 1000;
        /// <summary>
        /// Horizontal drag is maxVelocity.X times this factor, and _handleMovement uses that drag
        /// as the push acceleration. With the defaults, 110 * 8 = 880, so top speed is reached in
        /// about 0.125 s.
        /// </summary>
        private float DragDecelFactor               = 8f;
        private float RunSpeed                      = 110f;
        private float WalkSpeed                     = 110f;
        /// <summary>
        /// Pixels per second for moving the camera target in camera mode and for moving the owner
        /// in debug grab mode.
        /// </summary>
        private float MoveTargetSpeed               = 500f;
        /// <summary>
        /// Camera-mode speed multiplier while X or RightTrigger is held.
        /// </summary>
        private float MoveTargetIncreaseSpeedFactor = 2f;
        /// <summary>
        /// Invisible 20x20 sprite that the camera follows. Its centre is kept on the owner, shifted
        /// ahead by the camera offset, except in camera and show-element modes, where input or a
        /// tween moves it.
        /// </summary>
        private FlxSprite m_moveTarget              = null;
        /// <summary>
        /// Centre of the camera target saved before tweening to a shown element.
        /// _elementFollowBackInit tweens back to this point.
        /// </summary>
        private float m_targetSaveCx                = 0;
        private float m_targetSaveCy                = 0;
        /// <summary>
        /// Actor being shown by a look-at request. It is cleared after its LookAtCallback message
        /// is sent.
        /// </summary>
        private Actor m_elementToShow               = null;
        /// <summary>
        /// Set by the BigJump message. While it is true and the owner moves down, update pins the
        /// owner's bottom edge to m_limitY, the sender's top.
        /// </summary>
        private bool m_bLimitingY                   = false;
        private float m_limitY                      = 0;
        /// <summary>
        /// While true, movement input is ignored, the camera target stops, and _goToExplode skips
        /// the explosion state. Portal messages, _restartLevel and _onExplode set it.
        /// </summary>
        private bool m_bPortalControl               = false;        
        /// <summary>
        /// Cheat fly mode toggled with RightStick when GameVars.CheatCanFly is set. update then
        /// skips normal modes and moves the owner freely.
        /// </summary>
        private bool m_bDebugGrabMove               = false;       
        /// <summary>
        /// Seconds B must be held before the player self-destructs. Loaded from the TimePressRetry
        /// parameter.
        /// </summary>
        private float TimePressRetry                = 2.5f;
        /// <summary>
        /// Screen shake while B is held ramps linearly from this minimum to QuakeIntensityRetryMax
        /// over TimePressRetry seconds.
        /// </summary>
        private float QuakeIntensityRetryMin        = 0.0f;
        private float QuakeIntensityRetryMax        = 0.05f;
        private float m_timePressedRetry            = 0;
        /// <summary>
        /// Set by a fresh B press, so holding B only counts toward a reset if the press started
        /// while in move mode.
        /// </summary>
        private bool m_bResetInitiated              = false;

        /// <summary>
        /// Stops _goToExplode from starting a second explosion. Only _fadeComplete clears it.
        /// </summary>
        private bool m_bFadeLaunched                = false;

        // ---- FOR DRILLING
        private bool m_bDrillOnlyOnContact          = false;
        /// <summary>
        /// Recomputed at the start of each _updateDrilling. It is true only in a frame where the
        /// drill actually sent a Drill message to a bloc.
        /// </summary>
        private bool m_bDrillContact                = false;        
        /// <summary>
        /// Seconds without contact before the active drill loop gives way to the inactive loop; see
        /// the turn case in _checkEyeAnim. m_timeElapsedDrillNoContact counts those seconds and is
        /// zeroed on contact.
        /// </summary>
        private float m_drillLoopToDrillNoContactLoopDelay      = 0;
        private float m_timeElapsedDrillNoContact               = 0;

        //------------------------ SOUNDS

        // ------ FOR MAIN INFO
        private bool m_bBTM_found                   = false;
        /// <summary>
        /// Level result data read by the HUD and results screen. _updateLevelStats fills the PAR
        /// values when a new record is reached.
        /// </summary>
        private bool m_bPAR_newRecord               = false;
        private int m_bPAR_requiredNum              = 0;
        /// <summary>
        /// Community par set through initCustomPar. It stays -1 until then, and only a positive
        /// value can produce a community record.
        /// </summary>
        private int m_customParCommunity            = -1;
        
        // ------ FOR JUMP
        private FlxSound m_sndJump                  = null;

        // ------ FOR MODE SWITCH
        private FlxSound m_sndBlocModeOn            = null;
        /// <summary>
        /// The bloc-mode on sound plays when entering puzzle mode. The off sound plays when the
        /// bloc spawner reports that it left.
        /// </summary>
        private FlxSound m_sndBlocModeOff           = null;
        
        //------ FOR DRILL         
        private bool m_bPlayDrillStartStop          = true;
        /// <summary>
        /// When set, the Alea sound also plays as the drill eye goes out and comes back in.
        /// </summary>
        private bool m_bPlayAleaOnDrillStartStop    = false;
                
        /// <summary>
        /// The drill sounds are loaded looped and without multiple play, so stop() silences the
        /// single instance. Start and end are one-shots only in the sense that the code stops and
        /// replays them.
        /// </summary>
        private FlxSound m_sndDrillStart            = null;
        private FlxSound m_sndDrillLoop             = null;
        private FlxSound m_sndDrillLoopInactive     = null;
        private FlxSound m_sndDrillEnd              = null;

        // ------ FOR WALK
        private FlxSound m_sndStepGeneric           = null;
        /// <summary>
        /// Holds 50 slots indexed by the landing material id. An empty slot falls back to
        /// m_sndStepGeneric through _playSoundByMat. The same applies to the reception and head-hit
        /// arrays.
        /// </summary>
        private FlxSound[] m_sndStepByMat           = null;

        // ------ FOR LIGHT FALL
        private FlxSound m_sndReceptionGeneric      = null;
        private FlxSound[] m_sndReceptionByMat      = null;

        // ------- FOR HIT WITH JUMP
        private FlxSound m_sndHitWithHeadGeneric    = null;
        private FlxSound[] m_sndHitWithHeadByMat    = null;

        // ------- FOR COLLISIONS
        private FlxSound m_sndHit                   = null;
        /// <summary>
        /// Played by _repulsion unless PlayAleaSoundOnDrillRepulse selects m_sndAlea instead.
        /// </summary>
        private FlxSound m_sndDrillRepulse          = null;
        private FlxSound m_sndAlea                  = null;

        // ------- FOR SHIFT
        private FlxSound m_sndShift                 = null;
        
        // ------- FOR BREAK
        private FlxSound m_sndBreakLevel01          = null;
        private FlxSound m_sndBreakLevel02          = null;
        private FlxSound m_sndBreakLevel03          = null;
        /// <summary>
        /// Break sounds queued by the DrillBreakStep messages while the player is airborne and not
        /// in drill contact. checkCollisions plays each queued level once and zeroes its counter
        /// when a breakable bloc stops the jump.
        /// </summary>
        private int m_sndBreakLevel01_Counter       = 0;
        private int m_sndBreakLevel02_Counter       = 0;
        private int m_sndBreakLevel03_Counter       = 0;

        // ------- FOR DRILL LEVEL        
        private FlxSound m_sndDrillLevel01          = null;
        private FlxSound m_sndDrillLevel02          = null;
        private FlxSound m_sndDrillLevel03          = null;
        
        // ------- FOR RESTART LEVEL
        private FlxSound m_sndRestartLevel          = null;

        // ------- FOR DAMMAGE
        private FlxSound m_sndDammage               = null;
        private FlxSound m_sndDie                   = null;
        private FlxSound m_sndElecArc               = null;
        private FlxSound m_sndElecArcEnd            = null;

        //******** STEP SOUND

        private int m_stepWalkLastAnimFrameIdTriggered = -1;
        /// <summary>
        /// Last animation frame seen and last trigger frame played, kept separately for walking and
        /// running so each cycle stays independent. -1 means nothing seen yet.
        /// </summary>
        private int m_stepWalkLastAnimFrameId = -1;
        /// <summary>
        /// Walk animation frames that trigger a step sound, parsed from the comma-separated
        /// frameWalkTriggerSndStep parameter.
        /// </summary>
        private int[] m_stepWalkSndTrigger = null;
        private int m_stepRunLastAnimFrameIdTriggered = -1;
        private int m_stepRunLastAnimFrameId = -1;
        private int[] m_stepRunSndTrigger = null;

        /// <summary>
        /// Running plays step sounds only when this parameter flag is set. Walking always plays
        /// them.
        /// </summary>
        private bool m_bPlaySndStepInRunForTheLoul      = false;               

        //******** COLLISION FLAGS

        private bool m_bPlayHitSoundOnUnbreakable       = true;
        private bool m_bPlayAleaSoundOnDrillRepulse     = false;
        
        //********* GAMEPLAY FLAGS
        
        private bool m_bRepulsion = false;
        /// <summary>
        /// Deferred HUD refresh: many changes set this flag, and update syncs the HUD at most once
        /// per frame.
        /// </summary>
        private bool m_bUpdateHud = false;       
        /// <summary>
        /// When true, the drill can be held in any animation state, and a bloc touched outside the
        /// allowed states gets DrillFake instead of Drill. Nothing in this class sets it.
        /// </summary>
        private bool m_bCanDrillForFake = false;
        /// <summary>
        /// Power values saved at level start. If an upgrade was picked up but not validated, deinit
        /// writes them back into GameVars.
        /// </summary>
        private bool m_powerUpdgradeDoneDuringLevel = false;
        private int m_savePowerAttribCanDoLine = 0;
        private int m_savePowerAttribCanDoPuzzle = 0;
        private int m_savePowerAttribMaxDrillableMatId = 0;
                
        //********* WORKBENCH BLOC SPAWNER
        
        private PuzzleBlocSpawner m_blocSpawner = null;
        /// <summary>
        /// Leave request made while the spawner could not leave yet. The bloc branch of
        /// _handleMovement retries it every frame until canLeave succeeds.
        /// </summary>
        private bool m_bLineScanLeaveRequested = false;

        //********* COLLECTIBLES
        private Actor.eActorMaterial m_landingMaterial = Actor.eActorMaterial.eActorMaterial_Unknown;
        /// <summary>
        /// Per-material stock and per-material needed counts. Index = material id -
        /// Actor.FirstCollectableMatIdHACK, so index 0 is the first collectable material.
        /// </summary>
        private int[] m_collectableCounters         = null;
        private int[] m_collectableNeededCounters   = null;
        /// <summary>
        /// Initialised to -1 and not used elsewhere in this class.
        /// </summary>
        private int m_maxCollectableItemIndex       = -1;
        /// <summary>
        /// Sum of all entries in m_collectableCounters, kept in step by
        /// increaseDecreaseCollectableIndex. It feeds the puzzle-mode gate and the par statistics.
        /// </summary>
        private int m_numCollectable                = 0;
        /// <summary>
        /// Index into the collectable arrays of the material selected for placing blocs. Selection
        /// code moves it toward a non-empty slot when its stock reaches 0.
        /// </summary>
        private int m_selectedIndex                 = 0;


        //-------------------------- PRIVATE ---------------------------//

        //********* FLAGS
        
        private bool m_bLeftOrRightDown              = false;
        /// <summary>
        /// True while the drill button is held in a state that allows drilling. _checkEyeAnim and
        /// _updateDrilling read it.
        /// </summary>
        private bool m_bDrilling                     = false;
        private bool m_bRunning                      = false;
        /// <summary>
        /// Set by the BlocStopJump message during the overlap pass and consumed at the next
        /// checkCollisions. The Hard or Breakable flag records which kind of bloc stopped the jump.
        /// </summary>
        private bool m_bBlocStopingJump              = false;
        private bool m_bBlocStopingJumpHard          = false;
        private bool m_bBlocStopingJumpBreakable     = false;

        //********* PLAY MODE
        
        public enum ePlayerMode
        {
            /// <summary>
            /// Play modes. Only Move applies player physics input. Bloc freezes the owner through
            /// initOwnerFlixelProperties, and Camera and ShowElement drive the camera target
            /// instead of the owner.
            /// </summary>
            ePlayerMode_Unknown = 0,
            ePlayerMode_Bloc,
            ePlayerMode_Move,
            ePlayerMode_Camera,
            ePlayerMode_Dialog,
            ePlayerMode_ShowElement,
            ePlayerMode_ShowLevelResultPAR,
            ePlayerMode_ShowLevelResultBTM
        }
        
        /// <summary>
        /// Mode saved when a dialog takes control, so the DialogControlPlayerEnd message can
        /// restore it.
        /// </summary>
        private ePlayerMode m_playModeSave                  = ePlayerMode.ePlayerMode_Unknown;
        /// <summary>
        /// Written at the start of update and again by _setMode. isModeNew is therefore true only
        /// during the frame in which a mode was entered.
        /// </summary>
        private ePlayerMode m_playModeOld                   = ePlayerMode.ePlayerMode_Unknown;
        private ePlayerMode m_playMode                      = ePlayerMode.ePlayerMode_Unknown;

        public ePlayerMode PlayModeOld { get { return m_playModeOld; } }
        public ePlayerMode PlayMode { get { return m_playMode; } }

        /// <summary>
        /// HUD showing collected materials and results. It is created in init, so its accessors and
        /// the sync calls expect init to have run.
        /// </summary>
        private CollectedMaterialHud m_materialHub          = null;
        public CollectedMaterialHud MaterialHub { get { return m_materialHub; } }

        /// <summary>
        /// Semi-transparent BlueViolet screen-space overlay (scrollFactor zero), shown only while
        /// in bloc mode.
        /// </summary>
        private FlxSprite m_fullscreenPuzzleModeFilter      = null;
        private HologramPuzzleZone m_hologramPuzzleZone     = null;

        /// <summary>
        /// Particle emitters taken from the level's particle manager in init: one for drill debris
        /// and one for repulsion from undrillable blocs.
        /// </summary>
        private FlxEmitter m_drillEmitter                   = null;
        private FlxEmitter m_drillRepulseEmitter            = null;

        //********** ACHIEVEMENT VARIABLES
        
        private bool m_bCheckBiggestFallAch                 = false;
        private float m_fallBeginY                          = 0;
        private float m_fallEndY                            = 0;
                
        //------------------------------------------------------//
        //------------------------------------------------------//
        //------------------------------------------------------//
        //------------------------------------------------------//
        //------------------------------------------------------//

        public PlayerBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner,_material)
        {
            // The owner starts facing right, and the camera offset is reset from its initial value
            // for each new player.
            m_owner.NeedRoundedSorting = true;
            m_owner.facing = Flx2DFacing.Right;

            m_moveTarget = new FlxSprite();
            // The camera target is created here, before init, because _initFullscreenQuad passes
            // it to the hologram zone.
            m_moveTarget.createGraphic(20, 20, Color.Yellow);

            GameVars.CameraPercOffsetXY = GameVars.CameraPercOffsetXYinit;
        }
        
        //------------------------------------------------------//
        public string getBlocActorId(int _slot)
        {
            // Turns a collectable slot back into a material id by adding
            // Actor.FirstCollectableMatIdHACK, then appends "Bloc" to that material's dictionary
            // name. Slot 0 gives the first collectable material's name + "Bloc".
            Actor.eActorMaterial material = (Actor.eActorMaterial)(_slot + Actor.FirstCollectableMatIdHACK);
            return (Actor.MaterialEnumNameDictionnary[material]+"Bloc");
        }

        //------------------------------------------------------//
        public bool DebugGrabMove { get { return m_bDebugGrabMove; } }

        //------------------------------------------------------//
        public bool BTM_Found { get { return m_bBTM_found; } }

        //------------------------------------------------------//
        public bool PAR_NewRecord { get { return m_bPAR_newRecord; } }

        //------------------------------------------------------//
        public int PAR_RequiredNum { get { return m_bPAR_requiredNum; } }

        //------------------------------------------------------//
        public PuzzleBlocSpawner BlocSpawner { get { return m_blocSpawner; } }

        //------------------------------------------------------//
        public bool canGoToPuzzleMode()
        {
            // Puzzle mode needs the puzzle power unlocked and either at least BlocCountToFormPiece
            // blocs in stock or line scan in use. It also requires a grounded animation, so the
            // player cannot enter it mid-jump or mid-fall.
            if (GameVars.PlayerCanDoPuzzle > 0)
            {
                if (m_numCollectable >= GameVars.BlocCountToFormPiece || m_blocSpawner.UseLineScan)
                {
                    return (m_animState == eAnimState.eAnimState_Idle || m_animState == eAnimState.eAnimState_Walk || m_animState == eAnimState.eAnimState_Run);
                }
            }
            return false;
        }

        //------------------------------------------------------//
        public bool isAnimState(eAnimState _state) { return m_animState == _state; }

        //------------------------------------------------------//
        public int NumCollectableLeft { get { return m_numCollectable; } }

        public bool endLevelDisplayDone()
        {
            // True once the HUD reports that the BTM result display has finished.
            if (m_materialHub.DisplayResultBTMDone)
                return true;
            return false;
        }

        //------------------------------------------------------//
        //------------------------------------------------------//
        //------------------------------------------------------//
        //------------------------------------------------------//
        //------------------------------------------------------//

        protected override void initOwnerFlixelProperties()
        {
            // In bloc mode the owner is fixed and does not move, so gravity and leftover velocity
            // cannot shift it while the puzzle cursor is in use. Every other mode restores normal
            // physics.
            if (m_playMode == ePlayerMode.ePlayerMode_Bloc)
            {
                m_owner.@fixed = true;
                m_owner.moves = false;
            }
            else
            {
                m_owner.@fixed = false;
                m_owner.moves = true;
            }
        }

        //------------------------------------------------------//
        protected void _levelModeChanged(object sender, EventArgs e)
        {
            // Runs on every level mode change. In edit mode all physics limits are zeroed, so the
            // editor can place the player without gravity.
            _initVariables(m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Edit); 
        }

        //------------------------------------------------------//
        protected void _initVariables(bool _editMode)
        {
            //**** KEY BINDINGS        
            if (!_editMode)
            {                  
                // maxVelocity.X switches between run and walk speed. Drag scales with it, so
                // stopping takes the same time at either speed. maxVelocity.Y = JumpPower caps
                // both the jump launch and the fall speed.
                m_owner.acceleration.Y = AccelerationY;
                m_owner.maxVelocity.X = (m_bRunning ? RunSpeed : WalkSpeed);

                m_owner.drag.X = m_owner.maxVelocity.X * DragDecelFactor;
                m_owner.maxVelocity.Y = JumpPower;
            }
            else
            {
                // In edit mode all motion limits are zeroed, so only _handleDebugInput nudges move
                // the owner.
                m_owner.drag.X = 0;
            
                m_owner.acceleration.Y = 0;            
                m_owner.maxVelocity.X = 0;
                m_owner.maxVelocity.Y = 0;            
            }        
        }
        
        //------------------------------------------------------//
        public override void init()
        {
            // Order matters here. The counters must exist before the HUD syncs, parameters must
            // load before _levelModeChanged applies physics from them, and the spawner and HUD
            // must exist before update runs.
            m_playMode = ePlayerMode.ePlayerMode_Move;
                        
            _buildCollectableCounters();
            _reteiveParams();
            _levelModeChanged(null,null);
                                                
            // Keeps physics settings in step when the editor switches between edit and play
            // without rebuilding the behaviour.
            m_owner.Level.LevelModeChanged += new EditorLevelModeChanged(_levelModeChanged);

            //**** BUILD WORKBENCH

            m_blocSpawner = new PuzzleBlocSpawner(this, m_owner.Level.LayerIso, m_owner.Level.LayerBlocDelimiter);
            // Spawner events feed back into this behaviour. Leaving returns the player to move
            // mode, and cursor moves and scan completion notify the HUD.
            m_blocSpawner.PuzzleBlocSpawnerJustLeave += new PuzzleBlocSpawnerLeave(onBlocSpawnerleave);
            m_blocSpawner.CursorMoved += new CursorMovedDelegate(onBlocSpawnerCursorMove);
            m_blocSpawner.ScanLineLaunched += new ScanLineLaunchedDelegate(onBlocSpawnerScanLineLaunched);
            m_blocSpawner.ScanLineDone += new ScanLineDoneDelegate(onBlocSpawnerScanLineDone);
            m_blocSpawner.DestroyLineLaunched += new DestroyLineLaunchedDelegate(onBlocSpawnerDestroyLineLaunched);
            m_blocSpawner.DestroyLineDone += new DestroyLineDoneDelegate(onBlocSpawnerDestroyLineDone);

            m_materialHub = new CollectedMaterialHud(this, m_owner.Level.LayerHud);

            // The HUD is shown only in Play and Test modes, so an edit session keeps it hidden.
            if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Play || m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Test)
            {
                m_materialHub.show();
                _syncCollectableHud();
            }
            
            // Needs m_moveTarget from the constructor and the level's post-process layer. It adds
            // the tint overlay and builds the hologram zone.
            _initFullscreenQuad();

            // Registers this behaviour with the owner as a renderer, so render() draws the eye and
            // electricity over the body.
            m_owner.addRendererBehaviour(this);
            _buildEye();
            _buildElectricArc();
            _moveFollowInit();

            // Sounds and the power snapshot exist only in playable mode. In edit mode the sound
            // fields stay null.
            if (m_owner.Level.PlayableMode)
            {
                _initSounds();
                _doLevelBeginingPowerSave();
            }

            if (m_owner.Level.PlayableMode && m_owner.Level.ParticleManager != null)
            {
                // Both emitters are taken only when playable and a particle manager exists;
                // otherwise they stay null.
                m_drillEmitter = m_owner.Level.ParticleManager.emitterUseBegin("Drill");                
                m_drillRepulseEmitter = m_owner.Level.ParticleManager.emitterUseBegin("NotDrillable");
            }

            // Clears deferred achievements at level start. The fall achievement is tracked only if
            // it can still be earned.
            AchievementManager.Instance().resetAchievementDeferred();
            m_bCheckBiggestFallAch = ((GameVars.GameMode() == GameMode.GameMode_Main && !AchievementManager.Instance().isAchievementUnlocked("ACH_AAAAAA")));
            
        }

        //------------------------------------------------------//
        public void reinitPlayerPower()
        {
            // Takes a fresh power snapshot and reapplies the drill level. Used when the GameVars
            // powers were changed from outside this behaviour.
            _doLevelBeginingPowerSave();
            _updateDrillLevel();
        }

        //------------------------------------------------------//
        protected void _doLevelBeginingPowerSave()
        {
            // Copies the three power values so _checkUndoPowerUnlockedDuringLevel can restore
            // them.
            m_savePowerAttribCanDoLine = GameVars.PlayerCanDoLines;
            m_savePowerAttribCanDoPuzzle = GameVars.PlayerCanDoPuzzle;
            m_savePowerAttribMaxDrillableMatId = GameVars.MaxDrillableMatId;
        }

        //------------------------------------------------------//
        protected void _checkUndoPowerUnlockedDuringLevel()
        {
            // Restores the saved powers only if an UpdateUpgrade arrived without a later
            // ValidateUpgrade. This undoes upgrades from a level that was left before validation.
            if (m_owner.Level.PlayableMode)
            {
                if (m_powerUpdgradeDoneDuringLevel)
                {
                    GameVars.PlayerCanDoLines = m_savePowerAttribCanDoLine;
                    GameVars.PlayerCanDoPuzzle = m_savePowerAttribCanDoPuzzle;
                    GameVars.MaxDrillableMatId = m_savePowerAttribMaxDrillableMatId;
                    _updateDrillLevel();
                }
            }
        }

        //------------------------------------------------------//
        protected void _initSounds()
        {
            // loadEmbedded takes the sound id, looped, cue and allow-multiple-play, the same order
            // as _initSoundSlot's parameters. One-shot effects allow overlapping plays; loops do
            // not.
            m_sndJump = new FlxSound();
            m_sndJump.loadEmbedded(getStringParameter("SndJumpId"),false,true,true);
                        
            m_sndBlocModeOn = new FlxSound();
            m_sndBlocModeOn.loadEmbedded(getStringParameter("SndPuzzleModeOnId"), false, true, true);
            m_sndBlocModeOff = new FlxSound();
            m_sndBlocModeOff.loadEmbedded(getStringParameter("SndPuzzleModeOffId"), false, true, true);

            m_sndDrillLoop = new FlxSound();
            // Drill and electric-arc sounds are looped single instances, so _destroyLoopSounds can
            // stop them when the player explodes or the behaviour deinits.
            m_sndDrillLoop.loadEmbedded(getStringParameter("SndDrillLoop"), true, true, false);
            m_sndDrillLoopInactive = new FlxSound();
            m_sndDrillLoopInactive.loadEmbedded(getStringParameter("SndDrillLoopInactive"), true, true, false);
            m_sndDrillStart = new FlxSound();
            m_sndDrillStart.loadEmbedded(getStringParameter("SndDrillStart"), true, true, false);
            m_sndDrillEnd = new FlxSound();
            m_sndDrillEnd.loadEmbedded(getStringParameter("SndDrillEnd"), true, true, false);

            m_sndStepGeneric = new FlxSound();
            m_sndStepGeneric.loadEmbedded(getStringParameter("SndStepGeneric"), false, true, true);
            // The 50 slots are cleared to null, then each listed material id gets its own sound.
            // Ids with no entry, or with an empty parameter, use the generic sound.
            m_sndStepByMat = new FlxSound[50];
            System.Array.Clear(m_sndStepByMat, 0, m_sndStepByMat.Length);
            _initSoundSlot(13, m_sndStepByMat, getStringParameter("SndStepWood"),       false, true, true);
            _initSoundSlot(4, m_sndStepByMat, getStringParameter("SndStepSand"),        false, true, true);
            _initSoundSlot(5, m_sndStepByMat, getStringParameter("SndStepStone"),       false, true, true);
            _initSoundSlot(15, m_sndStepByMat, getStringParameter("SndStepIron"),       false, true, true);
            _initSoundSlot(16, m_sndStepByMat, getStringParameter("SndStepGold"),       false, true, true);
            _initSoundSlot(17, m_sndStepByMat, getStringParameter("SndStepDiamond"),    false, true, true);
            _initSoundSlot(18, m_sndStepByMat, getStringParameter("SndStepRuby"),       false, true, true);
            _initSoundSlot(19, m_sndStepByMat, getStringParameter("SndStepJade"),       false, true, true);
            _initSoundSlot(7, m_sndStepByMat, getStringParameter("SndStepIronOre"),     false, true, true);
            _initSoundSlot(10, m_sndStepByMat, getStringParameter("SndStepGoldOre"),    false, true, true);
            _initSoundSlot(8, m_sndStepByMat, getStringParameter("SndStepDiamondOre"),  false, true, true);
            _initSoundSlot(11, m_sndStepByMat, getStringParameter("SndStepRubyOre"),    false, true, true);
            _initSoundSlot(12, m_sndStepByMat, getStringParameter("SndStepJadeOre"),    false, true, true);
            _initSoundSlot(6, m_sndStepByMat, getStringParameter("SndStepIce"),         false, true, true);
            _initSoundSlot(20, m_sndStepByMat, getStringParameter("SndStepTnt"),        false, true, true);
            _initSoundSlot(2, m_sndStepByMat, getStringParameter("SndStepChest"),       false, true, true);
            _initSoundSlot(29, m_sndStepByMat, getStringParameter("SndStepUpdgrade"),   false, true, true);
            _initSoundSlot(3, m_sndStepByMat, getStringParameter("SndStepChestBTM"),    false, true, true);
            _initSoundSlot(31, m_sndStepByMat, getStringParameter("SndStepSwitch"),     false, true, true);
            _initSoundSlot(33, m_sndStepByMat, getStringParameter("SndStepLava"),       false, true, true);
                                   
            // Landing sounds, played when the animation leaves Fall. Same slot layout as the step
            // sounds.
            m_sndReceptionGeneric = new FlxSound();
            m_sndReceptionGeneric.loadEmbedded(getStringParameter("SndReceptGeneric"), false, true, true);
            m_sndReceptionByMat = new FlxSound[50];
            System.Array.Clear(m_sndReceptionByMat, 0, m_sndReceptionByMat.Length);
            _initSoundSlot(13, m_sndReceptionByMat, getStringParameter("SndReceptWood"),        false, true, true);
            _initSoundSlot(4, m_sndReceptionByMat, getStringParameter("SndReceptSand"),         false, true, true);
            _initSoundSlot(5, m_sndReceptionByMat, getStringParameter("SndReceptStone"),        false, true, true);
            _initSoundSlot(15, m_sndReceptionByMat, getStringParameter("SndReceptIron"),        false, true, true);
            _initSoundSlot(16, m_sndReceptionByMat, getStringParameter("SndReceptGold"),        false, true, true);
            _initSoundSlot(17, m_sndReceptionByMat, getStringParameter("SndReceptDiamond"),     false, true, true);
            _initSoundSlot(18, m_sndReceptionByMat, getStringParameter("SndReceptRuby"),        false, true, true);
            _initSoundSlot(19, m_sndReceptionByMat, getStringParameter("SndReceptJade"),        false, true, true);
            _initSoundSlot(7, m_sndReceptionByMat, getStringParameter("SndReceptIronOre"),      false, true, true);
            _initSoundSlot(10, m_sndReceptionByMat, getStringParameter("SndReceptGoldOre"),     false, true, true);
            _initSoundSlot(8, m_sndReceptionByMat, getStringParameter("SndReceptDiamondOre"),   false, true, true);
            _initSoundSlot(11, m_sndReceptionByMat, getStringParameter("SndReceptRubyOre"),     false, true, true);
            _initSoundSlot(12, m_sndReceptionByMat, getStringParameter("SndReceptJadeOre"),     false, true, true);
            _initSoundSlot(6, m_sndReceptionByMat, getStringParameter("SndReceptIce"),          false, true, true);
            _initSoundSlot(20, m_sndReceptionByMat, getStringParameter("SndReceptTnt"),         false, true, true);
            _initSoundSlot(2, m_sndReceptionByMat, getStringParameter("SndReceptChest"),        false, true, true);
            _initSoundSlot(29, m_sndReceptionByMat, getStringParameter("SndReceptUpdgrade"),    false, true, true);
            _initSoundSlot(3, m_sndReceptionByMat, getStringParameter("SndReceptChestBTM"),     false, true, true);
            _initSoundSlot(31, m_sndReceptionByMat, getStringParameter("SndReceptSwitch"),      false, true, true);
            _initSoundSlot(33, m_sndReceptionByMat, getStringParameter("SndReceptLava"),        false, true, true);
            
            // Head-hit sounds, indexed by material id like the arrays above.
            m_sndHitWithHeadGeneric = new FlxSound();
            m_sndHitWithHeadGeneric.loadEmbedded(getStringParameter("SndHeadHitGeneric"), false, true, true);
            m_sndHitWithHeadByMat = new FlxSound[50];
            System.Array.Clear(m_sndHitWithHeadByMat, 0, m_sndHitWithHeadByMat.Length);
            _initSoundSlot(13, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitWood"),         false, true, true);
            _initSoundSlot(4, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitSand"),          false, true, true);
            _initSoundSlot(5, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitStone"),         false, true, true);
            _initSoundSlot(15, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitIron"),         false, true, true);
            _initSoundSlot(16, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitGold"),         false, true, true);
            _initSoundSlot(17, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitDiamond"),      false, true, true);
            _initSoundSlot(18, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitRuby"),         false, true, true);
            _initSoundSlot(19, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitJade"),         false, true, true);
            _initSoundSlot(7, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitIronOre"),       false, true, true);
            _initSoundSlot(10, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitGoldOre"),      false, true, true);
            _initSoundSlot(8, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitDiamondOre"),    false, true, true);
            _initSoundSlot(11, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitRubyOre"),      false, true, true);
            _initSoundSlot(12, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitJadeOre"),      false, true, true);
            _initSoundSlot(6, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitIce"),           false, true, true);
            _initSoundSlot(20, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitTnt"),          false, true, true);
            _initSoundSlot(2, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitChest"),         false, true, true);
            _initSoundSlot(29, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitUpdgrade"),     false, true, true);
            _initSoundSlot(3, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitChestBTM"),      false, true, true);            
            _initSoundSlot(31, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitSwitch"),       false, true, true);
            _initSoundSlot(33, m_sndHitWithHeadByMat, getStringParameter("SndHeadHitLava"),         false, true, true);


            m_sndHit = new FlxSound();
            m_sndHit.loadEmbedded(getStringParameter("SndHit"), false, true, true);
            
            m_sndDrillRepulse = new FlxSound();
            m_sndDrillRepulse.loadEmbedded(getStringParameter("SndDrillUnbreakable"), false, true, true);

            m_sndAlea = new FlxSound();
            m_sndAlea.loadEmbedded(getStringParameter("SndAleabot"), false, true, true);

            m_sndShift = new FlxSound();
            m_sndShift.loadEmbedded(getStringParameter("SndShift"), false, true, true);
            
            m_sndBreakLevel01 = new FlxSound();
            m_sndBreakLevel01.loadEmbedded(getStringParameter("SndBreakLvl01"), false, true, true);
            m_sndBreakLevel02 = new FlxSound();
            m_sndBreakLevel02.loadEmbedded(getStringParameter("SndBreakLvl02"), false, true, true);
            m_sndBreakLevel03 = new FlxSound();
            m_sndBreakLevel03.loadEmbedded(getStringParameter("SndBreakLvl03"), false, true, true);
            
            m_sndDrillLevel01 = new FlxSound();
            m_sndDrillLevel01.loadEmbedded(getStringParameter("SndDrillLvl01"), false, true, true);
            m_sndDrillLevel02 = new FlxSound();
            m_sndDrillLevel02.loadEmbedded(getStringParameter("SndDrillLvl02"), false, true, true);
            m_sndDrillLevel03 = new FlxSound();
            m_sndDrillLevel03.loadEmbedded(getStringParameter("SndDrillLvl03"), false, true, true);

            m_sndRestartLevel = new FlxSound();
            // Loaded without multiple play, so the stop() when B is released halts the only
            // instance.
            m_sndRestartLevel.loadEmbedded(getStringParameter("SndResetLevel"), false, true, false);

            m_sndDammage = new FlxSound();
            m_sndDammage.loadEmbedded(getStringParameter("SndDamage"), false, true, true);

            m_sndDie = new FlxSound();
            m_sndDie.loadEmbedded(getStringParameter("SndDie"), false, true, true);

            m_sndElecArc = new FlxSound();
            m_sndElecArc.loadEmbedded(getStringParameter("SndElecArc"), true, true, false);
            m_sndElecArcEnd = new FlxSound();
            m_sndElecArcEnd.loadEmbedded(getStringParameter("SndElecArcEnd"), true, true, false);


            // Integer parameters read as flags: any value above zero means true.
            m_bPlayHitSoundOnUnbreakable = getIntParameter("PlayHitSoundOnUnbreakable") > 0;
            m_bPlayAleaSoundOnDrillRepulse = getIntParameter("PlayAleaSoundOnDrillRepulse") > 0;
        }

        //------------------------------------------------------//
        protected void _initSoundSlot(int _slot, FlxSound[] _array, string _soundId, bool _bLooped, bool _bCue, bool _bAllowMultiplePlay)
        {
            // An empty sound id leaves the slot null, so _playSoundByMat uses the generic sound
            // for that material.
            if (_soundId.Length > 0)
            {
                FlxSound sound = new FlxSound();
                sound.loadEmbedded(_soundId, _bLooped, _bCue, _bAllowMultiplePlay);
                _array[_slot] = sound;
            }
            else
            {
                _array[_slot] = null;
            }
        }
            
        //------------------------------------------------------//
        protected void _portalFollowInit(Actor _portalActor)
        {            
            // Centres the camera target on the portal and clears its motion, so the camera settles
            // on the portal while player control is suspended.
            m_moveTarget.x = _portalActor.x + _portalActor.width * 0.5f - m_moveTarget.width * 0.5f;
            m_moveTarget.y = _portalActor.y + _portalActor.height * 0.5f - m_moveTarget.height * 0.5f;

            m_moveTarget.velocity = Vector2.Zero;
            m_moveTarget.drag = Vector2.Zero;
                        
            // Follows the target with lerp 2.5, horizontal lead 0.5 and no vertical lead, the same
            // settings as normal movement.
            FlxG.follow(m_moveTarget, 2.5F);
            FlxG.followAdjust(0.5f, 0);

            _cameraBoundsInit();            
        }

        //------------------------------------------------------//
        protected void _moveFollowInit()
        {                        
            // Places the target from the owner first, so the camera does not start from a stale
            // point.
            _updateMoveTargetPosition();

            FlxG.follow(m_moveTarget, 2.5F);
            FlxG.followAdjust(0.5f, 0);

            _cameraBoundsInit();
        }

        //------------------------------------------------------//
        protected void _puzzleFollowInit()
        {
            m_owner.acceleration.X = 0;

            // Snaps the owner onto a tile column: the tile index of its centre times TileStep,
            // plus 10. For example, with a TileStep of 40 a centre of 95 gives column 2, so x
            // becomes 90.
            int floorColumn = (int)(m_owner.getCenterX() / GameVars.TileStep);
            m_owner.x = floorColumn * GameVars.TileStep + 10;

            _updateMoveTargetPosition();
                        
            // Fast, lead-free follow, and doFollow applies it immediately, so the puzzle view is
            // centred in the same frame.
            FlxG.follow(m_moveTarget, 10);
            FlxG.followAdjust(0, 0);

            _cameraBoundsInit();
            FlxG.doFollow();
        }

        //------------------------------------------------------//
        protected void _updateMoveTargetPosition()
        {
            // Under portal control the target's motion is zeroed and its position is left where
            // the portal put it.
            if (m_bPortalControl)
            {
                m_moveTarget.velocity.X = m_moveTarget.velocity.Y = 0;
                m_moveTarget.drag.X = m_moveTarget.drag.Y = 0;
                return;
            }

            // In Camera and ShowElement modes the target is moved by input or a tween and is not
            // snapped back to the owner.
            if (m_playMode != ePlayerMode.ePlayerMode_Camera && m_playMode != ePlayerMode.ePlayerMode_ShowElement)
            {
                if (m_owner.Level.PlayableMode)
                {
                    // Centres the target on the owner, then shifts it ahead in the facing
                    // direction and upward by screen percentages. For example, an X offset of 0.1
                    // on a 1280-wide screen puts the camera 128 px ahead on the right, or 128 px
                    // behind when facing left.
                    m_moveTarget.x = m_owner.x + m_owner.width * 0.5f - m_moveTarget.width * 0.5f + GameVars.CameraPercOffsetXY.X * FlxG.width * ((m_owner.facing == Flx2DFacing.Left) ? -1f : 1f);
                    m_moveTarget.y = m_owner.y + m_owner.height * 0.5f - m_moveTarget.height * 0.5f - GameVars.CameraPercOffsetXY.Y * FlxG.height;
                }
                else
                {
                    // Outside playable mode (the editor) the camera stays centred on the owner
                    // with no offset.
                    m_moveTarget.x = m_owner.x + m_owner.width * 0.5f - m_moveTarget.width * 0.5f;
                    m_moveTarget.y = m_owner.y + m_owner.height * 0.5f - m_moveTarget.height * 0.5f;
                }
            }

            if (m_playMode == ePlayerMode.ePlayerMode_Move)
            {
                // In Move mode the target takes a copy of the owner's velocity and drag, so it
                // moves with the owner between placements. Other modes zero its motion so only
                // explicit moves shift it.
                m_moveTarget.velocity = m_owner.velocity;
                m_moveTarget.drag = m_owner.drag;
            }
            else
            {
                m_moveTarget.velocity.X = m_moveTarget.velocity.Y = 0;
                m_moveTarget.drag.X = m_moveTarget.drag.Y = 0;
            }
        }

        //------------------------------------------------------//
        protected void _puzzleOutFollowInit()
        {
            _moveFollowInit();
        }

        //------------------------------------------------------//
        protected void _cameraFollowInit()
        {            
            m_owner.acceleration.X = 0;            
            _updateMoveTargetPosition();
            FlxG.follow(m_moveTarget, 10);
            FlxG.followAdjust(0, 0);

            _cameraBoundsInit();            
        }

        //------------------------------------------------------//
        protected void _elementFollowInit(Actor _elementToShow)
        {            
            // Saves the target's centre so the camera can return there after the look-at.
            m_targetSaveCx = m_moveTarget.x + m_moveTarget.width * 0.5f;
            m_targetSaveCy = m_moveTarget.y + m_moveTarget.height * 0.5f;

            m_elementToShow = _elementToShow;
                        
            // Tweens the camera target over 2 seconds with sine ease in-out to the element's
            // centre. _onGoToElementToShowDone then notifies the element.
            m_owner.Level.TweenManager.ToPosition(m_moveTarget, new Vector2(_elementToShow.getCenterX(), _elementToShow.getCenterY()), 2.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0, new EventHandler<EventArgs>(_onGoToElementToShowDone));
            // Enemies are frozen during the look-at and released in _onGoToElementToShowBackDone.
            m_owner.Level.AllowEnnemiesMove = false;
        }

        //------------------------------------------------------//
        protected void _onGoToElementToShowDone(object _sender, EventArgs _e)
        {            
            // Tells the shown element that the camera has arrived. The element is expected to
            // answer with LookAtGiveBack, which starts the return tween.
            m_elementToShow.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_LookAtCallback, m_owner);
            m_elementToShow = null;
        }

        //------------------------------------------------------//
        protected void _elementFollowBackInit()
        {
            // Return tween of the same length and easing. When it ends, the player is put back in
            // Move mode.
            m_owner.Level.TweenManager.ToPosition(m_moveTarget, new Vector2(m_targetSaveCx, m_targetSaveCy), 2.0f, BELLERO.Tween.EaseType.EASE_INOUTSIN, 0, new EventHandler<EventArgs>(_onGoToElementToShowBackDone));
        }

        //------------------------------------------------------//
        protected void _onGoToElementToShowBackDone(object _sender, EventArgs _e)
        {
            _setMode(ePlayerMode.ePlayerMode_Move);
            m_owner.Level.AllowEnnemiesMove = true;
        }

        //------------------------------------------------------//
        protected void _cameraOutFollowInit()
        {            
            _moveFollowInit();            
        }

        //------------------------------------------------------//
        protected void _cameraBoundsInit()
        {
            if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Edit)
            {
                // In edit mode the camera bounds span half the int range in each direction, which
                // in effect leaves the camera unbounded.
                FlxG.followBounds(Int32.MinValue / 2, Int32.MinValue / 2, Int32.MaxValue / 2, Int32.MaxValue / 2);
            }
            else
            {
                // Bounds are the level rectangle widened by the margins vector. Z is added on the
                // left, X at the top, W on the right and Y at the bottom. RightTop.Y is the top
                // edge and LeftBottom.Y the bottom edge.
                FlxG.followBounds((int)(m_owner.Level.LeftBottom.X + GameVars.CameraBoundMarginsTBLR.Z),
                                            (int)(m_owner.Level.RightTop.Y + GameVars.CameraBoundMarginsTBLR.X),
                                            (int)(m_owner.Level.RightTop.X + GameVars.CameraBoundMarginsTBLR.W),
                                            (int)(m_owner.Level.LeftBottom.Y + GameVars.CameraBoundMarginsTBLR.Y));
            }
        }

        //------------------------------------------------------//
        protected void _initFullscreenQuad()
        {
            // Screen-sized tint with scroll factor zero, so it stays fixed on screen. It starts
            // hidden and is toggled by _showFullscreenQuad and _hideFullscreenQuad.
            m_fullscreenPuzzleModeFilter = new FlxSprite();
            m_fullscreenPuzzleModeFilter.createGraphic((int)FlxG.width, (int)FlxG.height, Color.BlueViolet);
            m_fullscreenPuzzleModeFilter.alpha = 0.2f;
            m_fullscreenPuzzleModeFilter.scrollFactor = Vector2.Zero;
            m_fullscreenPuzzleModeFilter.visible = false;

            // The hologram zone follows m_moveTarget, so in camera mode it moves with the camera
            // target.
            m_hologramPuzzleZone = new HologramPuzzleZone(m_owner.Level.LayerPostProcess, m_owner.Level, m_moveTarget);

            m_owner.Level.LayerPostProcess.add(m_fullscreenPuzzleModeFilter);
        }

        //------------------------------------------------------//
        protected void _showFullscreenQuad()
        {
            m_fullscreenPuzzleModeFilter.visible = true;
        }
        
        //------------------------------------------------------//
        protected void _hideFullscreenQuad()
        {
            m_fullscreenPuzzleModeFilter.visible = false;
        }

        //------------------------------------------------------//
        protected void _buildCollectableCounters()
        {
            // Both arrays have one entry per collectable material and start at zero, with the
            // total count reset to match.
            m_collectableCounters = new int[Actor.NumCollectableMat];
            m_collectableNeededCounters = new int[Actor.NumCollectableMat];
            _resetCollectableCounters();
            _resetCollectableNeededCounters();
            m_numCollectable = 0;
        }

        //------------------------------------------------------//
        protected void _resetCollectableCounters()
        {
            for (int i = 0; i < m_collectableCounters.Length; ++i)
            {
                m_collectableCounters[i] = 0;
            }
        }

        //------------------------------------------------------//
        protected void _resetCollectableNeededCounter(Actor.eActorMaterial _materialId)
        {
            // Converts a material id to an array index by subtracting the first collectable id.
            // The sender's material must be a collectable.
            int index = ((int)_materialId) - Actor.FirstCollectableMatIdHACK;
            m_collectableNeededCounters[index] = 0;
        }
        
        //------------------------------------------------------//
        protected void _resetCollectableNeededCounters()
        {
            for (int i = 0; i < m_collectableNeededCounters.Length; ++i)
            {
                m_collectableNeededCounters[i] = 0;
            }
        }

        //------------------------------------------------------//
        protected void _syncCollectableHud()
        {            
            m_materialHub.sync();
        }

        //------------------------------------------------------//
        public int getCollectableAmount(int _itemId)
        {
            // Takes an array index directly. The overload below takes a material id and converts
            // it.
            return m_collectableCounters[_itemId];
        }

        //------------------------------------------------------//
        public int getCollectableNeededAmount(int _itemId)
        {
            return m_collectableNeededCounters[_itemId];
        }

        //------------------------------------------------------//
        public int getCollectableAmount(Actor.eActorMaterial _materialId)
        {
            int index = ((int)_materialId) - Actor.FirstCollectableMatIdHACK;
            return m_collectableCounters[index];
        }

        //------------------------------------------------------//
        public void tresholdCollectableAmount(Actor.eActorMaterial _materialId, int _amount)
        {
            // Sets one material's stock to an absolute amount and refreshes the HUD right away.
            // Only that counter changes; the total in m_numCollectable is left as it is.
            int index = ((int)_materialId) - Actor.FirstCollectableMatIdHACK;
            m_collectableCounters[index] = _amount;
            m_materialHub.sync();
        }
        
        //------------------------------------------------------//
        protected void _reteiveParams()
        {            
            m_bInstantKillOnEveryThing = getIntParameter("InstantKillOnEveryThing") > 0;
            // Physics and timing parameters replace the field defaults. _levelModeChanged must run
            // after this so the physics values take effect.
            JumpPower = getIntParameter("JumpPower");
            AccelerationY = getFloatParameter("AccelY");
            DragDecelFactor = getFloatParameter("DragDecelFactor");
            RunSpeed = getFloatParameter("RunSpeed");
            WalkSpeed = getFloatParameter("WalkSpeed");
            TimePressRetry = getFloatParameter("TimePressRetry");
            m_blinkTick = getFloatParameter("BlinkTick");
            TimeRunButtonDelay = getFloatParameter("TimeRunButtonDelay");            
            // A MeatBoyRunMode value above zero selects the SuperMeatBoy jump type. That type
            // skips the MarioBros air run rules in _checkRunningMode and _changeFacing.
            m_jumpType = (getIntParameter("MeatBoyRunMode") > 0) ? eJumpType.eJumpType_SuperMeatBoy : eJumpType.eJumpType_MarioBros;                        
            m_eyeDrillTurnIdleFactor = getFloatParameter("noContactDrillRotationSpeed");
            if (m_eyeDrillTurnIdleFactor <= 0)
                m_eyeDrillTurnIdleFactor = float.MaxValue;
            _updateDrillLevel();
            
            m_bDrillOnlyOnContact = (getIntParameter("DrillOnlyOnContact") > 0);
            m_drillLoopToDrillNoContactLoopDelay = getFloatParameter("DrillLoopToDrillNoContactLoopDelay");
            // Splits the comma-separated frame lists into integers. Convert.ToInt32 throws
            // FormatException on a non-numeric entry, which includes the single empty entry that
            // an empty parameter produces.
            string[] frames = getStringParameter("frameWalkTriggerSndStep").Split(',');
            m_stepWalkSndTrigger = new int[frames.Length];
            for (int i = 0; i < frames.Length; ++i)
            {
                m_stepWalkSndTrigger[i] = Convert.ToInt32(frames[i]);
            }
            
            frames = getStringParameter("frameRunTriggerSndStep").Split(',');
            m_stepRunSndTrigger = new int[frames.Length];
            for (int i = 0; i < frames.Length; ++i)
            {
                m_stepRunSndTrigger[i] = Convert.ToInt32(frames[i]);
            }

            m_bPlaySndStepInRunForTheLoul   = (getIntParameter("playSndStepInRunForTheLoul") > 0);
            m_bPlayDrillStartStop               = (getIntParameter("playDrillStartStop") > 0);
            m_bPlayAleaOnDrillStartStop         = (getIntParameter("playAleaOnDrillStartStop") > 0);
        }

        //------------------------------------------------------//
        public void unlockAllPower()
        {
            // Grants puzzle mode and the highest drill step, then reapplies drill permissions.
            // Line power is not changed here.
            GameVars.PlayerCanDoPuzzle = 1;
            GameVars.MaxDrillableMatId = (int)(Actor.UpdateDrillStep03);
            _updateDrillLevel();            
        }

        //------------------------------------------------------//
        protected void _updateDrillLevel()
        {
            // A negative MaxDrillableMatId means nothing is drillable. Otherwise the value is
            // treated as a material id and passed to Actor.SetCanBeDrilled as the drill limit.
            if (GameVars.MaxDrillableMatId < 0)
            {
                Actor.SetCanBeDrilled(Actor.NothingToDrillStep, false);
            }
            else
            {
                Actor.SetCanBeDrilled((Actor.eActorMaterial)GameVars.MaxDrillableMatId, true);
            }
        }

        //------------------------------------------------------//
        public override void deinit()
        {            
            // Undoes unvalidated upgrades before stopping the looping sounds, so leaving a level
            // mid-upgrade restores the earlier powers.
            _checkUndoPowerUnlockedDuringLevel();
            _destroyLoopSounds(false);
        }

        //------------------------------------------------------//
        protected void _destroyLoopSounds(bool _onlyStop)
        {
            _deinitSound(m_sndDrillLoop, _onlyStop);
            _deinitSound(m_sndDrillLoopInactive, _onlyStop);
            _deinitSound(m_sndElecArc, _onlyStop);
        }

        //------------------------------------------------------//
        protected void _deinitSound(FlxSound _snd, bool _onlyStop)
        {
            // Stops the sound if it exists. Null sounds, as in edit mode, are skipped.
            if (_snd != null)
            {
                _snd.stop();
                if (!_onlyStop)
                {
                    _snd = null;
                }
            }
        }

        //------------------------------------------------------//
        public bool isModeNew(ePlayerMode _mode)
        {
            // True only in the frame when _mode was entered, because update copies m_playMode into
            // m_playModeOld at the start of the next frame.
            return (m_playModeOld != _mode && m_playMode == _mode);
        }       
        
        //------------------------------------------------------//
        protected void _updateLeftOrRightDownFlag()
        {
            // Cached once per frame from the left stick and D-pad. _checkAnimState uses it to keep
            // the run animation while drilling into a bloc.
            m_bLeftOrRightDown = (InputManager.IsButtonDown(Buttons.LeftThumbstickLeft) ||
                                InputManager.IsButtonDown(Buttons.LeftThumbstickRight) ||
                                InputManager.IsButtonDown(Buttons.DPadLeft) ||
                                InputManager.IsButtonDown(Buttons.DPadRight));
        }

        //------------------------------------------------------//
        public override void update()
        {
            _updateLeftOrRightDownFlag();
            // While the owner is hidden, only the camera target, edit nudges and HUD are updated.
            // Under portal control the owner is also held still.
            if (!m_owner.visible)
            {
                if (m_bPortalControl)
                {
                    m_owner.acceleration.X = 0;
                    m_owner.velocity.Y = 0;
                }
                _updateMoveTargetPosition();
                _handleDebugInput();
                m_materialHub.update();
                return;
            }

            // ------ FOR CHEAT
            if (m_owner.Level.PlayableMode)
            {
                // Cheat fly: RightStick toggles grab movement. Turning it off reapplies normal
                // physics through _initVariables, because grab mode zeroed acceleration and
                // velocity.
                if (GameVars.CheatCanFly)
                {
                    if (InputManager.IsNewButtonPress(Buttons.RightStick))
                    {
                        m_bDebugGrabMove = !m_bDebugGrabMove;
                        if (!m_bDebugGrabMove)
                        {
                            _initVariables(false);
                        }
                    }

                    if (m_bDebugGrabMove)
                    {
                        _handleGrabMovement();
                        _updateMoveTargetPosition();
                        return;
                    }
                }
            }

            // ------ FOR OTHER MODE

            m_playModeOld = m_playMode;

            // In edit mode the player is forced back to Move mode before input is handled.
            _checkMode();
            _handleDebugInput();            
            // Input and mode handling come before the animation update, so the animation sees this
            // frame's velocity changes.
            _handleMovement();
                                    
            if (m_playMode == ePlayerMode.ePlayerMode_Bloc)
            {                
                // The bloc spawner runs its cursor and placement logic only while in bloc mode.
                m_blocSpawner.update();                
            }

            // One HUD sync per frame, however many counter changes requested it.
            if (m_bUpdateHud)
            {                
                _syncCollectableHud();
                m_bUpdateHud = false;            
            }

            // The animation state must be settled before _updateDrilling, which checks it through
            // _isCompatibleStateForDrilling.
            _updateAnimState();
            _updateEye();

            if (m_owner.Level.PlayableMode)
            {
                m_materialHub.update();
            }

            _updateDrilling();
            
            if (m_playMode == ePlayerMode.ePlayerMode_Move && m_owner.Level.PlayableMode)
            {
                _updateMoveSounds();
                // Step and landing sounds and the horizontal clamp apply only while walking around
                // in a playable level.
                _updateWarpBounds();
            }

            // The camera target is placed after all movement, so it tracks the owner's final
            // position for this frame.
            _updateMoveTargetPosition();
            _updateDammageState();

            // After a BigJump, downward motion keeps the owner's bottom at m_limitY.
            if (m_bLimitingY && m_owner.velocity.Y > 0)
            {
                m_owner.y = m_limitY - m_owner.height;
            }

            if (m_bCheckBiggestFallAch)
            {
                _checkBiggestFallAch();
            }
        }

        //------------------------------------------------------//
        protected void _checkBiggestFallAch()
        {
            // Records y when a fall starts and again when it ends. Screen y grows downward, so end
            // minus start is the drop: a start of 100 and an end of 2700 is a drop of 2600, over
            // 2550, which unlocks the achievement and stops further checks.
            if (m_animStateOld != eAnimState.eAnimState_Fall && m_animState == eAnimState.eAnimState_Fall)
            {
                m_fallBeginY = m_owner.y;
                m_fallEndY = m_owner.y;
            }
            else if (m_animStateOld == eAnimState.eAnimState_Fall && m_animState != eAnimState.eAnimState_Fall)
            {
                m_fallEndY = m_owner.y;
                if (m_fallEndY - m_fallBeginY > 2550)
                {
                    AchievementManager.Instance().unlockAchievement("ACH_AAAAAA");
                    m_bCheckBiggestFallAch = false;
                }
            }
        }

        //------------------------------------------------------//
        protected void _updateEye()
        {                                    
            m_eye.update();

            // Overlay level follows the drill limit: step 02 shows "updgrade1", step 03 shows
            // "updgrade2" from level 0 or 2, and -1 hides the overlay and resets it. Each branch
            // runs only on a change.
            if (m_eyeUpdgradeLevel == 0 && GameVars.MaxDrillableMatId == (int)(Actor.UpdateDrillStep02))
            {
                m_eyeUpgrade.play("updgrade1");    
                m_eyeUpgrade.visible = true;
                m_eyeUpdgradeLevel = 2;
            }
            else if ((m_eyeUpdgradeLevel == 0 || m_eyeUpdgradeLevel == 2) && GameVars.MaxDrillableMatId == (int)(Actor.UpdateDrillStep03))
            {
                m_eyeUpgrade.play("updgrade2");
                m_eyeUpgrade.visible = true;
                m_eyeUpdgradeLevel = 3;
            }
            else if (m_eyeUpdgradeLevel != 0 && GameVars.MaxDrillableMatId == -1)
            {
                m_eyeUpdgradeLevel = 0;
                m_eyeUpgrade.play("updgrade1");
                m_eyeUpgrade.visible = false;
            }
        }

        //------------------------------------------------------//
        protected void _updateDammageState()
        {
            // Damage states: None, then BlinkingElectric (invincible, blinking), then Electric
            // (vulnerable), then back to None if untouched, or Exploding, then Exploded.
            switch (m_dammageState)
            {
                case eDammageState.eDammageState_None:
                    if (m_bDammageThisFrame)
                    {
                        // First hit: show the hurt eye, restart the electric arc loop and its
                        // sound, reset the timers, and start blinking.
                        if (m_bFirstDammage)
                        {
                            m_bFirstDammage = false;

                            m_eyeHurt.visible = true;

                            m_sndDammage.play();

                            m_electricity.play("idle", true);
                            if (m_sndElecArc.playing)
                                m_sndElecArc.stop();
                            m_sndElecArc.play();
                            m_timeElapsedDamage = 0;
                            m_blinkElapsed = 0;
                            m_blinkAlphaIndex = 0;
                            m_dammageState = eDammageState.eDammageState_BlinkingElectric;
                        }
                        else
                        {
                            // A hit from None after the first hit already happened goes straight
                            // to the explosion.
                            m_sndDammage.play();
                            _goToExplode();
                        }
                    }
                    break;
                case eDammageState.eDammageState_BlinkingElectric:

                    // Hits in this stage are ignored, because m_bDammageThisFrame is cleared at
                    // the end of the call.
                    m_electricity.update();

                    m_timeElapsedDamage += FlxG.elapsed;
                    _updateBlink();
                    // When invincibility ends, full alpha is restored, since the blink may have
                    // stopped on 0.
                    if (m_timeElapsedDamage > m_timeInvincibleElectric)
                    {
                        m_timeElapsedDamage = 0;
                        m_owner.alpha = 1f;
                        m_dammageState = eDammageState.eDammageState_Electric;
                    }
                    break;
                case eDammageState.eDammageState_Electric:

                    m_electricity.update();

                    m_timeElapsedDamage += FlxG.elapsed;
                    // For example, first hit at t=0, blinking until t=2, then vulnerable until
                    // t=4. A hit inside that window explodes the player. After t=4 the state
                    // returns to None, but the next hit still explodes because m_bFirstDammage
                    // stays false.
                    if (m_bDammageThisFrame)
                    {
                        m_sndDammage.play();
                        
                        _goToExplode();
                    }
                    else
                    {    
                        if (m_timeElapsedDamage > m_timeVulnerableElectric)
                        {
                            m_timeElapsedDamage = 0;
                            m_dammageState = eDammageState.eDammageState_None;
                            m_sndElecArc.stop();
                            m_sndElecArcEnd.play();
                        }
                    }
                    break;
                case eDammageState.eDammageState_Exploding:
                    // Waits until _onExplode has hidden the owner (alpha 0), then one more second
                    // before restarting the level. Exploded is terminal, so the restart is not
                    // repeated.
                    if (m_owner.alpha <= 0f)
                    {
                        m_timeElapsedDamage += FlxG.elapsed;
                        if (m_timeElapsedDamage > 1f)
                        {
                            m_owner.Level.restart();
                            m_dammageState = eDammageState.eDammageState_Exploded;
                        }
                    }
                    break;
            }
            m_bDammageThisFrame = false;
        }

        //------------------------------------------------------//
        protected void _goToExplode()
        {
            // Only the first call starts an explosion. Under portal control the flag is still set,
            // but no explosion state or particles are started.
            if (!m_bFadeLaunched)
            {
                m_bFadeLaunched = true;
                
                if (!m_bPortalControl)
                {
                    m_dammageState = eDammageState.eDammageState_Exploding;

                    // The kaboom emitter is given the owner; the Kaboom message that reaches
                    // handleGenericMessage calls _onExplode.
                    m_owner.Level.ParticleManager.startKaboomEmitter(m_owner.getCenterX(), m_owner.getCenterY(), m_owner, BELLERO.Managers.BTM.Particle.KaboomParticleEffect.Dark);
                    m_timeElapsedDamage = 0;
                }
            }
            // Deferred achievements are reset on every call, even when no new explosion starts.
            BELLERO.Managers.BTM.AchievementManager.Instance().resetAchievementDeferred();
        }

        //------------------------------------------------------//
        protected void _onExplode()
        {
            // Hides the player, blocks input through portal control, plays the death sound and
            // stops loop sounds without releasing them.
            m_owner.alpha = 0f;
            m_bPortalControl = true;
            m_sndDie.play();
            _destroyLoopSounds(true);

            // Short camera shake: intensity 0.02 for 0.35 seconds.
            FlxG.quake.start(0.02f, 0.35f);
        }

        //------------------------------------------------------//
        protected void _updateBlink()
        {
            // Each time more than m_blinkTick seconds have passed, the owner's alpha moves to the
            // next entry of m_blinkArrayAlpha, wrapping at the end.
            m_blinkElapsed += FlxG.elapsed;
            if (m_blinkElapsed > m_blinkTick)
            {
                m_blinkElapsed = 0;

                m_owner.alpha = m_blinkArrayAlpha[m_blinkAlphaIndex];
                ++m_blinkAlphaIndex;

                if (m_blinkAlphaIndex >= m_blinkArrayAlpha.Length)
                {
                    m_blinkAlphaIndex = 0;
                }
            }
        }

        //------------------------------------------------------//
        protected void _updateWarpBounds()
        {
            // Keeps the owner horizontally inside [0, RightTop.X - width]. The left limit is 0,
            // not the level's LeftBottom.X.
            if (m_owner.Level.RightTop.X < m_owner.x + m_owner.width)
            {                
                m_owner.x = m_owner.Level.RightTop.X - m_owner.width;
            }
            else if (m_owner.x < 0)
            {
                m_owner.x = 0;
            }
        }

        //------------------------------------------------------//
        protected void _updateMoveSounds()
        {
            if (m_animState == eAnimState.eAnimState_Walk)
            {                
                // Step sounds follow animation frames: a sound plays when the animation passes one
                // of the configured trigger frames.
                _playSoundStepIfNeeded(m_owner.CurFrame, m_stepWalkSndTrigger, ref m_stepWalkLastAnimFrameId, ref m_stepWalkLastAnimFrameIdTriggered);
            }
            else if (m_animState == eAnimState.eAnimState_Run && m_bPlaySndStepInRunForTheLoul)
            {                
                _playSoundStepIfNeeded(m_owner.CurFrame, m_stepRunSndTrigger, ref m_stepRunLastAnimFrameId, ref m_stepRunLastAnimFrameIdTriggered);

            }

            // Plays a landing sound for the material underfoot in the frame the animation leaves
            // Fall.
            if (m_animStateOld == eAnimState.eAnimState_Fall && m_animState != eAnimState.eAnimState_Fall)
            {
                _playSoundByMat(m_sndReceptionByMat[(int)m_landingMaterial], m_sndReceptionGeneric);
            }
        }

        //------------------------------------------------------//
        protected void _playSoundByMat(FlxSound _sndByMat, FlxSound _sndGeneric)
        {
            // Uses the material-specific sound when that slot is filled, otherwise the generic
            // one.
            if (_sndByMat != null)
            {
                _sndByMat.play();
            }
            else
            {
                _sndGeneric.play();
            }
        }

        //------------------------------------------------------//
        protected void _playSoundStepIfNeeded(int _curAnimId, int[] _frameIdArray, ref int _idLastFrame, ref int _idLastPlayed)
        {
            // Plays at most one step per call, for the first trigger frame in the range from the
            // last seen frame to the current one. When the animation loops back (current < last),
            // the range starts at 0. For example, with triggers {2,6}: frames 1 to 3 play trigger
            // 2, and frames 4 to 7 then play 6.
            int numTriggers = _frameIdArray.Length;
            if (numTriggers > 0 && _curAnimId != _idLastFrame)
            {
                int n;
                int lowFrameId, highFrameId;
                if (_idLastFrame <= _curAnimId)
                {
                    lowFrameId = _idLastFrame;
                    highFrameId = _curAnimId;
                }
                else
                {
                    lowFrameId = 0;
                    highFrameId = _curAnimId;
                }
                for (int idFrameToTest = 0; idFrameToTest < _frameIdArray.Length; idFrameToTest++)
                {
                    n = _frameIdArray[idFrameToTest];
                    // The same trigger is not replayed twice in a row unless it is the only
                    // trigger, in which case it sounds on every pass.
                    if (_idLastPlayed != n || numTriggers == 1)
                    {
                        if (lowFrameId <= n && n <= highFrameId)
                        {                            
                            _playSoundByMat(m_sndStepByMat[(int)m_landingMaterial], m_sndStepGeneric);
                            _idLastPlayed = n;
                            break;
                        }
                    }
                }
                _idLastFrame = _curAnimId;
            }
        }

        //------------------------------------------------------//
        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender = null)
        {
            // Entry point for messages from other actors. Some act immediately (explosions, mode
            // changes, level changes); others only set flags for update or checkCollisions.
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_SlimeDropContact:
                    // A slime drop always explodes the player. The achievement is awarded only
                    // when the sender is an enemy and the player was not already exploding.
                    if (m_dammageState != eDammageState.eDammageState_Exploding)
                    {                        
                        if (_sender != null && _sender.Material == Actor.eActorMaterial.eActorMaterial_Ennemy)
                        {
                            BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_KISS_A_SLIME");
                        }
                    }                    
                    _goToExplode();
                    break;
                case Actor.eGenericMessage.eGenericMessage_TntBlow:    
                    _goToExplode();
                    break;
                case Actor.eGenericMessage.eGenericMessage_UpdateUpgrade:
                    // A mid-level upgrade marks the powers as provisional until ValidateUpgrade
                    // arrives. If that never happens, deinit restores the saved powers.
                    m_powerUpdgradeDoneDuringLevel = true;
                    _updateDrillLevel();
                    break;
                case Actor.eGenericMessage.eGenericMessage_ValidateUpgrade:
                    m_powerUpdgradeDoneDuringLevel = false;
                    break;
                case Actor.eGenericMessage.eGenericMessage_Kaboom:
                    _onExplode();
                    break;

                case Actor.eGenericMessage.eGenericMessage_DrillBreakStep1:
                    // While grounded, the break-step sound plays immediately. While airborne
                    // without drill contact, it is counted and played later, when a breakable bloc
                    // stops the jump in checkCollisions.
                    if (m_animState != eAnimState.eAnimState_Jump && m_animState != eAnimState.eAnimState_Fall)
                    {
                        m_sndDrillLevel01.play();
                    }
                    else if (!m_bDrillContact) 
                        m_sndBreakLevel01_Counter++;
                    break;
                case Actor.eGenericMessage.eGenericMessage_DrillBreakStep2:
                    if (m_animState != eAnimState.eAnimState_Jump && m_animState != eAnimState.eAnimState_Fall)
                    {
                        m_sndDrillLevel02.play();
                    }
                    else if (!m_bDrillContact) 
                        m_sndBreakLevel02_Counter++;
                    break;
                case Actor.eGenericMessage.eGenericMessage_DrillBreakStep3:
                    if (m_animState != eAnimState.eAnimState_Jump && m_animState != eAnimState.eAnimState_Fall)
                    {
                        m_sndDrillLevel03.play();
                    }
                    else if (!m_bDrillContact) 
                        m_sndBreakLevel03_Counter++;
                    break;

                case Actor.eGenericMessage.eGenericMessage_BTMGrabed:
                    // Records that the BTM item was found and schedules a HUD refresh.
                    // _updateLevelStats then stores it with the level info.
                    m_bBTM_found = true;
                    _requireUpdateHud();
                    break;
                case Actor.eGenericMessage.eGenericMessage_UpdateLevelStats:
                    _updateLevelStats();
                    break;
                case Actor.eGenericMessage.eGenericMessage_RestartLevel:
                    _restartLevel();
                    break;
                case Actor.eGenericMessage.eGenericMessage_GoToNextLevelInUniverse:
                    _nextLevelUniverse();
                    break;
                case Actor.eGenericMessage.eGenericMessage_GoToNextLevelGeneric:
                    _nextLevelDeferred();
                    break;
                case Actor.eGenericMessage.eGenericMessage_GoToPreviousLevelInUniverse:
                    _previousLevelUniverse();
                    break;
                
                case Actor.eGenericMessage.eGenericMessage_RequestLookAtWithCallback:
                    // Switches to ShowElement first, so _updateMoveTargetPosition stops pulling
                    // the camera target back to the owner during the tween.
                    _setMode(ePlayerMode.ePlayerMode_ShowElement);
                    _elementFollowInit(_sender);
                    break;
                case Actor.eGenericMessage.eGenericMessage_LookAtGiveBack:
                    _elementFollowBackInit();
                    break;
                case Actor.eGenericMessage.eGenericMessage_DialogControlPlayerBegin:
                    // Saves the current mode so DialogControlPlayerEnd can return to it.
                    // _leaveMoveMode stops drilling and running while the dialog runs.
                    m_playModeSave = m_playMode;
                    _setMode(ePlayerMode.ePlayerMode_Dialog);
                    m_owner.acceleration.X = 0;
                    _leaveMoveMode();
                    break;
                case Actor.eGenericMessage.eGenericMessage_DialogControlPlayerEnd:
                    _setMode(m_playModeSave);
                    break;
                case Actor.eGenericMessage.eGenericMessage_PortalControlPlayerBegin:
                    // Hands the camera to the portal and blocks movement until
                    // PortalControlPlayerEnd re-enables control and refollows the player.
                    m_bPortalControl = true;
                    _portalFollowInit(_sender);
                    break;
                case Actor.eGenericMessage.eGenericMessage_BigJump:
                    // Upward launch at twice JumpPower. The player's downward motion is then
                    // limited to the sender's top edge.
                    m_owner.velocity.Y = -JumpPower * 2;
                    m_bLimitingY = true;
                    m_limitY = _sender.y;
                    break;
                case Actor.eGenericMessage.eGenericMessage_DisplayLevelResults:
                    _setMode(ePlayerMode.ePlayerMode_ShowLevelResultPAR);
                    break;
                case Actor.eGenericMessage.eGenericMessage_PortalControlPlayerEnd:
                    m_bPortalControl = false;
                    _moveFollowInit();
                    break;

                case Actor.eGenericMessage.eGenericMessage_EnnemyHitPlayer:                    
                    // With instant kill on, the player explodes at once. Otherwise the hit is
                    // recorded for _updateDammageState. The achievement fires when a hit lands
                    // after the first one while the player can be hit (None or Electric).
                    if (m_bCanBeHurt)
                    {
                        if (m_bInstantKillOnEveryThing)
                        {
                            _goToExplode();
                        }
                        else
                        {
                            m_bDammageThisFrame = true;
                            if (m_bFirstDammage == false && (m_dammageState == eDammageState.eDammageState_None || m_dammageState == eDammageState.eDammageState_Electric))
                            {
                                BELLERO.Managers.BTM.AchievementManager.Instance().unlockAchievement("ACH_KISS_A_SLIME");
                            }
                        }
                    }
                    break;
                case Actor.eGenericMessage.eGenericMessage_ResetCollectableNeededCounters:
                    // The sender's material picks which needed counter is reset to zero.
                    _resetCollectableNeededCounter(_sender.Material);
                    _requireUpdateHud();
                    break;
                case Actor.eGenericMessage.eGenericMessage_IncrementMaterialStockNeeded:
                    {
                        // Needed counts and stock are adjusted by one for the sender's material.
                        // Both helpers refuse to go below zero.
                        int index = ((int)_sender.Material) - Actor.FirstCollectableMatIdHACK;
                        _increaseDecreaseCollectableNeededIndex(index, true);
                    }
                    break;
                case Actor.eGenericMessage.eGenericMessage_IncrementMaterialStock:
                    {
                        int index = ((int)_sender.Material) - Actor.FirstCollectableMatIdHACK;
                        _increaseDecreaseCollectableIndex(index, true);
                    }
                    break;
                case Actor.eGenericMessage.eGenericMessage_DecrementMaterialStock:
                    {                        
                        int index = ((int)_sender.Material) - Actor.FirstCollectableMatIdHACK;
                        _increaseDecreaseCollectableIndex(index, false);
                    }
                    break;  
                case Actor.eGenericMessage.eGenericMessage_BlocStopJump:
                    // Sorts the stopping bloc: ground or undrillable material counts as hard,
                    // anything else as breakable. checkCollisions picks the sound from this.
                    m_bBlocStopingJump = true;
                    if (Actor.IsConsirededAsGround(_sender.Material) || !Actor.CanBeDrilled(_sender.Material))
                        m_bBlocStopingJumpHard = true;
                    else m_bBlocStopingJumpBreakable = true;
                    break;
                case Actor.eGenericMessage.eGenericMessage_BlocRepulsionForced:
                    _repulsion(_sender, true);
                    break;
                case Actor.eGenericMessage.eGenericMessage_BlocRepulsion:
                    // A non-forced repulsion is ignored while an earlier repulsion is still
                    // active. The forced variant always applies.
                    if (!m_bRepulsion)
                        _repulsion(_sender, false);
                    break;
                default:
                    break;
            }
        }

        //------------------------------------------------------//
        protected void _requireUpdateHud()
        {            
            m_bUpdateHud = true;
        }

        //------------------------------------------------------//
        protected void _repulsion(Actor _sender, bool _bForce)
        {
            // Gap between the player's leading edge and the sender's near edge. A non-forced
            // repulsion needs it within 5 px (squared gap under 25). For example, a right edge at
            // 205 against a bloc at x 202 gives a gap of 3, which applies.
            float contactDiffX = ((m_owner.facing == Flx2DFacing.Right) ? (m_owner.getRight() - _sender.x) : (m_owner.x - _sender.getRight()));
            if (_bForce || (contactDiffX * contactDiffX < 25f))
            {
                // Horizontal speed is reset, then set to JumpPower away from the sender, with a
                // small upward kick of JumpPower/10. With JumpPower 370 that is 370 px/s sideways
                // and -37 vertically.
                float diffY = -JumpPower / 10.0f;
                float diffX = 0;

                m_owner.velocity.X = 0;

                if (_sender.x > m_owner.x)
                    diffX = -JumpPower;
                else
                    diffX = JumpPower;

                m_owner.velocity.X += diffX;
                m_owner.velocity.Y += diffY;

                m_bRepulsion = true;
                                
                if (m_bPlayAleaSoundOnDrillRepulse)
                    m_sndAlea.play();
                else
                    m_sndDrillRepulse.play();
                // The repulsion emitter is placed at the sender without recolouring.
                _positionnateAndStartEmitter(ref m_drillRepulseEmitter, _sender,false);
            }
        }

        //------------------------------------------------------//
        public override void render(SpriteBatch spriteBatch)
        {
            // Eye sprites are placed from the anchor and take the owner's alpha, so they blink and
            // fade with the body. Overlays draw before the main eye.
            _updateEyeForRendering();
            m_eyeUpgrade.alpha = m_owner.alpha;
            m_eyeHurt.alpha = m_owner.alpha;
            m_eye.alpha = m_owner.alpha;

            if (m_eyeUpgrade.visible)
            {
                m_eyeUpgrade.render(spriteBatch);
            }
            if (m_eyeHurt.visible)
            {
                m_eyeHurt.render(spriteBatch);
            }
            m_eye.render(spriteBatch);
            
            // The electric arc is centred on the owner and drawn only in the two electric damage
            // states.
            if (m_dammageState == eDammageState.eDammageState_BlinkingElectric
                || m_dammageState == eDammageState.eDammageState_Electric)
            {
                m_electricity.x = m_owner.x + m_owner.width * 0.5f - m_electricity.width * 0.5f;
                m_electricity.y = m_owner.y + m_owner.height * 0.5f - m_electricity.height * 0.5f;
                m_electricity.render(spriteBatch);
            }
        }

        //------------------------------------------------------//
        protected void _updateDrilling()
        {
            // Only runs in playable levels, so the emitters and sounds it uses exist.
            if (!m_owner.Level.PlayableMode)
                return;
            m_bDrillContact = false;
            if (m_bDrilling && Actor.CanDrillAlmostOneThing)
            {
                // Probe point half a tile beyond the leading edge at mid-height. The bloc grid
                // slot containing it is the bloc being drilled.
                float testCx = (m_owner.facing == Flx2DFacing.Right) ? (m_owner.getRight() + GameVars.TileStep * 0.5f) : (m_owner.getLeft() - GameVars.TileStep * 0.5f);
                float testCy = m_owner.y + m_owner.height * 0.5f;
                int row, col;
                
                Actor touchingActor = null;
                m_owner.Level.BlocManager.getPointGridLocationClamped(testCx, testCy, out row, out col);                
                touchingActor = m_owner.Level.BlocManager.getActorInBlocSlot(col, row, false);

                if (touchingActor != null)
                {
                    float contactDiffX = ((m_owner.facing == Flx2DFacing.Right) ? (m_owner.getRight() - touchingActor.x) : (m_owner.x - touchingActor.getRight()));
                    // The bloc must be within 16 px of the player's leading edge to be drilled.
                    if (contactDiffX * contactDiffX < 16 * 16)
                    {
                        if (_isCompatibleStateForDrilling())
                        {
                            // Drilling hits only while the eye is in its turn animation, so the
                            // goOut animation delays the first hit.
                            if (m_eyeAnimState == eAnimEyeState.eAnimEyeState_turn)
                            {
                                touchingActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_Drill, m_owner);
                                m_bDrillContact = true;

                                if (Actor.CanMakeDrillParticle(touchingActor.Material))
                                {
                                    // The debris emitter is started once per contact and stopped
                                    // below as soon as contact is lost.
                                    if (!m_drillEmitter.Started)
                                    {
                                        _positionnateAndStartEmitter(ref m_drillEmitter, touchingActor, true);
                                    }
                                }
                            }
                        }
                        else if (m_bCanDrillForFake)
                        {      
                            // The fake-drill path skips this frame's HUD sync and sends DrillFake,
                            // which does not drill the bloc.
                            m_bUpdateHud = false;
                            if (m_eyeAnimState == eAnimEyeState.eAnimEyeState_turn)
                            {                                
                                touchingActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DrillFake, m_owner);
                            }
                        }                        
                    }
                }
            }

            // Counts seconds without contact. _checkEyeAnim uses the count to switch to the
            // inactive drill loop.
            if (m_bDrillContact)
            {
                m_timeElapsedDrillNoContact = 0;
            }
            else
            {
                if (m_drillEmitter.Started)
                    m_drillEmitter.stop();
                m_timeElapsedDrillNoContact += FlxG.elapsed;
            }
        }

        //------------------------------------------------------//
        protected void _positionnateAndStartEmitter(ref FlxEmitter _emitter, Actor _touchingActor, bool _colorize)
        {
            // The emitter is centred vertically on the bloc and placed on the bloc's edge nearest
            // the player. It is mirrored when the player faces right.
            _emitter.start();
            _emitter.y = _touchingActor.getCenterY() - _emitter.height * 0.5f;

            if (_colorize)
            {
                // Paint blocs give their own tint to the particles; other materials use their
                // emitter colour.
                if (_touchingActor.Material == Actor.eActorMaterial.eActorMaterial_Paint)
                {
                    _emitter.particuleColor(_touchingActor.color);
                }
                else
                {
                    _emitter.particuleColor(_touchingActor.getEmitterParticuleColor());
                }
            }
            

            if (m_owner.facing == Flx2DFacing.Right)
            {
                _emitter.x = _touchingActor.x;
                _emitter.MirroringV = true;
            }
            else
            {
                _emitter.x = _touchingActor.x + _touchingActor.width;
                _emitter.MirroringV = false;
            }            
        }
        
        //------------------------------------------------------//
        protected void _updateLevelStats()
        {                                    
            // No stats are recorded while playing a level sequence.
            if (GameVars.LevelSequence != null && GameVars.LevelSequence.Length > 0)
            {
                return;
            }

            if (GameVars.GameCommunityMode())
            {
                GameVars.LastCommunityPlayedLevelParValue(NumCollectableLeft);
                // In community mode the par value is always stored. A record is flagged when the
                // remaining stock reaches a positive custom par.
                if (m_customParCommunity > 0 && NumCollectableLeft >= m_customParCommunity)
                {
                    m_bPAR_requiredNum = m_customParCommunity;
                    m_bPAR_newRecord = true;
                }
            }
            else
            {
                LevelInfo info = LevelDataBase.Instance.getLevelInfo(m_owner.Level.Name, m_owner.Level.Group);
                if (info != null)
                {                    
                    int numLeft = NumCollectableLeft;
                    // A record needs at least the target par and more than the best. For example,
                    // with a target of 3 and a best of 4, 5 left is a record with required number
                    // 4, while 4 left is not.
                    if (numLeft >= info.ParToReachValue && numLeft > info.ParBestValue)
                    {
                        m_bPAR_requiredNum = (info.ParToReachValue > info.ParBestValue) ? info.ParToReachValue : info.ParBestValue;
                        m_bPAR_newRecord = true;
                    }

                    // Level info is updated with the BTM flag and the remaining count whether or
                    // not a record was set.
                    info.updateInfo(m_bBTM_found, numLeft, true, true);
                }
            }
        }

        //------------------------------------------------------//
        protected void _previousLevelDeferred()
        {
            // Levels in a sequence step through the sequence; otherwise the player steps through
            // the universe.
            if (GameVars.LevelSequence != null && GameVars.LevelSequence.Length > 0)
            {
                m_owner.Level.launchPreviousLevelInSequenceDeferred(GameVars.LevelSequence);
            }
            else
            {
                m_owner.Level.launchPreviousLevelInUniverseDeffered();
            }
        }

        //------------------------------------------------------//
        protected void _nextLevelDeferred()
        {
            if (GameVars.LevelSequence != null && GameVars.LevelSequence.Length > 0)
            {                
                m_owner.Level.launchNextLevelInSequenceDeffered(GameVars.LevelSequence);
            }
            else
            {
                m_owner.Level.launchNextLevelInUniverseDeffered();
            }
        }

        //------------------------------------------------------//
        protected void _nextLevelUniverse()
        {
            LevelGroup currentGroup = m_owner.Level != null ? m_owner.Level.Group : null;
            // The Bonuses group returns to level selection and the Specials group to the main
            // menu, instead of moving on to the next level.
            if (currentGroup != null && currentGroup.Flag == LevelGroup.eSpecialFlag.Bonuses)
            {
                FlxG.state = new LevelSelectionState(true, null, m_owner.Level.Name);
                return;
            }
            else if (currentGroup != null && currentGroup.Flag == LevelGroup.eSpecialFlag.Specials)
            {
                FlxG.state = new MenuMainState(true, false);
                return;
            }


            // hack pour le jeu complet
            if (Guide.IsTrialMode == true)
            {
                LevelInfo info = LevelDataBase.Instance.getLevelInfo(m_owner.Level.Name, m_owner.Level.Group);
                int num = LevelDataBase.Instance.getLevelIndexInGroup(currentGroup, info);
                // In trial mode, a level at index 10 or later in its group returns to level
                // selection.
                if (num >= 10)
                {
                    FlxG.state = new LevelSelectionState(true, null, m_owner.Level.Name);
                    return;
                }
            }

            string nextLevelName = LevelDataBase.Instance.getNextLevelName(m_owner.Level, true);
            if (nextLevelName != null)
            {
                LevelInfo info = LevelDataBase.Instance.getLevelInfo(nextLevelName, m_owner.Level.Group);
                // A cinematic entry replays the cinematic, passing the following level's file so
                // play continues after it. Otherwise the next level starts, and with no next level
                // the player goes to selection.
                if (info.Cinematic)
                {                
                    LevelInfo nextInfo = LevelDataBase.Instance.getNextLevelInfoOrNil(info.TargetLevelFile, m_owner.Level.Group);
                    FlxG.state = new CinematicReplayState(info.TargetLevelFile, nextInfo != null ? nextInfo.TargetLevelFile : null, CinematicReplayState.eSpecialFlag.None, m_owner.Level.Group);
                }
                else
                {
                    FlxG.state = new PlayState(LauncherState.PlayOnStart, LauncherState.AllowEdit, nextLevelName, m_owner.Level.Group);
                }
            }
            else
            {
                FlxG.state = new LevelSelectionState(true, null, m_owner.Level.Name);
            }
        }

        //------------------------------------------------------//
        protected void _previousLevelUniverse()
        {   
            string previousLevelName = LevelDataBase.Instance.getPreviousLevelName(m_owner.Level, true);
            if (previousLevelName != null)
            {
                LevelInfo info = LevelDataBase.Instance.getLevelInfo(previousLevelName, m_owner.Level.Group);
                // Same as moving forward, in reverse: cinematic entries replay with the preceding
                // level's file.
                if (info.Cinematic)
                {
                    LevelInfo previousInfo = LevelDataBase.Instance.getPreviousLevelInfoOrNil(info.TargetLevelFile, m_owner.Level.Group);
                    FlxG.state = new CinematicReplayState(info.TargetLevelFile, previousInfo != null ? previousInfo.TargetLevelFile : null, CinematicReplayState.eSpecialFlag.None, m_owner.Level.Group);
                }
                else
                {                    
                    FlxG.state = new PlayState(LauncherState.PlayOnStart, LauncherState.AllowEdit, previousLevelName, m_owner.Level.Group);
                }

            }
            else
            {
                FlxG.state = new LevelSelectionState(true, null, m_owner.Level.Name);                
            }
        }

        //------------------------------------------------------//
        protected void _restartLevel()
        {
            // Blocks control, then fades to black over 1 second before reloading the same level in
            // a new PlayState.
            m_bPortalControl = true;

            FlxG.fade.start(Color.Black, 1f, new EventHandler<FlxEffectCompletedEvent>(_onRestartFadeComplete), true, true);
        }

        //------------------------------------------------------//
        protected void _onRestartFadeComplete(object sender, EventArgs e)
        {   
            FlxG.state = new PlayState(LauncherState.PlayOnStart, LauncherState.AllowEdit, m_owner.Level.Name, m_owner.Level.Group);
        }

        //------------------------------------------------------//
        protected bool _isCompatibleStateForDrilling()
        {
            // Drilling is allowed while grounded (Idle, Walk or Run) or during a repulsion.
            return (m_bRepulsion || m_animState == eAnimState.eAnimState_Walk ||
                           m_animState == eAnimState.eAnimState_Run || m_animState == eAnimState.eAnimState_Idle);
        }

        //------------------------------------------------------//
        protected void _updateAnimState()
        {
            // Transitions allowed from each state, tried in priority order. For example, from Idle
            // the order is walk, run, jump, then fall; from Fall it is walk, run, then idle.
            // Unknown tries idle, then fall. The first test that succeeds sets the state.
            switch (m_animState)
            {
                case eAnimState.eAnimState_Unknow:
                    if (!_checkAnimState(eAnimState.eAnimState_Idle))
                        _checkAnimState(eAnimState.eAnimState_Fall);
                    break;
                case eAnimState.eAnimState_Idle:
                    if (!_checkAnimState(eAnimState.eAnimState_Walk))
                        if (!_checkAnimState(eAnimState.eAnimState_Run))
                            if (!_checkAnimState(eAnimState.eAnimState_Jump))
                                _checkAnimState(eAnimState.eAnimState_Fall);
                    break;
                case eAnimState.eAnimState_Jump:
                    if (!_checkAnimState(eAnimState.eAnimState_Fall))
                        _checkAnimState(eAnimState.eAnimState_Idle);
                    break;
                case eAnimState.eAnimState_Fall:
                    if (!_checkAnimState(eAnimState.eAnimState_Walk))
                        if (!_checkAnimState(eAnimState.eAnimState_Run))
                            _checkAnimState(eAnimState.eAnimState_Idle);
                    break;
                case eAnimState.eAnimState_Walk:
                    if (!_checkAnimState(eAnimState.eAnimState_Idle))
                        if (!_checkAnimState(eAnimState.eAnimState_Jump))
                            if (!_checkAnimState(eAnimState.eAnimState_Run))
                                _checkAnimState(eAnimState.eAnimState_Fall);
                    break;
                case eAnimState.eAnimState_Run:
                    if (!_checkAnimState(eAnimState.eAnimState_Idle))
                        if (!_checkAnimState(eAnimState.eAnimState_Jump))
                            if (!_checkAnimState(eAnimState.eAnimState_Walk))
                                _checkAnimState(eAnimState.eAnimState_Fall);
                    break;
            }
            
            // A repulsion ends once the player is back in a grounded animation.
            if (m_bRepulsion)
            {                
                if (m_animState == eAnimState.eAnimState_Idle
                    || m_animState == eAnimState.eAnimState_Run || m_animState == eAnimState.eAnimState_Walk)
                {
                    m_bRepulsion = false;
                }
            }
        }

        //------------------------------------------------------//
        protected bool _checkAnimState(eAnimState _testState)
        {            
            // Holding a direction while drilling keeps the run animation and blocks Idle, even at
            // zero speed when pressed against a bloc.
            bool drillHold = (m_bLeftOrRightDown && m_bDrilling);
            
            m_animStateOld = m_animState;

            bool updated = false;
            
            switch (_testState)
            {                
                case eAnimState.eAnimState_Idle:                    
                    // Idle needs both velocities exactly zero. Jump needs upward motion, Fall
                    // downward motion, and Walk or Run horizontal motion with zero vertical speed.
                    if (m_owner.velocity.X == 0 && m_owner.velocity.Y == 0 && !drillHold)
                    {
                        m_owner.play("idle");
                        updated = true;
                    }
                    break;
                case eAnimState.eAnimState_Jump:                    
                    if (m_owner.velocity.Y < 0)
                    {
                        m_owner.play("jump");
                        updated = true;
                    }
                    break;
                case eAnimState.eAnimState_Run:
                    if ((m_bRunning && m_owner.velocity.X != 0 && m_owner.velocity.Y == 0) || drillHold)
                    {
                        m_owner.play("run");
                        updated = true;
                    }
                    break;
                case eAnimState.eAnimState_Walk:
                    if (!m_bRunning && m_owner.velocity.X != 0 && m_owner.velocity.Y == 0)
                    {
                        m_owner.play("walk");
                        updated = true;
                    }
                    break;
                case eAnimState.eAnimState_Fall:
                    if (m_owner.velocity.Y > 0)
                    {
                        m_owner.play("fall");
                        updated = true;
                    }
                    break;
                
            }

            if (updated)
            {
                m_animState = _testState;
            }
            return updated;
        }

        //------------------------------------------------------//
        protected void _buildEye()
        {            
            // Three copies of the eye sprite: the main eye, a hidden upgrade overlay and a hidden
            // hurt overlay. All are placed at the owner's "eye" anchor.
            m_eye       = m_owner.Level.instanciateSprite("blocman_eye");
            m_eye.play("idle");            
            m_eyeAnchor = m_owner.getAnchor("eye");

            m_eyeUpgrade = m_owner.Level.instanciateSprite("blocman_eye");
            m_eyeUpgrade.play("updgrade1");
            m_eyeUpgrade.visible = false;
            m_eyeHurt = m_owner.Level.instanciateSprite("blocman_eye");
            m_eyeHurt.play("hurt");
            m_eyeHurt.visible = false;
        }

        //------------------------------------------------------//
        protected void _buildElectricArc()
        {
            m_electricity = m_owner.Level.instanciateSprite("electric_arc");
            m_electricity.play("idle");
        }

        //------------------------------------------------------//
        protected void _updateEyeForRendering()
        {    
            // Anchor X and Y are offsets from the owner's origin, and Z is the rotation. When
            // facing left, the X offset and the angle are negated to mirror the eye.
            Vector3 anchorVals = m_owner.getAnchorSyncWithAnim(m_eyeAnchor);
            if (m_owner.facing == Flx2DFacing.Right)
            {
                m_eye.x = m_owner.x - m_owner.offset.X + anchorVals.X;
                m_eye.y = m_owner.y - m_owner.offset.Y + anchorVals.Y;
                m_eye.facing = m_owner.facing;
                m_eye.angle = anchorVals.Z;
            }
            else
            {
                m_eye.x = m_owner.x - m_owner.offset.X - anchorVals.X;
                m_eye.y = m_owner.y - m_owner.offset.Y + anchorVals.Y;
                m_eye.facing = m_owner.facing;
                m_eye.angle = -anchorVals.Z;
            }

            // hack
            m_eyeUpgrade.x = m_eye.x;
            m_eyeUpgrade.y = m_eye.y;
            m_eyeUpgrade.angle = m_eye.angle;
            m_eyeUpgrade.facing = m_owner.facing;

            m_eyeHurt.x = m_eye.x;
            m_eyeHurt.y = m_eye.y;
            m_eyeHurt.angle = m_eye.angle;
            m_eyeHurt.facing = m_owner.facing;
        }

        //------------------------------------------------------//
        protected void _increaseDecreaseCollectableNeededIndex(int _index, bool _bIncrease)
        {
            int shift = (_bIncrease) ? 1 : -1;

            // Needed counts never go below zero: a decrement at zero is ignored.
            if (m_collectableNeededCounters[_index] + shift >= 0)
            {
                m_collectableNeededCounters[_index] += shift;
                _requireUpdateHud();
            }
        }

        //------------------------------------------------------//
        protected void _increaseDecreaseCollectableIndex(int _index, bool _bIncrease)
        {
            int shift = (_bIncrease) ? 1 : -1;
            increaseDecreaseCollectableIndex(_index, _bIncrease, shift);
        }

        /// <summary>
        /// A change that would make the count negative is ignored. Otherwise the counter and the
        /// total move together, an empty selected slot moves the selection, and the HUD mode is
        /// refreshed if puzzle availability changed. For example, a count of 1 with shift -1
        /// becomes 0.
        /// </summary>
        public void increaseDecreaseCollectableIndex(int _index, bool _bIncrease, int shift)
        {
            bool bOldPuzzleModeState = canGoToPuzzleMode();

            if (m_collectableCounters[_index] + shift >= 0)
            {                
                m_collectableCounters[_index] += shift;
                m_numCollectable += shift;

                if (m_collectableCounters[m_selectedIndex] == 0)
                {
                    _selectNextCollectableIndex(true,false);
                }
                if (bOldPuzzleModeState != canGoToPuzzleMode() && m_owner.Level.PlayableMode)
                {                    
                    m_materialHub.enterNewMode(m_playMode);
                }

                _requireUpdateHud();
            }
        }

        //------------------------------------------------------//
        public override void checkCollisions()
        {            
                        
            // Collision handling runs only in Move mode outside grab movement.
            if (!m_bDebugGrabMove && m_playMode == ePlayerMode.ePlayerMode_Move)
            {
                if (m_bBlocStopingJump)
                {
                    // A stopped jump loses only its upward speed, so the player starts falling
                    // right away.
                    if (m_owner.velocity.Y < 0)
                    {
                        m_owner.velocity.Y = 0;
                    }

                    m_bBlocStopingJump = false;

                    // Plays each queued break level once, then clears its counter.
                    if (m_bBlocStopingJumpBreakable)
                    {
                        if (m_sndBreakLevel01_Counter > 0)
                        {
                            m_sndBreakLevel01_Counter = 0;
                            m_sndBreakLevel01.play();
                        }
                        if (m_sndBreakLevel02_Counter > 0)
                        {
                            m_sndBreakLevel02_Counter = 0;
                            m_sndBreakLevel02.play();
                        }
                        if (m_sndBreakLevel03_Counter > 0)
                        {
                            m_sndBreakLevel03_Counter = 0;
                            m_sndBreakLevel03.play();
                        }
                    }
                    else if (m_bBlocStopingJumpHard)
                    {
                        if (m_bPlayHitSoundOnUnbreakable)
                        {
                            m_sndHit.play();
                        }
                        else
                        {
                            m_sndAlea.play();
                        }
                    }
                    // Both flags are cleared, so the next BlocStopJump starts fresh.
                    m_bBlocStopingJumpHard = false;
                    m_bBlocStopingJumpBreakable = false;
                }

                // Overlaps found here call onOverlapsCallback with CallbackId_PlayerCollide. The
                // landing material is then refreshed for the step sounds.
                m_owner.Level.BlocManager.overlapFast(m_owner, this, CallbackId_PlayerCollide);

                m_owner.Level.BlocManager.computeLandingMaterial(m_owner, ref m_landingMaterial);
            }


        }

        //------------------------------------------------------//
        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {
            switch (_callbackId)
            {
                case CallbackId_PlayerCollide:
                    // Object1 of the collision event is taken to be the other actor.
                    Actor otherActor = (Actor)_event.Object1;
                    _playerCollide(otherActor);
                    break;
                default:
                    break;                
            }            
        }

        //------------------------------------------------------//
        protected void _playerCollide(Actor otherActor)
        {
            float myTop = m_owner.getTop();
            float myBottom = m_owner.getBottom();

            float otherTop = otherActor.getTop();
            float otherBottom = otherActor.getBottom();
            float otherLeft = otherActor.getLeft();
            
            float myCx = m_owner.getCenterX();


            float myCy = m_owner.getCenterY();
            float otherCx = otherActor.getCenterX();
            float myLeft = m_owner.getLeft();
            float myRight = m_owner.getRight();
            
            // Breakable blocs react to a head hit when the player moves up, the bloc's bottom is
            // above the player's centre and the two are horizontally aligned within 0.99. The bloc
            // must also have nothing below it or carry a falling flag.
            if (Actor.IsBreakable(otherActor.Material))
            {
                if (m_owner.velocity.Y < 0)
                {
                    if (otherBottom < myCy && Utility.IsHorizontallyNearby(myCx, m_owner.width, otherCx, otherActor.width, 0.99f))
                    {
                        if (!m_owner.Level.BlocManager.isBlocSlotBelowOccupied(otherActor, true) || otherActor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_Falling)
                                || otherActor.hasFlag(Actor.eSpecialFlag.eSpecialFlag_FallBlockedByPlayer))
                        {
                            otherActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PlayerHitByJump, m_owner);
                        }
                    }
                }
                if (m_owner.velocity.Y >= 0)
                {
                    // Walking or running on top of a breakable bloc (player centre above its top)
                    // sends PlayerRun, with a looser alignment of 0.9.
                    if (myCy < otherTop && (m_animState == eAnimState.eAnimState_Walk || m_animState == eAnimState.eAnimState_Run) && Utility.IsHorizontallyNearby(myCx, m_owner.width, otherCx, otherActor.width, 0.9f))
                    {
                        otherActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PlayerRun, m_owner);
                    }
                }
            }
            else
            {
                // Other materials get a head hit only in the Jump animation, and only when the
                // slot below them is free.
                if (m_animState == eAnimState.eAnimState_Jump)
                    if (m_owner.velocity.Y < 0)
                    {
                        if (otherBottom < myCy && Utility.IsHorizontallyNearby(myCx, m_owner.width, otherCx, otherActor.width, 0.99f))
                        {
                            if (!m_owner.Level.BlocManager.isBlocSlotBelowOccupied(otherActor, true))
                            {
                                otherActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PlayerHitByJump, m_owner);
                            }
                        }
                    }
            }
        }

        //------------------------------------------------------//
        protected void _handleDebugInput()
        {
            // In edit mode the right stick nudges the owner by EditModeMoveStep pixels per frame.
            // Holding RightTrigger multiplies the step by EditModeMoveAccelFactor.
            if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Edit)
            {
                float moveStep = 1;
                if (InputManager.IsButtonDown(Buttons.RightTrigger))
                {
                    moveStep = EditModeMoveAccelFactor;
                }

                if (InputManager.IsButtonDown(Buttons.RightThumbstickUp))
                {
                    m_owner.y -= (EditModeMoveStep * moveStep);
                }
                else if (InputManager.IsButtonDown(Buttons.RightThumbstickDown))
                {
                    m_owner.y += (EditModeMoveStep * moveStep);
                }

                if (InputManager.IsButtonDown(Buttons.RightThumbstickLeft))
                {
                    m_owner.x -= (EditModeMoveStep * moveStep);
                }
                else if (InputManager.IsButtonDown(Buttons.RightThumbstickRight))
                {
                    m_owner.x += (EditModeMoveStep * moveStep);
                }
            }
        }

        //------------------------------------------------------//
        protected void _handleGrabMovement()
        {
            if (m_bDebugGrabMove)
            {
                // Grab movement clears physics every frame and moves the owner by MoveTargetSpeed
                // * elapsed per held direction.
                m_owner.acceleration = Vector2.Zero;
                m_owner.velocity = Vector2.Zero;

                // When editing is allowed the D-pad is left to the editor, so only the stick moves
                // the player. The direction helpers below apply the same rule.
                bool inEditMode = LauncherState.AllowEdit;

                if (InputManager.IsButtonDown(Buttons.LeftThumbstickLeft)
                     || (!inEditMode && InputManager.IsButtonDown(Buttons.DPadLeft)))
                {
                    m_owner.x -= FlxG.elapsed * MoveTargetSpeed;
                }
                else if (InputManager.IsButtonDown(Buttons.LeftThumbstickRight)
                         || (!inEditMode && InputManager.IsButtonDown(Buttons.DPadRight)))
                {
                    m_owner.x += FlxG.elapsed * MoveTargetSpeed;
                }

                if (InputManager.IsButtonDown(Buttons.LeftThumbstickUp)
                    || (!inEditMode && InputManager.IsButtonDown(Buttons.DPadUp)))
                {
                    m_owner.y -= FlxG.elapsed * MoveTargetSpeed;
                }
                else if (InputManager.IsButtonDown(Buttons.LeftThumbstickDown)
                         || (!inEditMode && InputManager.IsButtonDown(Buttons.DPadDown)))
                {
                    m_owner.y += FlxG.elapsed * MoveTargetSpeed;
                }
            }
        }

        //------------------------------------------------------//
        protected bool _leftDown()
        {
            return (InputManager.IsButtonDown(Buttons.LeftThumbstickLeft)
                    || (!LauncherState.AllowEdit && InputManager.IsButtonDown(Buttons.DPadLeft)));
        }

        //------------------------------------------------------//
        protected bool _rightDown()
        {
            return (InputManager.IsButtonDown(Buttons.LeftThumbstickRight)
                    || (!LauncherState.AllowEdit && InputManager.IsButtonDown(Buttons.DPadRight)));
        }

        //------------------------------------------------------//
        protected bool _upDown()
        {
            return (InputManager.IsButtonDown(Buttons.LeftThumbstickUp)
                    || (!LauncherState.AllowEdit && InputManager.IsButtonDown(Buttons.DPadUp)));
        }

        //------------------------------------------------------//
        protected bool _downDown()
        {
            return (InputManager.IsButtonDown(Buttons.LeftThumbstickDown)
                    || (!LauncherState.AllowEdit && InputManager.IsButtonDown(Buttons.DPadDown)));
        }

        //------------------------------------------------------//
        private void _handleMovement()
        {
            
            // When the level forbids movement or a portal has control, horizontal thrust and
            // vertical speed are zeroed and input is skipped.
            if (!m_owner.Level.AllowMaincharacterMove || m_bPortalControl)
            {
                m_owner.acceleration.X = 0;
                m_owner.velocity.Y = 0;
                return;
            }            

            // Holding LeftTrigger in Move mode enters camera mode. The hologram appears only
            // without line scan and when the hologram zone is enabled.
            if (m_owner.Level.PlayableMode && m_playMode == ePlayerMode.ePlayerMode_Move && InputManager.IsButtonDown(Buttons.LeftTrigger) && GameVars.CanGoCameraMode())
            {
                _setMode(ePlayerMode.ePlayerMode_Camera);
                if (!m_blocSpawner.UseLineScan && GameVars.UseHologramZone)
                {
                    _makeHologramAppear();
                }
                _cameraFollowInit();
            }
                      

            // During dialog, drilling and running are cleared and the eye still updates so it can
            // retract.
            if (m_playMode == ePlayerMode.ePlayerMode_Dialog)
            {
                m_bDrilling = false;
                m_bRunning = false;                
                _checkEyeAnim();
                return;
            }
            else if (m_playMode == ePlayerMode.ePlayerMode_Camera)
            {
                m_bDrilling = false;
                m_bRunning = false;
                _checkEyeAnim();

                float speedFactor = 1.0f;
                // In camera mode the stick moves the camera target instead of the player, faster
                // with X or RightTrigger, and the target is kept inside the camera bounds.
                if (InputManager.IsButtonDown(Buttons.X) || InputManager.IsButtonDown(Buttons.RightTrigger))
                {
                    speedFactor = MoveTargetIncreaseSpeedFactor;
                }
                if (_leftDown())
                {
                    m_moveTarget.x -= FlxG.elapsed * MoveTargetSpeed * speedFactor;
                }
                else if (_rightDown())
                {
                    m_moveTarget.x += FlxG.elapsed * MoveTargetSpeed * speedFactor;
                }

                if (_upDown())
                {
                    m_moveTarget.y -= FlxG.elapsed * MoveTargetSpeed * speedFactor;
                }
                else if (_downDown())
                {
                    m_moveTarget.y += FlxG.elapsed * MoveTargetSpeed * speedFactor;
                }

                _checkMoveTargetCameraBounds();

                if (!m_blocSpawner.UseLineScan && GameVars.UseHologramZone)
                {
                    m_hologramPuzzleZone.update();
                    // A fresh A press validates the hologram at its current position. The hologram
                    // is then re-centred on screen.
                    if (InputManager.IsNewButtonPress(Buttons.A))
                    {
                        m_hologramPuzzleZone.validateCurrentPosition();
                    }
                    _positionnateHologramInMiddleScreen();

                }

                // Releasing LeftTrigger returns to Move mode right away.
                if (!InputManager.IsButtonDown(Buttons.LeftTrigger) && GameVars.CanGoCameraMode())
                {
                    _setMode(ePlayerMode.ePlayerMode_Move);
                    return;                    
                }
            }
            
            else if (m_playMode == ePlayerMode.ePlayerMode_ShowElement)
            {
                // During a look-at, input is ignored and only the tweened target is clamped.
                _checkMoveTargetCameraBounds();
                return;
            }

            else if (m_playMode == ePlayerMode.ePlayerMode_Move)            
            {
                // Player input applies only in Test and Play modes; edit mode moves nothing here.
                if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Test || m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Play)
                {
                    m_owner.acceleration.X = 0;

                    if (_leftDown())
                    {
                        _changeFacing(Flx2DFacing.Left);
                        // Push acceleration equals the current drag, so the owner reaches
                        // maxVelocity.X quickly. For example, with a drag of 880 and a cap of 110,
                        // it takes about 0.125 s.
                        m_owner.acceleration.X -= m_owner.drag.X * 1;
                    }
                    else if (_rightDown())                    
                    {
                        _changeFacing(Flx2DFacing.Right);
                        m_owner.acceleration.X += m_owner.drag.X *1;
                    }
                    else
                    {
                        // With no direction held, drag is reset from RunSpeed whatever the current
                        // walk or run state.
                        m_owner.drag.X = RunSpeed * DragDecelFactor;
                    }

                    if (InputManager.IsNewButtonPress(Buttons.A))
                    {             
                        // A jump starts only when vertical speed is exactly zero, so a new A press
                        // in the air does nothing.
                        if (m_owner.velocity.Y == 0)
                        {
                            m_sndJump.play();
                            m_owner.velocity.Y = -JumpPower;
                            
                        }
                    }

                    // A fresh B press starts the reset sound. Holding B ramps the shake by the
                    // fraction of TimePressRetry elapsed: at 1.25 of 2.5 seconds, intensity is
                    // lerp(0, 0.05, 0.5) = 0.025. Going past the limit explodes the player.
                    // Releasing B cancels everything.
                    if (InputManager.IsNewButtonPress(Buttons.B))
                    {
                        m_sndRestartLevel.play();
                        m_bResetInitiated = true;
                    }
                    else if (m_bResetInitiated && InputManager.IsButtonDown(Buttons.B))
                    {
                        if (m_timePressedRetry <= 0)
                        {
                            FlxG.quake.start(QuakeIntensityRetryMin, TimePressRetry);
                        }
                        else
                        {
                            FlxG.quake.changeIntensity(MathHelper.Lerp(QuakeIntensityRetryMin, QuakeIntensityRetryMax, m_timePressedRetry / TimePressRetry));
                        }
                        m_timePressedRetry += FlxG.elapsed;

                        if (m_timePressedRetry > TimePressRetry)
                        {
                            m_timePressedRetry = 0;
                            _goToExplode();
                            AchievementManager.Instance().unlockAchievement("ACH_NANORESET");
                        }
                    }
                    else if (m_bResetInitiated)
                    {
                        m_bResetInitiated = false;                        
                        m_timePressedRetry = 0;
                        FlxG.quake.stop();
                        m_sndRestartLevel.stop();
                    }
                                                                                                            
                    if (InputManager.IsNewButtonPress(Buttons.Y))
                    {
                        // A fresh Y press enters bloc mode only when canGoToPuzzleMode allows it.
                        if (canGoToPuzzleMode())
                        {
                            m_sndBlocModeOn.play();
                            _enterBlocMode();                            
                        }
                    }


                    bool drillRequested = false;
                    if (m_playMode == ePlayerMode.ePlayerMode_Move)
                    {
                        // Drilling is held with X or RightTrigger in a state that allows drilling.
                        // Releasing either clears m_bDrilling in the same frame.
                        if (InputManager.IsButtonDown(Buttons.X) || InputManager.IsButtonDown(Buttons.RightTrigger))
                        {
                            if (m_bCanDrillForFake || _isCompatibleStateForDrilling())
                            {
                                drillRequested = true;
                                if (!m_bDrilling)
                                {
                                    m_bDrilling = true;
                                }
                            }
                        }
                    }
                    if (!drillRequested && m_bDrilling)
                    {
                        m_bDrilling = false; 
                    }
                    // Running is worked out after drilling, because both share X and RightTrigger.
                    // The eye animation then follows the new drill flag.
                    _checkRunningMode();
                    _checkEyeAnim();
                    return;                    
                }
            }
            else if (m_playMode == ePlayerMode.ePlayerMode_Bloc)
            {                
                if (InputManager.IsNewButtonPress(Buttons.Y)
                    || m_bLineScanLeaveRequested)
                {
                    // If the spawner cannot leave yet, the request is kept and retried every
                    // frame, even without a new press.
                    if (m_blocSpawner.canLeave())
                    {
                        m_blocSpawner.leave(false);
                        m_bLineScanLeaveRequested = false;
                    }
                    else
                    {
                        m_bLineScanLeaveRequested = true;
                    }
                }
                else if (InputManager.IsNewButtonPress(Buttons.X)
                        || (InputManager.IsNewButtonPress(Buttons.RightTrigger)))
                {
                    // Leaving with X or RightTrigger passes true to the spawner, and only when
                    // line power is unlocked.
                    if (m_blocSpawner.canLeave() && GameVars.PlayerCanDoLines > 0)
                    {
                        m_blocSpawner.leave(true);
                    }
                }
                else
                {
                    if (InputManager.IsNewButtonPress(Buttons.RightShoulder))
                    {
                        // The shoulder buttons cycle the selected material among materials in
                        // stock.
                        _selectNextMaterial(true,false);
                    }
                    else if (InputManager.IsNewButtonPress(Buttons.LeftShoulder))
                    {
                        _selectNextMaterial(false,false);
                    }
                }            
            }
        }

        //------------------------------------------------------//
        protected void _leaveCameraMode()
        {
            // Ends the hologram's move mode and restores normal follow. A second _moveFollowInit
            // runs when FlxG.isFollowNotMove(0.001f) reports true.
            m_hologramPuzzleZone.endMoveMode();
            _cameraOutFollowInit();
            if (FlxG.isFollowNotMove(0.001f))
            {   
                _moveFollowInit();
            }
        }

        //------------------------------------------------------//
        protected void _checkMoveTargetCameraBounds()
        {
            // Clamps the camera target so the view centre stays within the level bounds plus
            // margins. The minX variable is reused for the vertical limits, where LeftBottom.Y is
            // the bottom and RightTop.Y the top.
            float minX = m_owner.Level.LeftBottom.X + GameVars.CameraBoundMarginsTBLR.Z + FlxG.width * 0.5f - m_moveTarget.width * 0.5f;
            if (m_moveTarget.x < minX)
            {
                m_moveTarget.x = minX;
            }
            else
            {
                minX = m_owner.Level.RightTop.X - GameVars.CameraBoundMarginsTBLR.W - FlxG.width * 0.5f + m_moveTarget.width * 0.5f;
                if (m_moveTarget.x > minX)
                {
                    m_moveTarget.x = minX;
                }
            }

            minX = m_owner.Level.LeftBottom.Y - GameVars.CameraBoundMarginsTBLR.Y - FlxG.height * 0.5f + m_moveTarget.height * 0.5f;
            if (m_moveTarget.y > minX)
            {
                m_moveTarget.y = minX;
            }
            else
            {
                minX = m_owner.Level.RightTop.Y + GameVars.CameraBoundMarginsTBLR.X + FlxG.height * 0.5f - m_moveTarget.height * 0.5f;
                if (m_moveTarget.y < minX)
                {
                    m_moveTarget.y = minX;
                }
            }
        }

        //------------------------------------------------------//
        protected void onBlocSpawnerleave(object sender, EventArgs e)
        {            
            // Called when the spawner leaves: clears the bloc-mode tint and returns to Move mode.
            m_sndBlocModeOff.play();
            m_owner.Level.colorizeForBlocMode(Color.White, false);
            _enterMoveMode();
        }

        //------------------------------------------------------//
        protected void onBlocSpawnerCursorMove(object sender, EventArgs e)
        {
            // Forwards spawner events to the HUD. The launch and destroy events below are
            // subscribed but do nothing.
            m_materialHub.onPuzzleCursorMove();
        }

        //------------------------------------------------------//
        protected void onBlocSpawnerScanLineLaunched(object sender, EventArgs e) { }

        //------------------------------------------------------//
        protected void onBlocSpawnerScanLineDone(object sender, EventArgs e) 
        {            
            m_materialHub.onLineScanDone();
        }

        //------------------------------------------------------//
        protected void onBlocSpawnerDestroyLineLaunched(object sender, EventArgs e) { }

        //------------------------------------------------------//
        protected void onBlocSpawnerDestroyLineDone(object sender, EventArgs e) { }

        //------------------------------------------------------//
        protected void _changeFacing(Flx2DFacing _newFacing)
        {
            // In MarioBros mode, turning around in mid-air drops running, so the player cannot
            // keep run speed after an air turn.
            if (m_owner.facing != _newFacing)
            {
                m_owner.facing = _newFacing;

                if (m_jumpType == eJumpType.eJumpType_MarioBros)
                {
                    if (m_animState == eAnimState.eAnimState_Jump || m_animState == eAnimState.eAnimState_Fall)
                    {
                        _setRunningFlag(false);
                    }
                }
            }
        }

        //------------------------------------------------------//
        protected void _fadeComplete(object sender, EventArgs e)
        {
            // Clears the retry state and shake, restarts the level, and allows _goToExplode to
            // fire again.
            m_timePressedRetry = 0;
            FlxG.quake.stop();
            m_bResetInitiated = false;            
            m_owner.Level.restart();
            m_bFadeLaunched = false;
        }

        //------------------------------------------------------//
        protected void _playDrillEnd()
        {
            // The drill end sound is restarted from the beginning, but not while in the Jump
            // animation.
            if (m_bPlayDrillStartStop)
            {
                if (m_sndDrillEnd.playing)
                    m_sndDrillEnd.stop();

                if (m_animState != eAnimState.eAnimState_Jump)
                    m_sndDrillEnd.play();
            }
        }
        
        //------------------------------------------------------//
        protected void _checkEyeAnim()
        {            
            // The drill only counts as pressed if at least one material can be drilled, so with no
            // drill power the eye stays in.
            bool drillPressed = (m_bDrilling && Actor.CanDrillAlmostOneThing);
            switch (m_eyeAnimState)
            {
                case eAnimEyeState.eAnimEyeState_idle:
                    if (drillPressed)
                    {
                        m_eye.play("goOut");
                        m_eyeAnimState = eAnimEyeState.eAnimEyeState_goOut;
                        if (m_bPlayDrillStartStop)
                        {
                            if (m_sndDrillStart.playing)
                            {
                                m_sndDrillStart.stop();
                            }                            
                            // The start sound is skipped when the previous animation was Fall.
                            if (m_animStateOld != eAnimState.eAnimState_Fall)
                                m_sndDrillStart.play();
                        }
                        if (m_bPlayAleaOnDrillStartStop) 
                        {
                            m_sndAlea.play();
                        }
                    }
                    break;

                case eAnimEyeState.eAnimEyeState_goOut:
                    if (drillPressed)
                    {
                        if (m_eye.finished)
                        {
                            m_eye.play("turn");
                            // When drilling only on contact, the turn animation starts slowed by
                            // m_eyeDrillTurnIdleFactor until contact is made.
                            if (m_bDrillOnlyOnContact)
                            {
                                m_eye.CurAnim.changeDelay(m_eyeDrillTurnIdleFactor);
                            }
                            m_eyeAnimState = eAnimEyeState.eAnimEyeState_turn;
                        }
                    }
                    else
                    {
                        // Reverses mid-animation by starting goIn at the mirrored frame. For
                        // example, with 6 frames and the current frame 1, goIn starts at frame 4,
                        // so the eye closes from where it was.
                        m_eye.play("goIn", false, m_eye.CurAnim.frames.Length - m_eye.CurFrame - 1);
                        m_eyeAnimState = eAnimEyeState.eAnimEyeState_goIn;

                        // ---- DRILL OUT SOUND - OLD WAY
                        if (m_sndDrillLoop.playing)
                        {
                             m_sndDrillLoop.stop();
                        }
                        if (m_sndDrillLoopInactive.playing)
                        {
                             m_sndDrillLoopInactive.stop();
                        }
                        _playDrillEnd();

                        if (m_bPlayAleaOnDrillStartStop)
                        {
                            m_sndAlea.play();
                        }
                    }
                    break;

                case eAnimEyeState.eAnimEyeState_goIn:
                    if (drillPressed)
                    {
                        m_eye.play("goOut", false, m_eye.CurAnim.frames.Length - m_eye.CurFrame - 1);
                        m_eyeAnimState = eAnimEyeState.eAnimEyeState_goOut;
                    }
                    else
                    {
                        if (m_eye.finished)
                        {
                            m_eyeAnimState = eAnimEyeState.eAnimEyeState_idle;
                        }
                    }
                    break;

                case eAnimEyeState.eAnimEyeState_turn:
                    if (drillPressed)
                    {
                        // While turning: contact plays the active loop and restores normal eye
                        // speed. Without contact, the inactive loop starts once no contact has
                        // lasted the configured delay.
                        if (!m_bDrillOnlyOnContact || (m_bDrillOnlyOnContact && m_bDrillContact))
                        {
                            if (m_bDrillContact)
                            {
                                if (!m_sndDrillLoop.playing)
                                {
                                    if (m_sndDrillLoopInactive.playing)
                                    {
                                         m_sndDrillLoopInactive.stop();
                                    }
                                    m_sndDrillLoop.play();
                                    if (m_bDrillOnlyOnContact)
                                        m_eye.CurAnim.restaureOriginalDelay();
                                }
                            }
                            else
                            {
                                if (!m_sndDrillLoopInactive.playing)
                                {
                                    if (m_timeElapsedDrillNoContact >= m_drillLoopToDrillNoContactLoopDelay)
                                    {
                                        if (m_sndDrillLoop.playing)
                                        {
                                             m_sndDrillLoop.stop();
                                        }
                                        m_sndDrillLoopInactive.play();
                                    }
                                }
                            }
                        }
                        else if (m_bDrillOnlyOnContact && !m_bDrillContact)
                        {                            
                            // In contact-only mode without contact, both loops stop and the eye
                            // slows again.
                            if (m_sndDrillLoop.playing)
                            {
                                m_sndDrillLoop.stop();
                                m_eye.CurAnim.changeDelay(m_eyeDrillTurnIdleFactor);
                            }
                            if (m_sndDrillLoopInactive.playing)
                            {
                                m_sndDrillLoopInactive.stop();
                            }                            
                        }
                    }
                    else
                    {
                        // Releasing the drill while turning closes the eye from its first frame,
                        // stops both loops and plays the end sound.
                        m_eye.play("goIn");
                        m_eyeAnimState = eAnimEyeState.eAnimEyeState_goIn;

                        // ---- DRILL OUT SOUND - OLD WAY
                        if (m_sndDrillLoop.playing)
                        {
                             m_sndDrillLoop.stop();
                        }
                        if (m_sndDrillLoopInactive.playing)
                        {
                             m_sndDrillLoopInactive.stop();
                        }
                                                
                        _playDrillEnd();
                        if (m_bPlayAleaOnDrillStartStop)
                        {
                            m_sndAlea.play();
                        }
                    }
                    break;
            }
        }
        //------------------------------------------------------//
        protected void _checkDebugTweakCollectable()
        {
            // Editor-only tweak: the D-pad changes the selection, empty slots included, and adds
            // or removes one of the selected material.
            if (LauncherState.AllowEdit)
            {
                if (InputManager.IsNewButtonPress(Buttons.DPadRight))
                {
                    _selectNextMaterial(true, true);
                }
                else if (InputManager.IsNewButtonPress(Buttons.DPadLeft))
                {
                    _selectNextMaterial(false, true);
                }
                else if (InputManager.IsNewButtonPress(Buttons.DPadDown))
                {
                    _increaseDecreaseCollectableIndex(m_selectedIndex, false);
                    m_materialHub.sync();
                }
                else if (InputManager.IsNewButtonPress(Buttons.DPadUp))
                {
                    _increaseDecreaseCollectableIndex(m_selectedIndex, true);
                    m_materialHub.sync();
                }                            
            }
        }

        //------------------------------------------------------//
        protected void _checkRunningMode()
        {
            // Running needs a direction held. In MarioBros mode, releasing run within
            // TimeRunButtonDelay during a jump still counts as running, and holding a direction in
            // the air keeps an existing run.
            bool bRunningJustAdded = false;
            if (m_playMode == ePlayerMode.ePlayerMode_Move)
            {
                bool runButtonPressed = (InputManager.IsButtonDown(Buttons.X) || InputManager.IsButtonDown(Buttons.RightTrigger));
                bool walkButtonPressed = (_leftDown() || _rightDown());

                if (!walkButtonPressed)
                {
                    runButtonPressed = false;
                }

                if (m_jumpType == eJumpType.eJumpType_MarioBros)
                {
                    if (walkButtonPressed)
                    {
                        if (runButtonPressed)
                        {
                            m_timeSinceJustReleasedRunButton = 0;
                        }
                        else
                        {
                            m_timeSinceJustReleasedRunButton += FlxG.elapsed;
                            if (m_animState == eAnimState.eAnimState_Jump && m_timeSinceJustReleasedRunButton < TimeRunButtonDelay)
                            {
                                runButtonPressed = true;
                                bRunningJustAdded = true;
                            }
                        }
                    }
                }
                
                if (m_bRunning && !runButtonPressed)
                {
                    bool removeRunning = true;
                    if (m_jumpType == eJumpType.eJumpType_MarioBros)
                    {
                        if (walkButtonPressed)
                        {
                            if (m_animState == eAnimState.eAnimState_Jump || m_animState == eAnimState.eAnimState_Fall)
                            {
                                removeRunning = false;
                            }
                        }
                    }
                    if (removeRunning)
                    {
                        _setRunningFlag(false);
                    }
                }
                else if (!m_bRunning && runButtonPressed)
                {
                    bool addRunning = true;
                    if (m_jumpType == eJumpType.eJumpType_MarioBros)
                    {
                        if (m_animState == eAnimState.eAnimState_Jump || m_animState == eAnimState.eAnimState_Fall)
                        {
                            // A run kept alive only by that grace period in the air does not turn
                            // running on when the player was not already running.
                            if (bRunningJustAdded)
                            {
                                addRunning = false;
                            }
                        }
                    }
                    if (addRunning)
                    {
                        _setRunningFlag(true);
                    }
                }
            }
        }

        //------------------------------------------------------//
        protected void _setRunningFlag(bool _bRunning)
        {
            // Changing the running flag reapplies speed caps and drag immediately.
            m_bRunning = _bRunning;
            _initVariables(false);
        }

        //------------------------------------------------------//
        protected bool _selectNextMaterial(bool _toTheRight,bool _bCanSelectNull)
        {
            // When the selection changes in bloc mode, the spawner switches material and plays the
            // shift sound. The HUD syncs whenever the selection changes.
            if (_selectNextCollectableIndex(_toTheRight,_bCanSelectNull))
            {
                if (m_playMode == ePlayerMode.ePlayerMode_Bloc)
                {
                    m_blocSpawner.syncMaterial();
                    m_sndShift.play();
                }
                m_materialHub.sync();
                return true;
            }
            return false;
        }

        //------------------------------------------------------//
        protected void _setMode(ePlayerMode _mode)
        {
            // The old mode is recorded even when the mode does not change. The leave, switch and
            // re-init steps run only on an actual change.
            m_playModeOld = m_playMode;
            if (m_playMode != _mode)
            {
                // Uses m_playModeOld, which now holds the mode being left, so its exit handling
                // runs before the new mode is set.
                _leaveOldMode();

                m_playMode = _mode;

                initOwnerFlixelProperties();

                if (m_owner.Level.PlayableMode)
                {
                    m_materialHub.enterNewMode(m_playMode);
                }
            }
        }

        //------------------------------------------------------//
        protected void _leaveOldMode()
        {
            // Only Camera and Move need cleanup when left. Other modes have none.
            switch (m_playModeOld)
            {
                case ePlayerMode.ePlayerMode_Camera:
                    _leaveCameraMode();
                    return;                
                case ePlayerMode.ePlayerMode_Move:
                    _leaveMoveMode();
                    return;                    
            }                        
        }

        //------------------------------------------------------//
        protected void _leaveMoveMode()
        {
            // Stops drilling and running, zeroes thrust, lets the eye retract and reapplies walk
            // speeds.
            m_bDrilling = false;
            m_bRunning = false;
            m_owner.acceleration.X = 0;
            _checkRunningMode();
            _checkEyeAnim();
            _initVariables(false);
        }

        //------------------------------------------------------//
        protected void _enterMoveMode()
        {
            // Flashes white, hides the tint, switches to Move mode, clears the level's puzzle
            // mode, ends spawner activation, and restores camera follow if line scan had moved it.
            if (m_playMode != ePlayerMode.ePlayerMode_Move)
            {
                FlxG.flash.start(Color.White, 0.5f);
                _hideFullscreenQuad();
                _setMode(ePlayerMode.ePlayerMode_Move);
                m_owner.Level.PuzzleMode = false;
                m_blocSpawner.endActivation();

                if (m_blocSpawner.UseLineScan)
                {
                    _puzzleOutFollowInit();
                }
                _syncCollectableHud();
            }
        }

        //------------------------------------------------------//
        protected void _enterBlocMode()
        {
            // Flashes dark green, tints the level, shows the overlay, freezes the player, and
            // activates the spawner, snapping the player to a tile column and centring the camera
            // first when line scan is used.
            if (m_playMode != ePlayerMode.ePlayerMode_Bloc)
            {
                FlxG.flash.start(Color.DarkGreen, 0.5f);
                m_owner.Level.colorizeForBlocMode(GameVars.PuzzleColorStain, true);
                _showFullscreenQuad();
                _setMode(ePlayerMode.ePlayerMode_Bloc);
                m_owner.Level.PuzzleMode = true;
                m_owner.velocity = Vector2.Zero;

                if (m_blocSpawner.UseLineScan)
                {
                    _puzzleFollowInit();
                }

                m_blocSpawner.beginActivation();

                _syncCollectableHud();
            }
        }

        //------------------------------------------------------//
        protected void _checkMode()
        {
            // In the level editor the player is always kept in Move mode.
            if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Edit)
            {
                _enterMoveMode();
            }
        }

        //------------------------------------------------------//
        public int getCollectableSelectedIndex()
        {
            return m_selectedIndex;
        }

        //------------------------------------------------------//
        public void checkCollectableSelectedIndex()
        {
            // If the selected material is empty, selects the first material with stock. If all are
            // empty, the selection does not change.
            if (m_collectableCounters[m_selectedIndex] == 0)
            {
                int firstIdxWithItemNum = -1;
                for (int i = 0; i < m_collectableCounters.Length; ++i)
                {
                    if (m_collectableCounters[i] > 0)
                    {
                        firstIdxWithItemNum = i;
                        break;
                    }
                }
                if (firstIdxWithItemNum > -1 && firstIdxWithItemNum < m_collectableCounters.Length)
                {
                    m_selectedIndex = firstIdxWithItemNum;
                }
            }
        }
        
        //------------------------------------------------------//
        protected bool _selectNextCollectableIndex(bool _toTheRight,bool _bCanSelectNull)
        {
            // Walks one step at a time in the given direction with wraparound until it finds
            // stock, or any slot when nulls are allowed. For example, with counts [0,3,0,2] and
            // index 1 selected, moving right skips index 2 and selects 3. With no other stock it
            // returns to the start and returns false.
            int oldIndex = m_selectedIndex;
            int shift = (_toTheRight) ? 1 : -1;
            int idx = m_selectedIndex;

            bool bSelectionDone = false;
            do
            {
                idx += shift;
                
                if (idx < 0)
                {
                    idx = m_collectableCounters.Length - 1;
                }
                else if (idx >= m_collectableCounters.Length)
                {
                    idx = 0;
                }

                if (m_collectableCounters[idx] > 0 || _bCanSelectNull)
                {
                    m_selectedIndex = idx;
                    bSelectionDone = true;
                }
            } while (idx != oldIndex && !bSelectionDone);
            return (m_selectedIndex != oldIndex);
        }

        //------------------------------------------------------//
        public void decreaseCurrentCollectableStock()
        {
            // Uses one of the selected material. When that empties it, the selection moves right
            // to the next material in stock.
            if (m_collectableCounters[m_selectedIndex] > 0)
            {
                _increaseDecreaseCollectableIndex(m_selectedIndex, false);

                if (m_collectableCounters[m_selectedIndex] == 0)
                {
                    _selectNextMaterial(true,false);
                }
            }
            m_materialHub.sync();
        }

        //------------------------------------------------------//
        public bool decreaseCollectableStock()
        {
            // Removes one from the first material in stock, in index order, and returns false when
            // everything is empty.
            bool bDecreaseDone = false;
            for (int i = 0; i < m_collectableCounters.Length; ++i)
            {
                if (m_collectableCounters[i] > 0)
                {
                    _increaseDecreaseCollectableIndex(i, false);
                    bDecreaseDone = true;
                    break;
                }
            }

            if (bDecreaseDone)
                m_materialHub.syncDigits();

            return bDecreaseDone;
        }

        //------------------------------------------------------//
        public void increaseCollectableStock(Actor.eActorMaterial _mat)
        {
            int index = (int)_mat;
            // Material ids outside the collectable range are ignored. Ids inside it are converted
            // to an index.
            if (index >= Actor.FirstCollectableMatIdHACK && index <= Actor.LastCollectableMatIdHACK)
            {
                index -= Actor.FirstCollectableMatIdHACK;
                _increaseDecreaseCollectableIndex(index, true);
            }
        }

        //------------------------------------------------------//
        public void changeCollectableIndex(Actor.eActorMaterial _mat)
        {
            int index = (int)_mat;
            if (index >= Actor.FirstCollectableMatIdHACK && index <= Actor.LastCollectableMatIdHACK)
            {
                index -= Actor.FirstCollectableMatIdHACK;

                // Selection changes only to a different material that has stock, then the spawner
                // and HUD update.
                if (m_selectedIndex != index && m_collectableCounters[index] > 0)
                {
                    m_selectedIndex = index;
                    m_blocSpawner.syncMaterial();
                    m_materialHub.sync();
                }
            }

        }
        //------------------------------------------------------//
        protected void _makeHologramAppear()
        {
            m_hologramPuzzleZone.show();
        }

        //------------------------------------------------------//
        protected void _positionnateHologramInMiddleScreen()
        {
            m_hologramPuzzleZone.updateMiddleScreenPosition(false);
        }

        //------------------------------------------------------//
        public enum eAnimState
        {
            /// <summary>
            /// Body animation states. Unknow is only the starting value before the first
            /// transition.
            /// </summary>
            eAnimState_Unknow,
            eAnimState_Idle,
            eAnimState_Walk,
            eAnimState_Run,
            eAnimState_Jump,
            eAnimState_Fall
        }

        //------------------------------------------------------//
        protected enum eDammageState
        {
            /// <summary>
            /// Damage progression used by _updateDammageState. Exploded is the final state, reached
            /// after the restart call.
            /// </summary>
            eDammageState_None,
            eDammageState_BlinkingElectric,
            eDammageState_Electric,
            eDammageState_Exploding,
            eDammageState_Exploded
        }

        //------------------------------------------------------//
        protected enum eJumpType
        {
            /// <summary>
            /// Jump types. MarioBros adds the air run rules; SuperMeatBoy does not.
            /// </summary>
            eJumpType_SuperMeatBoy,
            eJumpType_MarioBros
        }
        //------------------------------------------------------//
        public void initCustomPar(int _communityPar)
        {            
            // Always stores the custom par. The HUD is told only if it already exists, that is,
            // once init has run.
            m_customParCommunity = _communityPar;
            if (m_materialHub != null)
            {
                m_materialHub.initializeCustomPar(_communityPar);
                _requireUpdateHud();
            }
        }
    }
}
