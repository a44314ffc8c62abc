/*
 * Runs a workshop structure in a level. On setup it spawns its blocks, hatch, lights and plus
 * sign, and works out whether anything it unlocks (lines, puzzle, a drillable material) is still
 * missing. A state machine moved on in update then opens the hatch once the player holds every
 * material listed in the integer parameters, draws the camera the first time, and waits for the
 * player to fall in. It then plays a timed light sequence, grants the unlocks, takes the materials
 * and may start a dialog. _goTo runs each state's entry action; update checks each state's exit
 * condition. Camera focus comes back as a message handled in handleGenericMessage.
 */
using System;
using Microsoft.Xna.Framework;
using org.flixel;
using BELLERO.BTM;
using BELLERO.Managers.BTM;

namespace BELLERO.Behaviours.BTM
{
    class SpawnWorkshopBehaviour : Behaviour
    {
        /// <summary>
        /// Seconds the camera stays on the workshop after it opens before focus is handed back to
        /// the player.
        /// </summary>
        static readonly protected float TimeFocusMax = 1.0f;

        /// <summary>
        /// Main states. Each entry action lives in _goTo, and each wait-and-leave check lives in
        /// the switch in update.
        /// </summary>
        public enum eWorkshopState
        {
            eWorkshopState_ShowItSelf,

            eWorkshopState_Closed,
            eWorkshopState_Opened,

            eWorkshopState_Closing,
            eWorkshopState_Opening,

            eWorkshopState_AttractingCam,
            eWorkshopState_AttractingCamDone,

            eWorkshopState_Upgrading,
            eWorkshopState_UpgradingDone,

            eWorkshopState_IdleDone
        };

        /// <summary>
        /// Sub-steps of the Upgrading state, stepped by _updateUpgrading in the order they are
        /// declared.
        /// </summary>
        public enum eUpgradingState
        {
            eUpgradingState_WaitingIdle,
            eUpgradingState_CloseDoor,
            eUpgradingState_BlinkStep1,
            eUpgradingState_PutOnTop,
            eUpgradingState_Done
        };

        public enum eLighAnim
        {
            eLighAnim_None,
            eLighAnim_Sequence,
            eLighAnim_SequenceReverse,
            eLighAnim_AllBlink
        }

        /// <summary>
        /// Tile offsets from the owner for the frame blocks: the left column, the bottom middle and
        /// the right column of a 3x3 square, leaving the top and centre of the middle column open.
        /// The last entry, (2,0), becomes the unremovable block.
        /// </summary>
        static readonly private Microsoft.Xna.Framework.Point[] m_groundsActorsOffsets = new Microsoft.Xna.Framework.Point[]
        {
            new Microsoft.Xna.Framework.Point(0, 0),
            new Microsoft.Xna.Framework.Point(0, 1),
            new Microsoft.Xna.Framework.Point(0, 2),
            new Microsoft.Xna.Framework.Point(1, 2),
            new Microsoft.Xna.Framework.Point(2, 2),
            new Microsoft.Xna.Framework.Point(2, 1),
            new Microsoft.Xna.Framework.Point(2, 0)
        };

        /// <summary>
        /// Light pattern table, one row per step of the upgrade sequence and one column per lamp in
        /// m_lightActors. Rows 0 to 7 each light a single lamp and row 8 lights none.
        /// </summary>
        static readonly private bool[,] LightAnim =
        {
            {true, false, false, false, false, false, false, false},
            {false, true, false, false, false, false, false, false},
            {false, false, true, false, false, false, false, false},
            {false, false, false, true, false, false, false, false},
            {false, false, false, false, true, false, false, false},
            {false, false, false, false, false, true, false, false},
            {false, false, false, false, false, false, true, false},
            {false, false, false, false, false, false, false, true},
            {false, false, false, false, false, false, false, false}
        };

