/*
 * Drives a door made of a row of grid blocks that appear or vanish one at a time as switches
 * change. A base door actor reads its parameters and scans from its own grid cell, in one
 * direction, for the free run of cells. It then preallocates one bloc actor per cell and runs a
 * state machine each update, showing blocks to close the door and hiding them to open it. Switches
 * feed counts in through generic messages, and _canOpen compares those counts. Non-base actors
 * only answer show and hide messages, registering or unregistering themselves as unremovable grid
 * blocks. The base needs DoorBaseInit after init, because that message builds the bloc pool and
 * the HUD.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.flixel;
using BELLERO;
using BELLERO.BTM;
using BELLERO.Managers.BTM;
using BELLERO.Util;
using BELLERO.Behaviours;
using BELLERO.Managers.BTM.Particle;

namespace BELLERO.Behaviours.BTM
{
    public class DoorBehaviour : Behaviour
    {
        /// <summary>
        /// Close and Open are resting states, and Opening and Closing step blocks out or in. The
        /// Warm states blink the HUD first. The Puzzle variants keep blinking without a count limit
        /// while the level is in puzzle mode.
        /// </summary>
        public enum eDoorState
        {
            eSwitchState_Close = 0,
            eSwitchState_Open,

            eSwitchState_Opening,
            eSwitchState_Closing,

            eSwitchState_OpeningWarm,
            eSwitchState_ClosingWarm,

            eSwitchState_OpeningWarmPuzzle,
            eSwitchState_ClosingWarmPuzzle
        };
        private const String BlocActorSuffix = "Bloc";
        public DoorBehaviour(String _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {
        }

        /// <summary>
        /// Shared by all doors: seconds per HUD toggle in puzzle warm states, seconds per toggle in
        /// normal warm states, and the toggle count that must be exceeded to end a normal warm
        /// state. With 0.15 and 4, that is five toggles, at least 0.75 seconds.
        /// </summary>
        public static float BlinkTickWarmPuzzle = 1.0f;
        public static float BlinkTickWarm = 0.15f;
        public static int NumBlinkWarmMax = 4;
        /// <summary>
        /// Read from the doorId parameter, and only for base doors; it stays null for others.
        /// </summary>
        private string m_idDoor = null;
        /// <summary>
        /// Set when the next cell to fill holds an actor. While it is true, timed stepping retries
        /// every frame and the instant fill loop stops.
        /// </summary>
        private bool m_bBlocked;

        /// <summary>
        /// Seconds accumulated toward the next bloc step; reset to zero at each step.
        /// </summary>
        private float m_elapsed = 0f;


        public eDoorState State
        {
            get { return m_state; }
        }

        /// <summary>
        /// The initial value holds until _initBaseDoor chooses Close, Closing or Open.
        /// </summary>
        protected eDoorState m_state = eDoorState.eSwitchState_Open;
        /// <summary>
        /// Seconds between bloc steps; replaced by the delay parameter for base doors.
        /// </summary>
        private float m_delay = 1.0f;
        /// <summary>
        /// m_switchActivated counts switches currently on, and m_waitingSwitchNum counts
        /// SwitchCountIncrease messages; _canOpen compares the two.
        /// </summary>
        private int m_switchActivated = 0;
        private int m_waitingSwitchNum = 0;
        private bool m_bIsDoorBase = false;
        /// <summary>
        /// Grid cell of the base door itself, filled by _computeBedEndLiCoIds.
        /// </summary>
        private int m_baseIdLine = -1;
        private int m_baseIdCol = -1;
        /// <summary>
        /// First and last cells of the free run: start is one step from the base, and end is the
        /// last empty cell found.
        /// </summary>
        private int m_lineSpawnStart = -1;
        private int m_colSpawnStart = -1;
        private int m_lineSpawnEnd = -1;
        private int m_colSpawnEnd = -1;
        /// <summary>
        /// Unit step along the run; for base doors exactly one of the two is nonzero, set from
        /// senseRLTB.
        /// </summary>
        private int m_dirx;
        private int m_diry;
        /// <summary>
        /// From beginClosed. When true, the door starts filled and opens once enough switches are
        /// on; when false, it starts open and closes once enough switches are on.
        /// </summary>
        private bool m_bDefaultClosed = true;
        /// <summary>
        /// Tracks which HUD animation is playing, so _hudAnim only calls play on a change.
        /// </summary>
        private bool m_bOpenAnim = true;
        /// <summary>
        /// Guards against registering or unregistering twice with the bloc manager.
        /// </summary>
        private bool m_bRegisteredInBlocManager = false;
        /// <summary>
        /// One preallocated bloc per free cell; bloc i sits at spawn start plus i steps.
        /// </summary>
        private Actor[] m_spawnedBlocs = null;
        private FlxSprite m_hud = null;
        private FlxSound m_sndOpen = null;
        private FlxSound m_sndLockUnlock = null;
        /// <summary>
        /// Warm-state timer and blink count; _goToState clears both.
        /// </summary>
        private float m_elapsedBlinkTime = 0f;
        private int m_numBlinkWarm = 0;
        /// <summary>
        /// Index of the bloc the next step acts on. Show steps raise it and hide steps lower it,
        /// and each end clamps it back into the array.
        /// </summary>
        private int m_blocToTreat = 0;

        public String DoorId
        {
            get
            {
                return m_idDoor;
            }
        }
        protected override void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = true;
        }

        /// <summary>
        /// In the editor, init does nothing. Base doors register as a bloc and join the level's
        /// door list. Every other actor goes into the iso layer and stays invisible until a
        /// DoorBlocShow message.
        /// </summary>
        public override void init()
        {
            if (m_owner.Level.PlayableMode) // no load locator on editor
            {
                _initParameters();

                if (m_bIsDoorBase)
                {
                    _registerInBlocManager();
                    m_owner.Level.addDoor(this);
                }
                else
                {
                    m_owner.Level.addActorToLayer(m_owner.Level.LayerIso, m_owner);
                    m_owner.visible = false;
                }
            }
        }

        /// <summary>
        /// Called on DoorBaseInit. The run bounds must be computed before the pool is allocated,
        /// because allocation sizes and positions the blocs from them.
        /// </summary>
        protected void _initBaseDoor()
        {
            _computeBedEndLiCoIds();
            _allocateDoorBlocPool();
            _registerRendererBehaviour();

            m_hud = m_owner.Level.instanciateSprite("doorHudSprite");
            m_hud.play("open");
            m_bOpenAnim = true;

            // Centers the HUD sprite on the owner.
            m_hud.x = m_owner.x + m_owner.width * 0.5f - m_hud.width * 0.5f;
            m_hud.y = m_owner.y + m_owner.height * 0.5f - m_hud.height * 0.5f;

            if (m_bDefaultClosed)
            {
                // A closed start fills the run at once, without sounds. An actor in the way stops
                // the fill and leaves m_bBlocked set.
                _spawnBlocksUpdate(true, true);

                if (m_bBlocked)
                {
                    // Closing keeps retrying the remaining cells each frame until the obstruction
                    // clears.
                    _goToState(eDoorState.eSwitchState_Closing);
                }
                else
                {
                    _goToState(eDoorState.eSwitchState_Close);
                }
            }
            else
            {
                _goToState(eDoorState.eSwitchState_Open);
            }
        }

        /// <summary>
        /// Plays open or close only on a change, so repeated calls do not restart the animation.
        /// </summary>
        protected void _hudAnim(bool _openAnim)
        {
            if (m_bOpenAnim && !_openAnim)
            {
                m_hud.play("close");
                m_bOpenAnim = false;
            }
            else if (!m_bOpenAnim && _openAnim)
            {
                m_hud.play("open");
                m_bOpenAnim = true;
            }
        }


        /// <summary>
        /// The pool size is one plus the run length along each axis, and one of the two differences
        /// is zero. Example: a base at column 5 facing +x, with columns 6 to 8 empty and a ground
        /// actor at 9, gives start 6, end 8 and three blocs. If the first cell is blocked or off
        /// the grid, end equals start and one bloc is still made.
        /// </summary>
        protected void _allocateDoorBlocPool()
        {
            int max = 1;

            max += m_lineSpawnStart > m_lineSpawnEnd ? m_lineSpawnStart - m_lineSpawnEnd : m_lineSpawnEnd - m_lineSpawnStart;
            max += m_colSpawnStart > m_colSpawnEnd ? m_colSpawnStart - m_colSpawnEnd : m_colSpawnEnd - m_colSpawnStart;

            m_spawnedBlocs = new Actor[max];

            Actor actor;
            int cl = m_lineSpawnStart;
            int cc = m_colSpawnStart;

            for (int i = 0; i < max; ++i)
            {
                // Each bloc is placed on its cell now; showing and hiding later only send messages
                // to it.
                actor = m_owner.Level.instanciateActor("doorBloc");
                actor.createComponents(m_owner.Level);
                m_owner.Level.BlocManager.positionateActorOnGrid(actor, cl, cc);
                m_spawnedBlocs[i] = actor;


                cl += m_diry;
                cc += m_dirx;

            }
        }

        /// <summary>
        /// _bShow true fills cells to close the door, and false empties them to open it. Instant
        /// mode handles the whole run in one call and always returns true. Timed mode makes at most
        /// one step per call and returns true only when the final step of the run completes.
        /// </summary>
        protected bool _spawnBlocksUpdate(bool _bInstant, bool _bShow)
        {
            bool bStateChanged = false;

            if (_bInstant)
            {
                if (_bShow)
                {

                    // Stops at the first obstruction; otherwise makes up to Length steps.
                    for (int i = 0; !m_bBlocked && i < m_spawnedBlocs.Length; ++i)
                    {
                        _threatDoolBloc(_bShow, false);
                    }
                }
                else
                {
                    // Instant hide sends hide to every bloc, whatever m_blocToTreat is.
                    for (int i = 0; i < m_spawnedBlocs.Length; ++i)
                    {
                        m_spawnedBlocs[i].handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DoorBlocHide, m_owner);
                    }
                }

                bStateChanged = true;
            }
            else
            {
                m_elapsed += FlxG.elapsed;

                // Example: with delay 1.0 and three blocs, a full close takes three steps, each
                // after more than one second. While blocked, a step is tried every frame.
                if (m_elapsed > m_delay || m_bBlocked)
                {
                    m_elapsed = 0f;

                    bStateChanged = _threatDoolBloc(_bShow, true);
                }
            }
            return bStateChanged;

        }

        /// <summary>
        /// Performs one step on bloc m_blocToTreat and returns true when the run is finished in
        /// that direction. An index outside the array does nothing and returns false.
        /// </summary>
        protected bool _threatDoolBloc(bool _bShow, bool _playSounds)
        {
            bool bGoNextState = false;

            if (m_blocToTreat >= 0 && m_blocToTreat < m_spawnedBlocs.Length)
            {

                if (_bShow)
                {
                    // Target cell of the current bloc: the base plus (index+1) steps, which is
                    // where _allocateDoorBlocPool placed it.
                    int cl1 = m_baseIdLine + (m_blocToTreat + 1) * m_diry;
                    int cc1 = m_baseIdCol + (m_blocToTreat + 1) * m_dirx;


                    // Any actor already in that cell blocks the fill. It is told through
                    // DoorObstructed, and the index stays put so the step is retried.
                    Actor obstructingActor = m_owner.Level.BlocManager.getActorInBlocSlot(cl1, cc1, false) as Actor;

                    if (obstructingActor == null)
                    {
                        m_bBlocked = false;

                        m_spawnedBlocs[m_blocToTreat].handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DoorBlocShow, m_owner);

                        if (_playSounds)
                        {
                            m_sndOpen.play();
                        }

                        m_blocToTreat++;

                        if (m_blocToTreat >= m_spawnedBlocs.Length)
                        {
                            // Clamps to the last bloc, so a following hide pass starts from it.
                            m_blocToTreat = m_spawnedBlocs.Length - 1;
                            bGoNextState = true;
                        }
                    }
                    else
                    {
                        m_bBlocked = true;

                        obstructingActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DoorObstructed, m_owner);
                    }
                }
                else
                {
                    m_spawnedBlocs[m_blocToTreat].handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DoorBlocHide, m_owner);

                    if (_playSounds)
                    {
                        m_sndOpen.play();
                    }
                    m_bBlocked = false;

                    m_blocToTreat--;

                    if (m_blocToTreat < 0)
                    {
                        m_blocToTreat = 0; // just to be sure not obligatory
                        bGoNextState = true;
                    }
                }
            }
            return bGoNextState;
        }

        /// <summary>
        /// Walks from the base cell in the step direction. It extends the end while cells lie
        /// inside the valid grid bounds and hold no ground actor, and stops at the first occupied
        /// or out-of-bounds cell. getActorGridLocation returns the column before the line.
        /// </summary>
        protected void _computeBedEndLiCoIds()
        {


            int colmin = m_owner.Level.BlocManager.MinValidColId;
            int linemin = m_owner.Level.BlocManager.MinValidLineId;
            int colmax = m_owner.Level.BlocManager.MaxValidColId;
            int linemax = m_owner.Level.BlocManager.MaxValidLineId;


            int curLineIdx, curColIdx;
            m_owner.Level.BlocManager.getActorGridLocation(m_owner, out curColIdx, out curLineIdx);

            m_baseIdLine = curLineIdx;
            m_baseIdCol = curColIdx;
            m_lineSpawnStart = curLineIdx + m_diry;
            m_colSpawnStart = curColIdx + m_dirx;

            m_lineSpawnEnd = m_lineSpawnStart;
            m_colSpawnEnd = m_colSpawnStart;
            bool done = false;

            int cl = curLineIdx;
            int cc = curColIdx;
            Actor bloc = null;

            while (!done)
            {
                cc += m_dirx;
                cl += m_diry;

                if (cc >= colmin && cc <= colmax && cl >= linemin && cl <= linemax)
                {

                    bloc = m_owner.Level.BlocManager.getGroundActorInBlocSlot(cl, cc);

                    if (bloc == null)
                    {
                        m_lineSpawnEnd = cl;
                        m_colSpawnEnd = cc;
                    }
                    else
                    {
                        done = true;
                    }
                }
                else
                {
                    done = true;
                }
            }
        }

        /// <summary>
        /// Only base doors read the remaining parameters; other actors only learn that they are not
        /// a base.
        /// </summary>
        protected void _initParameters()
        {
            m_bIsDoorBase = getIntParameter("isDoorBase") > 0;

            if (m_bIsDoorBase)
            {
                m_delay = getFloatParameter("delay");
                m_idDoor = getStringParameter("doorId");

                int sense = getIntParameter("senseRLTB");

                // senseRLTB values 0 to 3 map to +x, -x, +y and -y; any other value falls back to
                // +x.
                switch (sense)
                {
                    case 0: m_dirx = +1; m_diry = 0; break;
                    case 1: m_dirx = -1; m_diry = 0; break;
                    case 2: m_dirx = 0; m_diry = +1; break;
                    case 3: m_dirx = 0; m_diry = -1; break;
                    default: m_dirx = +1; m_diry = 0; break;
                }

                m_bDefaultClosed = getIntParameter("beginClosed") > 0;

                m_sndOpen = new FlxSound();
                m_sndOpen.loadEmbedded(getStringParameter("SndOpen"));

                m_sndLockUnlock = new FlxSound();
                m_sndLockUnlock.loadEmbedded(getStringParameter("SndLockUnlock"));

            }
        }

        /// <summary>
        /// Destroys the open sound and clears the reference, so a second call skips it.
        /// </summary>
        public override void deinit()
        {
            if (m_sndOpen != null)
            {
                m_sndOpen.destroy();
                m_sndOpen = null;
            }
        }

        /// <summary>
        /// Example: a door that begins closed has two switches announced. With one active, 1 &gt;=
        /// 2 is false and it stays shut; with two, the test is true. For a door that begins open
        /// the test is inverted, so it stays open while fewer than all switches are active.
        /// </summary>
        protected bool _canOpen()
        {
            if (m_bDefaultClosed)
            {
                return m_switchActivated >= m_waitingSwitchNum;
            }

            return m_switchActivated < m_waitingSwitchNum;
        }

        /// <summary>
        /// Only base doors in playable mode run the state machine, with one transition check per
        /// frame. Puzzle mode freezes stepping: Opening waits, and Closing only reacts to switches
        /// by moving to OpeningWarmPuzzle.
        /// </summary>
        public override void update()
        {
            if (m_bIsDoorBase)
            {
                if (m_owner.Level.PlayableMode)
                {
                    _checkDoorBlocksColors();

                    switch (m_state)
                    {
                        // A resting state leaves through a warm state, which plays the lock sound
                        // and blinks before any bloc moves.
                        case eDoorState.eSwitchState_Close:
                            if (_canOpen())
                            {
                                if (m_owner.Level.PuzzleMode)
                                {
                                    _goToState(eDoorState.eSwitchState_OpeningWarmPuzzle);
                                }
                                else
                                {
                                    _goToState(eDoorState.eSwitchState_OpeningWarm);
                                }
                            }
                            break;

                        case eDoorState.eSwitchState_Open:
                            if (!_canOpen())
                            {
                                if (m_owner.Level.PuzzleMode)
                                {
                                    _goToState(eDoorState.eSwitchState_ClosingWarmPuzzle);
                                }
                                else
                                {
                                    _goToState(eDoorState.eSwitchState_ClosingWarm);
                                }
                            }
                            break;

                        // Opening hides one bloc per delay. If the switches flip back, it reverses
                        // into Closing from the current index.
                        case eDoorState.eSwitchState_Opening:
                            if (!m_owner.Level.PuzzleMode)
                            {
                                if (_canOpen())
                                {
                                    if (_spawnBlocksUpdate(false, false))
                                    {
                                        _goToState(eDoorState.eSwitchState_Open);
                                    }
                                }
                                else
                                {
                                    _goToState(eDoorState.eSwitchState_Closing);
                                }
                            }
                            break;

                        case eDoorState.eSwitchState_Closing:
                            if (m_owner.Level.PuzzleMode)
                            {
                                if (_canOpen())
                                {
                                    _goToState(eDoorState.eSwitchState_OpeningWarmPuzzle);
                                }
                            }
                            else
                            {
                                // The reversal goes straight to Opening, with no second warm
                                // phase.
                                if (_canOpen())
                                {
                                    _goToState(eDoorState.eSwitchState_Opening);
                                }
                                else if (_spawnBlocksUpdate(false, true))
                                {
                                    _goToState(eDoorState.eSwitchState_Close);
                                }
                            }
                            break;

                        // Leaves after more than NumBlinkWarmMax toggles; _goToState resets the
                        // count.
                        case eDoorState.eSwitchState_OpeningWarm:
                            _blinkWarmUpdate();

                            if (m_numBlinkWarm > NumBlinkWarmMax)
                            {
                                _goToState(eDoorState.eSwitchState_Opening);
                            }

                            break;

                        case eDoorState.eSwitchState_ClosingWarm:
                            _blinkWarmUpdate();

                            if (m_numBlinkWarm > NumBlinkWarmMax)
                            {
                                _goToState(eDoorState.eSwitchState_Closing);
                            }

                            break;

                        // Puzzle warm states blink until puzzle mode ends, then hand over to the
                        // normal warm state and its counted blink.
                        case eDoorState.eSwitchState_OpeningWarmPuzzle:

                            if (m_owner.Level.PuzzleMode)
                            {
                                // Losing the switches during the puzzle opening blink leads to
                                // Closing.
                                if (!_canOpen())
                                {
                                    _goToState(eDoorState.eSwitchState_Closing);
                                }
                                else
                                {
                                    _blinkWarmPuzzleUpdate();
                                }
                            }
                            else
                            {
                                _goToState(eDoorState.eSwitchState_OpeningWarm);
                            }


                            break;

                        case eDoorState.eSwitchState_ClosingWarmPuzzle:


                            if (m_owner.Level.PuzzleMode)
                            {
                                _blinkWarmPuzzleUpdate();
                            }
                            else
                            {
                                _goToState(eDoorState.eSwitchState_ClosingWarm);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// When isModeNew reports Bloc mode, or Move mode straight after Bloc, copies the owner's
        /// color onto every allocated bloc.
        /// </summary>
        protected void _checkDoorBlocksColors()
        {
            if ((m_owner.Level.MainPlayerBehaviour.isModeNew(Behaviours.BTM.PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc))
                || (m_owner.Level.MainPlayerBehaviour.isModeNew(Behaviours.BTM.PlayerBehaviour.ePlayerMode.ePlayerMode_Move)
                    && m_owner.Level.MainPlayerBehaviour.PlayModeOld == Behaviours.BTM.PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc))
            {
                if (m_spawnedBlocs != null)
                {
                    for (int i = 0; i < m_spawnedBlocs.Length; ++i)
                    {
                        if (m_spawnedBlocs[i] != null)
                        {
                            m_spawnedBlocs[i].color = m_owner.color;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each tick longer than BlinkTickWarm toggles the HUD and counts one blink toward the
        /// update loop's limit.
        /// </summary>
        protected void _blinkWarmUpdate()
        {
            m_elapsedBlinkTime += FlxG.elapsed;

            if (m_elapsedBlinkTime > BlinkTickWarm)
            {
                m_numBlinkWarm++;
                m_elapsedBlinkTime = 0f;

                _hudAnim(!m_bOpenAnim);
            }
        }

        /// <summary>
        /// Same toggle at the slower puzzle rate, but without counting, so these states never end
        /// on their own.
        /// </summary>
        protected void _blinkWarmPuzzleUpdate()
        {
            m_elapsedBlinkTime += FlxG.elapsed;

            if (m_elapsedBlinkTime > BlinkTickWarmPuzzle)
            {
                m_elapsedBlinkTime = 0f;
                _hudAnim(!m_bOpenAnim);
            }
        }
        /// <summary>
        /// Every transition clears both blink values, so a new warm state always counts from zero.
        /// Resting and stepping states set the HUD; warm states only play the lock sound and let
        /// blinking drive the HUD.
        /// </summary>
        protected void _goToState(eDoorState _state)
        {
            m_elapsedBlinkTime = 0f;
            m_numBlinkWarm = 0;

            m_state = _state;

            switch (m_state)
            {
                case eDoorState.eSwitchState_Close:
                    _hudAnim(false);
                    break;

                case eDoorState.eSwitchState_Open:
                    _hudAnim(true);
                    break;

                case eDoorState.eSwitchState_Closing:
                    _hudAnim(false);
                    break;

                case eDoorState.eSwitchState_Opening:
                    _hudAnim(true);
                    break;

                case eDoorState.eSwitchState_ClosingWarm:
                    m_sndLockUnlock.play();
                    m_elapsedBlinkTime = 0f;
                    break;
                case eDoorState.eSwitchState_OpeningWarm:
                    m_sndLockUnlock.play();
                    m_elapsedBlinkTime = 0f;
                    break;

                case eDoorState.eSwitchState_ClosingWarmPuzzle:
                    m_sndLockUnlock.play();
                    m_elapsedBlinkTime = 0f;
                    break;
                case eDoorState.eSwitchState_OpeningWarmPuzzle:
                    m_sndLockUnlock.play();
                    m_elapsedBlinkTime = 0f;
                    break;
            }
        }

        public override void checkCollisions()
        {

        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {

        }

        public override void onParamsChanged()
        {

        }

        /// <summary>
        /// Any instance bounces jumps and drills back to the sender. Switch counts and DoorBaseInit
        /// act only on base doors, and show and hide act only on non-base actors.
        /// </summary>
        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_PlayerHitByJump:
                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocStopJump, m_owner);
                    break;
                case Actor.eGenericMessage.eGenericMessage_SwitchCountIncrease:
                    if (m_bIsDoorBase)
                    {
                        // Raises the switch total that _canOpen compares against.
                        m_waitingSwitchNum++;
                    }
                    break;
                case Actor.eGenericMessage.eGenericMessage_Drill:
                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocRepulsion, m_owner);
                    break;

                case Actor.eGenericMessage.eGenericMessage_DoorBaseInit:
                    if (m_bIsDoorBase)
                    {
                        _initBaseDoor();
                    }
                    break;

                case Actor.eGenericMessage.eGenericMessage_SwitchActivated:
                    if (m_bIsDoorBase)
                    {
                        m_switchActivated++;
                    }
                    break;

                case Actor.eGenericMessage.eGenericMessage_SwitchDeactivated:
                    if (m_bIsDoorBase)
                    {
                        m_switchActivated--;
                    }
                    break;

                case Actor.eGenericMessage.eGenericMessage_DoorBlocShow:
                    if (!m_bIsDoorBase)
                    {
                        if (!m_bRegisteredInBlocManager)
                        {
                            m_owner.visible = true;
                            _registerInBlocManager();

                            // A bloc that appears on top of the player, tested as an overlap at
                            // 0.9 scale, sends TntBlow to the player.
                            if (BELLERO.Util.Utility.IsActorsOverlappingFastWithScale(m_owner.Level.MainPlayer, m_owner, 0.9f))
                            {
                                m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_TntBlow, m_owner);
                            }

                        }
                    }
                    break;
                case Actor.eGenericMessage.eGenericMessage_DoorBlocHide:

                    if (!m_bIsDoorBase)
                    {
                        if (m_bRegisteredInBlocManager)
                        {
                            m_owner.visible = false;
                            _unregisterInBlocManager();
                        }
                    }
                    break;

            }
        }

        protected void _destroy()
        {
            _unregisterInBlocManager();
        }

        /// <summary>
        /// Registers only in the Play or Test level modes. Otherwise the flag stays false, and a
        /// later unregister does nothing.
        /// </summary>
        protected void _registerInBlocManager()
        {
            if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Play ||
                m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Test)
            {

                m_bRegisteredInBlocManager = true;
                m_owner.Level.BlocManager.registerUnremovableBloc(m_owner);
            }
        }

        protected void _unregisterInBlocManager()
        {
            if (m_bRegisteredInBlocManager)
            {
                m_owner.Level.BlocManager.unregisterUnremovableBloc(m_owner);
                m_bRegisteredInBlocManager = false;
            }
        }

        /// <summary>
        /// Draws only the HUD, which exists only after _initBaseDoor.
        /// </summary>
        public override void render(SpriteBatch spriteBatch)
        {
            if (m_hud != null)
            {
                m_hud.render(spriteBatch);
            }
        }
    }
}
