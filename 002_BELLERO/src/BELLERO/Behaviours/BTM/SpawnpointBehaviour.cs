/*
 * Turns a placed marker actor into gameplay content when the level starts. On init it reads its
 * "Kind" string parameter and maps it to a spawn type. For players it registers the spawn point
 * and creates an entrance portal. For player exits it creates an exit portal. For slimes it
 * creates the named actor and hands some parameters on to it. In playable mode it hides its owner.
 * A player spawn in Play mode also sets global drill, puzzle and camera rules in GameVars from its
 * own parameters. _determineType must run first, because every later step switches on m_spawnType.
 */
using org.flixel;
using Microsoft.Xna.Framework;
using BELLERO.Managers.BTM;
using BELLERO.BTM;
using System.Collections.Generic;

namespace BELLERO.Behaviours.BTM
{
    class SpawnpointBehaviour : Behaviour
    {
        /// <summary>
        /// eSpawnPointType_Undefined is the first member, so it is the default value of
        /// m_spawnType, and no "Kind" string maps to it.
        /// </summary>
        public enum eSpawnPointType
        {
            eSpawnPointType_Undefined,
            eSpawnPointType_Player,
            eSpawnPointType_Player_Exit,
            eSpawnPointType_Slime,
            eSpawnPointType_SlimeBig
        };

        /// <summary>
        /// Keys are the accepted "Kind" values. Any other string makes the dictionary indexer in
        /// _determineType throw KeyNotFoundException, which stops init.
        /// </summary>
        protected static Dictionary<string, eSpawnPointType> KindEnumMatch = new Dictionary<string, eSpawnPointType>()
        {
            {"player", eSpawnPointType.eSpawnPointType_Player},
            {"slime_little", eSpawnPointType.eSpawnPointType_Slime},
            {"slime_big", eSpawnPointType.eSpawnPointType_SlimeBig},
            {"player_exit", eSpawnPointType.eSpawnPointType_Player_Exit},
        };

        protected eSpawnPointType m_spawnType;

        public SpawnpointBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {

        }

        protected override void initOwnerFlixelProperties()
        {

        }

        public override void init()
        {
            // The type is resolved first, then type-specific setup runs, then onParamsChanged
            // applies the initial facing; all three read m_spawnType.
            _determineType();
            _initDependingType();
            onParamsChanged();
        }

        protected void _determineType()
        {
            string Kind = getStringParameter("Kind");
            eSpawnPointType type = KindEnumMatch[Kind];
            m_spawnType = type;
        }

