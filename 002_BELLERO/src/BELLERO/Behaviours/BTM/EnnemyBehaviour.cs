/*
 * Drives a slime enemy. Its kind and consistency are read from parameters at init, and then each
 * frame, outside puzzle mode and only in playable mode, it picks a walking state from the block
 * grid and turns that state into horizontal acceleration. Little slimes patrol and turn at walls
 * or when the floor slot ahead is empty. They wait when boxed in between two blocks, send walk,
 * burn or eat messages to nearby blocks, and hurt the player on contact. Big slimes collect
 * overlapped actors through the overlap callback and tell them to be destroyed, hide background
 * actors in the destroyed area and shake the screen. They also play a looping sound that fades
 * with the player's distance. Messages such as TNT blow or crush set the state to Dying, and the
 * next movement pass turns that into Died.
 */
using System.Collections.Generic;
using BELLERO.Managers;
using org.flixel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BELLERO.Managers.BTM;


namespace BELLERO.Behaviours.BTM
{
    /// <summary>
    /// Behaviour bound to an enemy Actor held in m_owner. All state fields belong to one instance;
    /// only KindEnumMatch is shared.
    /// </summary>
    class EnnemyBehaviour : Behaviour
    {
        /// <summary>
        /// m_type starts at the first value, unknown, until _initVars reads the Kind parameter.
        /// While it is unknown, update's type switch does nothing.
        /// </summary>
        public enum eEnnemyType
        {
            eEnnemyType_unkown,
            eEnnemyType_littleSlim,
            eEnnemyType_bigSlim,
        }
        /// <summary>
        /// MoveLeft and MoveRight accelerate the owner. None means airborne and remembers the last
        /// move in m_moveTypeBeforeNone. WaitingBetweenTwoBloc holds still, MoveSleeping stops all
        /// path decisions, and Dying lasts until the next movement pass turns it into Died.
        /// </summary>
        public enum eEnnemyState
        {
            eEnnemyState_None,
            eEnnemyState_MoveLeft,
            eEnnemyState_MoveRight,
            eEnnemyState_WaitingBetweenTwoBloc,
            eEnnemyState_MoveSleeping,
            eEnnemyState_Dying,
            eEnnemyState_Died
        }
        public enum eEnnemyDieStep
        {
            eEnnemyDieStep_None,
            eEnnemyDieStep_Crushing,
            eEnnemyDieStep_Splashing,
        }
        /// <summary>
        /// Order matters: isEating tests the range black to pink, so every chocolate-like value has
        /// to stay inside that contiguous block.
        /// </summary>
        public enum eConsistance
        {
            eConsistance_jelly,
            eConsistance_fire,
            eConsistance_black,
            eConsistance_brown,
            eConsistance_white,
            eConsistance_pink,
        }
        /// <summary>
        /// Callback ids passed to the overlap helpers and switched on in onOverlapsCallback. They
        /// separate the big slime's destroy sweep from one slime bumping into another.
        /// </summary>
        const int CallbackId_BigSendDestroymessage = 0;
        const int CallbackId_CollideEnnemy = 1;
        /// <summary>
        /// Set from the InFire int parameter in _initVars. It selects fire, chocolate or plain
        /// jelly behaviour through isBurning and isEating.
        /// </summary>
        eConsistance m_consitance; public eConsistance getConsistance() { return m_consitance; }
        /// <summary>
        /// Slimes start moving right. _checkFacing may reverse this when parameters change.
        /// </summary>
        eEnnemyState m_state = eEnnemyState.eEnnemyState_MoveRight;
        /// <summary>
        /// Holds the direction the slime had when it went airborne, so it can resume after landing.
        /// It is only ever assigned from MoveLeft or MoveRight.
        /// </summary>
        eEnnemyState m_moveTypeBeforeNone = eEnnemyState.eEnnemyState_MoveRight;
        /// <summary>
        /// Maps the Kind string parameter to a slime type. A Kind string missing from this table
        /// makes the indexer in _initVars throw KeyNotFoundException.
        /// </summary>
        protected static Dictionary<string, eEnnemyType> KindEnumMatch = new Dictionary<string,eEnnemyType> {
        {"slime_little", eEnnemyType.eEnnemyType_littleSlim },
        {"slime_big", eEnnemyType.eEnnemyType_bigSlim },

        };
        eEnnemyType m_type;
        eEnnemyDieStep m_dieStep;

