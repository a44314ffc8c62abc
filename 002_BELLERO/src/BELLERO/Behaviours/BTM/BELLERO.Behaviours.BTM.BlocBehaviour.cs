/*
 * Drives one grid bloc of a BTM level: it falls, slides, explodes, gets drilled, burns, melts or
 * is eaten, then leaves the level. State lives in flags and timers on the behaviour. update()
 * advances that state every frame outside puzzle mode, and handleGenericMessage() changes it in
 * response to the player, enemies and neighbouring blocs. The BlocManager grid tracks the bloc's
 * occupied cell, so every move across a cell border unregisters and re-registers it there.
 * Puzzle-mode listeners snap moving blocs to the grid and freeze their animations. Spreading is
 * done by sending messages to the grid neighbours.
 */
namespace BELLERO.Behaviours.BTM
{
    /// <summary>
    /// Define the basic and essential BTM behaviour of a schmolitch. Nearly all BTM standard bloc use this behaviour.
    /// </summary>
    internal class BlocBehaviour : Behaviour
    {
        //
        // PUBLIC AND PROTECTED ATTRIBUTES
        //

        /// <summary>
        /// Return true on sliding mode
        /// </summary>
        public bool Sliding
        {
            // Set only through _setSliding, which refuses the change unless the bloc can slide.
            get { return m_bSliding; }
        }

        /// <summary>
        /// Return true on falling mode
        /// </summary>
        public bool Falling
        {
            // Set only through _setFalling, which refuses the change unless the bloc can fall.
            get { return m_bFalling; }
        }

        /// <summary>
        /// Overlap callback id : falling schmolitch versus other schmolitch.
        /// </summary>
        private const int CallbackId_PieceBlocOverlapsExistingPhysics = 0;

        /// <summary>
        /// Overlap callback id : falling schmolitch versus player layer.
        /// </summary>
        private const int CallbackId_PieceBlocOverlapsExistingCharacter = 1;

        /// <summary>
        /// Overlap callback id : sliding schmolitch versus ennemies.
        /// </summary>
        private const int CallbackId_PieceBlocOverlapsExistingEnnemy = 2;

        /// <summary>
        /// True if schmolitch is allowed to slide.
        /// </summary>
        protected bool m_bCanSlide;

        /// <summary>
        /// True if schmolitch is sliding.
        /// </summary>
        protected bool m_bSliding;

        /// <summary>
        /// True if schmolitch is allowed to fall.
        /// </summary>
        protected bool m_bCanFall;

        /// <summary>
        /// True if schmolitch is falling.
        /// </summary>
        protected bool m_bFalling;

        /// <summary>
        /// Elapsed shaking time in seconds.
        /// </summary>
        protected float m_timeShaking;

        /// <summary>
        /// True if schmolitch is allowed to explode.
        /// </summary>
        protected bool m_bCanExplode;

        /// <summary>
        /// Speed at which a schmolitch falling down.
        /// </summary>
        protected float SpeedFall = 250 * 2;

        /// <summary>
        /// May be : 
        /// _fSlidingSide = -1.0f if player is on the right.
        /// _fSlidingSide =  1.0f if player is on the left.
        /// </summary>
        protected float m_slidingSide = 1.0f;

        /// <summary>
        /// Indicate that schmolitch is aligned on grid.
        /// False value indicate that the schmolitch is at the position of an other schmolitch.
        /// </summary>
        protected bool m_bAlignedGridOverlap = true;

        /// <summary>
        /// true if schmolitch is exploding.
        /// </summary>
        protected bool m_bExploding;

        /// <summary>
        /// true is Schmolitch is destroyed/killed.
        /// </summary>
        protected bool m_bDestroyed;

        /// <summary>
        /// Decreasing countdown before explosion.
        /// 1.0f = NumSecondBeforeTntExplode
        /// 0.0f = Boum !!
        /// </summary>
        protected float m_timeExplodeCountDown = 1.0f;

        /// <summary>
        /// Count drillable a schmolitch. When this counter is up, the schmolitch enter in mode dying.
        /// </summary>
        protected float m_elapsedDrillTime;

        /// <summary>
        /// Max time when a schmolitch is still here and when Grabing mode is off.
        /// Note : multiple drill schmolitch can be removed by each drill (if GrabingMode is off)
        /// </summary>
        protected float m_drillTime = 0.5f;

        /// <summary>
        /// True if grabing mode is on and schmolitch just been grab.
        /// </summary>
        protected bool m_bDrilled;

        /// <summary>
        /// True if grabing mode is off and schmolitch is drilled. In this case a fake animation occurs.
        /// </summary>
        protected bool m_bDrilledFake;

        /// <summary>
        /// Last row index in bloc grid. Use to track row crossing.
        /// </summary>
        protected int m_idLineLast = -1;

        /// <summary>
        /// Last col index in bloc grid. Use to track col crossing.
        /// </summary>
        protected int m_idColLast = -1;

        /// <summary>
        /// Min percent that indicate "Drilled slightly" state.
        /// </summary>
        protected const float MinBreakThBeg = 0.0f;

        /// <summary>
        /// Max percent that indicate "Drilled slightly" state.
        /// </summary>
        protected const float MinBreakThEnd = 0.5f;

        /// <summary>
        /// Min percent that indicate "Drilled medium" state.
        /// </summary>
        protected const float MedBreakThBeg = 0.5f;

        /// <summary>
        /// Max percent that indicate "Drilled medium" state.
        /// </summary>
        protected const float MedBreakThEnd = 1.0f;

        /// <summary>
        /// Min percent that indicate "Drilled fully" state.
        /// </summary>
        protected const float MaxBreakThBeg = 1.0f;

        /// <summary>
        /// True if schmodlitch is shaking on arrival of a player jump.
        /// (Jump on mode)
        /// </summary>
        protected bool m_bJumpShake;

        /// <summary>
        /// True if a scmolitch is shaking on arrival of a player that is obstructed.
        /// (Player push mode)
        /// </summary>
        protected bool m_bObstructShake;

        /// <summary>
        /// Elapsed time in seconde of a shake occuring due to a player jump from above on the a schmolitch
        /// </summary>
        protected float m_elapsedJumpShakeTime;

        /// <summary>
        /// True if schmolitch has been drilled. Schmolitch will be kile in next frame.
        /// </summary>
        protected bool m_bDieAnim;

        /// <summary>
        /// Elapsed time of the move toward the player during dying animation.
        /// </summary>
        protected float m_elapsedTimeMove;

        /// <summary>
        /// static schmolitch break image is shared between all schmolitch.
        /// </summary>
        private static org.flixel.FlxSprite m_BreakAnim = null;

        /// <summary>
        /// Indicate if a schmolitch register itself to puzzle mode change in order to perform correct render.
        /// </summary>
        protected bool m_bRegisteredForPuzzleModeChange;

        /// <summary>
        /// Current life state of the schmolitch.
        /// </summary>
        private eLifeControl m_lifeControl;

        /// <summary>
        /// Indicate if a schmolitch is registered in BlocManager.
        /// </summary>
        protected bool m_bRegisteredInBlocManager;

        /// <summary>
        /// Remaining delay before an eaten schmolitch dies.
        /// </summary>
        protected float m_delayBeforeDying = BELLERO.BTM.GameVars.ChocolateDestroyDelay();

        /// <summary>
        /// Shake speed before falling.
        /// </summary>
        private static float ShakeSpeed = 20f;

        /// <summary>
        /// Shake amplitude before falling.
        /// </summary>
        private static float ShakeAmplitude = 4f;

        /// <summary>
        /// Sliding speed.
        /// </summary>
        private static float SlideSpeed = 400f;

        /// <summary>
        /// Shake speed while drilled.
        /// </summary>
        private static float ShakeSpeedDrill = 100f;

        /// <summary>
        /// Shake amplitude while drilled.
        /// </summary>
        private static float ShakeAmplitudeDrill = 3f;

        /// <summary>
        /// Shake speed on player jump.
        /// </summary>
        private static float ShakeSpeedJump = 100f;

        /// <summary>
        /// Shake amplitude on player jump.
        /// </summary>
        private static float ShakeAmplitudeJump = 3f;

        /// <summary>
        /// Shake duration on player jump.
        /// </summary>
        private static float ShakeJumpTime = 0.2f;

