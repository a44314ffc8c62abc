/*
 * Animates up to four small block sprites that fly from an emitter to the player and, on arrival,
 * add their material to the player's stock. The constructor preallocates the four actors, hidden.
 * init reads material counts from the emitter's integer parameters, places one actor per unit at
 * the corners around the emitter and adds them to a group. update runs each frame: it moves every
 * actor toward the player's current centre, and once all have arrived it asks the manager to stop
 * this effect. When units exceed four and clamping is off, the surplus gets no sprite; it is only
 * counted and granted in one step when the effect ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using org.flixel;


namespace BELLERO
{
    namespace Managers
    {
        namespace BTM
        {
            namespace Particle
            {
                public class RetreiveMaterialParticleEffect
                {
                    ParticleManager m_manager;                    
                    /// <summary>
                    /// Fixed pool size. All the per-slot arrays below are indexed by slot 0 to
                    /// MaxActors-1.
                    /// </summary>
                    const int MaxActors = 4;
                    /// <summary>
                    /// Seconds each actor takes to travel from its start point to the player.
                    /// </summary>
                    static float TimeMoveMax = 0.25f;
                    int m_numActor = 0;
                    Actor[] m_actors = new Actor[MaxActors];
                    bool[] m_finished = new bool[MaxActors];
                    float[] m_elapsed = new float[MaxActors];
                    float[] m_speed = new float[MaxActors];
                    float[] m_initx = new float[MaxActors];
                    float[] m_inity = new float[MaxActors];
                    bool m_bClampNumMaterial = true;
                    /// <summary>
                    /// Per collectable material, the number of units that got no visible actor. It
                    /// is allocated only in community mode.
                    /// </summary>
                    int[] m_hiddenActorMaterialExraCount = null;
                    /// <summary>
                    /// Signs of the x and y offset for slots 0 to 3, so each of the four actors
                    /// lands on a different corner around the emitter centre.
                    /// </summary>
                    static Vector2[] InitPosOffsetsFactor = new Vector2[4] { new Vector2(-1.0f, -1.0f), new Vector2(1.0f, -1.0f), new Vector2(-1.0f, 1.0f), new Vector2(1.0f, 1.0f) };

                    public RetreiveMaterialParticleEffect(ParticleManager _manager, bool _bClampNumMaterial)
                    {
                        m_manager = _manager;
                        
                        for (int ii = 0; ii < MaxActors; ++ii)
                        {
                            m_actors[ii] = ResourcesLibrary.Instance.InstanciateActor("allblocks", m_manager.Level);
                            m_actors[ii].reinitValueBBoxTweakRelated();
                            m_actors[ii].scale = 0.45f;
                            m_actors[ii].visible = false;
                        }
                        m_bClampNumMaterial = _bClampNumMaterial;
                        // Outside community mode clamping is forced on, so the surplus array is
                        // never touched and stays null.
                        if (BELLERO.BTM.GameVars.GameCommunityMode())
                        {
                            m_hiddenActorMaterialExraCount = new int[Actor.NumCollectableMat];
                        } else
                        {
                            m_bClampNumMaterial = true;
                        }

                    }

                    public void init(BELLERO.Behaviour _emitter, BelleroGroup _group)
                    {
                        _init(_emitter, _group);
                    }

                    protected void _init(BELLERO.Behaviour _emitter, BelleroGroup _group)
                    {
                        Actor.eActorMaterial materialEnum = Actor.eActorMaterial.eActorMaterial_Unknown;
                        // Resets the per-slot state so the pooled effect can be reused. m_initx
                        // and m_inity need no reset because every slot in use is rewritten below.
                        Array.Clear(m_finished, 0, m_finished.Length);
                        Array.Clear(m_elapsed, 0, m_elapsed.Length);
                        Array.Clear(m_speed, 0, m_speed.Length);
                        m_numActor = 0;
                        int value = 0;
                        Actor actor;
                        string materialName;
                        float xCenter = _emitter.Owner.getCenterX();
                        float yCenter = _emitter.Owner.getCenterY();


                        // Surplus counts are kept only when not clamping, which can only happen in
                        // community mode, where the array exists.
                        if (!m_bClampNumMaterial)
                        {
                            Array.Clear(m_hiddenActorMaterialExraCount, 0, m_hiddenActorMaterialExraCount.Length);
                        }


                        foreach (KeyValuePair<string, BELLERO.BehaviourParameter<int>> kvp in _emitter.IntParamsDictionary)
                        {
                            value = kvp.Value.getValue();
                            materialName = kvp.Key;
                            // A parameter with an empty name or an unknown material name maps to
                            // Unknown and is skipped. Counts of zero or less are skipped too.
                            if (materialName != null && materialName.Length > 0 && Actor.MaterialNameEnumDictionnary.ContainsKey(materialName))
                            {
                                materialEnum = Actor.MaterialNameEnumDictionnary[materialName];
                            }
                            else
                            {
                                materialEnum = Actor.eActorMaterial.eActorMaterial_Unknown;
                            }
                            if (value > 0 && materialEnum != Actor.eActorMaterial.eActorMaterial_Unknown)
                            {
                                for (int ii = 0; ii < value; ++ii)
                                {
                                    // Slots are filled in dictionary order across all materials,
                                    // so the first four units overall get sprites. The literal 4
                                    // equals MaxActors.
                                    if (m_numActor < 4)
                                    {
                                        actor = m_actors[m_numActor];

                                        actor.Material = materialEnum;
                                        actor.play(kvp.Key);
                                        // Example: with width 20 and scale 0.45, the scaled
                                        // half-offset is 20*0.45*0.5 = 4.5. Slot 0 gets x =
                                        // xCenter - 4.5 - 10 and slot 1 gets xCenter + 4.5 - 10,
                                        // so the two are 9 apart.
                                        actor.x = xCenter + InitPosOffsetsFactor[m_numActor].X * actor.width * actor.scale * 0.5f - actor.width * 0.5f;
                                        actor.y = yCenter + InitPosOffsetsFactor[m_numActor].Y * actor.height * actor.scale * 0.5f - actor.height * 0.5f;
                                        // The flight's start point is recorded as the actor's
                                        // centre, the same reference _updateSingleBloc uses for
                                        // its target.
                                        m_initx[m_numActor] = actor.getCenterX();
                                        m_inity[m_numActor] = actor.getCenterY();
                                        actor.visible = true;
                                        ++m_numActor;
                                    } else if (!m_bClampNumMaterial && materialEnum != Actor.eActorMaterial.eActorMaterial_Unknown)
                                    {
                                        try
                                        {
                                            // The index is the material enum shifted by
                                            // FirstCollectableMatIdHACK. If that index falls
                                            // outside the array, the exception is swallowed and
                                            // that unit is not counted.
                                            m_hiddenActorMaterialExraCount[((int)(materialEnum) - Actor.FirstCollectableMatIdHACK)]++;
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                            }
                        }

                        // Only the filled slots join the group. deinit removes the same slots, so
                        // m_numActor must not change between the two calls.
                        for (int jj = 0; jj < m_numActor; ++jj)
                        {
                            _group.add(m_actors[jj]);
                        }
                    }

                    public void deinit(BelleroGroup _group)
                    {
                        for (int ii = 0; ii < m_numActor; ++ii)
                        {
                            _group.remove(m_actors[ii]);
                        }
                    }

                    /// <summary>
                    /// Moves one actor in a straight line from its start centre to the player's
                    /// centre as read this frame, so the target follows a moving player. The
                    /// interpolation fraction is elapsed / TimeMoveMax: at 0.125 s the actor is
                    /// halfway. Elapsed is checked before it is advanced, so arrival is handled on
                    /// the first call where it already exceeds 0.25 s. On arrival the actor is
                    /// hidden and, if its material is known, the player behaviour receives an
                    /// increment message carrying the actor. From then on the finished slot is
                    /// skipped.
                    /// </summary>
                    private void _updateSingleBloc(int _id)
                    {
                        if (!m_finished[_id])
                        {
                            Actor single = m_actors[_id];

                            float destx = m_manager.Level.MainPlayer.getCenterX();
                            float desty = m_manager.Level.MainPlayer.getCenterY();

                            float xx, yy;
                            float currentElapsed = m_elapsed[_id];
                            xx = MathHelper.Lerp(m_initx[_id], destx, currentElapsed / TimeMoveMax);
                            yy = MathHelper.Lerp(m_inity[_id], desty, currentElapsed / TimeMoveMax);

                            single.x = xx - single.width * 0.5f;
                            single.y = yy - single.height * 0.5f;
                            if (currentElapsed > TimeMoveMax)
                            {
                                m_finished[_id] = true;
                                single.visible = false;
                                if (single.Material != Actor.eActorMaterial.eActorMaterial_Unknown)
                                {
                                    m_manager.Level.MainPlayerBehaviour.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_IncrementMaterialStock, single);
                                }
                            }
                            currentElapsed += FlxG.elapsed;
                            m_elapsed[_id] = currentElapsed;

                        }
                    }

                    /// <summary>
                    /// True when no slot is still flying. This includes the case of zero actors, so
                    /// an emitter with no valid materials stops on its first update.
                    /// </summary>
                    protected bool _allFinished()
                    {
                        for (int ii = 0; ii < m_numActor; ++ii)
                        {
                            if (!m_finished[ii])
                            {
                                return false;
                            }
                        }

                        return true;
                    }

                    public void update()
                    {
                        // In puzzle mode the effect is frozen: no movement, no time passes, and it
                        // does not stop.
                        if (m_manager.Level.PuzzleMode)
                        {
                            return;
                        }

                        if (_allFinished())
                        {
                            // Once all flights end, the manager is asked to stop this effect. The
                            // surplus counts are then granted and zeroed, so a later call does not
                            // add them again.
                            m_manager.stopMPartEmitter(this);
                            if (BELLERO.BTM.GameVars.GameCommunityMode())
                            {
                                for (int ii = 0; ii < m_hiddenActorMaterialExraCount.Length; ++ii)
                                {
                                    if (m_hiddenActorMaterialExraCount[ii] > 0)
                                    {
                                        m_manager.Level.MainPlayerBehaviour.increaseDecreaseCollectableIndex(ii, true, m_hiddenActorMaterialExraCount[ii]);
                                        m_hiddenActorMaterialExraCount[ii] = 0;
                                    }
                                }
                            }
                        } else
                        {
                            for (int ii = 0; ii < m_numActor; ++ii)
                            {
                                _updateSingleBloc(ii);
                            }
                        }
                    }


                }
            }
        }
    }
}
