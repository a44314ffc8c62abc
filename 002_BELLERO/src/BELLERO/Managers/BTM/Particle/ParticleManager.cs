/*
 * Manages the pooled particle effects of a level and advances them each frame. Kaboom effects and
 * material-retrieval effects follow the same pattern. They are popped from a stack cache and
 * started, then queued in a to-add list while an update is running, because the active list is
 * being enumerated. Once stopped, they are queued for removal, deinitialised and pushed back into
 * the cache. Generic FlxEmitters are pooled by id string: emitterUseBegin and emitterUseEnd borrow
 * and return manual ones, while emitterTrigger starts auto ones at a centre point. update drops an
 * auto emitter once it has no living particles. Everything is drawn through the level's
 * particle-effects layer group.
 */
using System.Collections.Generic;
using org.flixel;

namespace BELLERO.Managers.BTM.Particle
{
    public class ParticleManager
    {   public enum eParticleEmitterType
        {
            eParticleEmitterType_TntKaboom
        }

        private BelleroGroup                 m_renderingGroup        = null;

        /// <summary>
        /// True only while _updateKaboom and _updateFlying run. The start methods read it to decide
        /// whether to add to the active list directly or defer the add.
        /// </summary>
        private bool                     m_bUpdating             = false;
        private Level m_level;     
        public Level Level { get { return m_level; } }

        #region Retreive Material particle effect members
        /// <summary>
        /// For each effect kind, the four collections hold the effects being updated, the pending
        /// adds, the pending removals and the idle instances. The 20 is initial capacity, not a
        /// limit.
        /// </summary>
        List<RetreiveMaterialParticleEffect>  m_activesMPart      = new List<RetreiveMaterialParticleEffect>(20);
        List<RetreiveMaterialParticleEffect>  m_toAddMPart        = new List<RetreiveMaterialParticleEffect>(20);
        List<RetreiveMaterialParticleEffect>  m_toRemoveMPart     = new List<RetreiveMaterialParticleEffect>(20);
        Stack<RetreiveMaterialParticleEffect> m_cachedMPart       = new Stack<RetreiveMaterialParticleEffect>(20);
        #endregion

        #region Kaboom particle effect members
        List<KaboomParticleEffect>            m_activesKaboom     = new List<KaboomParticleEffect>(20);
        List<KaboomParticleEffect>            m_toAddKaboom       = new List<KaboomParticleEffect>(20);
        List<KaboomParticleEffect>            m_toRemoveKaboom    = new List<KaboomParticleEffect>(20);
        Stack<KaboomParticleEffect>           m_cachedKaboom      = new Stack<KaboomParticleEffect>(20);
        #endregion

        #region Generic emitter members
        /// <summary>
        /// Stacks of idle emitters, keyed by the emitter id passed to the factory.
        /// </summary>
        Dictionary<string, Stack<FlxEmitter>>   m_poolEmitter            = new Dictionary<string,Stack<FlxEmitter>>(20);
        List<FlxEmitter>                        m_activeManualEmitter    = new List<FlxEmitter>(20);
        /// <summary>
        /// Emitters started by _emitterTrigger; update watches them until their particles die out.
        /// </summary>
        List<FlxEmitter>                        m_activeAutoEmitter      = new List<FlxEmitter>(20);
        /// <summary>
        /// A scratch list, so m_activeAutoEmitter is never modified while it is being scanned.
        /// </summary>
        List<FlxEmitter>                        m_activeAutoEmitterToRemove = new List<FlxEmitter>(20);
        #endregion
        
        public ParticleManager(Level _level)
        {
            m_level             = _level;
            m_renderingGroup    = _level.LayerParticleEffects;

            _initPools();
        }

        /// <summary>
        /// Pre-builds 20 kaboom effects only; material effects are always created on demand.
        /// </summary>
        protected void _initPools()
        {
            // Kaboom
            for(int i=0; i<20; ++i)
            {
                m_cachedKaboom.Push(new KaboomParticleEffect(this));
            }
        }