        /// <summary>
        /// Life state of a schmolitch.
        /// </summary>
        private enum eLifeControl : int
        {
            /// <summary>
            /// Paths taken in _updateLifeControl: Burning waits for the burn animation to finish
            /// and becomes KillingByBurn. Metlting becomes KillingByMelt on the next update. Eating
            /// becomes KillingByEat once its delay runs out. Every Killing state becomes Killed
            /// after one update.
            /// </summary>
            eLifeControl_LetLive = 0,
            eLifeControl_Burning = 1,
            eLifeControl_Metlting = 2,
            eLifeControl_Killing = 3,
            eLifeControl_KillingByBurn = 4,
            eLifeControl_KillingByMelt = 5,
            eLifeControl_Killed = 6,
            eLifeControl_Eating = 7,
            eLifeControl_KillingByEat = 8,
        }

        //
        // PROTECTED METHODS
        //

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_id">Bloc behaviour Id</param>
        /// <param name="_owner">Actor that own this bloc</param>
        /// <param name="_material">Material cache value to bloc owner material. (Because material is very often requested)</param>
        public BlocBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material) : base (_id, _owner, _material) 
        {}

        /// <summary>
        /// Owner sprite flags are set here. Elsewhere the bloc's position changes only through
        /// direct x and y writes in this class.
        /// </summary>
        protected override void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = true;
        }

        /// <summary>
        /// Initialization
        /// </summary>
        public override void init()
        {
            // Capability flags, grid registration and the shared break sprite are set up only for
            // playable levels. Editor blocs stay inert.
            if (m_owner.Level.PlayableMode)
            {
                m_owner.removeFlag(Actor.eSpecialFlag.eSpecialFlag_RenderOverall);

                // For fast pre-init flags computing
                if (Actor.CanFallDependingMaterial(m_owner.Material))
                {
                    _setCanFall(true);
                }
                // A bloc that can slide is also made able to fall, so it can drop once a slide
                // ends over a hole.
                if (Actor.CanSlideDependingMaterial(m_owner.Material))
                {
                    _setCanSlide(true);
                    _setCanFall(true);
                }
                if (Actor.CanExplodeMaterial(m_owner.Material))
                {
                    _setCanExplode(true);
                }

                // Registers with the last column and line, which seeds the cell tracking used
                // later by _checkRegisterInBlocManager.
                _registerInBlocManager(true);

                // The first playable bloc creates the shared break sprite. Later blocs reuse it
                // with that first size.
                if (m_BreakAnim == null)
                {
                    m_BreakAnim = m_owner.Level.instanciateSprite("break_anim");
                    m_BreakAnim.width = m_owner.width;
                    m_BreakAnim.height = m_owner.height;
                    m_BreakAnim.offset = m_owner.offset;
                }

                // Preload emitter
                if (Material == Actor.eActorMaterial.eActorMaterial_Ice)
                {
                    m_owner.Level.ParticleManager.reserveEmitterTrigger("IceExplode");
                }
            }
            // Auto animated stuff.
            if (Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim)
            {
                m_owner.play(getStringParameter("animId"));
                // Auto-animated unbreakable blocs only play their animation and skip behaviour
                // updates.
                m_owner.CanUpdateBehaviour = false;
                _checkPassiveFlag();
            }
            else if (Material == Actor.eActorMaterial.eActorMaterial_Paint)
            {
                _changeColorBasedOnProperties();
            }
        }

        /**
         * Change bloc color based for paints
         */
        protected void _changeColorBasedOnProperties()
        {
            // Each channel is clamped to 0..255 before use, so out-of-range parameters cannot wrap
            // the colour.
            int r = BELLERO.Util.Utility.Clamp(getIntParameter("c1_R"), 0, 255);
            int g = BELLERO.Util.Utility.Clamp(getIntParameter("c2_G"), 0, 255);
            int b = BELLERO.Util.Utility.Clamp(getIntParameter("c3_B"), 0, 255);
            int a = BELLERO.Util.Utility.Clamp(getIntParameter("c4_A"), 0, 255);

            m_owner.color = new Microsoft.Xna.Framework.Color(r, g, b);

            // In play the alpha is used as given. In the editor it has a floor of 40, so a = 0
            // gives 0 alpha in play but 40/255 (about 0.157) in the editor, keeping near-invisible
            // paint selectable.
            if (m_owner.Level.PlayableMode)
            {
                m_owner.alpha = a / 255.0f;
            }
            else
            {
                if (a <= 40)
                {
                    m_owner.alpha = 40.0f / 255.0f;
                }
                else
                {
                    m_owner.alpha = a / 255.0f;
                }
            }
        }

        /// <summary>
        /// Enable falling mode.
        /// </summary>
        /// <param name="_bCanFall">true == can fall</param>
        protected void _setCanFall(bool _bCanFall)
        {
            // Listening for puzzle-mode changes follows this flag, so a bloc that can fall gets
            // snapped to the grid on PuzzleModeEnter.
            m_bCanFall = _bCanFall;
            if (m_bCanFall)
            {
                _registerPuzzleModeChanged();
            }
            else
            {
                _unregisterPuzzleModeChanged();
            }
        }

        /// <summary>
        /// Set falling mode on/off
        /// </summary>
        /// <param name="_bFalling">true == fall</param>
        protected void _setFalling(bool _bFalling)
        {
            // Ignored when falling is not allowed or the state would not change, so repeated calls
            // do not replay sounds or flags.
            if (m_bCanFall && m_bFalling != _bFalling)
            {
                // Any shake left from the pre-fall wait or a drill is cleared in both directions.
                m_timeShaking = 0.0f;
                m_bFalling = _bFalling;

                m_owner.NeedRoundedSorting = _bFalling;

                m_owner.Shake = false;
                m_owner.ShakeX = 0.0f;
                m_owner.ShakeY = 0.0f;

                if (_bFalling)
                {
                    m_owner.addFlag(Actor.eSpecialFlag.eSpecialFlag_Falling);
                    m_owner.removeFlag(Actor.eSpecialFlag.eSpecialFlag_FallBlockedByPlayer);
                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FallBegin, m_owner);
                    // Records the current cell so the per-frame _checkRegisterInBlocManager during
                    // the fall can spot the first crossing.
                    _computeCurrentIdInBlocManager();
                }
                else
                {
                    m_owner.removeFlag(Actor.eSpecialFlag.eSpecialFlag_Falling);
                    // When the player is just below, FallBlockedByPlayer stays set after the fall
                    // ends.
                    if (_playerCollisionBelow())
                    {
                        m_owner.addFlag(Actor.eSpecialFlag.eSpecialFlag_FallBlockedByPlayer);
                    }
                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FallEnd, m_owner);

                    // Only a grid-aligned stop is treated as a landing: it re-registers the bloc
                    // at its final cell and plays the land sound. A stop on top of an off-grid
                    // actor keeps the current registration.
                    if (m_owner.Level.BlocManager.isAlignedWithGrid(m_owner))
                    {
                        m_bAlignedGridOverlap = true;

                        _unregisterInBlocManager(true);
                        _registerInBlocManager(true);

                        if (Material == Actor.eActorMaterial.eActorMaterial_Clay)
                        {
                            // un register for fall to avoid fall
                            // because when another bloc fall down, this behaviour is set to fall because of callback for falling actor
                            _setCanFall(false);
                        }

                        m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_Land, m_owner);
                    }
                }
            }
        }

        /// <summary>
        /// Enable explode mode.
        /// </summary>
        /// <param name="_bCanExplode">true == can explode</param>
        protected void _setCanExplode(bool _bCanExplode)
        {
            m_bCanExplode = _bCanExplode;
        }

        /// <summary>
        /// Set explode mode on/off
        /// </summary>
        /// <param name="_bExplode">true == can explode</param>
        protected void _setExploding(bool _bExplode)
        {
            if (m_bCanExplode && m_bExploding != _bExplode)
            {
                m_bExploding = _bExplode;
                if (_bExplode)
                {
                    _registerPuzzleModeChanged();
                    m_owner.play("exploding");
                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_TntTrigger, m_owner);
                    m_timeExplodeCountDown = 1.0f * BELLERO.BTM.GameVars.NumSecondBeforeTntExplode;
                }
            }
        }

        /// <summary>
        /// Enable sliding mode
        /// </summary>
        /// <param name="_bCanSlide">true == can slide</param>
        protected void _setCanSlide(bool _bCanSlide)
        {
            m_bCanSlide = _bCanSlide;
            if (m_bCanSlide)
            {
                _registerPuzzleModeChanged();
            }
            else
            {
                _unregisterPuzzleModeChanged();
            }
        }

        /// <summary>
        /// Set sliding mode on/off
        /// </summary>
        /// <param name="_bSliding">true == slide</param>
        protected void _setSliding(bool _bSliding)
        {
            // Ignored unless sliding is allowed and the state changes. The side is taken from the
            // player's x: with the player to the left, m_slidingSide is 1 and the bloc slides
            // right.
            if (m_bCanSlide && m_bSliding != _bSliding)
            {
                if (m_owner.Level.MainPlayer.x < m_owner.x)
                {
                    m_slidingSide = 1.0f;
                }
                else
                {
                    m_slidingSide = -1.0f;
                }

                bool bCanDoIt = true;
                if (_bSliding)
                {
                    if (m_owner.Level.BlocManager.isAlignedWithGrid(m_owner))
                    {
                        int _idCol, _idLine;
                        // The point just above the bottom edge is sampled so the cell found is the
                        // bloc's own row and not the one below it.
                        m_owner.Level.BlocManager.getPointGridLocation(m_owner.getLeft(), m_owner.getBottom() - 0.1f, out _idCol, out _idLine);
                        // The target is the next column in the sliding direction. If another bloc
                        // holds it, the slide does not start.
                        _idCol = m_slidingSide > 0 ? (_idCol + 1) : (_idCol - 1);
                        if (m_owner.Level.BlocManager.isBlocSlotOccupied(_idLine, _idCol, m_owner))
                        {
                            bCanDoIt = false;
                        }
                    }
                    else
                    {
                        bCanDoIt = true;
                    }
                }

                if (bCanDoIt)
                {
                    m_bSliding = _bSliding;
                    if (_bSliding)
                    {
                        // A slide start re-registers only if the cell has changed. A slide stop
                        // re-registers only when the bloc ends aligned on the grid.
                        _checkRegisterInBlocManager();
                    }
                    else
                    {
                        if (m_owner.Level.BlocManager.isAlignedWithGrid(m_owner))
                        {
                            m_bAlignedGridOverlap = true;
                            _checkRegisterInBlocManager();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refused while the owner is dying, after _destroy, when already registered, or outside
        /// Play and Test level modes. The refusal after _destroy keeps the _setFalling(false) call
        /// inside _destroy from putting the bloc back in the grid.
        /// </summary>
        protected void _registerInBlocManager(bool _updateLastIds)
        {
            if (m_owner.Dying)
            {
                return;
            }

            if (!m_bDestroyed && !m_bRegisteredInBlocManager)
            {
                if (m_owner.Level.Mode == BELLERO.Level.eLevelMode.eLevelMode_Play || m_owner.Level.Mode == BELLERO.Level.eLevelMode.eLevelMode_Test)
                {
                    m_bRegisteredInBlocManager = true;
                    // Ground-like materials go in the unremovable set. All others are removable,
                    // and with _updateLastIds the manager also writes back the cell used into
                    // m_idColLast and m_idLineLast.
                    if (Actor.IsConsirededAsGround(m_owner.Material))
                    {
                        m_owner.Level.BlocManager.registerUnremovableBloc(m_owner);
                    }
                    else
                    {
                        if (_updateLastIds)
                        {
                            m_owner.Level.BlocManager.registerRemovableBloc(m_owner, out m_idColLast, out m_idLineLast, true);
                        }
                        else
                        {
                            m_owner.Level.BlocManager.registerRemovableBloc(m_owner);
                        }
                    }
                }
            }
        }

        protected void _computeCurrentIdInBlocManager()
        {
            // Only refreshes the tracked cell. The registration stays as it was.
            m_owner.Level.BlocManager.getActorGridLocation(m_owner, out m_idColLast, out m_idLineLast);
        }

        protected void _checkRegisterInBlocManager()
        {
            int _newIdCol, _newIdLine;
            m_owner.Level.BlocManager.getActorGridLocation(m_owner, out _newIdCol, out _newIdLine);
            // A new column or line means the bloc crossed into another cell. It is unregistered
            // from the old cell through the stored ids and registered again at the new one.
            if (_newIdCol != m_idColLast || _newIdLine != m_idLineLast)
            {
                _unregisterInBlocManager(true);
                _registerInBlocManager(true);
            }
        }

        /// <summary>
        /// Snaps a moving bloc onto whole grid coordinates when puzzle mode is entered.
        /// </summary>
        protected void _repositionnateFallingOrSlidingOnGrid()
        {
            int _newIdCol, _newIdLine;
            int _oldIdCol, _oldIdLine;
            bool _bIdChanged = false;

            m_owner.Level.BlocManager.getActorGridLocation(m_owner, out _newIdCol, out _newIdLine);
            // The cell under a point just above the center is taken as the resting cell. When it
            // differs from the actor's grid location, it wins and the registration is moved.
            m_owner.Level.BlocManager.getPointGridLocation(m_owner.getCenterX(), m_owner.getCenterY() - 0.01f, out _oldIdCol, out _oldIdLine);
            if (_oldIdCol != _newIdCol || _oldIdLine != _newIdLine)
            {
                _bIdChanged = true;
                _newIdCol = _oldIdCol;
                _newIdLine = _oldIdLine;
            }

            if (_bIdChanged)// Falling + sliding + jumping...
            {
                _unregisterInBlocManager(true);
            }

            // Rajout de la hauteur du bloc pour avoir sa position figée
            m_owner.x = _newIdCol * BELLERO.BTM.GameVars.TileStep;
            m_owner.y = (-_newIdLine) * BELLERO.BTM.GameVars.TileStep - m_owner.height;

            if (_bIdChanged)// Falling + sliding + jumping...
            {
                _registerInBlocManager(true);
            }
        }

        /// <summary>
        /// With _bUseLastIds the removal targets the stored cell, which still matches the
        /// registration while the bloc is moving. Without it the manager locates the bloc itself.
        /// </summary>
        protected void _unregisterInBlocManager(bool _bUseLastIds)
        {
            if (m_bRegisteredInBlocManager)
            {
                if (Actor.IsConsirededAsGround(m_owner.Material))
                {
                    m_owner.Level.BlocManager.unregisterUnremovableBloc(m_owner);
                }
                else
                {
                    if (_bUseLastIds)
                    {
                        m_owner.Level.BlocManager.unregisterRemovableBlocAtSafe(m_owner, m_idColLast, m_idLineLast);
                    }
                    else
                    {
                        m_owner.Level.BlocManager.unregisterRemovableBlocSafe(m_owner);
                    }
                }

                m_bRegisteredInBlocManager = false;
            }
        }

        public override void deinit()
        {
            // Uses the manager's own lookup, since the stored ids may no longer match after
            // unusual paths.
            _unregisterInBlocManager(false);
        }

        public override void update()
        {
            // Update in PuzzleMode will be done by level simulator
            if (m_owner.Level.PuzzleMode)
            {
                // Returning early here leaves every timer and position untouched while puzzle mode
                // is active.
                return;
            }

            #region Schmolitch Dying animation

            if (m_owner.Dying)
            {
                // On utilise la variable des collectables pour faire partir le bonbon à la position du joueur
                // qui est considéré par le joueur comme une requête de drill.
                if (m_bDieAnim)
                {
                    // X shrinks at 10 and Y at 8 per second down to a floor of 0.2. dimFinished
                    // ends with the Y result because that branch runs last. From an equal start
                    // scale of 1, X reaches 0.2 after 0.08 s and Y after 0.1 s.
                    bool dimFinished = false;
                    if (m_owner.scaleX > 0.2f)
                    {
                        m_owner.scaleX -= org.flixel.FlxG.elapsed * 10.0f;
                        dimFinished = false;
                    }
                    else
                    {
                        m_owner.scaleX = 0.2f;
                        dimFinished = true;
                    }
                    if (m_owner.scaleY > 0.2f)
                    {
                        m_owner.scaleY -= org.flixel.FlxG.elapsed * 8.0f;
                        dimFinished = false;
                    }
                    else
                    {
                        m_owner.scaleY = 0.2f;
                        dimFinished = true;
                    }

                    if (dimFinished)
                    {
                        // Once shrunk, the bloc is drawn above everything else, and the bbox
                        // values tied to its tweaks are reset once.
                        if (!m_owner.hasFlag(Actor.eSpecialFlag.eSpecialFlag_RenderOverall))
                        {
                            m_owner.addFlag(Actor.eSpecialFlag.eSpecialFlag_RenderOverall);
                            m_owner.reinitValueBBoxTweakRelated();
                        }

                        float _fPlayerX = m_owner.Level.MainPlayer.getCenterX();
                        float _fPlayerY = m_owner.Level.MainPlayer.getCenterY();
                        float _fX = m_owner.getCenterX();
                        float _fY = m_owner.getCenterY();

                        // Each frame lerps from the current center toward the player's current
                        // center with t = elapsed / 0.15. The bloc homes in even while the player
                        // moves and reaches the player after about 0.15 s.
                        _fX = Microsoft.Xna.Framework.MathHelper.Lerp(_fX, _fPlayerX, m_elapsedTimeMove / TimeMoveMax);
                        _fY = Microsoft.Xna.Framework.MathHelper.Lerp(_fY, _fPlayerY, m_elapsedTimeMove / TimeMoveMax);

                        m_owner.x = _fX - m_owner.width * 0.5f;
                        m_owner.y = _fY - m_owner.height * 0.5f;

                        if (m_elapsedTimeMove > TimeMoveMax)
                        {
                            // Cas des pouvoirs        
                            if (Actor.IsInCollectableRangeHACK(m_owner.Material))
                            {
                                // Message à envoyer au joueur
                                m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_IncrementMaterialStock, m_owner);
                            }

                            // Suppression 
                            _destroy();
                            m_bDieAnim = false;
                        }
                        m_elapsedTimeMove += org.flixel.FlxG.elapsed;
                    }
                }
            }
            else

            #endregion
            #region Schmolitch alive behaviour
            {
                // Update Explode
                if (m_bExploding)
                {
                    // Order matters here: explosion, fall (skipped while sliding, so a slide
                    // finishes before any drop), slide, life state, drill progress, then the
                    // visual shakes.
                    _updateExplode();
                }

                // Upgrade falling
                if (m_bCanFall && !m_bSliding)
                {
                    _updateFall();
                }

                // Update sliding
                if (m_bCanSlide)
                {
                    _updateSlide();
                }

                // Life control
                if (m_lifeControl != eLifeControl.eLifeControl_LetLive)
                {
                    _updateLifeControl();
                }

                // Drill update - Only for drillable blocs
                if (_canBeCollected())
                {
                    // Passes false for _bForce, so progress rises only on frames after a drill
                    // message set m_bDrilled. Otherwise it decays.
                    _updateDrill(org.flixel.FlxG.elapsed, false, true);
                }

                // Jump shake - only if not dying
                if (m_bJumpShake)
                {
                    // A jump shake moves the bloc vertically for ShakeJumpTime (0.2 s). It takes
                    // priority over the horizontal obstruct shake, and both share the same elapsed
                    // timer.
                    m_owner.Shake = true;
                    m_owner.ShakeY = (float) System.Math.Cos(m_elapsedJumpShakeTime * ShakeSpeedJump) * ShakeAmplitudeJump;
                    m_elapsedJumpShakeTime += org.flixel.FlxG.elapsed;
                    if (m_elapsedJumpShakeTime > ShakeJumpTime)
                    {
                        m_bJumpShake = false;
                        m_owner.Shake = false;
                        m_owner.ShakeY = 0.0f;
                    }
                }
                else if (m_bObstructShake)
                {
                    m_owner.Shake = true;
                    m_owner.ShakeX = (float) System.Math.Cos(m_elapsedJumpShakeTime * ShakeSpeedJump) * ShakeAmplitudeJump;
                    m_elapsedJumpShakeTime += org.flixel.FlxG.elapsed;
                    if (m_elapsedJumpShakeTime > ShakeJumpTime)
                    {
                        // The obstruct shake resets the shared timer when it ends. The jump shake
                        // is restarted from zero by _launchShake instead.
                        m_elapsedJumpShakeTime = 0.0f;
                        m_bObstructShake = false;
                        m_owner.Shake = false;
                        m_owner.ShakeX = 0.0f;
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// _step is the progress to add. _bForce counts as a drill even without a drill message
        /// this frame. _bShake enables the horizontal drill shake. Does nothing once the owner is
        /// dying.
        /// </summary>
        protected void _updateDrill(float _step, bool _bForce, bool _bShake)
        {
            if (!m_owner.Dying)
            {
                if (m_bDrilled || _bForce)
                {
                    if (m_elapsedDrillTime <= 0.0f)
                    {
                        // Progress starting from zero registers the renderer behaviour. Decay back
                        // to zero unregisters it, so render runs only while a crack is showing.
                        _registerRendererBehaviour();
                    }

                    // Each threshold message fires once as progress crosses it. With m_drillTime
                    // 0.5 and steps of 0.05 s, 0.0 to 0.1 sends step 1, 0.45 to 0.55 sends step 2,
                    // and 0.95 to 1.05 sends step 3.
                    float _fBreakPctAvg = m_elapsedDrillTime / m_drillTime;
                    m_elapsedDrillTime += _step;
                    float _fBreakPctNw = m_elapsedDrillTime / m_drillTime;

                    // Step 1
                    if (_fBreakPctAvg <= 0.0f && _fBreakPctNw > 0.0f && _fBreakPctNw < MinBreakThEnd)
                    {
                        m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DrillBreakStep1, m_owner);
                    }
                    // Step 2
                    else if (_fBreakPctAvg < MinBreakThEnd && _fBreakPctNw > MedBreakThBeg && _fBreakPctNw < MedBreakThEnd)
                    {
                        m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DrillBreakStep2, m_owner);
                    }
                    // Step 3
                    else if (_fBreakPctAvg < MedBreakThEnd && _fBreakPctNw >= MaxBreakThBeg)
                    {
                        m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DrillBreakStep3, m_owner);
                    }

                    // Passing 100% finishes the bloc unless the drill is fake. A fake drill can
                    // push progress past 100% but never kills.
                    if (m_elapsedDrillTime > m_drillTime && !m_bDrilledFake)
                    {
                        if (!Actor.IsInDrillableRange(m_owner.Material) && m_owner.Material == Actor.eActorMaterial.eActorMaterial_ChestBTM)
                        {
                            m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BTMGrabed, m_owner);
                        }

                        // Marked dying and taken out of the grid at once, so other blocs can fall
                        // into the freed cell while the die animation plays.
                        m_owner.Dying = true;
                        _unregisterInBlocManager(false);

                        // Chests and paint are destroyed immediately. Every other material runs
                        // the shrink-and-fly animation in update.
                        if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Chest)
                        {
                            _chestDrilled();
                        }
                        else if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Paint)
                        {
                            _destroy();
                        }
                        else
                        {
                            m_bDieAnim = true;
                        }
                    }

                    if (_bShake)
                    {
                        m_owner.Shake = true;
                        // Cosine shake on x at half amplitude for fake drills. It shares
                        // m_timeShaking with the fall and explode shakes.
                        m_owner.ShakeX = (float)System.Math.Cos(m_timeShaking * ShakeSpeedDrill) * ShakeAmplitudeDrill;
                        if (m_bDrilledFake)
                        {
                            m_owner.ShakeX *= 0.5f;
                        }
                        m_timeShaking += org.flixel.FlxG.elapsed;
                    }
                }
                else
                {
                    if (m_elapsedDrillTime > 0.0f)
                    {

                        if (_bShake)
                        {
                            m_owner.Shake = false;
                            m_owner.ShakeX = 0;
                        }

                        if (m_bDrilledFake)
                        {
                            // With no drill this frame, progress decays at a quarter of the step,
                            // or half of it for fake drills. From 0.25 s of progress at 60 fps it
                            // takes about 1 s to clear.
                            _step *= 2.0f;
                        }
                        m_elapsedDrillTime -= _step * 0.25f;

                        if (m_elapsedDrillTime <= 0.0f)
                        {
                            m_elapsedDrillTime = 0.0f;
                            _unregisterRendererBehaviour();
                        }
                    }
                }
                // The flag is consumed here, so the next frame counts as drilled only if another
                // message arrives.
                m_bDrilled = false;
            }
        }

        protected void _updateExplode()
        {
            if (m_bExploding)
            {
                // The countdown starts at NumSecondBeforeTntExplode. As it runs down, the
                // animation delay is lerped from the original delay to 10% of it, so beeps come
                // faster near the end.
                m_timeExplodeCountDown -= org.flixel.FlxG.elapsed;
                m_timeShaking += org.flixel.FlxG.elapsed;
                m_owner.CurAnim.changeDelay(Microsoft.Xna.Framework.MathHelper.Lerp(m_owner.CurAnim.originalDelay * 0.1f, m_owner.CurAnim.originalDelay, m_timeExplodeCountDown / (1.0f * BELLERO.BTM.GameVars.NumSecondBeforeTntExplode)));

                // A beep sound plays on each animation frame change, following the speed-up.
                if (m_owner.CurFrameJustChanged)
                {
                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_TntBip, m_owner);
                }

                m_owner.Shake = true;
                m_owner.ShakeX = (float)System.Math.Cos(m_timeShaking * ShakeSpeed * 5.0f) * ShakeAmplitude * 0.5f;
                m_owner.ShakeY = (float)System.Math.Cos(m_timeShaking * ShakeSpeed * 5.0f) * ShakeAmplitude * 0.5f;

                // When the countdown passes zero only the kaboom emitter is started. Neighbour
                // kills and destruction happen later in _onKaboom, which the Kaboom message calls.
                if (m_timeExplodeCountDown < 0.0f)
                {
                    m_bExploding = false;
                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_TntExplode, m_owner);
                    m_owner.Level.ParticleManager.startKaboomEmitter(m_owner.getCenterX(), m_owner.getCenterY(), m_owner, BELLERO.Managers.BTM.Particle.KaboomParticleEffect.Orange);
                }
            }
        }

        protected void _onKaboom()
        {
            // Spreads a TntBlow to all eight neighbours, reaches living actors in range, destroys
            // the bloc and starts a short screen quake.
            _propagateNeighbourKill(true, Actor.eGenericMessage.eGenericMessage_TntBlow);
            _propagatePlayerAndEnnemiesKill();
            _destroy();

            org.flixel.FlxG.quake.start(0.01f, 0.25f);
        }

        protected void _propagatePlayerAndEnnemiesKill()
        {
            float _cx = m_owner.getCenterX();
            float _cy = m_owner.getCenterY();
            // Squared blast radius of 1.5 tiles. With a tile step of 64 that is 96² = 9216.
            float _major = BELLERO.BTM.GameVars.TileStep * 1.5f;
            _major *= _major;

            _checkLivingActorBlowPropagate(m_owner.Level.MainPlayer, _cx, _cy, _major);

            BelleroGroup _ennemies = m_owner.Level.Ennemies;
            for (int i = 0; i < _ennemies.members.Count; i++)
            {
                // Enemy members that are not Actors arrive as null and are skipped by the check.
                _checkLivingActorBlowPropagate(_ennemies.members[i] as Actor, _cx, _cy, _major);
            }
        }

        protected void _checkLivingActorBlowPropagate(Actor _actor, float _cx, float _cy, float _rSquared)
        {
            if (_actor != null)
            {
                float _x = _actor.getCenterX();
                float _y = _actor.getCenterY();
                float _ennemyRSquared = _actor.getRadiusSquared();

                float _xx = (_x - _cx) * (_x - _cx);
                float _yy = (_y - _cy) * (_y - _cy);
                float _sum = _xx + _yy;
                // Squared center distance is compared with the sum of both squared radii. With
                // 9216 for the blast and 1024 for the actor, any actor whose center is within
                // about 101 units receives TntBlow.
                if (_sum <= _rSquared + _ennemyRSquared)
                {
                    _actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_TntBlow, m_owner);
                }
            }
        }

        protected void _onPuzzleModeKaboom()
        {
            _destroy();
        }

        protected void _destroy()
        {
            // Runs once. Later calls, for example from BigSlimeDestroy after a drill kill, do
            // nothing.
            if (!m_bDestroyed)
            {
                m_owner.Dying = true;
                m_bDestroyed = true;
                // Unregisters through the manager's own lookup and removes the bloc from physics
                // before the end sounds play.
                _unregisterInBlocManager(false);
                m_owner.Level.removeActorsToPhysic(m_owner);

                if (m_bRegisteredForPuzzleModeChange)
                {
                    _unregisterPuzzleModeChanged();

                    if (m_lifeControl == eLifeControl.eLifeControl_Burning)
                    {
                        m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FireEnd, m_owner);
                    }

                    // A bloc still falling at destruction gets its FallEnd sound here. The
                    // _setFalling(false) call below then plays it through its own path, since the
                    // flags are still set.
                    if (m_bFalling)
                    {
                        m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FallEnd, m_owner);
                    }
                }

                // NOTE: Remove all callback by precaution.
                // Callback is still present in overlapped list for an unkown reason.
                // This may crash the game.
                if (m_bFalling)
                {
                    // Falling and sliding are turned off after m_bDestroyed is set, so the
                    // re-registration these setters try is refused by _registerInBlocManager.
                    _setFalling(false);
                }
                if (m_bSliding)
                {
                    _setSliding(false);
                }
            }
        }

        protected bool _canBeCollected()
        {
            return Actor.CanBeDrilled(m_owner.Material);
        }

        protected void _updateFall()
        {
            // Update fall speed
            if (m_bFalling)
            {
                m_owner.y += org.flixel.FlxG.elapsed * SpeedFall;

                if (m_owner.y + m_owner.height > 0)
                {
                    m_owner.y = -m_owner.height;
                    return;
                }
            }

            // Status update
            if (!m_bFalling)
            {
                // Starts the fall wait when the slot below is empty, or at once when the bloc
                // rests off-grid on an actor.
                if (!m_bAlignedGridOverlap || !m_owner.Level.BlocManager.isBlocSlotBelowOccupied(m_owner))
                {
                    // Check if we should wait before falling & check if schmolitch VS schmolitch or schmolitch VS player
                    m_timeShaking += org.flixel.FlxG.elapsed;

                    // Do it always if !m_bAlignedGridOverlap
                    if (m_timeShaking > BELLERO.BTM.GameVars.TimeShakingBeforeFalling || !m_bAlignedGridOverlap)
                    {
                        // Check is there is collision below, in this case do not fall
                        if (!_playerCollisionBelow() && !_otherBlocCollisionBelow())
                        {
                            _setFalling(true);
                        }
                    }
                    else
                    {
                        // The shake sound plays only on the first shaking frame, since Shake is
                        // set right after.
                        if (!m_owner.Shake)
                        {
                            m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_Shake, m_owner);
                        }

                        m_owner.Shake = true;
                        m_owner.ShakeX = (float)System.Math.Cos(m_timeShaking * ShakeSpeed) * ShakeAmplitude;
                    }
                }
                else
                {
                    // Once the slot below is filled again, any running shake stops.
                    if (m_owner.Shake)
                    {
                        m_owner.Shake = false;
                        m_owner.ShakeX = 0.0f;
                    }
                }
            }
            else//While falling
            {
                // Vs player
                Util.Utility.BelleroU_overlap(m_owner.Level.LayerPlayer, m_owner, this, CallbackId_PieceBlocOverlapsExistingCharacter);

                // Vs schmolitch
                if (m_bFalling) // Player collision has turn schmolitch off if necessary
                {
                    m_owner.Level.BlocManager.overlapFast(m_owner, this, CallbackId_PieceBlocOverlapsExistingPhysics);
                }

                _checkRegisterInBlocManager();
            }
        }

        protected bool _otherBlocCollisionBelow()
        {
            for (int _i = m_idLineLast; _i >= m_idLineLast - 1; _i--)
            {
                if (_i < 0)
                {
                    continue;
                }

                Actor _actor = m_owner.Level.BlocManager.getActorInBlocSlot(_i, m_idColLast, true);
                if (_actor != null && !_actor.Equals(m_owner))
                {
                    // The 1.01 scale lets blocs that only touch count as overlapping.
                    if (Util.Utility.IsActorsOverlappingFastWithScale(_actor, m_owner, 1.01f))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected bool _playerCollisionBelow()
        {
            // Only a player whose center is at or below the bloc's bottom edge counts as below. A
            // player beside or above never blocks the fall.
            if ((m_owner.Level.MainPlayer.getCenterY()) < (m_owner.y + m_owner.height))
            {
                return false;
            }
            return Util.Utility.IsActorsOverlappingFastWithScale(m_owner.Level.MainPlayer, m_owner, 1.01f);
        }

        protected void _updateSlide()
        {
            if (m_bSliding)
            {
                // At SlideSpeed 400 and 60 fps the bloc moves about 6.7 units per frame.
                m_owner.x += m_slidingSide * org.flixel.FlxG.elapsed * SlideSpeed;

                // The leading edge just above the bottom is sampled to find the cell the bloc is
                // entering.
                float _fCheckNextPositionX = ((m_slidingSide > 0) ? m_owner.getRight() : m_owner.getLeft());
                float _fCheckNextPositionY = m_owner.getBottom() - 0.1f;

                int _idCol, _idLine;
                m_owner.Level.BlocManager.getPointGridLocation(_fCheckNextPositionX, _fCheckNextPositionY, out _idCol, out _idLine);

                // Check in dir and if it's free
                if (m_owner.Level.BlocManager.isBlocSlotOccupied(_idLine, _idCol, m_owner))
                {
                    // On hitting a bloc, x snaps to the column just behind the hit and the slide
                    // stops.
                    _idCol = m_slidingSide > 0 ? (_idCol - 1) : (_idCol + 1);
                    float _fPosX = _idCol * BELLERO.BTM.GameVars.TileStep;
                    m_owner.x = _fPosX;
                    _setSliding(false);
                }
                else
                {
                    // The trailing edge's column is checked one line below. If that slot is free,
                    // the bloc snaps to that column and stops, and the fall logic then drops it
                    // into the gap.
                    float _fCheckOppositeT = ((m_slidingSide > 0) ? m_owner.getLeft() : m_owner.getRight());

                    m_owner.Level.BlocManager.getPointGridLocation(_fCheckOppositeT, _fCheckNextPositionY, out _idCol, out _idLine);
                    if (!m_owner.Level.BlocManager.isBlocSlotOccupied(_idLine - 1, _idCol, m_owner))
                    {
                        float _fPosX = _idCol * BELLERO.BTM.GameVars.TileStep;
                        m_owner.x = _fPosX;
                        _setSliding(false);
                    }
                }

                // Runs after any snap, so the grid registration follows the final position of this
                // frame.
                _checkRegisterInBlocManager();

                // Check still sliding
                if (m_bSliding)
                {
                    // Enemies met while sliding are crushed. The 1.1 scale widens the hit area a
                    // little.
                    Util.Utility.BelleroU_overlapWithScale(m_owner.Level.Ennemies, m_owner, this, CallbackId_PieceBlocOverlapsExistingEnnemy, 1.1f);

                    Actor _pushedDownActor = m_owner.Level.BlocManager.getActorInBlocSlotBelow(m_owner);
                    if (_pushedDownActor != null)
                    {
                        // The actor below gets a PlayerRun, which lets a clay bloc under a slide
                        // start falling.
                        _pushedDownActor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PlayerRun, m_owner);
                    }
                }
            }
        }

        protected void _updateLifeControl()
        {
            switch (m_lifeControl)
            {
                case eLifeControl.eLifeControl_LetLive:
                    {
                        // Nothing
                    } break;
                case eLifeControl.eLifeControl_KillingByMelt:
                    {
                        // Each Killing state takes the bloc off the physics layer and moves to
                        // Killed in the same update, so the spread below happens only once.
                        m_owner.Level.removeActorFromLayer(m_owner.Level.LayerPhysics, m_owner, false);
                        m_lifeControl = eLifeControl.eLifeControl_Killed;
                        if (m_bRegisteredForPuzzleModeChange)
                        {
                            _unregisterPuzzleModeChanged();
                        }
                    } break;
                case eLifeControl.eLifeControl_KillingByBurn:
                    {
                        m_owner.Level.removeActorFromLayer(m_owner.Level.LayerPhysics, m_owner, false);
                        m_lifeControl = eLifeControl.eLifeControl_Killed;
                        // Burning wood spreads fire to the four side neighbours, or to all eight
                        // when the material is TNT.
                        _propagateNeighbourKill(m_owner.Material == Actor.eActorMaterial.eActorMaterial_Tnt, Actor.eGenericMessage.eGenericMessage_BurningBlocContact);
                        if (m_bRegisteredForPuzzleModeChange)
                        {                            
                            m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FireEnd, m_owner);
                            _unregisterPuzzleModeChanged();
                        }
                    } break;
                case eLifeControl.eLifeControl_KillingByEat:
                    {
                        m_owner.Level.removeActorFromLayer(m_owner.Level.LayerPhysics, m_owner, false);
                        m_lifeControl = eLifeControl.eLifeControl_Killed;
                        // Eating spreads to the four side neighbours only. The owner is the
                        // sender, so _launchEat on a neighbour goes ahead only when its chocolate
                        // matches this one.
                        _propagateNeighbourKill(false, Actor.eGenericMessage.eGenericMessage_EatingBlocContact);
                        if (m_bRegisteredForPuzzleModeChange)
                        {
                            _unregisterPuzzleModeChanged();
                        }
                    } break;
                case eLifeControl.eLifeControl_Killing:
                    {
                        m_owner.Level.removeActorFromLayer(m_owner.Level.LayerPhysics, m_owner, false);
                        m_lifeControl = eLifeControl.eLifeControl_Killed;
                        _propagateNeighbourKill(m_owner.Material == Actor.eActorMaterial.eActorMaterial_Tnt, Actor.eGenericMessage.eGenericMessage_BurningBlocContact);
                    } break;
                case eLifeControl.eLifeControl_Eating:
                    {
                        // Counts down m_delayBeforeDying, then plays the break sound and the
                        // chocolate particles and moves on to KillingByEat.
                        m_delayBeforeDying -= org.flixel.FlxG.elapsed;
                        if (m_delayBeforeDying <= 0.0f)
                        {
                            m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_BlockBreak, m_owner);
                            m_owner.Level.ParticleManager.emitterTrigger("ChocolateExplode", m_owner.getCenterX(), m_owner.getCenterY(), Actor.MaterialEnumParticleColorDictionnary[m_owner.Material]);
                            m_lifeControl = eLifeControl.eLifeControl_KillingByEat;
                        }
                    } break;
                case eLifeControl.eLifeControl_Metlting:
                    {
                        m_lifeControl = eLifeControl.eLifeControl_KillingByMelt;
                    } break;
                case eLifeControl.eLifeControl_Burning:
                    {
                        // Burning lasts until the owner's current animation reports finished,
                        // which starts the burn kill.
                        if (m_owner.finished)
                        {
                            m_lifeControl = eLifeControl.eLifeControl_KillingByBurn;
                        }
                    } break;
                case eLifeControl.eLifeControl_Killed:
                    {
                        // Nothing
                    } break;
            }
        }

        // Note : trigger by terminal alive animation in order to implement
        // the time delai propagation effect.
        protected void _propagateNeighbourKill(bool _bAllKernelNeighbour, Actor.eGenericMessage _message)
        {
            // Side neighbours are always hit. With _bAllKernelNeighbour the four diagonals are hit
            // too, covering the full 3×3 ring.
            Actor _left, _top, _right, _down;
            m_owner.Level.BlocManager.getNeighbourActors(m_owner, out _left, out _top, out _right, out _down);
            _propagateKill(_left, _message);
            _propagateKill(_top, _message);
            _propagateKill(_right, _message);
            _propagateKill(_down, _message);

            if (_bAllKernelNeighbour)
            {
                m_owner.Level.BlocManager.getNeighbourActorsDiagonals(m_owner, out _left, out _top, out _right, out _down);
                _propagateKill(_left, _message);
                _propagateKill(_top, _message);
                _propagateKill(_right, _message);
                _propagateKill(_down, _message);
            }
        }

        // Note : Only for bloc, no ennemy or characte  i.e no sound timing and schmolitch material
        protected void _propagateKill(Actor _targetActor, Actor.eGenericMessage _message)
        {
            // Null slots and ground-like materials are skipped, so spreading never reaches ground
            // blocs.
            if (_targetActor != null && !Actor.IsConsirededAsGround(_targetActor.Material))
            {
                _targetActor.handleGenericMessage(_message, m_owner);
            }
        }

        protected bool isCharacter(Actor _actor)
        {
            return _actor.Material == Actor.eActorMaterial.eActorMaterial_Player || _actor.Material == Actor.eActorMaterial.eActorMaterial_Ennemy;
        }

        protected bool _isBurnable()
        {
            return m_owner.Material == Actor.eActorMaterial.eActorMaterial_Wood;
        }

        protected bool _isEatable()
        {
            return m_owner.Material == Actor.eActorMaterial.eActorMaterial_BlackChocolate ||
                   m_owner.Material == Actor.eActorMaterial.eActorMaterial_BrownChocolate ||
                   m_owner.Material == Actor.eActorMaterial.eActorMaterial_WhiteChocolate ||
                   m_owner.Material == Actor.eActorMaterial.eActorMaterial_PinkChocolate;
        }

        protected bool _isMeltable()
        {
            return m_owner.Material == Actor.eActorMaterial.eActorMaterial_Ice;
        }

        protected void _handleFallingCollision(Actor _other)
        {
            // Reacts only to a living actor whose top lies below this bloc's center, so side
            // contact during a fall is ignored.
            if (!(_other as Actor).Dying && (_other as Actor).getTop() > m_owner.getCenterY())
            {
                float _distX = (_other as Actor).getCenterX() - m_owner.getCenterX();
                if (_distX < 0.0f)
                {
                    _distX *= -1.0f;
                }

                // Horizontal overlap test at 90% of the summed half widths. With two 64-wide
                // actors, centers must be less than 57.6 apart.
                float _fFallingDetectionWidth = 0.9f * (m_owner.width * 0.5f + (_other as Actor).width * 0.5f);

                if (_distX < _fFallingDetectionWidth)
                {
                    if ((_other as Actor).Material != Actor.eActorMaterial.eActorMaterial_Ennemy)
                    {
                        // A non-enemy stops the fall. The bloc is placed exactly on the other's
                        // top and marked off-grid so it can resume falling as soon as the support
                        // leaves.
                        m_bAlignedGridOverlap = false;
                        m_owner.y = (_other as Actor).y - m_owner.height;
                        _setFalling(false);
                    }
                    else // Ennemy has been crushed!
                    {
                        (_other as Actor).handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocCrush, m_owner);
                    }
                }
            }
        }

        protected void _registerPuzzleModeChanged()
        {
            // The flag keeps the level from registering the owner twice. Unregistering is guarded
            // the same way.
            if (!m_bRegisteredForPuzzleModeChange)
            {
                m_owner.Level.addPuzzleModeChangedListener(m_owner);
                m_bRegisteredForPuzzleModeChange = true;
            }
        }

        protected void _unregisterPuzzleModeChanged()
        {
            if (m_bRegisteredForPuzzleModeChange)
            {
                m_owner.Level.removePuzzleModeChangedListener(m_owner);
                m_bRegisteredForPuzzleModeChange = false;
            }
        }

        public override void checkCollisions()
        {
        }

        public override void onOverlapsCallback(org.flixel.FlxSpriteCollisionEvent _event, int _callbackId)
        {
            // Object1 is read as the other actor in every case. The ids are the ones passed to the
            // overlap helpers from _updateFall and _updateSlide.
            switch (_callbackId)
            {
                case CallbackId_PieceBlocOverlapsExistingPhysics:
                    {
                        _handleFallingCollision(_event.Object1 as Actor);
                    } break;
                case CallbackId_PieceBlocOverlapsExistingCharacter:
                    {
                        Actor _other = (_event.Object1 as Actor);
                        // Only player or enemy materials in the player layer can stop or be
                        // crushed by a falling bloc.
                        if (isCharacter(_other))
                        {
                            _handleFallingCollision(_other);
                        }
                    } break;
                case CallbackId_PieceBlocOverlapsExistingEnnemy:
                    {
                        Actor _other = (_event.Object1 as Actor);
                        _other.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocCrush, m_owner);
                    } break;
            }

        }

        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_ActorInitDefaultColor:
                    {
                        if (Material == Actor.eActorMaterial.eActorMaterial_Paint)
                        {
                            _changeColorBasedOnProperties();
                        }
                        else
                        {
                            m_owner.color = Microsoft.Xna.Framework.Color.White;
                        }
                    } break;
                #region Material specific message
                case Actor.eGenericMessage.eGenericMessage_SlimeDropContact:
                    {
                        // Slime makes wood burn and ice melt, and sets TNT off through the drill
                        // path.
                        if (_isBurnable())
                        {
                            _launchBurn();
                        }
                        else if (_isMeltable())
                        {
                            _launchMelt();
                        }
                        else if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Tnt)
                        {
                            this.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_Drill, _sender);
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_BurningBlocContact:
                    {
                        if (_isBurnable())
                        {
                            _launchBurn();
                        }
                        else if (_isMeltable())
                        {
                            _launchMelt();
                        }
                        else if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Tnt)
                        {
                            this.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_Drill, _sender);
                        }
                        else if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Clay && Util.Utility.IsHorizontallyNearby(m_owner.getCenterX(), m_owner.width,
                                                                                                                                    _sender.getCenterX(), _sender.width, 0.9f))
                        {
                            handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PlayerRun, _sender);
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_EnnemyWalkContact:
                    {
                        if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Clay && Util.Utility.IsHorizontallyNearby(m_owner.getCenterX(), m_owner.width,
                                                                                                                              _sender.getCenterX(), _sender.width, 0.9f))
                        {
                            handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PlayerRun, _sender);
                        }
                    } break;
                #endregion

                #region Generic notification
                case Actor.eGenericMessage.eGenericMessage_PushToSlide:
                    {
                        // Sliding can start only while the bloc is not falling and is still in the
                        // LetLive state.
                        if (!m_bFalling && m_lifeControl == eLifeControl.eLifeControl_LetLive)
                        {
                            _setSliding(true);
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_PuzzleModeEnter:
                    {
                        if (m_lifeControl == eLifeControl.eLifeControl_Burning)
                        {
                            m_owner.play("burnFiged");
                        }
                        else if (m_bExploding)
                        {
                            // An exploding bloc's animation delay is set to zero here.
                            // PuzzleModeLeave restores it.
                            m_owner.CurAnim.changeDelay(0.0f);
                        }
                        else if (m_bFalling || m_bSliding || m_bCanFall || m_bCanSlide)
                        {
                            // Blocs that are moving or able to move are snapped onto whole grid
                            // cells.
                            _repositionnateFallingOrSlidingOnGrid();
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_PuzzleModeLeave:
                    {
                        
                        if (m_lifeControl == eLifeControl.eLifeControl_Burning)
                        {
                            m_owner.play("burn");
                        }
                        else if (m_bExploding)
                        {
                            m_owner.CurAnim.restaureOriginalDelay();
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_PuzzleModeExplode:
                    {
                        _destroy();
                    } break;
                case Actor.eGenericMessage.eGenericMessage_Kaboom:
                    {
                        _onKaboom();
                    } break;
                case Actor.eGenericMessage.eGenericMessage_BigSlimeDestroy:
                    {
                        // Dying is set before the sound check. The sound needs only m_bDestroyed,
                        // and _destroy still runs because it checks m_bDestroyed rather than
                        // Dying.
                        m_owner.Dying = true;

                        if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_UnbreakableAutoAnim){
                            m_owner.Level.BlocManager.diffuseRecomputeAutoAnimFlag(m_owner);
                        }

                        if (!m_bDestroyed){
                            m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_BigMamaDestroyBloc, m_owner);
                        }

                        _destroy();
                    } break;
                case Actor.eGenericMessage.eGenericMessage_PlayerRun:
                    {
                        // Clay is enabled to fall only when it sits on the grid with an empty slot
                        // below. The fall itself starts through _updateFall's wait.
                        if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Clay && m_bAlignedGridOverlap && !m_owner.Level.BlocManager.isBlocSlotBelowOccupied(m_owner))
                        {
                            _setCanFall(true);
                        }
                    } break;
                #endregion
                #region Drill message
                case Actor.eGenericMessage.eGenericMessage_TntBlow:
                    {
                        // TNT Untouchable (s'active depuis le source des éruptions)
                        if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Tnt)
                        {
                            // TNT hit by a blast starts its own countdown instead of being
                            // destroyed, which chains explosions with a delay.
                            handleGenericMessage(Actor.eGenericMessage.eGenericMessage_Drill, _sender);
                        }
                        else
                        {
                            if (_isBurnable())
                            {
                                // Wood destroyed by a blast still spreads fire to all eight
                                // neighbours.
                                _propagateNeighbourKill(true, Actor.eGenericMessage.eGenericMessage_BurningBlocContact);
                                if (m_bRegisteredForPuzzleModeChange)
                                {
                                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FireEnd, m_owner);
                                    _unregisterPuzzleModeChanged();
                                }
                            }

                            m_owner.Dying = true;
                            _destroy();
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_DrillFake:
                    {
                        // Cas improbable une TNT est taper par le drill
                        _handleDrillMessage(true);
                    } break;
                case Actor.eGenericMessage.eGenericMessage_Drill:
                    {
                        // Order of cases: non-slidable drillable blocs take the drill (paint only
                        // when its drillable parameter is non-zero). Explodable blocs take it and
                        // also push the driller back. Other non-slidable blocs only push the
                        // driller back.
                        if (!m_bCanSlide && Actor.CanBeDrilled(Material))
                        {
                            if (Material == Actor.eActorMaterial.eActorMaterial_Paint)
                            {
                                if (getIntParameter("drillable") == 0)
                                {
                                    _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocRepulsion, m_owner);
                                }
                                else
                                {
                                    _handleDrillMessage(false);
                                }
                            }
                            else
                            {
                                _handleDrillMessage(false);
                            }
                        }
                        else if(Actor.CanExplodeMaterial(m_owner.Material))
                        {
                            _handleDrillMessage(false);
                            _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocRepulsion, m_owner);
                        }
                        else if (!m_bCanSlide)
                        {
                            _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocRepulsion, m_owner);
                        }

                        // Slidable blocs take a fake drill. Once progress from earlier frames is
                        // above zero, the driller is forced back and the bloc is pushed to slide.
                        // The first drill message alone therefore never pushes.
                        if (m_bCanSlide)
                        {
                            _handleDrillMessage(true);
                            float _fBreakPct = m_elapsedDrillTime / m_drillTime;
                            if (_fBreakPct > 0.0f)
                            {
                                _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocRepulsionForced, m_owner);
                                m_owner.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PushToSlide, m_owner);
                            }
                        }
                    } break;
                #endregion
                case Actor.eGenericMessage.eGenericMessage_PlayerHitByJump:
                    {
                        // Ice and pink chocolate only shake on a jump hit.
                        if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Ice || m_owner.Material == Actor.eActorMaterial.eActorMaterial_PinkChocolate)
                        {
                            _launchShake();
                        }
                        else if (_canBeCollected() && !m_owner.Dying) // petit decay seulement si drillable et si pas en cours de suppression
                        {
                            _launchShake();
                            m_bDrilledFake = false;
                            // A real jump hit adds 75% of m_drillTime as drill progress. With 0.5
                            // s that is 0.375 per hit, so a second hit before decay passes 100%
                            // and kills the bloc.
                            _updateDrill(m_drillTime * 0.75f, true, false);
                        }
                        else if (Actor.CanExplodeMaterial(m_owner.Material))
                        {
                            handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DrillFake, _sender);
                            _launchShake();
                        }
                        else if (!Actor.IsConsirededAsGround(m_owner.Material))
                        {
                            _launchShake();
                        }

                        // The jumper always receives BlocStopJump, whatever the material.
                        _sender.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BlocStopJump, m_owner);
                    } break;
                case Actor.eGenericMessage.eGenericMessage_DoorObstructed:
                    {
                        // Starts the horizontal obstruct shake, which update ends after
                        // ShakeJumpTime.
                        if (!m_bObstructShake)
                        {
                            m_bObstructShake = true;
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_EatingBlocContact:
                    {
                        if (_isEatable())
                        {
                            _launchEat(_sender);
                        }
                    } break;
                case Actor.eGenericMessage.eGenericMessage_UpdateUpgrade:
                    {
                        // Nothing
                    } break;
                case Actor.eGenericMessage.eGenericMessage_ValidateUpgrade:
                    {
                        // Nothing
                    } break;
            }
        }

        /// <summary>
        /// Duration of the fly-to-player move in the die animation, in seconds.
        /// </summary>
        protected const float TimeMoveMax = 0.15f;
        protected void _launchMelt()
        {
            // Starts melting only from LetLive, so repeated contact does nothing. Registering for
            // puzzle-mode changes lets this bloc get puzzle-mode messages while it melts.
            if (m_lifeControl == eLifeControl.eLifeControl_LetLive)
            {
                m_lifeControl = eLifeControl.eLifeControl_Metlting;

                if (!m_bRegisteredForPuzzleModeChange)
                {
                    _registerPuzzleModeChanged();
                }

                if (Material == Actor.eActorMaterial.eActorMaterial_Ice)
                {
                    m_owner.Level.ParticleManager.emitterTrigger("IceExplode", m_owner.getCenterX(), m_owner.getCenterY());
                }
            }
        }

        protected void _launchEat(Actor _eater)
        {
            // Eating starts from LetLive with a known eater. An enemy eater's consistance must
            // match the chocolate colour. For any other eater, including a spreading neighbour,
            // the materials must be equal.
            if (m_lifeControl == eLifeControl.eLifeControl_LetLive && _eater != null)
            {
                bool _bPushing = false;
                Actor.eActorMaterial _blocMaterial = m_owner.Material;
                Actor.eActorMaterial _otherMaterial = _eater.Material;
                if (_otherMaterial == Actor.eActorMaterial.eActorMaterial_Ennemy)
                {
                    // The enemy's first behaviour is cast to EnnemyBehaviour to read its
                    // consistance.
                    EnnemyBehaviour _ebEater = (EnnemyBehaviour)_eater.getBehaviour(0);
                    if (_ebEater != null)
                    {
                        EnnemyBehaviour.eConsistance _eConsistance = _ebEater.getConsistance();
                        if ((_eConsistance == EnnemyBehaviour.eConsistance.eConsistance_black &&
                            _blocMaterial == Actor.eActorMaterial.eActorMaterial_BlackChocolate) ||
                            (_eConsistance == EnnemyBehaviour.eConsistance.eConsistance_brown &&
                            _blocMaterial == Actor.eActorMaterial.eActorMaterial_BrownChocolate) ||
                            (_eConsistance == EnnemyBehaviour.eConsistance.eConsistance_white &&
                            _blocMaterial == Actor.eActorMaterial.eActorMaterial_WhiteChocolate) ||
                            (_eConsistance == EnnemyBehaviour.eConsistance.eConsistance_pink &&
                            _blocMaterial == Actor.eActorMaterial.eActorMaterial_PinkChocolate))
                        {
                            _bPushing = true;
                        }
                    }
                }
                else if (_otherMaterial == _blocMaterial)
                {
                    _bPushing = true;
                }

                if (_bPushing)
                {
                    m_lifeControl = eLifeControl.eLifeControl_Eating;

                    if (!m_bRegisteredForPuzzleModeChange)
                    {
                        _registerPuzzleModeChanged();
                    }
                }
            }
        }


        protected void _launchBurn()
        {
            if (m_lifeControl == eLifeControl.eLifeControl_LetLive)
            {
                m_lifeControl = eLifeControl.eLifeControl_Burning;
                m_owner.play("burn");

                // The fire-start sound plays only when this call is the first to register for
                // puzzle-mode changes.
                if (!m_bRegisteredForPuzzleModeChange)
                {
                    _registerPuzzleModeChanged();

                    m_owner.Level.BlocSoundManager.triggerBlocSoundEvent(BELLERO.Managers.BTM.BlocksSoundsManager.eBlocSoundEvent.eBlocSoundEvent_FireBegin, m_owner);
                }

                // Each bloc set burning adds one to the burned-blocks counter.
                BELLERO.Managers.BTM.AchievementManager.Instance().incrementRaster("RAS_BURNED_BLOCKS", 1);
            }
        }

        protected void _launchShake()
        {
            // A shake already running is not restarted, so rapid hits do not extend it.
            if (!m_bJumpShake) // Be carrefull with the activation of Drill shake.
            {
                m_bJumpShake = true;
                m_elapsedJumpShakeTime = 0.0f;
            }
        }

        protected void _handleDrillMessage(bool _bFakeDrill)
        {
            // Drilling TNT starts its countdown. _setExploding ignores it unless the bloc can
            // explode.
            if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Tnt)
            {
                _setExploding(true);
            }
            // The flags are read on the next _updateDrill, which adds one frame of progress and
            // then clears m_bDrilled.
            m_bDrilled = true;
            m_bDrilledFake = _bFakeDrill;
        }

        protected void _checkPassiveFlag()
        {
        }

        public override void onLoadParamOverrideDone()
        {
            _checkPassiveFlag();
        }

        public override void render(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // A crack is drawn only for real drilling with progress. The shared sprite is moved
            // onto this bloc before each draw.
            if (!m_bDrilledFake && m_elapsedDrillTime > 0.0f)
            {
                m_BreakAnim.x = m_owner.x;
                m_BreakAnim.y = m_owner.y;

                float _fBreakPct = m_elapsedDrillTime / m_drillTime;
                // Below 50% shows the little crack, above 100% the full crack, and anything else
                // the average crack.
                if (_fBreakPct > 0.0f && _fBreakPct < 0.5f)
                {
                    m_BreakAnim.play("little");
                }
                else
                {
                    if (_fBreakPct > 1.0f)
                    {
                        if (m_bDrilledFake)
                        {
                            m_BreakAnim.play("little");
                        }
                        else
                        {
                            m_BreakAnim.play("full");
                        }
                    }
                    else// Average break
                    {
                        if (m_bDrilledFake)
                        {
                            m_BreakAnim.play("little");
                        }
                        else
                        {
                            m_BreakAnim.play("avg");
                        }
                    }
                }

                // Scale follows the owner, so the crack shrinks with the bloc during the die
                // animation.
                m_BreakAnim.scaleX = m_owner.scaleX;
                m_BreakAnim.scaleY = m_owner.scaleY;
                m_BreakAnim.render(spriteBatch);
            }
        }

        protected void _chestDrilled()
        {
            // In community mode the limitContent parameter decides the flag passed to the
            // flying-material emitter. Otherwise the flag is always true. The chest is destroyed
            // right after the emitter starts.
            if (BELLERO.BTM.GameVars.GameCommunityMode())
            {
                m_owner.Level.ParticleManager.startFlyingMaterialEmitter (this, getIntParameter ("limitContent") > 0);
            }
            else
            {
                m_owner.Level.ParticleManager.startFlyingMaterialEmitter(this, true);
            }
            _destroy();
        }
    }
}