        // constant in case of designers'n programmers do not want to use enigne parametrization
        float WalkSpeed = 110;
        float AccelerationY = 1000;
        float DragDecelFactor = 8;
        /// <summary>
        /// JumpPower is not read from parameters. It is only used as the owner's maximum vertical
        /// speed in _initWalkParams.
        /// </summary>
        int JumpPower = 370;

        /// <summary>
        /// Created in init for big slimes only, with capacity 30. The overlap callback fills it,
        /// and _handlePathBigSlim empties it after each pass.
        /// </summary>
        List<Actor> m_listActorToDestroy;

        /// <summary>
        /// Set once by _putToSleep. While it is true, a slime in None never switches back to a
        /// moving state.
        /// </summary>
        bool m_bSleeping;
        /// <summary>
        /// Looping sound for big slimes. The radii below are stored squared so _updateSoundVolume
        /// can compare squared distances without a square root. The 2000 default is overwritten in
        /// _initVars.
        /// </summary>
        FlxSound m_sndAssociated;
        float m_fMaxRadiusSqrSndAssociated = 2000;
        float m_fMinRadiusSqrSndAssociated;
        /// <summary>
        /// Guards the TNT handler so the explosion effects, the switch to Dying and the achievement
        /// counter run only once.
        /// </summary>
        bool m_bExploded;

        public EnnemyBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material) : base(_id, _owner, _material) { }

        /// <summary>
        /// Enemies start as movable bodies. The freeze messages switch them to fixed and back
        /// later.
        /// </summary>
        protected override void initOwnerFlixelProperties()
        {
            _initFlixelProperties(true);
        }
        /// <summary>
        /// True makes the owner a moving, non-fixed body. False pins it in place with movement off.
        /// This backs the FreezeEnnemy and UnFreezeEnnemy messages.
        /// </summary>
        protected void _initFlixelProperties(bool _allowMove)
        {
            if (_allowMove)
            {
                m_owner.@fixed = false;
                m_owner.moves = true;
            }
            else
            {
                m_owner.@fixed = true;
                m_owner.moves = false;
            }
        }

        /// <summary>
        /// Registration and parameter loading happen only in playable mode. Otherwise m_type stays
        /// unknown and the slime does nothing in update.
        /// </summary>
        public override void init()
        {
            if(m_owner.Level.PlayableMode)
            { 

                m_owner.Level.addEnnemyToCollide(m_owner);

                _initVars();

                // Big slimes get the destroy list and stay always visible. Little slimes reserve
                // the emitter matching their consistency, the same name that
                // _emitParticlesAndSound triggers later.
                if (m_type == eEnnemyType.eEnnemyType_bigSlim)
                {
                    m_listActorToDestroy = new List<Actor>(30);
                    m_owner.AlwaysVisible = true;
                }
                else
                {
                    if (isBurning())
                        m_owner.Level.ParticleManager.reserveEmitterTrigger("SlimeExplodeFire");
                    else if (isEating())
                        m_owner.Level.ParticleManager.reserveEmitterTrigger("SlimeExplodeChocolate");
                    else
                        m_owner.Level.ParticleManager.reserveEmitterTrigger("SlimeExplode");

                }
            }
        }
        /// <summary>
        /// _initWalkParams has to run before the big-slime branch, because the play check below
        /// reads WalkSpeed as loaded from parameters.
        /// </summary>
        protected void _initVars()
        {
            m_type = KindEnumMatch[getStringParameter("Kind")];
            // InFire values 1 to 5 map to fire, black, brown, white and pink. Zero or any other
            // value gives jelly.
            int currentSlimColor = getIntParameter("InFire");
            switch (currentSlimColor)
            {
                case 1:
                    m_consitance = eConsistance.eConsistance_fire;
                    break;
                case 2:
                    m_consitance = eConsistance.eConsistance_black;
                    break;
                case 3:
                    m_consitance = eConsistance.eConsistance_brown;
                    break;
                case 4:
                    m_consitance = eConsistance.eConsistance_white;
                    break;
                case 5:
                    m_consitance = eConsistance.eConsistance_pink;
                    break;
                default:
                    m_consitance = eConsistance.eConsistance_jelly;
                    break;
            }

            _initWalkParams();

            if (m_type == eEnnemyType.eEnnemyType_bigSlim)
            {
                m_sndAssociated = new FlxSound();
                m_sndAssociated.loadEmbedded(getStringParameter("SndAssociated"), true, true, false);

                // Radii are given as fractions of the screen width and then squared. For example,
                // 0.5 with a width of 800 gives 400, stored as 160000.
                m_fMinRadiusSqrSndAssociated = getFloatParameter("MinRadiusSndAssociated") * FlxG.width;
                m_fMinRadiusSqrSndAssociated *= m_fMinRadiusSqrSndAssociated;

                m_fMaxRadiusSqrSndAssociated = getFloatParameter("MaxRadiusSndAssociated") * FlxG.width;
                m_fMaxRadiusSqrSndAssociated *= m_fMaxRadiusSqrSndAssociated;

                // The volume is set from the player's current distance before playback starts. A
                // WalkSpeed of 0 or less leaves the sound unplayed.
                _updateSoundVolume(-1);
                if (WalkSpeed > 0)
                    m_sndAssociated.play();

            }

        }
        /// <summary>
        /// Copies walk parameters onto the owner. Horizontal speed is capped at WalkSpeed and drag
        /// becomes WalkSpeed times DragDecelFactor, for example 110 * 8 = 880.
        /// _handleMovementLittleSlim later uses that drag value as its push.
        /// </summary>
        protected void _initWalkParams()
        {
            AccelerationY = getFloatParameter("AccelY");
            WalkSpeed = getFloatParameter("WalkSpeed");
            DragDecelFactor = getFloatParameter("DragDecelFactor");

            m_owner.acceleration.Y = AccelerationY;
            m_owner.maxVelocity.X = WalkSpeed;
            m_owner.drag.X = m_owner.maxVelocity.X * DragDecelFactor;


            m_owner.maxVelocity.Y = JumpPower;
        }