        /// <summary>
        /// Lamp positions around the 3x3 square, in walking order: down the left column, along the
        /// bottom, up the right column, and finally the top middle.
        /// </summary>
        static readonly private Microsoft.Xna.Framework.Point[] m_lightActorsOffsets = new Microsoft.Xna.Framework.Point[]
        {
            new Microsoft.Xna.Framework.Point(0, 0),
            new Microsoft.Xna.Framework.Point(0, 1),
            new Microsoft.Xna.Framework.Point(0, 2),
            new Microsoft.Xna.Framework.Point(1, 2),
            new Microsoft.Xna.Framework.Point(2, 2),
            new Microsoft.Xna.Framework.Point(2, 1),
            new Microsoft.Xna.Framework.Point(2, 0),
            new Microsoft.Xna.Framework.Point(1, 0)
        };

        /// <summary>
        /// The two middle-column cells, top (index 0) and centre (index 1). The hatch and the first
        /// invisible collision block sit on the top one; the plus sign and the second block sit on
        /// the centre one.
        /// </summary>
        static readonly private Microsoft.Xna.Framework.Point[] m_centralCachesOffsets = new Microsoft.Xna.Framework.Point[]
        {
            new Microsoft.Xna.Framework.Point(1, 0),
            new Microsoft.Xna.Framework.Point(1, 1)
        };

        private SpawnWorkshopBehaviour.eWorkshopState m_state = SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closed;
        private SpawnWorkshopBehaviour.eUpgradingState m_upgradeState = SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_WaitingIdle;
        /// <summary>
        /// Seconds since the last light step. Reset at each 0.5 s tick.
        /// </summary>
        private float m_upgradeElapsed = 0f;
        /// <summary>
        /// Row of LightAnim shown at the current light step. It is incremented before use, so row 0
        /// never shows.
        /// </summary>
        private int m_upgradeCounter = 0;
        private SpawnWorkshopBehaviour.eLighAnim m_lightAnim = SpawnWorkshopBehaviour.eLighAnim.eLighAnim_None;
        /// <summary>
        /// True from the flash start in PutOnTop until _onFlashEnd. UpgradingDone waits for it to
        /// go false.
        /// </summary>
        private bool m_bflashing = false;

        /// <summary>
        /// Stops _makeUpgrade from granting twice. _init sets it true straight away when nothing is
        /// left to unlock.
        /// </summary>
        private bool m_bUpdgradeDone = false;

        /// <summary>
        /// Makes the first Opening go through AttractingCam. It is cleared on that detour, so later
        /// openings go straight to the hatch animation.
        /// </summary>
        private bool m_bNeedShowOpeningOnCam = false;
        private bool m_bHaveCamFocus = false;
        /// <summary>
        /// Seconds of camera focus spent in Opened. It is not reset, so the hand-back happens once.
        /// </summary>
        private float m_timeFocus = 0.0f;

        private bool m_bUnlockPuzzle = false;
        private bool m_bUnlockLine = false;
        /// <summary>
        /// First material named in the unlock list, or Unknown if none is named.
        /// </summary>
        private Actor.eActorMaterial m_matUpgradeOrUnknown = Actor.eActorMaterial.eActorMaterial_Unknown;

        /// <summary>
        /// Set in community mode so that _init runs on the first update instead of in init.
        /// </summary>
        private bool m_bNeedDeferredInit = false;
        /// <summary>
        /// Dialog id started after the upgrade. Null or empty means no dialog.
        /// </summary>
        private string m_dialogUIEnd = null;

        FlxSound m_sndUpgraded = null;
        FlxSound m_sndUpgrading = null;
        FlxSound m_sndOpen = null;
        FlxSound m_sndClose = null;

        private Actor[] m_groundsActors = null;
        private Actor[] m_lightActors = null;
        private Actor[] m_centralCaches = null;
        /// <summary>
        /// Invisible solid blocks on the two middle cells, which keep the workshop shut. Opening
        /// marks them NoCollidePhysic so the player can drop through; _hatchCloseInit makes them
        /// solid again.
        /// </summary>
        private Actor[] m_inivibleCollisions = null;

