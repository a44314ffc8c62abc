/*
 * DialogStep is a read-only record of a text id, a portrait animation id and a timer, all fixed at
 * construction. BlocksSoundsManager turns block gameplay events into sound playback. Sound asset
 * names are first registered in a static string library through AddSoundToLibrary. The first
 * manager constructed then loads every sound into static FlxSound fields that all later instances
 * share. triggerBlocSoundEvent dispatches each event: some one-shot sounds are limited to one play
 * per frame by flags that update() clears, and the fall and fire loops are reference-counted
 * across begin and end events.
 */
using System;
using System.Collections.Generic;
using org.flixel;
using Microsoft.Xna.Framework;

namespace BELLERO.Managers.BTM
{
    /// <summary>
    /// Holds one dialog step; the three values have getters only, so a step cannot change after it
    /// is built.
    /// </summary>
    public class DialogStep
    {
        //----------------------------------------------
        // protected members.
        //----------------------------------------------
        protected String m_txtId;
        protected float m_timer;
        protected String m_portraitAnim;

        //----------------------------------------------
        // public accessors.
        //----------------------------------------------
        public String TextId
        {
            get
            {
                return m_txtId;
            }
        }

        public float Timer
        {
            get
            {
                return m_timer;
            }
        }

        public String PortraitAnimId
        {
            get
            {
                return m_portraitAnim;
            }
        }

        //----------------------------------------------
        // ctor.
        //----------------------------------------------
        public DialogStep(String _txtId, String _portraitAnim, float _timer)
        {
            m_txtId = _txtId;
            m_portraitAnim = _portraitAnim;
            m_timer = _timer;
        }
    }

    /// <summary>
    /// One instance is tied to a Level, whose MainPlayer is used as the listener for positional
    /// playback; the sounds themselves are static and shared across instances.
    /// </summary>
    public class BlocksSoundsManager
    {
        //----------------------------------------------
        // eBlocSoundEvent.
        // Sound events triggered by the bloc sound manager.
        //----------------------------------------------
        public enum eBlocSoundEvent
        {
            eBlocSoundEvent_Land,
            eBlocSoundEvent_Shake,
            eBlocSoundEvent_FallBegin,
            eBlocSoundEvent_FallEnd,
            eBlocSoundEvent_FireBegin,
            eBlocSoundEvent_FireEnd,
            eBlocSoundEvent_TntTrigger,
            eBlocSoundEvent_TntBip,
            eBlocSoundEvent_TntExplode,
            eBlocSoundEvent_BigMamaDestroyBloc,
            eBlocSoundEvent_FireDropBorn,
            eBlocSoundEvent_FireDropSplash,
            eBlocSoundEvent_LittleSlimeCrush,
            eBlocSoundEvent_AllOreGathered,
            eBlocSoundEvent_BlockBreak,
            eBlocSoundEvent_BlockSpecial
        };

        //----------------------------------------------
        // static attributes.
        //----------------------------------------------
        private static Dictionary<String,String> BlocSoundsLibrary = new Dictionary<String,String>(20);
        /// <summary>
        /// Shared by every instance: once true, later constructors skip loading and reuse the same
        /// static FlxSound objects.
        /// </summary>
        protected static bool SoundInitialized = false;

        //----------------------------------------------
        // Sounds attributes.
        //----------------------------------------------
        static FlxSound m_sndLanding = null;
        static FlxSound m_littleSlimCrush = null;
        static FlxSound m_sndBigDestroy = null;
        static FlxSound m_sndBlocOreGathered = null;
        static FlxSound m_sndFireDropBorn = null;
        static FlxSound m_sndFireDropSplash = null;
        /// <summary>
        /// Per-instance emit positions for distance-attenuated playback, written by
        /// _checkTriggerAttenuatedSound and read by _updateNearestSound.
        /// </summary>
        Vector2 m_sndBigDestroyEmitPos = Vector2.Zero;
        Vector2 m_sndFireDropBornEmitPos = Vector2.Zero;
        Vector2 m_sndFireDropSplashEmitPos = Vector2.Zero;