        // Kaboom emitter (big explosion like a TNT)
        public void startKaboomEmitter(float _cx, float _cy, Actor _kaboomEventReceiver, Microsoft.Xna.Framework.Color _color)
        {
            KaboomParticleEffect kpe = null;

            // An empty cache is refilled with a fresh instance, so the pool grows as needed and
            // never runs dry.
            if(m_cachedKaboom.Count == 0)
            {
                m_cachedKaboom.Push(new KaboomParticleEffect(this));
            }

            kpe = m_cachedKaboom.Pop();
            kpe.init(_kaboomEventReceiver, _cx, _cy, m_renderingGroup, _color);    

            // Adding during update would change m_activesKaboom while it is being enumerated and
            // throw InvalidOperationException. The effect is instead queued and merged at the
            // start of the next _updateKaboom.
            if(!m_bUpdating)
            {
                m_activesKaboom.Add(kpe);
            }
            else
            {
                m_toAddKaboom.Add(kpe);
            }
        }


        // Fetch material, a particle system that suck/attract material
        public void startFlyingMaterialEmitter(Behaviour _spawnerBehaviour, bool _bClampNumMaterial)
        {
            RetreiveMaterialParticleEffect mpart = null;

            // _bClampNumMaterial takes effect only when a new instance is built here; a reused
            // cached instance keeps the value it was constructed with.
            if( m_cachedMPart.Count == 0 )
            {
                m_cachedMPart.Push(new RetreiveMaterialParticleEffect(this, _bClampNumMaterial));
            }

            mpart = m_cachedMPart.Pop();
            mpart.init(_spawnerBehaviour, m_renderingGroup);

            if(!m_bUpdating)
            {
                m_activesMPart.Add(mpart);
            }
            else
            {
                m_toAddMPart.Add(mpart);
            }
        }

        public void update()
        {
            m_bUpdating = true;

            _updateKaboom();
            _updateFlying();

            m_bUpdating = false;

            // monitor pooled emitter lifecycle
            if(m_activeAutoEmitter.Count > 0)
            {
                for(int i=0; i<m_activeAutoEmitter.Count; ++i)
                {
                    // A count of zero or less means the emitter has no living particles left.
                    if(m_activeAutoEmitter[i].countLivingFast <= 0)
                    {
                        m_activeAutoEmitterToRemove.Add(m_activeAutoEmitter[i]);
                    }
                }
            }

            if(m_activeAutoEmitterToRemove.Count > 0)
            {
                for(int i=0; i<m_activeAutoEmitterToRemove.Count; ++i)
                {
                    // Removing the emitter from the rendering group stops it from being drawn.
                    m_activeAutoEmitter.Remove(m_activeAutoEmitterToRemove[i]);
                    m_renderingGroup.remove(m_activeAutoEmitterToRemove[i]);    
                }

                m_activeAutoEmitterToRemove.Clear();
            }
        }

        /// <summary>
        /// Asks the factory to reapply its parameters to every manual emitter. The ref points at
        /// the local copy of the reference, so the list keeps its original object whatever the
        /// factory assigns.
        /// </summary>
        protected void _reloadEmitterAttribs()
        {
            if(m_activeManualEmitter.Count > 0)
            {
                for(int i=0; i<m_activeManualEmitter.Count; ++i)
                {
                    FlxEmitter e = m_activeManualEmitter[i];
                    ParticleEmitterFactory.Instance.reinitEmitterParameter(ref e);                    
                }
            }
        }

        /// <summary>
        /// Runs in three steps: merge pending adds, update every active effect, then apply the
        /// removals queued by stopKaboomEmitter during those updates. A stopped effect therefore
        /// still gets its update for that frame.
        /// </summary>
        protected void _updateKaboom()
        {
            if(m_toAddKaboom.Count > 0)
	        {
                foreach(KaboomParticleEffect kpe in m_toAddKaboom)
                      m_activesKaboom.Add(kpe);

                  m_toAddKaboom.Clear();
	        }

            if(m_activesKaboom.Count > 0)
            {
                foreach (KaboomParticleEffect kpe in m_activesKaboom)
                {
                    kpe.update();
                }
            }

            if (m_toRemoveKaboom.Count > 0)
            {
                foreach (KaboomParticleEffect kpe in m_toRemoveKaboom)
                {
                    // Deinit detaches the effect from the rendering group before the effect is
                    // returned to the cache for reuse.
                    kpe.deinit(m_renderingGroup);
                    m_activesKaboom.Remove(kpe);
                    m_cachedKaboom.Push(kpe);
                }

                m_toRemoveKaboom.Clear();
            }
        }