        private Actor m_hatch = null;
        private Actor m_plusSign = null;

        /// <summary>
        /// Throwaway actor used only to carry a material through messages sent to the player
        /// behaviour.
        /// </summary>
        private Actor m_fakeActor = new Actor();

        public SpawnWorkshopBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material) :
            base(_id, _owner, _material)
        {
        }

        protected override void initOwnerFlixelProperties()
        {
        }

        /// <summary>
        /// Exact, case-sensitive match. Split(',') does not trim, so "puzzle, line" yields " line",
        /// which does not match "line".
        /// </summary>
        protected bool unlockStuffIdContained(string[] unlockStuffId, string idSearched)
        {
            for (int i = 0; i < unlockStuffId.Length; ++i)
            {
                if (idSearched == unlockStuffId[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Linear scan that returns the enum value of the first entry that is a known material
        /// name.
        /// </summary>
        protected Actor.eActorMaterial getFirstMaterialOrUnknown(string[] unlockStuffId)
        {
            for (int i = 0; i < unlockStuffId.Length; ++i)
            {
                if (Actor.DoesFriendlyMaterialNamesContain(unlockStuffId[i]))
                {
                    return Actor.MaterialNameEnumDictionnary[unlockStuffId[i]];
                }
            }

            return Actor.eActorMaterial.eActorMaterial_Unknown;
        }

        /// <summary>
        /// In community mode setup waits for the first update, which runs only in playable,
        /// non-puzzle mode. Until then the owner is hidden if the level is playable.
        /// </summary>
        public override void init()
        {
            if (GameVars.GameCommunityMode())
            {
                m_bNeedDeferredInit = true;

                if (m_owner.Level.PlayableMode)
                {
                    m_owner.alpha = 0.0f;
                }
            }
            else
            {
                m_bNeedDeferredInit = false;
                _init();
            }
        }

        /// <summary>
        /// Does nothing outside playable mode; update returns early there too, so the unbuilt
        /// actors are never touched. The workshop is active if at least one of its unlocks is not
        /// yet owned. Example: the list "line" with PlayerCanDoLines already 1 leads straight to
        /// IdleDone.
        /// </summary>
        protected void _init()
        {
            if (m_owner.Level.PlayableMode)
            {
                bool bUpgradeSelfOn = false;

                string[] unlockStuffId = getStringParameter("unlockableStuffId").Split(',');
                m_bUnlockPuzzle = unlockStuffIdContained(unlockStuffId, "puzzle");
                if (m_bUnlockPuzzle && GameVars.PlayerCanDoPuzzle == 0)
                {
                    bUpgradeSelfOn = true;
                }

                m_bUnlockLine = unlockStuffIdContained(unlockStuffId, "line");
                if (m_bUnlockLine && GameVars.PlayerCanDoLines == 0)
                {
                    bUpgradeSelfOn = true;
                }

                m_matUpgradeOrUnknown = getFirstMaterialOrUnknown(unlockStuffId);
                // A material unlock counts only if its enum value is above the current maximum.
                // Example: a maximum of 3 and a material with value 5 makes the workshop active.
                if (m_matUpgradeOrUnknown != Actor.eActorMaterial.eActorMaterial_Unknown && GameVars.MaxDrillableMatId < (int)m_matUpgradeOrUnknown)
                {
                    bUpgradeSelfOn = true;
                }

                m_dialogUIEnd = getStringParameter("dialogUpgradeIdOrNil");

                // The owner draws nothing itself; its look comes from the actors built next, which
                // must exist before _goTo touches the hatch and the collision blocks.
                m_owner.alpha = 0.0f;
                _buildActors();

                if (!bUpgradeSelfOn)
                {
                    // IdleDone has no entry action, so the hatch keeps the "close" animation set
                    // in _buildActors.
                    m_bUpdgradeDone = true;
                    _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_IdleDone);
                }
                else
                {
                    // A lit plus sign shows that an upgrade is waiting. It is switched off when
                    // UpgradingDone is entered.
                    m_plusSign.play("li_plus_on");

                    m_bNeedShowOpeningOnCam = true;
                    m_bUpdgradeDone = false;
                    // ShowItSelf's entry action makes the blocks solid and shows the hatch closed.
                    // The next update posts the material counts to the player and moves to Closed.
                    _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_ShowItSelf);
                }

                m_sndUpgraded = new FlxSound();
                m_sndUpgraded.loadEmbedded(getStringParameter("SndUpgraded"), false, true, true);
                m_sndOpen = new FlxSound();
                m_sndOpen.loadEmbedded(getStringParameter("SndOpen"), false, true, true);
                m_sndClose = new FlxSound();
                m_sndClose.loadEmbedded(getStringParameter("SndClose"), false, true, true);
                m_sndUpgrading = new FlxSound();
                // Plays from the start of the light sequence until it is stopped when the sequence
                // ends. deinit also stops it if it is still playing.
                m_sndUpgrading.loadEmbedded(getStringParameter("SndUpgrading"), true, true, false);
            }
        }

        /// <summary>
        /// Places every part in whole tile steps from the owner's position. The frame blocks go on
        /// the physics layer. All but the last get components; the last is registered as
        /// unremovable instead. Visual parts are split across layers so the hatch, on a background
        /// layer, draws under the "front" covers and the lamps.
        /// </summary>
        protected void _buildActors()
        {
            Actor buildedActor = null;

            m_groundsActors = new Actor[m_groundsActorsOffsets.Length];
            // The last frame block differs: it is an elements block playing "hack" and is handed
            // to BlocManager rather than given components.
            int lastIdx = m_groundsActors.Length - 1;
            for (int i = 0; i < m_groundsActors.Length; ++i)
            {
                if (i == lastIdx)
                {
                    buildedActor = m_owner.Level.instanciateActor("workshopElementsBloc");
                    buildedActor.play("hack");
                }
                else
                {
                    buildedActor = m_owner.Level.instanciateActor("workshopBloc");
                }

                buildedActor.x = m_owner.x + m_groundsActorsOffsets[i].X * GameVars.TileStep;
                buildedActor.y = m_owner.y + m_groundsActorsOffsets[i].Y * GameVars.TileStep;
                buildedActor.@fixed = true;
                buildedActor.moves = true;

                if (i == lastIdx)
                {
                    m_owner.Level.BlocManager.registerUnremovableBloc(buildedActor);
                }
                else
                {
                    buildedActor.createComponents(m_owner.Level);
                }

                m_owner.Level.addActorToLayer(m_owner.Level.LayerPhysics, buildedActor);

                m_groundsActors[i] = buildedActor;
            }

            m_inivibleCollisions = new Actor[m_centralCachesOffsets.Length];
            for (int i = 0; i < m_inivibleCollisions.Length; ++i)
            {
                buildedActor = m_owner.Level.instanciateActor("workshopBloc");

                buildedActor.x = m_owner.x + m_centralCachesOffsets[i].X * GameVars.TileStep;
                buildedActor.y = m_owner.y + m_centralCachesOffsets[i].Y * GameVars.TileStep;

                buildedActor.@fixed = true;
                buildedActor.moves = true;
                buildedActor.alpha = 0.0f;

                buildedActor.createComponents(m_owner.Level);

                m_owner.Level.addActorToLayer(m_owner.Level.LayerPhysics, buildedActor);

                m_inivibleCollisions[i] = buildedActor;
            }

            // "front" covers drawn on foreground layer 0, above the hatch.
            m_centralCaches = new Actor[m_centralCachesOffsets.Length];
            for (int i = 0; i < m_centralCaches.Length; ++i)
            {
                buildedActor = m_owner.Level.instanciateActor("workshopElementsBloc");

                buildedActor.x = m_owner.x + m_centralCachesOffsets[i].X * GameVars.TileStep;
                buildedActor.y = m_owner.y + m_centralCachesOffsets[i].Y * GameVars.TileStep;

                buildedActor.play("front");

                m_centralCaches[i] = buildedActor;
                m_owner.Level.LayerForeGround[0].add(buildedActor);
            }

            // Lamps start off and are switched only by the light sequence in _updateUpgrading.
            m_lightActors = new Actor[m_lightActorsOffsets.Length];
            for (int i = 0; i < m_lightActorsOffsets.Length; ++i)
            {
                buildedActor = m_owner.Level.instanciateActor("workshopElementsBloc");

                buildedActor.x = m_owner.x + m_lightActorsOffsets[i].X * GameVars.TileStep;
                buildedActor.y = m_owner.y + m_lightActorsOffsets[i].Y * GameVars.TileStep;

                buildedActor.play("li_sq_off");

                m_lightActors[i] = buildedActor;
                m_owner.Level.LayerForeGround[1].add(buildedActor);
            }

            m_plusSign = m_owner.Level.instanciateActor("workshopElementsBloc");

            m_plusSign.x = m_owner.x + m_centralCachesOffsets[1].X * GameVars.TileStep;
            m_plusSign.y = m_owner.y + m_centralCachesOffsets[1].Y * GameVars.TileStep;

            m_plusSign.play("li_plus_off");
            m_owner.Level.LayerForeGround[1].add(m_plusSign);

            // Starts on "close"; the open and close animations are later checked through
            // m_hatch.finished.
            m_hatch = m_owner.Level.instanciateActor("workshopElementsBloc");

            m_hatch.x = m_owner.x + m_centralCachesOffsets[0].X * GameVars.TileStep;
            m_hatch.y = m_owner.y + m_centralCachesOffsets[0].Y * GameVars.TileStep;

            m_hatch.play("close");

            m_owner.Level.LayerBackGround[0].add(m_hatch);
        }

        public override void deinit()
        {
            // Stops the upgrading sound if it is still playing when the behaviour is torn down.
            if (m_sndUpgrading != null && m_sndUpgrading.playing)
            {
                m_sndUpgrading.stop();
            }
        }

        public override void update()
        {
            // Outside playable mode or in puzzle mode the whole state machine is frozen, including
            // the deferred setup.
            if (m_owner.Level.PlayableMode == false || m_owner.Level.PuzzleMode == true)
            {
                return;
            }

            // Runs the deferred setup once, before the first state step.
            if (m_bNeedDeferredInit)
            {
                m_bNeedDeferredInit = false;
                _init();
            }

            switch (m_state)
            {
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_ShowItSelf:
                    {
                        // ShowItSelf lasts exactly one update: it tells the player what is needed,
                        // then waits in Closed.
                        _indicateMaterialNeeded();
                        _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closed);
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closed:
                    {
                        // Checked every update while closed. The sound event fires once, on the
                        // move to Opening.
                        if (_canOpen())
                        {
                            m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_AllOreGathered, m_owner);
                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opening);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closing:
                    {
                        if (m_hatch.finished)
                        {
                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closed);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opened:
                    {
                        // After opening, camera focus is held for TimeFocusMax seconds before
                        // anything else is checked. Example: after 1.0 s of frame time the player
                        // gets the look-at back. Only then can losing materials close the hatch,
                        // or a falling player overlapping the now non-solid top block start the
                        // upgrade.
                        if (m_bHaveCamFocus)
                        {
                            m_timeFocus += FlxG.elapsed;
                            if (m_timeFocus > TimeFocusMax)
                            {
                                m_bHaveCamFocus = false;
                                m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_LookAtGiveBack, m_owner);
                            }
                        }
                        else if (!_canOpen())
                        {
                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closing);
                        }
                        else
                        {
                            if (m_owner.Level.MainPlayerBehaviour.isAnimState(PlayerBehaviour.eAnimState.eAnimState_Fall) && m_owner.Level.MainPlayer.overlaps(m_inivibleCollisions[0]))
                            {
                                _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Upgrading);
                            }
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_AttractingCam:
                    {
                        // Waits for eGenericMessage_LookAtCallback. With m_bNeedShowOpeningOnCam
                        // now cleared, Opening actually plays the open animation this time.
                        if (m_bHaveCamFocus)
                        {
                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opening);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opening:
                    {
                        if (m_hatch.finished)
                        {
                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opened);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Upgrading:
                    {
                        // _updateUpgrading returns true only on its PutOnTop step.
                        if (_updateUpgrading())
                        {
                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_UpgradingDone);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_UpgradingDone:
                    {
                        // Holds until the white flash ends, then starts the optional dialog and
                        // stops for good.
                        if (!m_bflashing)
                        {
                            if (m_dialogUIEnd != null && m_dialogUIEnd.Length > 0)
                            {
                                m_owner.Level.DialogManager.startDialog(m_dialogUIEnd);
                            }

                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_IdleDone);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_IdleDone:
                    break;
                default:
                    break;
            }

            _updateLightAnim();
        }

        protected void _updateLightAnim()
        {
        }

        /// <summary>
        /// For each positive integer parameter, removes that many units of its material from the
        /// player, one message per unit, then resets that material's needed counter. Every such
        /// parameter key must be a material name, or the dictionary lookup throws.
        /// </summary>
        protected void _consumePlayerMaterial()
        {
            int val = 0;
            foreach (System.Collections.Generic.KeyValuePair<string, BehaviourParameter<int>> intParam in IntParamsDictionary)
            {
                val = intParam.Value.getValue();
                if (val > 0)
                {
                    m_fakeActor.Material = Actor.MaterialNameEnumDictionnary[intParam.Key];

                    for (int i = 0; i < val; ++i)
                    {
                        m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DecrementMaterialStock, m_fakeActor);
                    }
                    m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_ResetCollectableNeededCounters, m_fakeActor);
                }
            }
        }

        /// <summary>
        /// The counterpart posted in ShowItSelf. Example: a parameter of 3 for one material sends
        /// three increment messages for it.
        /// </summary>
        protected void _indicateMaterialNeeded()
        {
            int val = 0;
            foreach (System.Collections.Generic.KeyValuePair<string, BehaviourParameter<int>> intParam in IntParamsDictionary)
            {
                val = intParam.Value.getValue();
                if (val > 0)
                {
                    m_fakeActor.Material = Actor.MaterialNameEnumDictionnary[intParam.Key];

                    for (int i = 0; i < val; ++i)
                    {
                        m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_IncrementMaterialStockNeeded, m_fakeActor);
                    }
                }
            }
        }

        /// <summary>
        /// A sub-state machine stepped once per update while the main state is Upgrading. It
        /// returns true on exactly one call, so UpgradingDone is entered once.
        /// </summary>
        protected bool _updateUpgrading()
        {
            bool ret = false;

            switch (m_upgradeState)
            {
                case SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_WaitingIdle:
                    {
                        // Waits until the fallen player is idle, that is, has landed, before
                        // closing the hatch.
                        if (m_owner.Level.MainPlayerBehaviour.isAnimState(PlayerBehaviour.eAnimState.eAnimState_Idle))
                        {
                            _closeDoor();
                            m_upgradeState = SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_CloseDoor;
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_CloseDoor:
                    {
                        if (m_hatch.finished)
                        {
                            // Makes the middle blocks solid again before the lights run. This is
                            // why PutOnTop has to lift the player onto the top block.
                            _hatchCloseInit();

                            m_sndUpgrading.play();
                            m_upgradeState = SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_BlinkStep1;
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_BlinkStep1:
                    {
                        m_upgradeElapsed += FlxG.elapsed;

                        // One light step every 0.5 s. Row 1 lights lamp 1, row 7 lamp 7, and row 8
                        // turns all lamps off. On the next tick the counter reaches 9 and the
                        // sequence ends, about 4.5 s in all.
                        if (m_upgradeElapsed > 0.5f)
                        {
                            m_upgradeElapsed = 0.0f;

                            ++m_upgradeCounter;
                            // LightAnim.Length counts every cell (9 x 8 = 72), so dividing by the
                            // 8 lamps gives the 9 rows.
                            if (m_upgradeCounter < SpawnWorkshopBehaviour.LightAnim.Length / m_lightActors.Length)
                            {
                                for (int i = 0; i < m_lightActors.Length; ++i)
                                {
                                    if (LightAnim[m_upgradeCounter, i])
                                    {
                                        m_lightActors[i].play("li_sq_on");
                                    }
                                    else
                                    {
                                        m_lightActors[i].play("li_sq_off");
                                    }
                                }
                            }
                            else
                            {
                                m_sndUpgrading.stop();
                                m_upgradeState = SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_PutOnTop;
                            }
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_PutOnTop:
                    {
                        m_bflashing = true;
                        // Starts a 0.8 s white flash whose end callback clears m_bflashing.
                        // Applying the upgrade, moving the player and validating achievements all
                        // happen on this same update.
                        FlxG.flash.start(Color.White, 0.8f, this._onFlashEnd, true);

                        _makeUpgrade();

                        // Stands the player on the top middle cell, which is solid again by now.
                        m_owner.Level.MainPlayer.y = m_inivibleCollisions[0].y - m_owner.Level.MainPlayer.height;

                        m_upgradeState = SpawnWorkshopBehaviour.eUpgradingState.eUpgradingState_Done;
                        ret = true;

                        _validateAchievements();
                    }
                    break;
                default:
                    break;
            }
            return (ret);
        }

        /// <summary>
        /// Only in the main game mode. The checks run in the order line, then puzzle, then
        /// material, and the first true flag decides. Materials are grouped by enum order: up to
        /// Ore_E gives one achievement, up to Ore_I gives another, and higher values give none.
        /// </summary>
        protected void _validateAchievements()
        {
            if (GameVars.GameMode() == GameMode.GameMode_Main)
            {
                if (m_bUnlockLine)
                {
                    AchievementManager.Instance().unlockAchievementDeferred("ACH_TETROBOT_1_0");
                }
                else if (m_bUnlockPuzzle)
                {
                }
                else if (m_matUpgradeOrUnknown != Actor.eActorMaterial.eActorMaterial_Unknown)
                {
                    if ((int)m_matUpgradeOrUnknown <= (int)Actor.eActorMaterial.eActorMaterial_Ore_E)
                    {
                        AchievementManager.Instance().unlockAchievementDeferred("ACH_TETROBOT_1_1");
                    }
                    else if ((int)m_matUpgradeOrUnknown <= (int)Actor.eActorMaterial.eActorMaterial_Ore_I)
                    {
                        AchievementManager.Instance().unlockAchievementDeferred("ACH_TETROBOT_1_2");
                    }
                }
            }
        }

        protected void _onFlashEnd(Object sender, EventArgs e)
        {
            m_bflashing = false;
        }

        /// <summary>
        /// Grants the unlocks only once. The drillable maximum is only ever raised, never lowered.
        /// The globals are set before the UpdateUpgrade message so the player behaviour sees the
        /// new values; the materials are taken afterwards.
        /// </summary>
        protected void _makeUpgrade()
        {
            if (!m_bUpdgradeDone)
            {
                if (m_bUnlockLine)
                {
                    GameVars.PlayerCanDoLines = 1;
                }
                if (m_bUnlockPuzzle)
                {
                    GameVars.PlayerCanDoPuzzle = 1;
                }
                if (m_matUpgradeOrUnknown != Actor.eActorMaterial.eActorMaterial_Unknown && GameVars.MaxDrillableMatId < (int)m_matUpgradeOrUnknown)
                {
                    GameVars.MaxDrillableMatId = (int)m_matUpgradeOrUnknown;
                }

                m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_UpdateUpgrade, m_owner);

                m_bUpdgradeDone = true;

                m_sndUpgraded.play();

                _consumePlayerMaterial();
            }
        }

        /// <summary>
        /// Restarts the close animation so that m_hatch.finished reports its end. The sound plays
        /// only if it has been loaded.
        /// </summary>
        protected void _closeDoor()
        {
            if (m_sndClose != null)
            {
                m_sndClose.play();
            }
            m_hatch.play("close", true);
        }

        /// <summary>
        /// Runs the entry action of the target state, then stores it.
        /// </summary>
        protected void _goTo(SpawnWorkshopBehaviour.eWorkshopState _state)
        {
            switch (_state)
            {
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_ShowItSelf:
                    {
                        _hatchCloseInit();
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closed:
                    {
                        _hatchCloseInit();
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Closing:
                    {
                        _closeDoor();
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opened:
                    {
                        // Makes the middle blocks non-solid so the player can drop into the
                        // workshop.
                        for (int i = 0; i < m_inivibleCollisions.Length; ++i)
                        {
                            m_inivibleCollisions[i].addFlag(Actor.eSpecialFlag.eSpecialFlag_NoCollidePhysic);
                        }
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Opening:
                    {
                        // The first opening goes to AttractingCam instead. The nested call stores
                        // that state, and the early return skips the assignment below, which would
                        // otherwise overwrite it with Opening.
                        if (m_bNeedShowOpeningOnCam)
                        {
                            m_bNeedShowOpeningOnCam = false;

                            _goTo(SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_AttractingCam);

                            return;
                        }

                        if (m_sndOpen != null)
                        {
                            m_sndOpen.play();
                        }
                        m_hatch.play("open", true);
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_AttractingCam:
                    {
                        // Asks the player to look at the workshop. The reply arrives as
                        // eGenericMessage_LookAtCallback in handleGenericMessage.
                        m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_RequestLookAtWithCallback, m_owner);
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_Upgrading:
                    {
                        // Paired with DialogControlPlayerEnd, which is sent when UpgradingDone is
                        // entered.
                        m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DialogControlPlayerBegin, m_owner);
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_UpgradingDone:
                    {
                        m_plusSign.play("li_plus_off");

                        m_owner.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DialogControlPlayerEnd, m_owner);
                    }
                    break;
                case SpawnWorkshopBehaviour.eWorkshopState.eWorkshopState_IdleDone:
                    break;
                default:
                    break;
            }

            m_state = _state;
        }

        /// <summary>
        /// Puts the workshop back in its shut form: the middle blocks are solid and the hatch shows
        /// "closed".
        /// </summary>
        protected void _hatchCloseInit()
        {
            for (int i = 0; i < m_inivibleCollisions.Length; ++i)
            {
                m_inivibleCollisions[i].removeFlag(Actor.eSpecialFlag.eSpecialFlag_NoCollidePhysic);
            }
            m_hatch.play("closed");
        }

        /// <summary>
        /// True only if the player holds at least the required amount of every material with a
        /// positive integer parameter. Parameters of zero or less are skipped, so a workshop with
        /// no positive requirement always opens. Example: needing 2 and holding 1 gives false. The
        /// loop does not stop at the first shortfall.
        /// </summary>
        protected bool _canOpen()
        {
            bool ret = true;
            int val = 0;
            PlayerBehaviour player = m_owner.Level.MainPlayerBehaviour;
            Actor.eActorMaterial mat;
            foreach (System.Collections.Generic.KeyValuePair<string, BehaviourParameter<int>> intParam in IntParamsDictionary)
            {
                val = intParam.Value.getValue();
                if (val > 0)
                {
                    mat = Actor.MaterialNameEnumDictionnary[intParam.Key];
                    if (player.getCollectableAmount(mat) < val)
                    {
                        ret = false;
                    }
                }
            }
            return (ret);
        }

        public override void checkCollisions()
        {
        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {
        }

        /// <summary>
        /// Only the look-at reply is handled; it starts the focus timing used in Opened.
        /// </summary>
        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_LookAtCallback:
                    {
                        m_bHaveCamFocus = true;
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