        static FlxSound m_sndShakingDefault = null;
        static FlxSound m_sndShakingIce = null;
        static FlxSound m_sndShakingClay = null;
        static FlxSound m_sndShakingObsidian = null;
        static FlxSound m_sndShakingSand = null;

        static FlxSound m_sndFallLoop = null;
        static FlxSound m_sndFireLoop = null;
        static FlxSound m_sndTntExplode = null;
        static FlxSound m_sndTntBip = null;
        static FlxSound m_sndBlocBreak = null;
        static FlxSound m_sndBlocSpecial = null;
        static FlxSound m_sndTntTrigger = null;

        //----------------------------------------------
        // private attributes.
        //----------------------------------------------
        Level m_level;

        //----------------------------------------------
        // Bloc sound action counters.
        //----------------------------------------------
        int m_fallingBlocCounter;
        /// <summary>
        /// Counts blocks currently falling or burning, so one shared loop keeps playing while any
        /// of them is active.
        /// </summary>
        int m_burningBlocCounter;

        //----------------------------------------------
        // bloc sound action manager.
        //----------------------------------------------
        public static void AddSoundToLibrary(string _id, string _value)
        {
            // The indexer assignment replaces the value of an id that is already present instead
            // of throwing, so the last registration for an id wins.
            BlocSoundsLibrary[_id] = _value;
        }

        //----------------------------------------------
        // ctor.
        //----------------------------------------------
        public BlocksSoundsManager(Level _level)
        {
            m_level = _level;
            // Every key read in _buildSounds must already be registered, because a missing key
            // makes the Dictionary indexer throw KeyNotFoundException.
            _buildSounds();
        }

        public void destroy()
        {
            // Only the two looping sounds need an explicit stop; the counters are not reset here.
            m_sndFallLoop.stop();
            m_sndFireLoop.stop();
        }

        protected void _buildSounds()
        {
            // Loading happens once per process, not once per level, because the guard and the
            // sound fields are static.
            if (!SoundInitialized)
            {
                m_sndBlocOreGathered = new FlxSound();
                // One-shot sounds pass false as the second argument and true as the last; only the
                // two loops below invert that pair, which is the same pattern _createSound derives
                // from _bLoop.
                m_sndBlocOreGathered.loadEmbedded(BlocSoundsLibrary["SndBlocOreGathered"], false, true, true);

                m_sndFireDropBorn = new FlxSound();
                m_sndFireDropBorn.loadEmbedded(BlocSoundsLibrary["SndBlocFireDropBorn"], false, true, true);

                m_sndFireDropSplash = new FlxSound();
                m_sndFireDropSplash.loadEmbedded(BlocSoundsLibrary["SndBlocFireDropSplash"], false, true, true);

                m_sndBigDestroy = new FlxSound();
                m_sndBigDestroy.loadEmbedded(BlocSoundsLibrary["SndBlocDestroy"], false, true, true);

                m_sndLanding = new FlxSound();
                m_sndLanding.loadEmbedded(BlocSoundsLibrary["SndBlocLand"], false, true, true);

                m_littleSlimCrush = new FlxSound();
                m_littleSlimCrush.loadEmbedded(BlocSoundsLibrary["SndSlimeCrush"], false, true, true);

                m_sndShakingDefault = new FlxSound();
                m_sndShakingDefault.loadEmbedded(BlocSoundsLibrary["SndBlocShakeDefault"], false, true, true);

                m_sndShakingIce = new FlxSound();
                m_sndShakingIce.loadEmbedded(BlocSoundsLibrary["SndBlocShakeIce"], false, true, true);

                m_sndShakingClay = new FlxSound();
                m_sndShakingClay.loadEmbedded(BlocSoundsLibrary["SndBlocShakeClay"], false, true, true);

                m_sndShakingObsidian = new FlxSound();
                m_sndShakingObsidian.loadEmbedded(BlocSoundsLibrary["SndBlocShakeObsidian"], false, true, true);

                m_sndShakingSand = new FlxSound();
                m_sndShakingSand.loadEmbedded(BlocSoundsLibrary["SndBlocShakeSand"], false, true, true);

                m_sndBlocBreak = new FlxSound();
                m_sndBlocBreak.loadEmbedded(BlocSoundsLibrary["SndBlocBreak"], false, true, true);

                m_sndBlocSpecial = new FlxSound();
                m_sndBlocSpecial.loadEmbedded(BlocSoundsLibrary["SndBlocSpecial"], false, true, true);

                m_sndFallLoop = new FlxSound();
                // The fall and fire loops are the only sounds loaded with the second argument true
                // and the last false.
                m_sndFallLoop.loadEmbedded(BlocSoundsLibrary["SndBlocFallLoop"], true, true, false);

                m_sndFireLoop = new FlxSound();
                m_sndFireLoop.loadEmbedded(BlocSoundsLibrary["SndBlocFireLoop"], true, true, false);

                m_sndTntExplode = new FlxSound();
                m_sndTntExplode.loadEmbedded(BlocSoundsLibrary["SndBlocTntExplode"], false, true, true);

                m_sndTntBip = new FlxSound();
                m_sndTntBip.loadEmbedded(BlocSoundsLibrary["SndBlocTntBip"], false, true, true);

                m_sndTntTrigger = new FlxSound();
                m_sndTntTrigger.loadEmbedded(BlocSoundsLibrary["SndBlocTntTrigger"], false, true, true);

                // The flag is set only after every load has returned, so an exception on a missing
                // key leaves it false and the next construction tries all loads again.
                SoundInitialized = true;
            }
        }

