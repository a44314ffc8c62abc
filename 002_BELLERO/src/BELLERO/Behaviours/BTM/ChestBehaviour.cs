/*
 * Turns an actor into a chest that a drill message opens once. Opening marks the owner dying, pays
 * the main player the material stock held in the integer parameters, then removes the owner from
 * physics and from the bloc manager. In Play and Test modes, init registers the chest as an
 * unremovable bloc. The registered flag limits unregistering to chests that were registered.
 */
using System.Collections.Generic;
using org.flixel;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BELLERO;

namespace BELLERO.Behaviours.BTM
{
	class ChestBehaviour : Behaviour
	{
		private bool m_bConsumed;
		private bool m_bRegisteredInBlocManager;
		
		/// <summary>
		/// This actor is reused as the sender of every stock message. Only its Material changes, so
		/// each message carries the material through the sender rather than through the chest.
		/// </summary>
		private Actor m_fakeActor = new Actor();

		public ChestBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
			: base(_id, _owner, _material)
		{
		}

		protected override void initOwnerFlixelProperties()
		{
			m_owner.@fixed = true;
			m_owner.moves = true;
		}

		public override void init()
		{
			this._registerInBlocManager();
		}

		public override void deinit()
		{
		}

		public override void update()
		{
		}

		public override void checkCollisions()
		{
		}

		public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
		{
 		}

		public override void onParamsChanged()
		{
		}

		public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
		{
			switch (_message)
			{
				case Actor.eGenericMessage.eGenericMessage_Drill:
					this._handleDrillMessage(_sender);
					break;
			}
		}
		
		protected void _handleDrillMessage(Actor _sender)
		{
			// Once the chest is consumed, later drill messages do nothing, so the stock is paid
			// out only once.
			if (m_bConsumed)
			{
				return;
			}
			m_owner.Dying = true;
			this._chestDrill();
			this._destroy();
		}

		protected void _destroy()
		{
			// Guard so a second drill message does not remove or unregister the chest twice.
			if (!m_bConsumed)
			{
				m_bConsumed = true;
				m_owner.Level.removeActorsToPhysic(m_owner);
				this._unregisterInBlocManager();
			}
		}

		protected void _chestBTMDrill()
		{
			m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_BTMGrabed, m_owner);
		}

		protected void _chestDrill()
		{
			int nbElem = 0;
			foreach (KeyValuePair<string, BehaviourParameter<int>> param in IntParamsDictionary)
			{
				nbElem = param.Value.getValue();
				if (nbElem > 0)
				{
					m_fakeActor.Material = Actor.MaterialNameEnumDictionnary[param.Key];
					// One increment message is sent per unit. A parameter worth 3 sends three
					// messages, and zero or negative values send none.
					for (int i = 0; i < nbElem; i++)
					{
						m_owner.Level.MainPlayer.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_IncrementMaterialStock, m_fakeActor);
					}
				}
			}
		}

		protected void _registerInBlocManager()
		{
			if (m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Play || m_owner.Level.Mode == Level.eLevelMode.eLevelMode_Test)
			{
				m_bRegisteredInBlocManager = true;
				m_owner.Level.BlocManager.registerUnremovableBloc(m_owner);
			}
		}

		protected void _unregisterInBlocManager()
		{
			// Chests created outside Play or Test mode were never registered, so they are not
			// unregistered.
			if (m_bRegisteredInBlocManager)
			{
				m_owner.Level.BlocManager.unregisterUnremovableBloc(m_owner);
			}
		}
	}
}
