/*
 * Drives a floor switch that watches one neighbouring cell of the level's bloc grid and tells a
 * target door when a suitable bloc sits there. In playable mode, init reads the parameters (ghost
 * or visible type, facing direction, target door id, wanted material), registers the switch with
 * the level's switch observer, and stores the checked cell: the owner's grid location offset by
 * the direction. Each frame, update runs a six-state machine of off, on, and blinking "warm"
 * transition states, with puzzle variants chosen by the level's PuzzleMode. Every change goes
 * through _goTo, which resets the blink counters and calls _activate, and _activate messages the
 * door only when the activated flag actually flips.
 */
using org.flixel;
using BELLERO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BELLERO.Behaviours.BTM
{
    public class BlocSwitchBehaviour : Behaviour
    {
        /// <summary>
        /// Door id read from the targetDoorId parameter; _activate addresses its messages to this
        /// id through the switch observer.
        /// </summary>
        public string TargetDoorId
        {
            get { return m_targetDoorId; }
        }

        public BlocSwitchBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {
        }

        /// <summary>
        /// Sets the owner fixed for flixel collision while leaving its motion update enabled.
        /// </summary>
        protected override void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = true;
        }

        public override void init()
        {
            // Must run first, because it sets m_bGhost and the direction that the rest of init
            // reads.
            _initParameters();

            // Ghost switches get no renderer behaviour and are not registered as unremovable
            // blocs.
            if (!m_bGhost)
            {
                _registerRendererBehaviour();
                _registerInBlocManager();
            }

            if (m_owner.Level.PlayableMode)
            {
                m_owner.Level.SwitchObserver.addSwitch(this);

                m_owner.Level.BlocManager.getActorGridLocation(m_owner, out m_colCheckId, out m_lineCheckId);
                m_lineCheckId += m_diry;
                m_colCheckId += m_dirx;

                if (m_bGhost)
                {
                    // Ghost opacity comes from the "visibility" parameter read in _initParameters.
                    m_owner.alpha = m_alpha;
                }
            }
        }

        protected void _initParameters()
        {
            // A "type" parameter of 1 makes the switch a ghost, which has no HUD sprite and no
            // direction.
            m_bGhost = getIntParameter("type") == 1;

            if (!m_bGhost)
            {
                // The HUD is centred on the owner and starts red, the colour of the Off state.
                m_hud = m_owner.Level.instanciateSprite("switchHudSprite");
                m_hud.x = m_owner.x + m_owner.width * 0.5f - m_hud.width * 0.5f;
                m_hud.y = m_owner.y + m_owner.height * 0.5f - m_hud.height * 0.5f;
                m_hud.color = Color.Red;
            }
            else
            {
                m_alpha = getFloatParameter("visibility");
            }

            // Runs after the HUD is created, because it plays a direction animation on m_hud.
            _initDir();

            m_targetDoorId = getStringParameter("targetDoorId");

            string mat = getStringParameter("materialIdWaited");
            // With "any", the threshold bloc is loaded as the marker. Only a ghost switch with
            // "any" drops the marker, and update then accepts any bloc that is not dying.
            bool bMatAsAny = mat == "any";
            if ( bMatAsAny )
                mat = "threshold";

            if ( m_bGhost && bMatAsAny )
            {
                m_wantedMaterial = null;
            }
            else
            {
                // Actor names are the material plus "Bloc", so "threshold" loads "thresholdBloc".
                m_wantedMaterial = m_owner.Level.instanciateActor(mat + BlocActorSuffix);
            }
            
            if (m_wantedMaterial != null)
            {
                m_wantedMaterial.AlwaysVisible = true;
                m_wantedMaterial.reinitValueBBoxTweakRelated();
                // The marker is centred on the owner, shrunk to 0.45 scale, made partly
                // transparent, and then shifted by 10 and 9 pixels.
                m_wantedMaterial.x = m_owner.x + m_owner.width * 0.5f - m_wantedMaterial.width * 0.5f;
                m_wantedMaterial.y = m_owner.y + m_owner.height * 0.5f - m_wantedMaterial.height * 0.5f;
                m_wantedMaterial.scale = 0.45f;
                m_wantedMaterial.alpha = WantedMaterialAlpha;

                m_wantedMaterial.x += 10;
                m_wantedMaterial.y += 9;
            }
        }

        protected void _initDir()
        {
            if (!m_bGhost)
            {
                // Values 0 to 3 select right, left, top and bottom. Any other value falls back to
                // the top case (diry 1).
                int senseRLTB = getIntParameter("senseRLTB");
                switch (senseRLTB)
                {
                    case 0:
                        m_dirx = 1;
                        m_diry = 0;
                        m_hud.play("R");
                        break;

                    case 1:
                        m_dirx = -1;
                        m_diry = 0;
                        m_hud.play("L");
                        break;

                    case 2:
                        m_dirx = 0;
                        m_diry = 1;
                        m_hud.play("T");
                        break;

                    case 3:
                        m_dirx = 0;
                        m_diry = -1;
                        m_hud.play("B");
                        break;

                    default:
                        m_dirx = 0;
                        m_diry = 1;
                        m_hud.play("T");
                        break;
                }
            }
            else
            {
                // A zero direction makes the checked cell the owner's own cell.
                m_dirx = 0;
                m_diry = 0;
            }
        }

        public override void deinit()
        {
        }

        public override void update()
        {
            // The state machine only advances in playable mode, so the switch stays frozen
            // otherwise.
            if ( m_owner.Level.PlayableMode )
            {
                switch ( m_state )
                {
                    case eSwitchState.eSwitchState_Off:
                        {
                            Actor blocOnSwitch = getActorOnSwitch();
                            // A bloc counts when it is present, not dying, and either there is no
                            // marker or its Material equals the marker's.
                            if (blocOnSwitch != null && (m_wantedMaterial == null || blocOnSwitch.Material == m_wantedMaterial.Material) && !blocOnSwitch.Dying)
                            {
                                // Puzzle mode enters the puzzle warm state, which keeps blinking
                                // instead of settling to On.
                                if (m_owner.Level.PuzzleMode)
                                {
                                    _goTo(eSwitchState.eSwitchState_WarmPuzzleOn);
                                }
                                else
                                {
                                    _goTo(eSwitchState.eSwitchState_WarmOn);
                                }
                            }
                        }
                        break;

                    case eSwitchState.eSwitchState_On:
                        {
                            Actor blocOnSwitch = getActorOnSwitch();
                            // The switch leaves On as soon as the cell empties or its bloc starts
                            // dying.
                            if (blocOnSwitch == null || blocOnSwitch.Dying)
                            {
                                if (m_owner.Level.PuzzleMode)
                                {
                                    _goTo(eSwitchState.eSwitchState_WarmPuzzleOff);
                                }
                                else
                                {
                                    _goTo(eSwitchState.eSwitchState_WarmOff);
                                }
                            }
                        }
                        break;

                    case eSwitchState.eSwitchState_WarmOff:
                        {
                            // If puzzle mode turns on during a normal warm state, the switch moves
                            // to the puzzle variant.
                            if ( m_owner.Level.PuzzleMode )
                            {
                                _goTo(eSwitchState.eSwitchState_WarmPuzzleOff);
                            }
                            else
                            {
                                // Each completed blink period increments the counter. The counter
                                // must exceed NumBlinkWarmMax, so the switch settles Off after
                                // NumBlinkWarmMax + 1 periods.
                                if (_blinkHudColor(DoorBehaviour.BlinkTickWarm))
                                {
                                    m_numBlinkWarm++;
                                    if (m_numBlinkWarm > DoorBehaviour.NumBlinkWarmMax)
                                    {
                                        _goTo(eSwitchState.eSwitchState_Off);
                                    }
                                }
                            }
                        }
                        break;

                    case eSwitchState.eSwitchState_WarmOn:
                        {
                            if (m_owner.Level.PuzzleMode)
                            {
                                _goTo(eSwitchState.eSwitchState_WarmPuzzleOn);
                            }
                            else
                            {
                                // Same count as WarmOff, but the switch settles On. The door was
                                // already told "activated" when this state began.
                                if (_blinkHudColor(DoorBehaviour.BlinkTickWarm))
                                {
                                    m_numBlinkWarm++;
                                    if (m_numBlinkWarm > DoorBehaviour.NumBlinkWarmMax)
                                    {
                                        _goTo(eSwitchState.eSwitchState_On);
                                    }
                                }
                            }
                        }
                        break;

                    case eSwitchState.eSwitchState_WarmPuzzleOff:
                        {
                            // No cell check here: WarmPuzzleOff blinks until puzzle mode ends,
                            // then falls back to WarmOff and its counted settle.
                            if (m_owner.Level.PuzzleMode)
                            {
                                _blinkHudColor(DoorBehaviour.BlinkTickWarmPuzzle);
                            }
                            else
                            {
                                _goTo(eSwitchState.eSwitchState_WarmOff);
                            }
                        }
                        break;

                    case eSwitchState.eSwitchState_WarmPuzzleOn:
                        {
                            if (m_owner.Level.PuzzleMode)
                            {
                                Actor blocOnSwitch = getActorOnSwitch();
                                // Removing the bloc during puzzle warm-on goes straight to Off and
                                // skips the warm-off blinking.
                                if (blocOnSwitch == null || blocOnSwitch.Dying)
                                {
                                    _goTo(eSwitchState.eSwitchState_Off);
                                }
                                else
                                {
                                    _blinkHudColor(DoorBehaviour.BlinkTickWarmPuzzle);
                                }
                            }
                            else
                            {
                                _goTo(eSwitchState.eSwitchState_WarmOn);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the third argument of getActorInBlocSlot: false only when the marker's material is
        /// Door. The first branch covers the ghost "any" case, where m_wantedMaterial is null.
        /// </summary>
        protected Actor getActorOnSwitch()
        {
            if ( m_bGhost && m_wantedMaterial == null )
            {
                return m_owner.Level.BlocManager.getActorInBlocSlot(m_lineCheckId, m_colCheckId, true);
            }
            else
            if ( m_wantedMaterial.Material == Actor.eActorMaterial.eActorMaterial_Door )
            { 
                return m_owner.Level.BlocManager.getActorInBlocSlot(m_lineCheckId, m_colCheckId, false);
            }
            else
            {
                return m_owner.Level.BlocManager.getActorInBlocSlot(m_lineCheckId, m_colCheckId, true);
            }
        }

        /// <summary>
        /// Accumulates frame time and returns true once per _maxTime period, resetting the timer
        /// each time. For example, a period of 0.25 s at 60 frames per second returns true about
        /// every 16th frame.
        /// </summary>
        protected bool _blinkHudColor(float _maxTime)
        {
            m_timeElapsed += org.flixel.FlxG.elapsed;

            if (m_timeElapsed > _maxTime)
            {
                m_timeElapsed = 0;

                if (!m_bGhost)
                {
                    // Toggles the HUD colour: a non-zero red channel means red is showing, so it
                    // switches to green, and otherwise back to red.
                    if (m_hud.color.R > 0)
                        m_hud.color = Color.Green;
                    else
                        m_hud.color = Color.Red;
                }

                return true;
            }

            return false;
        }

        protected void _activate(bool _value)
        {
            // The guard sends one message per real change. For example, Off to WarmOn sends
            // SwitchActivated, and WarmOn to On sends nothing more.
            if ( m_bActivated != _value )
            {
                m_bActivated = _value;

                if ( _value )
                {
                    m_owner.Level.SwitchObserver.propagateMessageToDoor(
                        m_owner, m_targetDoorId, Actor.eGenericMessage.eGenericMessage_SwitchActivated);
                }
                else
                {
                    m_owner.Level.SwitchObserver.propagateMessageToDoor(
                        m_owner, m_targetDoorId, Actor.eGenericMessage.eGenericMessage_SwitchDeactivated);
                }
            }
        }

        protected void _goTo(eSwitchState _state)
        {
            // Resetting the timer and blink count here gives each warm state a fresh period and
            // count.
            m_timeElapsed = 0.0f;
            m_numBlinkWarm = 0;

            switch (_state)
            {
                case eSwitchState.eSwitchState_Off:
                    // Only the settled Off and On states set the HUD colour directly; warm states
                    // leave it to the blinking.
                    if ( !m_bGhost )
                    { 
                        m_hud.color = Color.Red;
                    }

                    m_state = eSwitchState.eSwitchState_Off;
                    _activate(false);
                    break;

                case eSwitchState.eSwitchState_On:
                    if ( !m_bGhost )
                    { 
                        m_hud.color = Color.Green;
                    }

                    m_state = eSwitchState.eSwitchState_On;
                    _activate(true);
                    break;

                // Warm states already send the final activation value, so the door reacts when
                // blinking starts, not when it ends.
                case eSwitchState.eSwitchState_WarmOff:
                    m_state = eSwitchState.eSwitchState_WarmOff;
                    _activate(false);
                    break;

                case eSwitchState.eSwitchState_WarmOn:
                    m_state = eSwitchState.eSwitchState_WarmOn;
                    _activate(true);
                    break;

                case eSwitchState.eSwitchState_WarmPuzzleOff:
                    m_state = eSwitchState.eSwitchState_WarmPuzzleOff;
                    _activate(false);
                    break;

                case eSwitchState.eSwitchState_WarmPuzzleOn:
                    m_state = eSwitchState.eSwitchState_WarmPuzzleOn;
                    _activate(true);
                    break;
            }
        }

       public override void checkCollisions()
        {
        }

        public override void onOverlapsCallback(org.flixel.FlxSpriteCollisionEvent _event, int _callbackId)
        {
        }

        /// <summary>
        /// Re-reads parameters and rebuilds the HUD and marker. The checked cell computed in init
        /// is not recomputed.
        /// </summary>
        public override void onParamsChanged()
        {
            _initParameters();
        }

        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch ( _message )
            {
                // Replies to the sender: a jump hit gets BlocStopJump and a drill gets
                // BlocRepulsion. Other messages are ignored.
                case Actor.eGenericMessage.eGenericMessage_PlayerHitByJump:
                {
                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocStopJump, m_owner);
                }
                break;

                case Actor.eGenericMessage.eGenericMessage_Drill:
                {
                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocRepulsion, m_owner);
                }
                break;
            }
        }

        protected void _destroy()
        {
            _unregisterInBlocManager();
        }

        protected void _registerInBlocManager()
        {
            // Registers as unremovable only in Play or Test level mode. The flag lets
            // _unregisterInBlocManager skip owners that were never registered.
            if ( m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Play ||
                 m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Test )
            {
                m_bRegisteredInBlocManager = true;
                m_owner.Level.BlocManager.registerUnremovableBloc(m_owner);
            }
        }

        protected void _unregisterInBlocManager()
        {
            if ( m_bRegisteredInBlocManager )
            {
                m_owner.Level.BlocManager.unregisterUnremovableBloc(m_owner);
            }
        }

        public override void render(SpriteBatch spriteBatch)
        {
            m_hud.render(spriteBatch);
            m_wantedMaterial.render(spriteBatch);
        }

        private const string BlocActorSuffix = "Bloc";

        /// <summary>
        /// Starts at eSwitchState_Off, the enum's zero value.
        /// </summary>
        protected eSwitchState m_state;
        private Actor m_wantedMaterial;
        private bool m_bGhost;
        private FlxSprite m_hud;
        /// <summary>
        /// Grid cell watched for a bloc, set in init from the owner's location plus the direction.
        /// </summary>
        private int m_lineCheckId;
        private int m_colCheckId;
        private int m_dirx;
        private int m_diry;
        /// <summary>
        /// Blink timer, advanced by _blinkHudColor and reset by _goTo.
        /// </summary>
        private float m_timeElapsed = 0.0f;
        private int m_numBlinkWarm = 0;
        /// <summary>
        /// Last activation value sent to the door, so repeated calls with the same value are
        /// dropped.
        /// </summary>
        private bool m_bActivated = false;
        private string m_targetDoorId;
        private float m_alpha = 1.0f;
        private bool m_bRegisteredInBlocManager = false;

        /// <summary>
        /// The warm states are blinking transitions; the puzzle variants are used while the level
        /// is in puzzle mode.
        /// </summary>
        public enum eSwitchState
        { 
            eSwitchState_Off,
            eSwitchState_On,
            eSwitchState_WarmOff,
            eSwitchState_WarmOn,
            eSwitchState_WarmPuzzleOff,
            eSwitchState_WarmPuzzleOn
        }

        private static float WantedMaterialAlpha = 0.8f;
    }
}
