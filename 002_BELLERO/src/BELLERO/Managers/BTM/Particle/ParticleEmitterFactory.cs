/*
 * Builds flixel particle emitters from XML content assets. create loads the asset named by the id,
 * makes an FlxEmitter whose Id is that name, and applies each Param element of the first Params
 * element in document order. reinitEmitterParameter reloads the same asset through the emitter's
 * Id and reapplies it onto an existing emitter. Each Param id is mapped to a setting through a
 * name table filled once in the static constructor.
 */
using org.flixel;
using System;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using BELLERO;


using BELLERO.Util;


namespace BELLERO.Managers.BTM.Particle
{
	public class ParticleEmitterFactory
	{
		#region Constants
		/// <summary>
		/// These are the settings a Param element can drive, and each maps to one branch of the
		/// switch in _initEmitterAttribute.
		/// </summary>
		protected enum eParamId
		{
			Area,
			Img,
			Rect,
			Color,
			Scale,
			Rotation,
			Speed,
			Gravity,
			Life,
			Drag
		}

		/// <summary>
		/// Maps a lowercase Param id to a setting. The lookup is case-sensitive, and an id missing
		/// from it throws KeyNotFoundException.
		/// </summary>
		protected static Dictionary<string,eParamId> ParamIdByName;
		#endregion

		#region Members
		
		protected static ParticleEmitterFactory m_Instance ;
		#endregion

		#region Properties
		/// <summary>
		/// The instance is created on first access, and the same instance is returned on every
		/// later access.
		/// </summary>
		public static ParticleEmitterFactory Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new ParticleEmitterFactory();
				}
				return m_Instance;
			}
		}
		#endregion

		protected ParticleEmitterFactory()
		{
		}

		public FlxEmitter create(string _id)
		{
			FlxEmitter emitter = loadFromFile(_id);
			return emitter;
		}

		public void reset()
		{
		}

		protected FlxEmitter loadFromFile(string _filename)
		{
			XDocument doc = _getParticleEmitterDocument(_filename);

			FlxEmitter emitter = new FlxEmitter();
			// The id is kept on the emitter so reinitEmitterParameter can find the same asset
			// again.
			emitter.Id = _filename;
			_initEmitterAttributes(ref emitter,doc) ;

			return emitter;
		}

		private XDocument _getParticleEmitterDocument(string _filename)
		{
			XDocument doc = null;
			// Particle definitions are content assets under bellero/particles, named by the
			// emitter id.
			doc = FlxG.Content.Load<XDocument>("bellero/particles/"+_filename);
			
			return doc;
		}

		public void reinitEmitterParameter(ref FlxEmitter _emitter)
		{
			XDocument doc = _getParticleEmitterDocument(_emitter.Id);
			
			_initEmitterAttributes(ref _emitter,doc) ;
		}

		protected void _initEmitterAttributes(ref FlxEmitter _emitter, XDocument _doc)
		{
			// Only the first Params element is read, and First throws InvalidOperationException
			// when there is none.
			XElement emitterCreationNode = _doc.Descendants("Params").First();

			if(emitterCreationNode != null)
			{
				foreach(XElement elemParam in emitterCreationNode.Descendants("Param"))
				{
					this._initEmitterAttribute(ref _emitter,ParamIdByName[elemParam.Attribute("id").Value],elemParam) ;
				}
			}
		}

		protected void _initEmitterAttribute(ref FlxEmitter _emitter, eParamId _paramId, XElement _elemParam)
		{
			switch(_paramId)
			{
				case eParamId.Img:
					// Img and Rect both build the particle sprites, either from a texture asset or
					// from a w by h size. Quantity is parsed as an integer, and Convert throws
					// FormatException on non-numeric text.
					_emitter.createSprites(FlxG.Content.Load<Texture2D>(_elemParam.Attribute("value").Value),Convert.ToInt32(_elemParam.Attribute("quantity").Value));
					break;
				case eParamId.Rect:
					_emitter.createSprites(null,Convert.ToInt32(_elemParam.Attribute("quantity").Value),Convert.ToInt32(_elemParam.Attribute("w").Value),Convert.ToInt32(_elemParam.Attribute("h").Value));
					break;
				
				case eParamId.Gravity:
					_emitter.gravity = Convert.ToSingle(_elemParam.Attribute("value").Value) ;
					break ;

				case eParamId.Rotation:
					_emitter.setRotation(Convert.ToSingle(_elemParam.Attribute("min").Value),Convert.ToSingle(_elemParam.Attribute("max").Value)) ;
					break ;
				case eParamId.Scale:
					_emitter.setScale(Convert.ToSingle(_elemParam.Attribute("min").Value),Convert.ToSingle(_elemParam.Attribute("max").Value)) ;
					break ;
				case eParamId.Speed:
					// All four of minx, maxx, miny and maxy are required. A missing attribute
					// makes Attribute return null, and reading .Value then throws.
					_emitter.setXSpeed(Convert.ToSingle(_elemParam.Attribute("minx").Value),Convert.ToSingle(_elemParam.Attribute("maxx").Value)) ;
					_emitter.setYSpeed(Convert.ToSingle(_elemParam.Attribute("miny").Value),Convert.ToSingle(_elemParam.Attribute("maxy").Value)) ;
					break ;
				case eParamId.Color:
					// Components are integers, as XNA's Color(int, int, int) constructor takes
					// them on a 0 to 255 scale.
					_emitter.particuleColor(new Color(Convert.ToInt32(_elemParam.Attribute("r").Value),Convert.ToInt32(_elemParam.Attribute("g").Value),Convert.ToInt32(_elemParam.Attribute("b").Value))) ;
					break;
				case eParamId.Life:
					_emitter.lifeTime(Convert.ToSingle(_elemParam.Attribute("min").Value),Convert.ToSingle(_elemParam.Attribute("max").Value)) ;
					_emitter.alphaDisappearSpeed(Convert.ToSingle(_elemParam.Attribute("fadeOutSpeed").Value));
					_emitter.SpawnDelay = Convert.ToSingle(_elemParam.Attribute("delay").Value);
					// Any explode value above zero turns it on: "1" gives true and "0" gives
					// false.
					_emitter.Explode = Convert.ToInt32(_elemParam.Attribute("explode").Value) > 0;
					break;
				case eParamId.Drag:
					_emitter.particleDrag.X = Convert.ToSingle(_elemParam.Attribute("x").Value);
					_emitter.particleDrag.Y = Convert.ToSingle(_elemParam.Attribute("y").Value);
					break;
				case eParamId.Area:
					_emitter.height = Convert.ToSingle(_elemParam.Attribute("h").Value) ;
					_emitter.width = Convert.ToSingle(_elemParam.Attribute("w").Value) ;
					break ;
			}
		}

		static ParticleEmitterFactory()
		{
			Dictionary<string,eParamId> dico = new Dictionary<string, eParamId>();
			// Keys must match the id attribute exactly, for example id="gravity" selects
			// eParamId.Gravity.
			dico.Add("area", eParamId.Area );
			dico.Add("img"		, eParamId.Img		);
			dico.Add("rect"		, eParamId.Rect		);
			dico.Add("color"	, eParamId.Color	) ;
			dico.Add("scale"	, eParamId.Scale	) ;
			dico.Add("rotation"	, eParamId.Rotation	) ;
			dico.Add("speed"	, eParamId.Speed	) ;
			dico.Add("gravity"	, eParamId.Gravity	) ;
			dico.Add("life"		, eParamId.Life		) ;
			dico.Add("drag"		, eParamId.Drag		) ;
			ParamIdByName = dico ;

			m_Instance = null ;
		}
	}
}