        /// <summary>
        /// Stops and releases the big slime's sound, then undoes init's enemy-collision
        /// registration when in playable mode.
        /// </summary>
        public override  void deinit()
        {
            if (m_sndAssociated != null)
            {
                m_sndAssociated.stop();
                m_sndAssociated = null;
            }
            if (m_owner.Level.PlayableMode)
            { 
                m_owner.Level.removeEnnemyToCollide(m_owner);
            }
        }

        protected bool isBurning()
        {
            return m_consitance == eConsistance.eConsistance_fire;
        }
        /// <summary>
        /// Relies on enum order: black, brown, white and pink are contiguous values.
        /// </summary>
        protected bool isEating()
        {
            return m_consitance >= eConsistance.eConsistance_black && m_consitance <= eConsistance.eConsistance_pink;
        }

        /// <summary>
        /// In each type branch the path step decides the state first, and then the movement step
        /// applies it, so a state change takes effect in the same frame.
        /// </summary>
        public override void update()
        {
            if (!m_owner.Level.PuzzleMode && m_owner.Level.PlayableMode)
            {
                switch (m_type)
                {
                    case eEnnemyType.eEnnemyType_littleSlim:
                        _handlePathLittleSlim();
                        _handleMovementLittleSlim();
                        // Living little slimes that overlap the player send a drop-contact message
                        // if burning, and an enemy-hit message otherwise.
                        if (m_state != eEnnemyState.eEnnemyState_Dying && m_state != eEnnemyState.eEnnemyState_Died)
                        {
                            if (m_owner.overlaps(m_owner.Level.MainPlayer))
                            {
                                if (isBurning())
                                {
                                    m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_SlimeDropContact, m_owner);
                                }
                                else
                                {
                                    m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_EnnemyHitPlayer, m_owner);
                                }
                            }
                        }


                        break;
                    case eEnnemyType.eEnnemyType_bigSlim:
                        _updateSoundVolume(-1);
                        _handlePathBigSlim();
                        _handleMovementLittleSlim();

                        break;

                }
            }

            // Runs outside the mode guard above. Owner base updates are turned on when the player
            // enters Move mode and off when it enters Bloc mode, which also mutes the big slime.
            if (m_owner.Level.MainPlayerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Move))
            {
                m_owner.CanUpdateOwnerBase = true;
            }
            else if (m_owner.Level.MainPlayerBehaviour.isModeNew(PlayerBehaviour.ePlayerMode.ePlayerMode_Bloc))
            {
                m_owner.CanUpdateOwnerBase = false;
                if (m_type == eEnnemyType.eEnnemyType_bigSlim)
                    _updateSoundVolume(0);
            }
        }

        /// <summary>
        /// Pass a negative value to compute volume from distance, or a value from 0 to 1 to force
        /// it. Inside the inner radius volume is 1, and beyond the outer radius it is 0. In between
        /// it falls linearly with squared distance: with min 10000 and max 40000, a squared
        /// distance of 25000 gives 1 - 15000/30000 = 0.5.
        /// </summary>
        protected void _updateSoundVolume(float _forceVolumeOrNeg)
        {
            if (m_sndAssociated != null)
            {
                float volume = 1;
                if (_forceVolumeOrNeg < 0)
                {

                    float distX = m_owner.getCenterX() - m_owner.Level.MainPlayer.getCenterX();
                    float distY = m_owner.getCenterY() - m_owner.Level.MainPlayer.getCenterY();

                    float distSqr = distX * distX + distY * distY;
                    if (distSqr > m_fMaxRadiusSqrSndAssociated)
                    {
                        volume = 0;
                    }
                    else if (distSqr < m_fMinRadiusSqrSndAssociated)
                    {
                        volume = 1;
                    }
                    else
                    {
                        distSqr -= m_fMinRadiusSqrSndAssociated;
                        distSqr /= m_fMaxRadiusSqrSndAssociated - m_fMinRadiusSqrSndAssociated;
                        volume = 1 - distSqr;
                    }
                }
                else
                {
                    volume = _forceVolumeOrNeg;
                }


                m_sndAssociated.volume = volume;

            }
        }

        public override void checkCollisions()
        {
        }


        public override void onOverlapsCallback(org.flixel.FlxSpriteCollisionEvent _event, int _callbackId)
        {
            switch (_callbackId)
            {
                case CallbackId_BigSendDestroymessage:
                    // Only actors that are not already dying and whose center is above the slime's
                    // bottom are queued and flagged. _handlePathBigSlim processes the queue right
                    // after the overlap call that triggers this callback.
                    Actor otherActor = _event.Object1 as Actor;
                    if (otherActor != null && !otherActor.Dying)
                    {
                        if (otherActor.getCenterY() < m_owner.getBottom())
                        {
                            m_listActorToDestroy.Add(otherActor);
                            otherActor.addFlag(Actor.eSpecialFlag.eSpecialFlag_GroundToBeRemoved);
                        }
                    }
                    break;
                case CallbackId_CollideEnnemy:
                    // it's not possible to overlap when both are dying
                    if (m_state != eEnnemyState.eEnnemyState_Dying)
                    {
                        // Bumping another enemy sends this slime away from it. An enemy to its
                        // left pushes it right; any other position pushes it left.
                        if (_event.Object1.x < m_owner.x)
                        {
                            m_state = eEnnemyState.eEnnemyState_MoveRight;
                        }
                        else
                        {
                            m_state = eEnnemyState.eEnnemyState_MoveLeft;
                        }
                        if (m_state == eEnnemyState.eEnnemyState_None)
                        {
                            m_state = m_moveTypeBeforeNone;
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// Chooses the little slime's state from the block grid. Airborne slimes sit in None until
        /// they land and are awake. Boxed-in slimes wait for a free side. Walking slimes check the
        /// slot ahead, turn or wait at walls, and message the blocks under their body.
        /// </summary>
        protected void _handlePathLittleSlim()
        {
            if (m_state == eEnnemyState.eEnnemyState_Dying || m_state == eEnnemyState.eEnnemyState_Died
                || m_state == eEnnemyState.eEnnemyState_MoveSleeping)
                return;

            if (m_state == eEnnemyState.eEnnemyState_None)
            {
                if (!m_bSleeping && m_owner.velocity.Y == 0)
                {
                    m_state = m_moveTypeBeforeNone;
                    if (m_state == eEnnemyState.eEnnemyState_None)
                    {
                        m_state = eEnnemyState.eEnnemyState_MoveLeft;
                    }

                }
            }
            else if (m_state == eEnnemyState.eEnnemyState_WaitingBetweenTwoBloc)
            {
                int gridCol, gridLine;
                m_owner.Level.BlocManager.getActorGridLocation(m_owner, out gridCol, out gridLine);

                // getActorGridLocation returns the column first, so gridCol - 1 and gridCol + 1 are the
                // left and right neighbours. The slime leaves toward whichever side is free,
                // preferring left.
                if (!m_owner.Level.BlocManager.isBlocSlotOccupied(gridLine, gridCol - 1))
                {
                    m_state = eEnnemyState.eEnnemyState_MoveLeft;
                }
                else if (!m_owner.Level.BlocManager.isBlocSlotOccupied(gridLine, gridCol + 1))
                {
                    m_state = eEnnemyState.eEnnemyState_MoveRight;
                }
                // Still blocked on both sides. Fire and chocolate slimes keep messaging both
                // neighbour blocks every frame until one side frees up, while jelly slimes just
                // wait.
                if (m_state == eEnnemyState.eEnnemyState_WaitingBetweenTwoBloc)
                {
                    if (isBurning())
                    {
                        m_owner.Level.BlocManager.sendMessageToBlocId(gridLine, gridCol - 1, Actor.eGenericMessage.eGenericMessage_BurningBlocContact, m_owner);
                        m_owner.Level.BlocManager.sendMessageToBlocId(gridLine, gridCol + 1, Actor.eGenericMessage.eGenericMessage_BurningBlocContact, m_owner);
                    }
                    else if (isEating())
                    {
                        m_owner.Level.BlocManager.sendMessageToBlocId(gridLine, gridCol - 1, Actor.eGenericMessage.eGenericMessage_EatingBlocContact, m_owner);
                        m_owner.Level.BlocManager.sendMessageToBlocId(gridLine, gridCol + 1, Actor.eGenericMessage.eGenericMessage_EatingBlocContact, m_owner);
                    }

                }
            }
            else
            {


                // Any vertical speed means the slime is falling or being lifted. It saves its
                // direction and drops to None, so no grid checks run mid-air.
                if (m_owner.velocity.Y != 0)
                {
                    m_moveTypeBeforeNone = m_state;
                    m_state = eEnnemyState.eEnnemyState_None;
                    return;
                }

                int secondLine, gridLine, firstCol, secondCol;
                float firstx, secondx, centerY;

                // Probe points sit one pixel inside the leading and trailing edges at mid-height.
                // Which edge leads depends on the walking direction.
                centerY = m_owner.y + m_owner.height * 0.5f;
                if (m_state == eEnnemyState.eEnnemyState_MoveLeft)
                {
                    firstx = m_owner.x + 1;
                    secondx = m_owner.x + m_owner.width - 1;
                }
                else
                {
                    firstx = m_owner.x + m_owner.width - 1;
                    secondx = m_owner.x + 1;
                }
                m_owner.Level.BlocManager.getPointGridLocationNoCheck(firstx, centerY, out firstCol, out gridLine);
                // firstCol and secondCol are the columns of the leading and trailing edges. Only
                // the leading edge's line, gridLine, is read below.
                m_owner.Level.BlocManager.getPointGridLocationNoCheck(secondx, centerY, out secondCol, out secondLine);

                bool bLeft = (m_state == eEnnemyState.eEnnemyState_MoveLeft);

                // If slot (gridLine - 1, firstCol) is occupied, the slime keeps its direction and
                // checks for a wall. If that slot is empty, it reverses at once.
                if (m_state == eEnnemyState.eEnnemyState_None || m_owner.Level.BlocManager.isBlocSlotOccupied(gridLine - 1, firstCol))
                {
                    // The side slot is only tested once the owner has stopped horizontally, that
                    // is, after it has pressed against something.
                    if (m_owner.velocity.X == 0)
                    {
                        // A blocking slot next to the leading column is burned or eaten by
                        // matching slimes. The slime then waits if the slot on the opposite side
                        // is also occupied; otherwise it turns around.
                        if (m_owner.Level.BlocManager.isBlocSlotOccupied(gridLine, bLeft ? firstCol - 1 : firstCol + 1))
                        {
                            if (isBurning())
                            {
                                m_owner.Level.BlocManager.sendMessageToBlocId(gridLine, bLeft ? firstCol - 1 : firstCol + 1, Actor.eGenericMessage.eGenericMessage_BurningBlocContact, m_owner);
                            }
                            else if (isEating())
                            {
                                m_owner.Level.BlocManager.sendMessageToBlocId(gridLine, bLeft ? firstCol - 1 : firstCol + 1, Actor.eGenericMessage.eGenericMessage_EatingBlocContact, m_owner);
                            }

                            // Skipped if the slime became Dying in the meantime, so a death is
                            // never overwritten by a move or wait state.
                            if (m_state != eEnnemyState.eEnnemyState_Dying)
                            {
                                if (m_owner.Level.BlocManager.isBlocSlotOccupied(gridLine, bLeft ? firstCol + 1 : firstCol - 1))
                                {
                                    m_state = eEnnemyState.eEnnemyState_WaitingBetweenTwoBloc;
                                }
                                else
                                {
                                    _handleReverse();
                                }
                            }

                        }
                    }

                    // Enemy-to-enemy bumps are tested only on this branch. The CollideEnnemy
                    // callback may then change the direction.
                    m_owner.Level.overlapActorWithEnnemies(m_owner, this, CallbackId_CollideEnnemy);

                }
                else
                {
                    _handleReverse();
                }

                {
                    int colMin, colMax;

                    // The two edges can fall in different columns, and the loop needs them in
                    // increasing order to cover every cell under the body.
                    if (firstCol > secondCol)
                    {
                        colMin = secondCol;
                        colMax = firstCol;
                    }
                    else
                    {
                        colMin = firstCol;
                        colMax = secondCol;
                    }


                    // Each column under the body gets the same message on line gridLine - 1: walk
                    // contact for jelly, or burn or eat contact for fire and chocolate slimes.
                    // This runs even on a frame where the slime has just reversed.
                    Actor.eGenericMessage message = Actor.eGenericMessage.eGenericMessage_EnnemyWalkContact;
                    if (isBurning())
                    {
                        message = Actor.eGenericMessage.eGenericMessage_BurningBlocContact;
                    }
                    else if (isEating())
                    {
                        message = Actor.eGenericMessage.eGenericMessage_EatingBlocContact;
                    }

                    for (int localCol = colMin; localCol <= colMax; localCol++)
                    {
                        m_owner.Level.BlocManager.sendMessageToBlocId(gridLine - 1, localCol, message, m_owner);
                    }
                }
            }
        }

        /// <summary>
        /// Flips MoveLeft to MoveRight. Any other state, including WaitingBetweenTwoBloc, becomes
        /// MoveLeft.
        /// </summary>
        protected void _handleReverse()
        {
            m_state = m_state == eEnnemyState.eEnnemyState_MoveLeft ? eEnnemyState.eEnnemyState_MoveRight : eEnnemyState.eEnnemyState_MoveLeft;
        }


        /// <summary>
        /// Big slime step. The 1.05-scaled overlap fills m_listActorToDestroy through the callback,
        /// and every queued actor is sent BigSlimeDestroy. The spread of the queued unbreakable
        /// auto-anim actors bounds which background actors are hidden afterwards.
        /// </summary>
        protected void _handlePathBigSlim()
        {
            Actor actor = null;
            // using a little scale to really kill stuff.
            m_owner.Level.BlocManager.overlapFastWithScale(m_owner, this, 1.05f, CallbackId_BigSendDestroymessage);
            if (m_listActorToDestroy.Count > 0)
            {
                bool bReady = false;
                float minx, maxx, maxY;
                // Bounds start from the first queued actor even when it is not unbreakable. bReady
                // becomes true only once at least one unbreakable actor has been seen.
                minx = m_listActorToDestroy[0].x;
                maxx = minx + m_listActorToDestroy[0].width;
                maxY = m_listActorToDestroy[0].y;

                float tempx, tempx2, tempy;
                for (int i = 0; i < m_listActorToDestroy.Count; i++)
                {
                    actor = m_listActorToDestroy[i];
                    actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BigSlimeDestroy, m_owner);

                    // calcul boundaries
                    if (actor.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
                    {
                        tempx = actor.x;
                        tempx2 = tempx + actor.width;
                        tempy = actor.y;

                        if (tempx < minx) minx = tempx;
                        if (tempx2 > maxx) maxx = tempx2;
                        if (tempy > maxY) maxY = tempy;
                        bReady = true;
                    }
                }

                // desactivate the broken steel layer during boundaries
                if (bReady)
                {

                    actor = null;
                    // Hides visible AnimNoiser actors on background layer 1 whose x lies in [minx,
                    // maxx) and whose y is below maxY.
                    List<FlxObject> list = m_owner.Level.LayerBackGround[1].members;
                    for (int i = 0; i < list.Count; i++)
                    {
                        actor = list[i] as Actor;
                        if (actor != null && actor.visible && actor.Material == Actor.eActorMaterial.eActorMaterial_AnimNoiser
                            && actor.x >= minx && actor.x < maxx && actor.y < maxY)
                        {
                            actor.visible = false;
                        }

                    }
                }

                // The screen shakes on every frame where something was queued, except while a
                // level result screen is shown.
                if (m_owner.Level.MainPlayerBehaviour.PlayMode != PlayerBehaviour.ePlayerMode.ePlayerMode_ShowLevelResultPAR
                    && m_owner.Level.MainPlayerBehaviour.PlayMode != PlayerBehaviour.ePlayerMode.ePlayerMode_ShowLevelResultBTM)
                {
                    FlxG.quake.start(0.01f, 0.25f);
                }
                // Cleared so the next frame's overlap builds the queue from scratch.
                m_listActorToDestroy.Clear();
            }

            // Touching a big slime sends the player the same TntBlow message an explosion would.
            if (m_owner.Level.MainPlayer.overlaps(m_owner))
            {
                m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_TntBlow, m_owner);
            }



        }

        /// <summary>
        /// Turns the state into horizontal acceleration of plus or minus drag.X. Acceleration is
        /// zeroed first, so waiting, sleeping and None leave the body to slow down under drag. When
        /// AllowEnnemiesMove is false the method stops there, and a Dying slime does not become
        /// Died until movement is allowed again.
        /// </summary>
        protected void _handleMovementLittleSlim()
        {
            m_owner.acceleration.X = 0;
            if (!m_owner.Level.AllowEnnemiesMove)
            {
                return;
            }
            switch (m_state)
            {

                case eEnnemyState.eEnnemyState_MoveLeft:
                    m_owner.facing = Flx2DFacing.Left;
                    m_owner.acceleration.X -= m_owner.drag.X;

                    break;
                case eEnnemyState.eEnnemyState_MoveRight:
                    m_owner.facing = Flx2DFacing.Right;

                    m_owner.acceleration.X += m_owner.drag.X;

                    break;
                case eEnnemyState.eEnnemyState_None:
                    // Resets drag to WalkSpeed times DragDecelFactor, the same value
                    // _initWalkParams computes.
                    m_owner.drag.X = this.WalkSpeed * this.DragDecelFactor;
                    break;
                case eEnnemyState.eEnnemyState_MoveSleeping:
                    m_owner.drag.X = this.WalkSpeed * this.DragDecelFactor;
                    break;
                case eEnnemyState.eEnnemyState_Dying:
                    // The slime leaves physics and becomes Died. _handlePathLittleSlim and
                    // update's contact check both ignore Died.
                    m_owner.Level.removeActorsToPhysic(m_owner);
                    m_state = eEnnemyState.eEnnemyState_Died;
                    break;
                case eEnnemyState.eEnnemyState_WaitingBetweenTwoBloc:
                    break;
            }
        }

        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_TntBlow:

                    // Only little slimes explode from TNT. Big slimes ignore this message.
                    if (m_type == eEnnemyType.eEnnemyType_littleSlim)
                    {
                        if (!m_bExploded)
                        {
                            m_bExploded = true;
                            _emitParticlesAndSound();
                            m_state = eEnnemyState.eEnnemyState_Dying;
                            m_owner.Dying = true;
                            AchievementManager.Instance().incrementRaster("RAS_SLIME_DIED", 1);
                        }
                    }

                    break;
                case Actor.eGenericMessage.eGenericMessage_BlocCrush:
                    this._handleCrush(_sender);
                    break;
                case Actor.eGenericMessage.eGenericMessage_FreezeEnnemy:
                    this._initFlixelProperties(false);
                    break;
                case Actor.eGenericMessage.eGenericMessage_UnFreezeEnnemy:
                    this._initFlixelProperties(true);
                    break;

                case Actor.eGenericMessage.eGenericMessage_PutToSleep:
                    this._putToSleep();
                    break;
                // Kaboom only removes the owner from physics and leaves the state unchanged.
                case Actor.eGenericMessage.eGenericMessage_Kaboom:
                   m_owner.Level.removeActorsToPhysic(m_owner);
                    break;
            }
        }

        /// <summary>
        /// A burning slime crushed by ice sends a burning contact back to the ice and survives.
        /// Otherwise it explodes and becomes Dying. The squash achievement unlocks only when the
        /// sender's bottom is above the slime's center, since y grows downward in flixel.
        /// </summary>
        protected void _handleCrush(Actor _sender)
        {
            if (m_state != eEnnemyState.eEnnemyState_Dying)
            {
                if (isBurning() && _sender != null && _sender.Material == Actor.eActorMaterial.eActorMaterial_Ice)
                {
                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BurningBlocContact, m_owner);
                }
                else
                {
                    _emitParticlesAndSound();

		            if (_sender != null && _sender.getBottom()  < m_owner.getCenterY())
                    {
                        AchievementManager.Instance().unlockAchievement("ACH_SQUASH_SLIME"); 
                    }
                    m_state = eEnnemyState.eEnnemyState_Dying;
                    m_owner.Dying = true;
                }
            }
        }

        /// <summary>
        /// Emitter names match the ones reserved in init. corres starts as Ennemy, but isEating
        /// guarantees one of the four chocolate cases replaces it, and its particle color is passed
        /// to the emitter.
        /// </summary>
        protected void _emitParticlesAndSound()
        {
            if (isBurning())
            {
                m_owner.Level.ParticleManager.emitterTrigger("SlimeExplodeFire", m_owner.getCenterX(), m_owner.getCenterY()); ;
            }
            else if (isEating())
            {
                Actor.eActorMaterial corres = Actor.eActorMaterial.eActorMaterial_Ennemy;
                switch (m_consitance)
                {
                    case eConsistance.eConsistance_black:
                        corres = Actor.eActorMaterial.eActorMaterial_BlackChocolate;
                        break;
                    case eConsistance.eConsistance_brown:
                        corres = Actor.eActorMaterial.eActorMaterial_BrownChocolate;
                        break;
                    case eConsistance.eConsistance_pink:
                        corres = Actor.eActorMaterial.eActorMaterial_PinkChocolate;
                        break;
                    case eConsistance.eConsistance_white:
                        corres = Actor.eActorMaterial.eActorMaterial_WhiteChocolate;
                        break;

                }
                m_owner.Level.ParticleManager.emitterTrigger("SlimeExplodeChocolate", m_owner.getCenterX(), m_owner.getCenterY(), Actor.MaterialEnumParticleColorDictionnary[corres]);

            }
            else
            {
                m_owner.Level.ParticleManager.emitterTrigger("SlimeExplode", m_owner.getCenterX(), m_owner.getCenterY());
            }
            m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_LittleSlimeCrush, m_owner);
        }

        /// <summary>
        /// Sleeping is one-way: nothing in this class clears m_bSleeping. MoveSleeping also makes
        /// _handlePathLittleSlim return early.
        /// </summary>
        protected void _putToSleep()
        {
            if (!m_bSleeping)
            {
                m_state = eEnnemyState.eEnnemyState_MoveSleeping;
                m_bSleeping = true;
            }
        }

        /// <summary>
        /// Re-applies the walk parameters to the owner and re-checks the starting direction.
        /// </summary>
        public override void onParamsChanged()
        {
            _initWalkParams();

            _checkFacing();
        }

        /// <summary>
        /// StarMoveToLeft 1 forces left and 0 forces right. The state is reversed only when it
        /// points the wrong way, so repeated calls change nothing. Other values and non-moving
        /// states are left alone.
        /// </summary>
        protected void _checkFacing()
        {
            if (m_type == eEnnemyType.eEnnemyType_littleSlim)
            {
                int startingFaceDirection = this.getIntParameter("StarMoveToLeft");

                // condition regler l'orientiation imposé dans level et la position du slime de ce levelCreator
                if ((startingFaceDirection == 1 && m_state == eEnnemyState.eEnnemyState_MoveRight)
                    || (startingFaceDirection == 0 && m_state == eEnnemyState.eEnnemyState_MoveLeft))
                {
                    this._handleReverse();
                }
            }
        }
    }
}
