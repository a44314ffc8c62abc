/*
 * Defines an abstract component attached to an Actor that carries named int, float and string
 * parameters with optional descriptions, plus lifecycle hooks that subclasses implement. The
 * constructor stores id, owner and material, gives the material to the owner if the owner's is
 * still unknown, then calls the subclass's initOwnerFlixelProperties. Parameters are declared with
 * addParameter or the typed add methods, then changed through overrideParameter or the set
 * methods, which mark the behaviour as overridden. They can be replaced wholesale from another
 * behaviour with copyParameters, or updated value by value with copyParametersValue. Render
 * registration is reference counted, so the owner receives the behaviour in its renderer list
 * once.
 */
namespace BELLERO
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using org.flixel;
    using System;
    using BELLERO.Managers.BTM.Particle;

    public abstract class Behaviour
    {
        // helpers
        private static string DefaultDesc = "No descritpion available";

        // members
        protected string         m_id;
        public string Id
        {
            get { return m_id; }
        }

        protected Actor          m_owner;
        public Actor Owner
        {
            get { return m_owner; }
        }
        /// <summary>
        /// Stays null until the first int parameter is added. While null, getIntParameter returns
        /// 0; once it exists, asking for an id that was never added throws KeyNotFoundException.
        /// The float and string dictionaries follow the same rule.
        /// </summary>
        private Dictionary<string, BehaviourParameter<int>>     m_intParameters;
        /// <summary>
        /// Exposes the live dictionary rather than a copy, and it may be null when no int parameter
        /// was added.
        /// </summary>
        public Dictionary<string, BehaviourParameter<int>> IntParamsDictionary {
            get { return m_intParameters; }
        }

        private Dictionary<string, BehaviourParameter<float>>   m_floatParameters;
        public Dictionary<string, BehaviourParameter<float>> FloatParamsDictionary {
            get { return m_floatParameters; }
        }
        private Dictionary<string, BehaviourParameter<string>>  m_stringParameters;
        public Dictionary<string, BehaviourParameter<string>> StringParamsDictionary {
            get { return m_stringParameters; }
        }

        /// <summary>
        /// Created lazily by addParameter or copyParameters, the first time a description has to be
        /// stored.
        /// </summary>
        private Dictionary<string, string>  m_descriptions;

        
        /// <summary>
        /// Becomes true as soon as any typed dictionary is created. copyParameters clears
        /// dictionaries but leaves them allocated, so this stays true even when they end up empty.
        /// </summary>
        public bool HasParam {
            get { return m_intParameters != null 
                      || m_floatParameters != null
                      || m_stringParameters != null; }
        }

        /// <summary>
        /// Set by every setter, so overrideParameter and any matching key in copyParametersValue
        /// also set it. Only copyParameters can bring it back to false, by copying a source whose
        /// flag is false.
        /// </summary>
        private bool m_bModifiedParameters = false;
        public bool HasParamOverride
        {
            get { return m_bModifiedParameters;  }
        }

        /// <summary>
        /// Net count of _registerRendererBehaviour calls minus effective
        /// _unregisterRendererBehaviour calls. The owner holds this behaviour as a renderer while
        /// the count is above zero.
        /// </summary>
        private uint m_renderBehaviourRegistered = 0;

        // Behaviours which define a material for owners can set this value
        protected Actor.eActorMaterial m_material;
        public Actor.eActorMaterial Material
        {
            get { return m_material; }
        }

        // cache for internal use to reduce code length
        public Level Level
        {
            get { return m_owner.Level; }
        }

        // c'tors
        public Behaviour( string _id, Actor _owner, Actor.eActorMaterial _material )
        {
            m_id        = _id;
            m_owner     = _owner;
            m_material  = _material;

            // Only fills in an unknown owner material, so a later behaviour on the same owner does
            // not overwrite one already set. m_material keeps this behaviour's own value either
            // way.
            if (m_owner.Material == Actor.eActorMaterial.eActorMaterial_Unknown)
            {
                m_owner.Material = _material;
            }

            // The abstract call runs inside the base constructor, before the derived constructor
            // body. The override therefore cannot depend on fields that the derived constructor
            // assigns.
            initOwnerFlixelProperties();
        }

        protected abstract void initOwnerFlixelProperties();

        // virtual
        public abstract void init();
        public abstract void deinit();
        public abstract void update();
        public abstract void checkCollisions();
        public abstract void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId);

        /// <summary>
        /// Parses _value according to _type. For example, ("speed", "float", "2.5", null, true)
        /// adds float parameter speed = 2.5. Convert parses with the current culture and throws
        /// FormatException on bad text. An unrecognised _type adds no parameter, but a non-null
        /// description is still stored under _id.
        /// </summary>
        public void addParameter( string _id, string _type , string _value, string _descOrNil, bool _bEditable)
        {
            if( _type == "string" )
            {
                addParameterString( _id , _value, _bEditable);
            }
            else if( _type == "int" )
            {
                addParameterInt( _id, Convert.ToInt32(_value), _bEditable);
            }
            else if( _type == "float" )
            {
                addParameterFloat( _id, Convert.ToSingle(_value), _bEditable);
            }

            if( _descOrNil != null )
            {
                if( m_descriptions == null )
                {
                    m_descriptions = new Dictionary<string,string>();
                }

                m_descriptions[_id] = _descOrNil;
            }
        }

        /// <summary>
        /// Uses the same type dispatch as addParameter, but the id must already exist with that
        /// type. Otherwise the lookup throws, on a missing key or on a dictionary that was never
        /// created.
        /// </summary>
        public void overrideParameter(string _id, string _type, string _value)
        {
             if( _type == "string" )
             {
                 setStringParameter( _id , _value );
             }
             else if( _type == "int" )
             {
                 setIntParameter( _id, Convert.ToInt32(_value));
             }
             else if( _type == "float" )
             {
                 setFloatParameter( _id, Convert.ToSingle(_value));
             }
        }

        public void addParameterInt(string _id, int _value, bool _bEditable)
        {
            if( m_intParameters == null )
            {
                m_intParameters = new Dictionary<string,BehaviourParameter<int>>();
            }

            // Dictionary.Add throws ArgumentException if the same id is added twice.
            m_intParameters.Add(_id, new BehaviourParameter<int>(_value, _bEditable));
        }

        public void addParameterFloat(string _id, float _value, bool _bEditable)
        {
            if ( m_floatParameters == null )
            {
                m_floatParameters = new Dictionary<string, BehaviourParameter<float>>();
            }

            m_floatParameters.Add(_id, new BehaviourParameter<float>(_value, _bEditable));
        }

        public void addParameterString(string _id, string _value, bool _bEditable)
        {
            if( m_stringParameters == null )
            {
                m_stringParameters = new Dictionary<string,BehaviourParameter<string>>();
            }

            m_stringParameters.Add(_id, new BehaviourParameter<string>(_value, _bEditable));
        }

        public string getStringParameter(string _id)
        {
            if (m_stringParameters == null)
            {
                return null;
            }

            // The dictionary exists here, so an unknown id throws instead of returning null.
            return m_stringParameters[_id].getValue();
        }

        public string getParameterDescription(string _id)
        {
            if (m_descriptions != null && m_descriptions.ContainsKey(_id))
            {
                return m_descriptions[_id];
            }

            return DefaultDesc;
        }

        /// <summary>
        /// Returns 0 only when no int parameter exists at all; an unknown id in an existing
        /// dictionary throws.
        /// </summary>
        public int getIntParameter(string _id)
        {
            if (m_intParameters == null)
            {
                return 0;
            }

            return m_intParameters[_id].getValue();
        }

        public float getFloatParameter(string _id)
        {
            if (m_floatParameters == null)
            {
                return 0.0f;
            }

            return m_floatParameters[_id].getValue();
        }

        public void setStringParameter(string _id, string _value)
        {
            m_bModifiedParameters = true;
            m_stringParameters[_id].setValue(_value);
        }

        public void setIntParameter(string _id, int _value)
        {
            m_bModifiedParameters = true;
            m_intParameters[_id].setValue(_value);
        }

        public void setFloatParameter(string _id, float _value)
        {
            m_bModifiedParameters = true;
            m_floatParameters[_id].setValue(_value);
        }

        /// <summary>
        /// Copies values only for keys present in both behaviours. For example, if this has ints
        /// {a, b} and the source has {b, c}, only b is copied. Editable flags and descriptions stay
        /// unchanged. Values go through the setters, so HasParamOverride becomes true when any key
        /// matches.
        /// </summary>
        public void copyParametersValue(Behaviour _bFrom)
        {
            if( _bFrom.m_intParameters != null && m_intParameters != null)
            {
                foreach( KeyValuePair<string, BehaviourParameter<int>> kvP in _bFrom.m_intParameters )
                {
                    if( m_intParameters.ContainsKey(kvP.Key))
                    {
                        setIntParameter(kvP.Key, kvP.Value.getValue());
                    }
                }
            }

            if( _bFrom.m_floatParameters != null && m_floatParameters != null)
            {
                foreach( KeyValuePair<string, BehaviourParameter<float>> kvP in _bFrom.m_floatParameters )
                {
                    if( m_floatParameters.ContainsKey(kvP.Key))
                    {
                        setFloatParameter(kvP.Key, kvP.Value.getValue());
                    }
                }
            }

            if( _bFrom.m_stringParameters != null && m_stringParameters != null)
            {
                foreach( KeyValuePair<string, BehaviourParameter<string>> kvP in _bFrom.m_stringParameters )
                {
                    if( m_stringParameters.ContainsKey(kvP.Key))
                    {
                        setStringParameter(kvP.Key, kvP.Value.getValue());
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every parameter with new BehaviourParameter instances that carry the source's
        /// values and editable flags, so later setValue calls on one behaviour do not affect the
        /// other. Descriptions are cleared even when _bCopyDesc is false, which makes
        /// getParameterDescription return the default text afterwards.
        /// </summary>
        public void copyParameters(Behaviour _bFrom, bool _bCopyDesc)
        {
            // The add methods never touch this flag, so after the copy it equals the source's
            // flag.
            m_bModifiedParameters = _bFrom.m_bModifiedParameters;

            // Clearing first lets the Add calls below reuse ids without throwing on duplicates.
            if( m_intParameters != null )    
            {
                m_intParameters.Clear();
            }

            if( m_floatParameters != null  )
            {
                m_floatParameters.Clear();
            }

            if( m_stringParameters != null )
            {
                m_stringParameters.Clear();
            }

            if( m_descriptions != null )
            {
                m_descriptions.Clear();
            }

            if( _bFrom.m_intParameters != null )
            {
                foreach( KeyValuePair<string,BehaviourParameter<int>> p in _bFrom.m_intParameters )
                {
                    BehaviourParameter<int> param = p.Value;
                    addParameterInt(p.Key, param.getValue(), param.isEditable());
                }
            }

            if( _bFrom.m_floatParameters != null )
            {
                foreach( KeyValuePair<string,BehaviourParameter<float>> p in _bFrom.m_floatParameters )
                {
                    BehaviourParameter<float> param = p.Value;
                    addParameterFloat(p.Key, param.getValue(), param.isEditable());        
                }
            }

            if( _bFrom.m_stringParameters != null )
            {
                foreach( KeyValuePair<string,BehaviourParameter<string>> p in _bFrom.m_stringParameters )
                {
                    BehaviourParameter<string> param = p.Value;
                    addParameterString(p.Key, param.getValue(), param.isEditable());        
                }
            }

            if ( _bCopyDesc && _bFrom.m_descriptions != null )
            {
                if( m_descriptions == null )
                {
                    // Sized to the source's count, because every source entry is copied in.
                    m_descriptions = new Dictionary<string,string>(_bFrom.m_descriptions.Count);
                }

                foreach( KeyValuePair<string,string> kvP in _bFrom.m_descriptions)
                {
                    m_descriptions[kvP.Key] = kvP.Value;
                }
            }
        }

        /// <summary>
        /// Empty default hooks; subclasses override only the ones they need.
        /// </summary>
        public virtual void onLoadParamOverrideDone()
        {

        }

        public virtual void onParamsChanged()
        {

        }

        public virtual void render(SpriteBatch spriteBatch)
        {

        }

        public virtual void handleGenericMessage( Actor.eGenericMessage _message, Actor _sender )
        {

        }


        // helpers functions
        protected void _registerRendererBehaviour()
        {
            // Only the 0→1 transition registers with the owner. For example, two register calls
            // followed by one unregister leave the count at 1, and the owner still holds the
            // behaviour.
            if( ++m_renderBehaviourRegistered == 1)
            {
                m_owner.addRendererBehaviour(this);
            }
        }

        protected void _unregisterRendererBehaviour()
        {
            // The guard stops an unmatched unregister from wrapping the unsigned counter below
            // zero to uint.MaxValue. Removal happens only on the 1→0 transition.
            if( m_renderBehaviourRegistered > 0 )
            {
                if( --m_renderBehaviourRegistered == 0)
                {
                    m_owner.removeRendererBehaviour(this);
                }
            }
        }

    }
}