        /// <summary>
        /// Applies the same loading pattern with a parameter: _bLoop is passed as the second
        /// argument and its negation as the last, matching the one-shot and loop calls above.
        /// </summary>
        protected void _createSound(out FlxSound _snd, string _id, bool _bLoop)
        {
            _snd = new FlxSound();
            _snd.loadEmbedded(BlocSoundsLibrary[_id], _bLoop, true, !_bLoop);
        }

        public void muteLoopedSounds(bool _bVolumeToZero)
        {
            // Only the volume changes and playback continues, so passing false restores full
            // volume (1.0) without restarting either loop.
            float volume = _bVolumeToZero ? 0.0f : 1.0f;
            m_sndFireLoop.volume = volume;
            m_sndFallLoop.volume = volume;
        }

        /// <summary>
        /// Each flag allows its sound to play only once between update calls, however many blocks
        /// trigger it in the same frame.
        /// </summary>
        bool m_sndTntBipThisFrame = false;
        bool m_sndSndBreakThisFrame = false;
        bool m_sndTntTriggerThisFrame = false;

        /// <summary>
        /// Clearing the flags lets the throttled TNT bip, break and TNT trigger sounds play again;
        /// if update is never called, each of them plays only once.
        /// </summary>
        public void update()
        {
            m_sndTntBipThisFrame = false;
            m_sndSndBreakThisFrame = false;
            m_sndTntTriggerThisFrame = false;
        }

        /// <summary>
        /// When a candidate was chosen, this plays the sound at the stored emit position, using the
        /// player's center as the listener. It then clears the flag and resets the nearest distance
        /// to float.MaxValue, so the next frame's triggerers are compared from scratch.
        /// </summary>
        protected void _updateNearestSound(ref bool _playThisFrame, ref FlxSound _sound, ref Vector2 _emitPos, ref float _nearestDistance)
        {
            if (_playThisFrame)
            {
                _sound.play(_emitPos.X, _emitPos.Y, m_level.MainPlayer.getCenterX(), m_level.MainPlayer.getCenterY());
                _playThisFrame = false;
                _nearestDistance = float.MaxValue;
            }
        }

        /// <summary>
        /// Keeps the triggerer closest to the player, comparing squared distances so no square root
        /// is needed. Example: with the nearest at 100, a triggerer at 64 replaces it and moves the
        /// emit position, while one at 144 is ignored.
        /// </summary>
        protected void _checkTriggerAttenuatedSound(Actor _triggerer, ref float _nearestDistance, ref Vector2 _emitPos, ref bool _playThisFrame)
        {
            float distToActorSqrd = m_level.MainPlayer.distanceSquared(_triggerer);
            if (distToActorSqrd < _nearestDistance)
            {
                _nearestDistance = distToActorSqrd;
                _emitPos.X = _triggerer.getCenterX();
                _emitPos.Y = _triggerer.getCenterY();
                _playThisFrame = true;
            }
        }