        protected void _initDependingType()
        {
            switch (m_spawnType)
            {
                case eSpawnPointType.eSpawnPointType_Player:
                    // The player spawn point is registered with the level in every mode; only the
                    // steps inside the PlayableMode check depend on mode.
                    m_owner.Level.setPlayerSpawnPoint(m_owner);
                    if (m_owner.Level.PlayableMode)
                    {
                        m_owner.visible = false;

                        // Only Play mode creates the entrance portal and applies the power
                        // settings; other playable modes just hide the marker.
                        if (m_owner.Level.Mode == BELLERO.Level.eLevelMode.eLevelMode_Play)
                        {
                            m_owner.visible = false;

                            _addPortal(true);
                            _checkPower();
                        }
                    }
                    break;

                case eSpawnPointType.eSpawnPointType_SlimeBig:
                    {
                        if (m_owner.Level.PlayableMode)
                        {
                            string idName = getStringParameter("ActorSpawned");

                            var actor = m_owner.Level.instanciateActor(idName);

                            actor.x = m_owner.x;
                            // This bottom-aligns the spawned actor with the marker. For example,
                            // owner y=100, height=32 and actor height=16 give actor.y=116, so both
                            // bottoms sit at 132.
                            actor.y = m_owner.y + m_owner.height - actor.height;
                            m_owner.Level.addActorToLayer(m_owner.Level.LayerPlayer, actor);
                            // Components are created after the actor is positioned and added to
                            // LayerPlayer.
                            actor.createComponents(m_owner.Level);

                            // A positive StartSleeping sends the sleep message. Otherwise the
                            // marker's WalkSpeed is copied to the spawned actor's first behaviour,
                            // and the notify call makes the actor pick up the change.
                            bool sleep = getIntParameter("StartSleeping") > 0;
                            if (sleep == true)
                            {
                                actor.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_PutToSleep, m_owner);
                            }
                            else
                            {
                                actor.getBehaviour(0).setFloatParameter("WalkSpeed", getFloatParameter("WalkSpeed"));
                                actor.notifyBehavioursParameterChanges();
                            }

                            m_owner.visible = false;
                        }
                        break;
                    }
                case eSpawnPointType.eSpawnPointType_Slime:
                    {
                        if (m_owner.Level.PlayableMode)
                        {
                            string idName = getStringParameter("ActorSpawned");

                            var actor = m_owner.Level.instanciateActor(idName);

                            actor.x = m_owner.x;
                            actor.y = m_owner.y + m_owner.height - actor.height;
                            m_owner.Level.addActorToLayer(m_owner.Level.LayerPlayer, actor);
                            actor.createComponents(m_owner.Level);

                            // Only the value 1 is forwarded; any other value leaves the spawned
                            // slime's own parameter untouched.
                            var move = getIntParameter("StarMoveToLeft");
                            if (move == 1)
                            {
                                actor.getBehaviour(0).setIntParameter("StarMoveToLeft", move);
                                actor.notifyBehavioursParameterChanges();
                            }

                            m_owner.visible = false;
                        }
                        break;
                    }

                case eSpawnPointType.eSpawnPointType_Player_Exit:
                    {
                        if (m_owner.Level.PlayableMode)
                        {
                            m_owner.visible = false;

                            if (m_owner.Level.Mode == BELLERO.Level.eLevelMode.eLevelMode_Play)
                            {
                                _addPortal(false);
                            }
                        }

                        break;
                    }
            }
        }

        public override void onParamsChanged()
        {
            switch (m_spawnType)
            {
                case eSpawnPointType.eSpawnPointType_Slime:
                    {
                        int right = getIntParameter("StarMoveToLeft");
                        // Only 0 means facing right; every other value, 1 included, turns the
                        // marker to face left.
                        bool isRight = right == 0;
                        if (isRight)
                        {
                            m_owner.facing = Flx2DFacing.Right;
                        }
                        else
                        {
                            m_owner.facing = Flx2DFacing.Left;
                        }
                        break;
                    }

                default:
                    break;
            }
        }

