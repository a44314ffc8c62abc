/*
 * Drives a falling drop through a small state machine. A SlimeDropBorn message from a spawning
 * actor places the drop under that actor and starts its fall. Each update moves it down until it
 * meets a bloc below, or the main player or an overlap callback reports contact; it then splashes,
 * waits for its animation to finish and dies. Dying notifies the spawning actor and hides the
 * drop, which stays Dead until the next birth message reuses it. m_collapseActor is shared by the
 * collision checks and the splash step, so only the first contact of a life counts.
 */
using org.flixel;
using BELLERO.Managers.BTM;
using BELLERO.Util;

namespace BELLERO.Behaviours.BTM
{
    class SlimeDropBehaviour : Behaviour
    {
        /// <summary>
        /// Overlap callbacks registered with this id are handled as touches in onOverlapsCallback.
        /// </summary>
        const int CallbackId_EnnemiesOverlap = 0;

        /// <summary>
        /// A drop's life in order; Borning gets no handling in _goToState or update.
        /// </summary>
        public enum eSlimeDropState
        {
            eSlimeDropState_Borning,
            eSlimeDropState_Falling,
            eSlimeDropState_Splashing,
            eSlimeDropState_Destroying,
            eSlimeDropState_Dead
        }

        /// <summary>
        /// Fall rate per second of FlxG.elapsed; init replaces this default with the SlimeDropSpeed
        /// parameter.
        /// </summary>
        private float SlimeDropSpeed = 1f;

        /// <summary>
        /// Actor from the last birth message; it receives the death message and lends its colour on
        /// pause changes.
        /// </summary>
        private Actor m_spawnOwner;
        /// <summary>
        /// First actor touched in this life; null while falling freely and cleared on each birth.
        /// </summary>
        protected Actor m_collapseActor;
        protected SlimeDropBehaviour.eSlimeDropState m_slimeState = SlimeDropBehaviour.eSlimeDropState.eSlimeDropState_Falling;
        /// <summary>
        /// Lets the freeze and restore below run once per mode change instead of every frame.
        /// </summary>
        private bool m_bPaused = false;

        public SlimeDropBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {
        }
        /// <summary>
        /// The owner is marked fixed for flixel collisions; the fall itself is applied by writing y
        /// directly in update.
        /// </summary>
        protected override void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = true;
        }


        #region Behaviour Interface
        public override void init()
        {
            _goToState(SlimeDropBehaviour.eSlimeDropState.eSlimeDropState_Falling);
            SlimeDropSpeed = getFloatParameter("SlimeDropSpeed");
        }
        public override void deinit()
        {
        }
        public override void update()
        {
            // Playable without puzzle mode runs the drop; puzzle mode freezes it; a level that is
            // not playable leaves it untouched.
            if (m_owner.Level.PlayableMode && !m_owner.Level.PuzzleMode)
            {
                if(m_bPaused)
                {
                    m_bPaused = false;
                    m_owner.CurAnim.restaureOriginalDelay();
                    if (m_spawnOwner != null)
                    {
                        m_owner.color = m_spawnOwner.color;
                    }
                } 

                switch (m_slimeState)
                {
                    case eSlimeDropState.eSlimeDropState_Falling:
                        {
                            // Overwritten every falling frame, so a null result keeps the drop
                            // free to fall.
                            m_collapseActor = m_owner.Level.BlocManager.isCollidingWithBlocBelow(m_owner, 2);
                            if (m_collapseActor != null)
                            {
                                _goToState(eSlimeDropState.eSlimeDropState_Splashing);
                            }
                            else 
                            { 
                                _checkPlayerEnnemiesCollisions();
                                // With elapsed 0.016 and speed 100, the drop moves down 1.6 per
                                // frame.
                                m_owner.y += FlxG.elapsed * SlimeDropSpeed;
                            }
                        }
                        break;
                    case eSlimeDropState.eSlimeDropState_Splashing:
                        // Splashing lasts a single update; the splash animation then plays out
                        // during Destroying.
                        _goToState(eSlimeDropState.eSlimeDropState_Destroying);
                        break;
                    case eSlimeDropState.eSlimeDropState_Destroying:
                        // Waits for the splash animation to finish before dying.
                        if (m_owner.finished)
                        {
                            _goToState(eSlimeDropState.eSlimeDropState_Dead);
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (m_owner.Level.PlayableMode)
            {
                if(!m_bPaused)
                {
                    m_bPaused = true;
                    m_owner.CurAnim.changeDelay(0f);
                    if (m_spawnOwner != null)
                    {
                        m_owner.color = m_spawnOwner.color;
                    }
                } 
            }
        }

        protected void _goToState(eSlimeDropState _state)
        {
            switch (_state)
            {
                case eSlimeDropState.eSlimeDropState_Falling:
                    {
                        m_owner.play("loop");
                    }
                    break;
                case eSlimeDropState.eSlimeDropState_Splashing:
                    {
                        if (m_collapseActor != null)
                        {
                            // Snaps the drop onto the top of what it hit: collapse y 200 and drop
                            // height 8 give y 192.
                            m_owner.y = m_collapseActor.y - m_owner.height;
                            m_collapseActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_SlimeDropContact, m_owner);    
                        }

                        m_owner.play("splash");
                    }
                    break;
                case eSlimeDropState.eSlimeDropState_Dead:
                    {
                        // Death goes through this behaviour's own message handler, so the sound,
                        // the spawner notification and the hiding stay in one place.
                        handleGenericMessage(Actor.eGenericMessage.eGenericMessage_SlimeDropDie, m_owner);
                    }
                    break;
                default:
                    break;
            }
            m_slimeState = _state;
        }

        
        public override void checkCollisions()
        {
        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {
            switch (_callbackId)
            {
                case CallbackId_EnnemiesOverlap:
                    // If Object1 is not an Actor, the cast yields null; the drop still splashes
                    // but sends no contact message.
                    _sendTouchEventToActor(_event.Object1 as Actor);
                    break;
                default:
                    break;
            }
        }

        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_SlimeDropBorn:
                    {
                        // Centres the drop under the sender: sender x 10, width 32 and drop width
                        // 8 give x 22.
                        m_owner.x = _sender.x + (_sender.width * 0.5f) - (m_owner.width * 0.5f);
                        m_owner.y = _sender.y + _sender.height;
                        m_owner.visible = true;
                        m_spawnOwner = _sender;

                        //reinit
                        m_collapseActor = null;
                        m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FireDropBorn, m_owner);
                        _goToState(eSlimeDropState.eSlimeDropState_Falling);
                    }
                    break;
                case Actor.eGenericMessage.eGenericMessage_SlimeDropDie:
                    {
                        m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FireDropSplash, m_owner);
                        m_spawnOwner.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_SlimeDropDie, m_owner);

                        m_owner.visible = false;
                    }
                    break;
                default:
                    break;
            }
        }
        public override void onParamsChanged()
        {
            // Rereads the speed and also restarts the fall, playing "loop" again.
            init();
        }
        #endregion

        #region Utils
        
        protected void _checkPlayerEnnemiesCollisions()
        {
            if (Utility.IsActorsPhysicsOverlappingFast(m_owner.Level.MainPlayer, m_owner))
            {
                _sendTouchEventToActor(m_owner.Level.MainPlayer);
            }
        }
        protected void _sendTouchEventToActor(Actor _actor)
        {
            // Only the first touch of a life is kept; later touches before the next birth are
            // ignored.
            if (m_collapseActor == null) 
            {
                m_collapseActor = _actor;
                _goToState(eSlimeDropState.eSlimeDropState_Splashing);
            }
        }
        #endregion

    }
}