        /// <summary>
        /// Only the Shake case reads _triggerer, to get its material; every other event ignores
        /// that argument.
        /// </summary>
        public void triggerBlocSoundEvent(eBlocSoundEvent _sndEvent, Actor _triggerer)
        {
            switch (_sndEvent)
            {
                case eBlocSoundEvent.eBlocSoundEvent_AllOreGathered:
                    m_sndBlocOreGathered.play();
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_LittleSlimeCrush:
                    m_littleSlimCrush.play();
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_Land:
                    m_sndLanding.play();
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_Shake:
                    _shakeDependingMaterial(_triggerer.Material);
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_FallBegin:
                    // Starts the shared fall loop on the first falling block and only counts later
                    // ones.
                    _loopingSoundBegin(m_sndFallLoop, ref m_fallingBlocCounter);
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_FallEnd:
                    _loopSoundEnd(m_sndFallLoop, ref m_fallingBlocCounter);
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_FireBegin:
                    _loopingSoundBegin(m_sndFireLoop, ref m_burningBlocCounter);
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_FireEnd:
                    _loopSoundEnd(m_sndFireLoop, ref m_burningBlocCounter);
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_TntTrigger:
                    // Extra TNT trigger events in the same frame are dropped until update clears
                    // the flag.
                    if (!m_sndTntTriggerThisFrame)
                    {
                        m_sndTntTrigger.play();
                        m_sndTntTriggerThisFrame = true;
                    }
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_TntExplode:
                    // Explosions and the cases with no flag play on every event, so several in one
                    // frame overlap.
                    m_sndTntExplode.play();
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_TntBip:
                    {
                        if (!m_sndTntBipThisFrame)
                        {
                            m_sndTntBip.play();
                            m_sndTntBipThisFrame = true;
                        }
                    }
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_BlockBreak:
                    if (!m_sndSndBreakThisFrame)
                    {
                        m_sndBlocBreak.play();
                        m_sndSndBreakThisFrame = true;
                    }
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_BlockSpecial:
                    m_sndBlocSpecial.play();
                    break;

                // These three events are accepted but play nothing in this method.
                case eBlocSoundEvent.eBlocSoundEvent_BigMamaDestroyBloc:
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_FireDropBorn:
                    break;

                case eBlocSoundEvent.eBlocSoundEvent_FireDropSplash:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Chooses the shake sound from the block material; Stone and any material not listed use
        /// the default shake sound.
        /// </summary>
        protected void _shakeDependingMaterial(Actor.eActorMaterial _material)
        {
            switch (_material)
            {
                case Actor.eActorMaterial.eActorMaterial_Ice:
                    m_sndShakingIce.play();
                    break;

                case Actor.eActorMaterial.eActorMaterial_Clay:
                    m_sndShakingClay.play();
                    break;

                case Actor.eActorMaterial.eActorMaterial_Obsidian:
                    m_sndShakingObsidian.play();
                    break;

                case Actor.eActorMaterial.eActorMaterial_Sand:
                    m_sndShakingSand.play();
                    break;

                case Actor.eActorMaterial.eActorMaterial_Stone:
                default:
                    m_sndShakingDefault.play();
                    break;
            }
        }

        /// <summary>
        /// The loop is started only on the transition from 0 to 1, and only if it is not already
        /// playing. Example: three FallBegin events give a counter of 3 and a single play call.
        /// </summary>
        protected void _loopingSoundBegin(FlxSound _snd, ref int _counter)
        {
            if (_counter == 0)
            {
                if (!_snd.playing)
                {
                    _snd.play();
                }
            }

            _counter++;
        }

        /// <summary>
        /// Decrements the counter and stops the loop when it reaches 0. Example: with the counter
        /// at 2, the first end leaves 1 and the sound keeps playing, and the second stops it. An
        /// end event arriving at 0 stops the sound and leaves the counter at 0, so it never goes
        /// negative.
        /// </summary>
        protected void _loopSoundEnd(FlxSound _snd, ref int _counter)
        {
            if (_counter > 0)
            {
                _counter--;

                if (_counter == 0)
                {
                    _snd.stop();
                }
            }
            else
            {
                _snd.stop();
            }
        }
    }
}