        protected void _checkPower()
        {
            // The settings apply only in community mode or in a level group flagged
            // FeaturesLevels. Elsewhere camera mode is simply allowed and the other globals stay
            // as they were.
            if(GameVars.GameCommunityMode()
                || (m_owner.Level.Group != null 
                    && m_owner.Level.Group.Flag == LevelGroup.eSpecialFlag.FeaturesLevels))
            {
	            int power = getIntParameter("DrillPower");
                if(power >= 0)
                {
	                // 0 sets 2, 1 sets -1, and 2 to 4 take the Actor drill step values. Values
	                // above 4 match no case and leave MaxDrillableMatId unchanged.
	                switch(power)
	                {
		                case 0:
			                GameVars.MaxDrillableMatId = 2;
			                break;
		                case 1:
			                GameVars.MaxDrillableMatId = -1;
			                break;
		                case 2:
			                GameVars.MaxDrillableMatId = ((int)(Actor.UpdateDrillStep01));
			                break;
		                case 3:
			                GameVars.MaxDrillableMatId = ((int)(Actor.UpdateDrillStep02));
			                break;
		                case 4:
			                GameVars.MaxDrillableMatId = ((int)(Actor.UpdateDrillStep03));
			                break;
	                }
                }
                int commandMode = getIntParameter("PuzzleMode");
                if(commandMode >= 0)
                {
	                // 0 and 3 both enable puzzles and lines, 1 disables both, and 2 enables
	                // puzzles only; other values change nothing.
	                switch(commandMode)
	                {
		                case 0:
			                GameVars.PlayerCanDoPuzzle = 1;
			                GameVars.PlayerCanDoLines = 1;
			                break;
		                case 1:
			                GameVars.PlayerCanDoPuzzle = 0;
			                GameVars.PlayerCanDoLines = 0;
			                break;
		                case 2:
			                GameVars.PlayerCanDoPuzzle = 1;
			                GameVars.PlayerCanDoLines = 0;
			                break;
		                case 3:
			                GameVars.PlayerCanDoPuzzle = 1;
			                GameVars.PlayerCanDoLines = 1;
			                break;
	                }
                }

                // If reading CameraMode throws, camera mode is allowed. Otherwise it is allowed
                // only when the parameter is 0.
                try
	            {
		            int camMode = getIntParameter("CameraMode");
		            GameVars.CanGoCameraMode(camMode == 0);
	            }catch(System.Exception)
	            {
		            GameVars.CanGoCameraMode(true);
	            }

                // The main player re-reads its power after the globals above have been written.
                if(m_owner.Level != null && m_owner.Level.MainPlayerBehaviour != null)
                {
	                m_owner.Level.MainPlayerBehaviour.reinitPlayerPower();
                }
            }else
            {
	            GameVars.CanGoCameraMode(true);
            }
        }

        protected void _addPortal(bool _bEntrancePortal)
        {
            var actor = m_owner.Level.instanciateActor("portal");

	        // Centers the portal on the marker. For example, owner x=100, width=32 and portal
	        // width=16 give 100+16-8=108.
	        actor.x = m_owner.x + m_owner.width * 0.5f - actor.width * 0.5f;
	        actor.y = m_owner.y + m_owner.height * 0.5f - actor.height * 0.5f;
	        var bh = actor.getBehaviour("portal");
	        // Entrance and exit portals share one actor kind; this flag tells the portal behaviour
	        // which role it has.
	        bh.setIntParameter("EntrancePortal", _bEntrancePortal? 1 : 0);
	        if(_bEntrancePortal == true)
	        {
		        //---- entrance
		        bool visible = getIntParameter("PortalVisible") > 0;
		        // PortalVisible of zero or less marks the entrance as invisible through
		        // SpecialFlag.
		        if(visible == false)
		        {
			        bh.setStringParameter("SpecialFlag", "invisibleEntrance");
		        }
	        }else
	        {
		        //---- exit
		        string flag = getStringParameter("ExitPortalFlag");
                // Only a non-null, non-empty ExitPortalFlag overwrites SpecialFlag.
                if (flag != null)
                {
                    if (flag.Length > 0)
                    {
                        bh.setStringParameter("SpecialFlag", flag);
                    }
                }

		        // Par and NextLevel are passed to the exit portal only in community mode.
		        // NextLevel is passed only when non-empty.
		        if(GameVars.GameCommunityMode())
		        {
			        int par = getIntParameter("Par");
			        bh.setIntParameter("Par", par);

			        string nextLevel = getStringParameter("NextLevel");
			        if(nextLevel != null
				        && nextLevel.Length > 0)
			        {
				        bh.setStringParameter("NextLevel", nextLevel);
			        }
		        }
	        }
	        // Components are created after every portal parameter has been set, and the portal
	        // then goes on LayerPortal rather than LayerPlayer.
	        actor.createComponents(m_owner.Level);

	        (m_owner.Level).LayerPortal.add((FlxObject)(actor));
        }

        public override void deinit()
        {
           
        }

        /// <summary>
        /// All of a spawn point's work happens in init; it has no per-frame, collision or overlap
        /// handling.
        /// </summary>
        public override void update()
        {
           
        }

        // Called on collision checkings with an other

        public override void checkCollisions()
        {
           
        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {

        }

        
    }
}