        /// <summary>
        /// Uses the same add/update/remove sequence as _updateKaboom, applied to material-retrieval
        /// effects.
        /// </summary>
        protected void _updateFlying()
        {
            if(m_toAddMPart.Count > 0)
	        {
                foreach(RetreiveMaterialParticleEffect mpart in m_toAddMPart)
                      m_activesMPart.Add(mpart);

                  m_toAddMPart.Clear();
	        }

            if(m_activesMPart.Count > 0)
            {
                foreach (RetreiveMaterialParticleEffect mpart in m_activesMPart)
                {
                    mpart.update();
                }
            }

            if (m_toRemoveMPart.Count > 0)
            {
                foreach (RetreiveMaterialParticleEffect mpart in m_toRemoveMPart)
                {
                    mpart.deinit(m_renderingGroup);
                    m_activesMPart.Remove(mpart);
                    m_cachedMPart.Push(mpart);
                }

                m_toRemoveMPart.Clear();
            }
        }

        /// <summary>
        /// Takes an idle emitter for this id, or has the factory create one, and makes it drawable.
        /// Unlike emitterTrigger, this does not position or start the emitter. The caller owns it
        /// until it is passed back to emitterUseEnd.
        /// </summary>
        public FlxEmitter emitterUseBegin(string _id)
        {
            FlxEmitter emitter = null;

            if(m_poolEmitter.ContainsKey(_id) && m_poolEmitter[_id].Count > 0)
            {
               emitter = m_poolEmitter[_id].Pop();
            }
            else
            {
                emitter = ParticleEmitterFactory.Instance.create(_id);
            }

            m_renderingGroup.add(emitter);
            m_activeManualEmitter.Add(emitter);

            return emitter;
        }

        public void emitterUseEnd(FlxEmitter _emitter)
        {
            // A pool is created here if none exists for the id, which is the case when the emitter
            // came from the factory and reserveEmitterTrigger was never called for that id.
            if(!m_poolEmitter.ContainsKey(_emitter.Id))
            {
                m_poolEmitter[_emitter.Id] = new Stack<FlxEmitter>(20);
            }

            // Returns the emitter to its pool and takes it off the screen and out of the manual
            // list.
            m_poolEmitter[_emitter.Id].Push(_emitter);
            m_renderingGroup.remove(_emitter);
            m_activeManualEmitter.Remove(_emitter);
        }

        /// <summary>
        /// Instantiate a new emitter that will be used
        /// by emitterTrigger
        /// </summary>
        public void reserveEmitterTrigger(string _id)
        {
            // Each call adds one idle emitter. For example, three calls with the same id
            // pre-create three emitters, so three triggers can run without reaching the factory.
            if(!m_poolEmitter.ContainsKey(_id))
		    {
			    m_poolEmitter[_id] = new Stack<FlxEmitter>(20);
		    }

            m_poolEmitter[_id].Push(ParticleEmitterFactory.Instance.create(_id));
        }

        public void emitterTrigger(string _id, float _centerx, float _centery)
        {
            _emitterTrigger(_id, _centerx, _centery, Microsoft.Xna.Framework.Color.White);
        }

        public void emitterTrigger(string _id, float _centerx, float _centery, Microsoft.Xna.Framework.Color _particleColor)
        {
            _emitterTrigger(_id, _centerx, _centery, _particleColor);
        }

        protected void _emitterTrigger(string _id, float _centerx, float _centery, Microsoft.Xna.Framework.Color _particleColor)
        {
            FlxEmitter emitter = null;
		
		    // Checking the count avoids Pop on an empty stack, which would throw
		    // InvalidOperationException.
		    if( m_poolEmitter.ContainsKey(_id) && m_poolEmitter[_id].Count> 0 )
            {
                emitter = m_poolEmitter[_id].Pop();
            }

            if(emitter == null)
            {
                emitter = ParticleEmitterFactory.Instance.create(_id);
            }

            emitter.particuleColor(_particleColor);

            m_activeAutoEmitter.Add(emitter);
		    m_renderingGroup.add(emitter);
            
            // Centres the emitter's box on the given point. For example, centre x 100 with width
            // 40 gives x = 100 − 20 = 80.
            emitter.x = _centerx - emitter.width *0.5f;
            emitter.y = _centery - emitter.height*0.5f;
            emitter.start();
        }

        /// <summary>
        /// This only queues the effect. Deinit and the return to the cache happen at the end of
        /// _updateKaboom.
        /// </summary>
        public void stopKaboomEmitter( KaboomParticleEffect _kaboom )
        {
            m_toRemoveKaboom.Add(_kaboom);
        }

        public void stopMPartEmitter( RetreiveMaterialParticleEffect _mpart )
        {
            m_toRemoveMPart.Add(_mpart);
        }
    }
}
