/*
 * Defines the base game object: a flixel sprite that carries a material, a set of bit flags and a
 * list of behaviours. The actor forwards update, collision checks and generic messages to those
 * behaviours, and forwards extra drawing to a second list. Static tables and predicates sort
 * materials by their integer order in eActorMaterial, map materials to and from string names and
 * particle colours, and keep a shared table of the collectable materials the drill may break. The
 * copy constructor re-creates the source's behaviours for the new actor and takes over its tweaked
 * bounding box and scale. createComponents must run once before any behaviour is updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using org.flixel;
using System.Xml.Linq;

namespace BELLERO {
	public class Actor : FlxSprite {
		/// <summary>
		/// The actor reacts to none of these messages itself; handleGenericMessage passes each one,
		/// with an optional sender, to every behaviour in the actor's list.
		/// </summary>
		public enum eGenericMessage  {
			eGenericMessage_SlimeDropContact,
			eGenericMessage_SlimeDropBorn,
			eGenericMessage_SlimeDropDie,
			eGenericMessage_BurningBlocContact,
			eGenericMessage_EnnemyWalkContact,
			eGenericMessage_PushToSlide,
			eGenericMessage_Drill,
			eGenericMessage_DrillFake,
			eGenericMessage_TntBlow,
            eGenericMessage_IncrementMaterialStock,
            eGenericMessage_DecrementMaterialStock,
            eGenericMessage_IncrementMaterialStockNeeded,
            eGenericMessage_ResetCollectableNeededCounters,
            eGenericMessage_PlayerRun,
            eGenericMessage_PlayerHitByJump,
            eGenericMessage_BlocStopJump,
            eGenericMessage_BlocRepulsion,
            eGenericMessage_BlocCrush,
            eGenericMessage_BlocRepulsionForced,
            eGenericMessage_EnnemyHitPlayer,
            eGenericMessage_PortalControlPlayerBegin,
            eGenericMessage_PortalControlPlayerEnd,
            eGenericMessage_DialogControlPlayerBegin,
            eGenericMessage_DialogControlPlayerEnd,
            eGenericMessage_OnEditSpawn,
            eGenericMessage_FreezeEnnemy,
            eGenericMessage_UnFreezeEnnemy,
            eGenericMessage_SwitchActivated,
            eGenericMessage_SwitchDeactivated,
            eGenericMessage_SwitchCountIncrease,
            eGenericMessage_DoorBaseInit,
            eGenericMessage_DoorBlocShow,
            eGenericMessage_DoorBlocHide,
            eGenericMessage_BigSlimeDestroy,
            eGenericMessage_PutToSleep,
            eGenericMessage_UpdateLevelStats,
            eGenericMessage_GoToNextLevelGeneric,
            eGenericMessage_GoToNextLevelInUniverse,
            eGenericMessage_GoToPreviousLevelInUniverse,
            eGenericMessage_RestartLevel,
            eGenericMessage_BTMGrabed,
            eGenericMessage_DrillBreakStep1,
            eGenericMessage_DrillBreakStep2,
            eGenericMessage_DrillBreakStep3,
            eGenericMessage_DisplayLevelResults,
            eGenericMessage_Kaboom,
            eGenericMessage_UpdateUpgrade,
            eGenericMessage_ValidateUpgrade,
            eGenericMessage_PuzzleModeEnter,
            eGenericMessage_PuzzleModeLeave,
            eGenericMessage_PuzzleModeExplode,
            eGenericMessage_DoorObstructed,
            eGenericMessage_RequestLookAtWithCallback,
            eGenericMessage_LookAtCallback,
            eGenericMessage_LookAtGiveBack,
            eGenericMessage_WorkshopShowOpeningEnd,
            eGenericMessage_BigJump,
            eGenericMessage_ActorInitDefaultColor,
            eGenericMessage_EatingBlocContact,
            eGenericMessage_AllowEnemies,
            eGenericMessage_ForbidEnemies,
        };

        /// <summary>
        /// Each member uses its own bit, so flags combine in the single int m_specialFlags. A new
        /// flag needs the next free bit (1 &lt;&lt; 16); hasFlag tests for a result greater than
        /// zero, which holds for any bit below the sign bit.
        /// </summary>
        public enum eSpecialFlag
        {
            eSpecialFlag_None = 0,
            eSpecialFlag_PassiveIso  = 1 << 0,
            eSpecialFlag_InALine = 1 << 1,
			eSpecialFlag_MustBlink = 1 << 2,
			eSpecialFlag_Occupied = 1 << 3,
			eSpecialFlag_AvoidStainColor = 1 << 4,
			eSpecialFlag_NotRenderedYet = 1 << 5,
			eSpecialFlag_AlignedWithGrid = 1 << 6,
			eSpecialFlag_RenderOverall = 1 << 7,
			eSpecialFlag_GroundToBeRemoved = 1 << 8,
			eSpecialFlag_GroundToBeRecomputed = 1 << 9,
			eSpecialFlag_MarkAsDestroyed = 1 << 10,
			eSpecialFlag_NoCollidePhysic = 1 << 11,
			eSpecialFlag_Falling = 1 << 12,
			eSpecialFlag_LastActorInALine = 1 << 13,
			eSpecialFlag_FallBlockedByPlayer = 1 << 14,
			eSpecialFlag_AvoidRenderTwice = 1 << 15,
        };

		// We can't use the material enum, because the way we are managing
		// things is different...
		public enum eActorMaterial {
			/// <summary>
			/// The integer order of these members matters. Sand(4) to Jade(19) is the drillable
			/// range, Sand(4) to Clay(27) is the collectable range, and CanBeDrilled indexes
			/// DrillTable by value minus 4, so inserting or reordering members shifts all of these
			/// ranges.
			/// </summary>
			eActorMaterial_Hud_L1,
			eActorMaterial_Hud_L2,
		    eActorMaterial_Chest, // chest Tuto ^_^
            eActorMaterial_ChestBTM, // chest BTM Unlock ^_^
			eActorMaterial_Sand,  // Do not use Chars no difference no more ^_^
			eActorMaterial_Stone, // Used  Stone Bloc ^_^
			eActorMaterial_Ice,// Ice physics bloc ^_^
			eActorMaterial_IronOre,
			eActorMaterial_DiamondOre,
			eActorMaterial_ObsidianOre,
			eActorMaterial_GoldOre,
			eActorMaterial_RubyOre,
			eActorMaterial_JadeOre,
			eActorMaterial_Wood, //Wood Normal Bloc ^_^
			eActorMaterial_Dirt, // no more used but only for compatibility with old level don't remove !
			eActorMaterial_Iron,
			eActorMaterial_Gold,
			eActorMaterial_Ore_E = eActorMaterial_Gold, // alias, not a material: the drill upgrade tier 2 (UpdateDrillStep02)
			/// <summary>
			/// Ore_E reuses Gold's value 16, so Diamond continues at 17 rather than 18; Ruby is 18
			/// and Jade is 19.
			/// </summary>
			eActorMaterial_Diamond,
			eActorMaterial_Ruby,
			eActorMaterial_Jade,
			eActorMaterial_Ore_I = eActorMaterial_Jade, // alias, not a material: the drill upgrade tier 3 (UpdateDrillStep03)
			/// <summary>
			/// Tnt (20) and Obsidian (21) lie just past the drillable range but inside the
			/// collectable range.
			/// </summary>
			eActorMaterial_Tnt,
			eActorMaterial_Obsidian,
			eActorMaterial_WhiteChocolate,
			eActorMaterial_BrownChocolate,
			eActorMaterial_BlackChocolate,
	        eActorMaterial_PinkChocolate,
			eActorMaterial_BlueChocolate,
			eActorMaterial_Clay,
			eActorMaterial_Unknown,
            eActorMaterial_Workshop,  // Used for the Workshop (the level room station) ^_^
			eActorMaterial_SpawnWorkshop,
			eActorMaterial_Switch,
			eActorMaterial_Door,
			eActorMaterial_Lava,
			eActorMaterial_Player,
			eActorMaterial_Ennemy,
			eActorMaterial_Spawnpoint,
			eActorMaterial_TriggerDialog,
			eActorMaterial_SpawnBackground,
			eActorMaterial_Spawnsound,
			eActorMaterial_Unbreakable, // force a bbox no depend of logic level ^_^
			eActorMaterial_UnbreakableAutoAnim, // like a unbreackable but with an anim auto set ^_^
			eActorMaterial_UnbreakableSlimeSpawn, // No more use for the slime spawner point ^_^
			eActorMaterial_SlimeDrop, // The slime ^_^
			eActorMaterial_Threshold, // A decor ground line limit ^_^
			eActorMaterial_LevelEnd,
			eActorMaterial_AnimNoiser, // small pseude random used in the noiser level ^_^
			eActorMaterial_Portal,
			eActorMaterial_Text,
            eActorMaterial_Paint,
			/// <summary>
			/// COUNT is 50 and has no entry in any of the tables below.
			/// </summary>
			eActorMaterial_COUNT,
		};

		/// <summary>
		/// The drill steps as material ids, the same thresholds as UpdateDrillStep01/02/03.
		/// </summary>
		public enum eActorMatId {
			/// <summary>
			/// These give 13, 16 and 19, the same values as UpdateDrillStep01/02/03 hold at
			/// start-up.
			/// </summary>
			eActorMatId_DrillStep01 = (int)eActorMaterial.eActorMaterial_Wood,
			eActorMatId_DrillStep02 = (int)eActorMaterial.eActorMaterial_Gold,
			eActorMatId_DrillStep03 = (int)eActorMaterial.eActorMaterial_Jade,
		};

		/// <summary>
		/// Holds the same names as the keys of MaterialNameEnumDictionnary, in the same order. A
		/// new name must go in both places, or DoesFriendlyMaterialNamesContain and the dictionary
		/// will disagree.
		/// </summary>
		protected static String[] FriendlyMaterialNames = {	
			"ennemy",
			"spawnpoint",
			"text",
			"triggerdialog",
			"spawnbackground",
			"spawnsound",
			"player",
			"physics",
			"physicsAuto",
			"slimespawner",
			"slimedrop",
			"breakable",
			"wood",
			"stone",
			"iron",
			"diamond",
			"ruby",
			"jade",
			"obsidian",
			"sand",
			"dirt",
			"gold",
			"tnt",
            "chest",
            "chestBTM",
            "paint",
			"workshop",
			"spawnWorkshop",
			"threshold",
			"ironOre",
			"goldOre",
			"rubyOre",
			"jadeOre",
			"diamondOre",
			"obsidianOre",
			"clay",
			"levelEnd",
			"animNoiser",
		    "ice",
			"portal",
			"switch",
			"door",
			"whiteChocolate",
			"brownChocolate",
			"blackChocolate",
			"pinkChocolate",
			"blueChocolate",
		};

		/// <summary>
		/// Linear, case-sensitive search: "Wood" is not found, "wood" is.
		/// </summary>
		public static bool DoesFriendlyMaterialNamesContain (String search){
			return FriendlyMaterialNames.Contains (search);
		}

		/// <summary>
		/// Both "breakable" and "wood" map to Wood. Hud_L1, Hud_L2, Unknown, Lava and COUNT have no
		/// name here. Keys are case-sensitive.
		/// </summary>
		public static Dictionary<string, eActorMaterial> MaterialNameEnumDictionnary = new Dictionary<string, eActorMaterial>()
		{
			{ "ennemy", eActorMaterial.eActorMaterial_Ennemy },
			{ "spawnpoint", eActorMaterial.eActorMaterial_Spawnpoint},
			{ "text", eActorMaterial.eActorMaterial_Text},
			{ "triggerdialog", eActorMaterial.eActorMaterial_TriggerDialog},
			{ "spawnbackground", eActorMaterial.eActorMaterial_SpawnBackground},
			{ "spawnsound", eActorMaterial.eActorMaterial_Spawnsound},
			{ "player", eActorMaterial.eActorMaterial_Player},
			{ "physics", eActorMaterial.eActorMaterial_Unbreakable},
			{ "physicsAuto", eActorMaterial.eActorMaterial_UnbreakableAutoAnim},
			{ "slimespawner", eActorMaterial.eActorMaterial_UnbreakableSlimeSpawn},
			{ "slimedrop", eActorMaterial.eActorMaterial_SlimeDrop},
			{ "breakable", eActorMaterial.eActorMaterial_Wood},
			{ "wood", eActorMaterial.eActorMaterial_Wood},
			{ "stone", eActorMaterial.eActorMaterial_Stone},
			{ "iron", eActorMaterial.eActorMaterial_Iron},
			{ "diamond", eActorMaterial.eActorMaterial_Diamond},
			{ "ruby", eActorMaterial.eActorMaterial_Ruby},
			{ "jade", eActorMaterial.eActorMaterial_Jade},
			{ "obsidian", eActorMaterial.eActorMaterial_Obsidian},
			{ "sand", eActorMaterial.eActorMaterial_Sand},
			{ "dirt", eActorMaterial.eActorMaterial_Dirt},
			{ "gold", eActorMaterial.eActorMaterial_Gold},
			{ "tnt", eActorMaterial.eActorMaterial_Tnt},
            { "chest", eActorMaterial.eActorMaterial_Chest},
            { "chestBTM", eActorMaterial.eActorMaterial_ChestBTM},
            { "paint", eActorMaterial.eActorMaterial_Paint},
			{ "workshop", eActorMaterial.eActorMaterial_Workshop},
			{ "spawnWorkshop", eActorMaterial.eActorMaterial_SpawnWorkshop},
			{ "threshold", eActorMaterial.eActorMaterial_Threshold},
			{ "ironOre", eActorMaterial.eActorMaterial_IronOre},
			{ "goldOre", eActorMaterial.eActorMaterial_GoldOre},
			{ "rubyOre", eActorMaterial.eActorMaterial_RubyOre},
			{ "jadeOre", eActorMaterial.eActorMaterial_JadeOre},
			{ "diamondOre", eActorMaterial.eActorMaterial_DiamondOre},
			{ "obsidianOre", eActorMaterial.eActorMaterial_ObsidianOre},
			{ "clay", eActorMaterial.eActorMaterial_Clay},
			{ "levelEnd", eActorMaterial.eActorMaterial_LevelEnd},
			{ "animNoiser", eActorMaterial.eActorMaterial_AnimNoiser},
			{ "ice", eActorMaterial.eActorMaterial_Ice},
			{ "portal", eActorMaterial.eActorMaterial_Portal},
			{ "switch", eActorMaterial.eActorMaterial_Switch},
			{ "door", eActorMaterial.eActorMaterial_Door},
			{ "whiteChocolate", eActorMaterial.eActorMaterial_WhiteChocolate},
			{ "brownChocolate", eActorMaterial.eActorMaterial_BrownChocolate},
			{ "blackChocolate", eActorMaterial.eActorMaterial_BlackChocolate},
			{ "pinkChocolate", eActorMaterial.eActorMaterial_PinkChocolate},
			{ "blueChocolate", eActorMaterial.eActorMaterial_BlueChocolate},
		};

		/// <summary>
		/// Colour used for particles emitted by an actor of each material. Non-visual materials use
		/// White, and every ore uses the stone grey (85,85,85). getEmitterParticuleColor indexes
		/// this table directly, so any material that reaches it needs an entry, or the indexer
		/// throws KeyNotFoundException.
		/// </summary>
		public static Dictionary<eActorMaterial, Color> MaterialEnumParticleColorDictionnary = new Dictionary<eActorMaterial, Color>()
		{
			{ eActorMaterial.eActorMaterial_Ennemy, Color.White },
			{ eActorMaterial.eActorMaterial_Spawnpoint, Color.White},
			{ eActorMaterial.eActorMaterial_Text, Color.White},
			{ eActorMaterial.eActorMaterial_TriggerDialog, Color.White},
			{ eActorMaterial.eActorMaterial_SpawnBackground, Color.White},
			{ eActorMaterial.eActorMaterial_Spawnsound, Color.White},
			{ eActorMaterial.eActorMaterial_Player, Color.White},
			{ eActorMaterial.eActorMaterial_Unbreakable, Color.White},
			{ eActorMaterial.eActorMaterial_UnbreakableAutoAnim, Color.White},
			{ eActorMaterial.eActorMaterial_UnbreakableSlimeSpawn, Color.White},
			{ eActorMaterial.eActorMaterial_SlimeDrop, Color.White},
			{ eActorMaterial.eActorMaterial_Wood, new Color(98, 72, 32)},
			{ eActorMaterial.eActorMaterial_Stone, new Color(85, 85, 85)},
			{ eActorMaterial.eActorMaterial_Iron, new Color(147, 147, 147)},
			{ eActorMaterial.eActorMaterial_Diamond, new Color(109, 180, 229)},
			{ eActorMaterial.eActorMaterial_Ruby, new Color(229, 75, 89)},
			{ eActorMaterial.eActorMaterial_Jade, new Color(84, 255, 126)},
			{ eActorMaterial.eActorMaterial_Obsidian, new Color(10, 10, 10)},
			{ eActorMaterial.eActorMaterial_Sand, new Color(185, 186, 29)},
			{ eActorMaterial.eActorMaterial_Dirt, Color.White},
			{ eActorMaterial.eActorMaterial_Gold, new Color(151, 118, 25)},
			{ eActorMaterial.eActorMaterial_Tnt, new Color(124, 36, 37)},
			{ eActorMaterial.eActorMaterial_Chest, new Color(158, 130, 92)},
            { eActorMaterial.eActorMaterial_ChestBTM, new Color(98, 67, 32)},
            { eActorMaterial.eActorMaterial_Paint, Color.White},
			{ eActorMaterial.eActorMaterial_Workshop, Color.White},
			{ eActorMaterial.eActorMaterial_SpawnWorkshop, Color.White},
			{ eActorMaterial.eActorMaterial_Threshold, Color.White},
			{ eActorMaterial.eActorMaterial_IronOre, new Color(85, 85, 85)}, // old not use stone color " 82,75,54 "
			{ eActorMaterial.eActorMaterial_DiamondOre, new Color(85, 85, 85)},// same
			{ eActorMaterial.eActorMaterial_ObsidianOre, new Color(85, 85, 85)},// same
			{ eActorMaterial.eActorMaterial_GoldOre, new Color(85, 85, 85)},// same
			{ eActorMaterial.eActorMaterial_RubyOre, new Color(85, 85, 85)},// same
			{ eActorMaterial.eActorMaterial_JadeOre, new Color(85, 85, 85)},// same
			{ eActorMaterial.eActorMaterial_Clay, Color.White},
			{ eActorMaterial.eActorMaterial_LevelEnd, Color.White},
			{ eActorMaterial.eActorMaterial_AnimNoiser, Color.White},
			{ eActorMaterial.eActorMaterial_Ice, new Color(184, 236, 239)},
			{ eActorMaterial.eActorMaterial_Portal, Color.White},
			{ eActorMaterial.eActorMaterial_Switch, Color.White},
			{ eActorMaterial.eActorMaterial_Door, Color.White},
			{ eActorMaterial.eActorMaterial_WhiteChocolate, new Color(230, 193, 159)},
			{ eActorMaterial.eActorMaterial_BrownChocolate, new Color(146, 67, 26)},
			{ eActorMaterial.eActorMaterial_BlackChocolate, new Color(64, 25, 7)},
			{ eActorMaterial.eActorMaterial_PinkChocolate, new Color(249, 119, 109)},
			{ eActorMaterial.eActorMaterial_BlueChocolate, new Color(89, 134, 185)},
		 };

		/// <summary>
		/// Reverse of MaterialNameEnumDictionnary. Wood maps back to "wood", so a material read as
		/// "breakable" comes back out as "wood".
		/// </summary>
		public static Dictionary<eActorMaterial, String> MaterialEnumNameDictionnary = new Dictionary<eActorMaterial, String>()
		{
			{ eActorMaterial.eActorMaterial_Ennemy, "ennemy" },
			{ eActorMaterial.eActorMaterial_Spawnpoint, "spawnpoint"},
			{ eActorMaterial.eActorMaterial_Text, "text"},
			{ eActorMaterial.eActorMaterial_TriggerDialog, "triggerdialog"},
			{ eActorMaterial.eActorMaterial_SpawnBackground, "spawnbackground"},
			{ eActorMaterial.eActorMaterial_Spawnsound, "spawnsound"},
			{ eActorMaterial.eActorMaterial_Player, "player"},
			{ eActorMaterial.eActorMaterial_Unbreakable, "physics"},
			{ eActorMaterial.eActorMaterial_UnbreakableAutoAnim, "physicsAuto"},
			{ eActorMaterial.eActorMaterial_UnbreakableSlimeSpawn, "slimespawner"},
			{ eActorMaterial.eActorMaterial_SlimeDrop, "slimedrop"},
			{ eActorMaterial.eActorMaterial_Wood, "wood"},
			{ eActorMaterial.eActorMaterial_Stone, "stone"},
			{ eActorMaterial.eActorMaterial_Iron, "iron"},
			{ eActorMaterial.eActorMaterial_Diamond, "diamond"},
			{ eActorMaterial.eActorMaterial_Ruby, "ruby"},
			{ eActorMaterial.eActorMaterial_Jade, "jade"},
			{ eActorMaterial.eActorMaterial_Obsidian, "obsidian"},
			{ eActorMaterial.eActorMaterial_Sand, "sand"},
			{ eActorMaterial.eActorMaterial_Dirt, "dirt"},
			{ eActorMaterial.eActorMaterial_Gold, "gold"},
			{ eActorMaterial.eActorMaterial_Tnt, "tnt"},
			{ eActorMaterial.eActorMaterial_Chest, "chest"},
            { eActorMaterial.eActorMaterial_ChestBTM, "chestBTM"},
            { eActorMaterial.eActorMaterial_Paint, "paint"},
			{ eActorMaterial.eActorMaterial_Workshop, "workshop"},
			{ eActorMaterial.eActorMaterial_SpawnWorkshop, "spawnWorkshop"},
			{ eActorMaterial.eActorMaterial_Threshold, "threshold"},
			{ eActorMaterial.eActorMaterial_IronOre, "ironOre"},
			{ eActorMaterial.eActorMaterial_DiamondOre, "diamondOre"},
			{ eActorMaterial.eActorMaterial_ObsidianOre, "obsidianOre"},
			{ eActorMaterial.eActorMaterial_GoldOre, "goldOre"},
			{ eActorMaterial.eActorMaterial_RubyOre, "rubyOre"},
			{ eActorMaterial.eActorMaterial_JadeOre, "jadeOre"},
			{ eActorMaterial.eActorMaterial_Clay, "clay"},
			{ eActorMaterial.eActorMaterial_LevelEnd, "levelEnd"},
			{ eActorMaterial.eActorMaterial_AnimNoiser, "animNoiser"},
			{ eActorMaterial.eActorMaterial_Ice, "ice"},
			{ eActorMaterial.eActorMaterial_Portal, "portal"},
			{ eActorMaterial.eActorMaterial_Switch, "switch"},
			{ eActorMaterial.eActorMaterial_Door, "door"},
			{ eActorMaterial.eActorMaterial_WhiteChocolate, "whiteChocolate"},
			{ eActorMaterial.eActorMaterial_BrownChocolate, "brownChocolate"},
			{ eActorMaterial.eActorMaterial_BlackChocolate, "blackChocolate"},
			{ eActorMaterial.eActorMaterial_PinkChocolate, "pinkChocolate"},
			{ eActorMaterial.eActorMaterial_BlueChocolate, "blueChocolate"},
		};

		/// <summary>
		/// Four explicit cases, then a plain upper bound on the enum value. Example: Iron (15)
		/// passes the default test and gives true; Workshop (29) fails it and gives false unless
		/// listed.
		/// </summary>
		public static bool IsBreakable( eActorMaterial _material )
		{
			bool status = false;

			switch(_material)
			{ 
				case eActorMaterial.eActorMaterial_Obsidian: { status = false; break; }
				case eActorMaterial.eActorMaterial_LevelEnd: { status = true; break; }
				case eActorMaterial.eActorMaterial_Tnt: { status = true; break; }
				case eActorMaterial.eActorMaterial_Clay: { status = true; break; }
				// The bound is checked with no lower limit, so Hud_L1, Hud_L2, Chest and ChestBTM
				// (0 to 3) also count as breakable.
				default: { status = ( (int)_material <= LastDrillableMatId ); break; }
			}

			return( status );
		}

		public static bool CanExplodeMaterial( eActorMaterial _material )
		{
			if(_material == BELLERO.Actor.eActorMaterial.eActorMaterial_Tnt) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Pink chocolate is the only material that both falls and slides (see
		/// CanSlideDependingMaterial).
		/// </summary>
		public static bool CanFallDependingMaterial( eActorMaterial _material )
		{
			if( _material == eActorMaterial.eActorMaterial_Sand ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_Obsidian ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_PinkChocolate ) { return true; }
			return false;
		}

		public static bool CanSlideDependingMaterial( eActorMaterial _material )
		{
			if( _material == eActorMaterial.eActorMaterial_Ice ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_PinkChocolate ) { return true; }
			return false;
		}

		/// <summary>
		/// Only the three "physics" materials count as ground; ordinary blocks such as Stone do
		/// not.
		/// </summary>
		public static bool IsConsirededAsGround( eActorMaterial _material ) 
		{
			if( _material == eActorMaterial.eActorMaterial_Unbreakable ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_UnbreakableSlimeSpawn ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_UnbreakableAutoAnim ) { return true; }

			return false;
		}

		/// <summary>
		/// While the game setting lets chocolate form lines, this always returns false. Otherwise
		/// white, brown, black and pink chocolate qualify; blue does not.
		/// </summary>
		public static bool IsRemovableNotLineParticipating( eActorMaterial _material )
		{
			if( BELLERO.BTM.GameVars.ChocolateBlockCanDoLines() ) { return false; }

			if( _material == eActorMaterial.eActorMaterial_BlackChocolate ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_BrownChocolate ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_WhiteChocolate ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_PinkChocolate ) { return true; }

			return false;
		}

        /// <summary>
        /// Tnt can be drilled but gives no drill particles; every other drillable material does.
        /// </summary>
        public static bool CanMakeDrillParticle(eActorMaterial _material)
        {
            if (!CanBeDrilled(_material)) { return false; }
            if (_material == eActorMaterial.eActorMaterial_Tnt) { return false; }

            return true;
        }

		/// <summary>
		/// Inclusive range Sand(4) to Jade(19). It is separate from IsBreakable, which has no lower
		/// limit.
		/// </summary>
		public static bool IsInDrillableRange( eActorMaterial _material )
		{ 
			return ( ((int)_material >= FirstDrillableMatId) && ((int)_material <= LastDrillableMatId) );
		}

		public static int FirstDrillableMatId
		{ get { return m_firstDrillableMatId; } }
		public static int LastDrillableMatId
		{ get { return m_lastDrillableMatId; } }
		/// <summary>
		/// These private values never change in this class, so the properties above always report 4
		/// and 19.
		/// </summary>
		private static int m_firstDrillableMatId = (int)eActorMaterial.eActorMaterial_Sand;
		private static int m_lastDrillableMatId = (int)eActorMaterial.eActorMaterial_Jade;

		/// <summary>
		/// Inclusive range Sand(4) to Clay(27); it spans every DrillTable slot.
		/// </summary>
		public static bool IsInCollectableRangeHACK( eActorMaterial _material )
		{ 
			return ( ((int)_material >= FirstCollectableMatIdHACK) && ((int)_material <= LastCollectableMatIdHACK) );
		}
		
		public static int FirstCollectableMatIdHACK
		{ get { return m_firstCollectableMatId; } }
		public static int LastCollectableMatIdHACK
		{ get { return m_lastCollectableMatId; } }
		private static int m_firstCollectableMatId = (int)eActorMaterial.eActorMaterial_Sand;
		private static int m_lastCollectableMatId = (int)eActorMaterial.eActorMaterial_Clay;
		
		/// <summary>
		/// These are mutable public statics shared by all code, not constants; changing them moves
		/// the drill-step thresholds for the whole game.
		/// </summary>
		public static eActorMaterial NothingToDrillStep = eActorMaterial.eActorMaterial_Sand;
		public static eActorMaterial UpdateDrillStep01 = eActorMaterial.eActorMaterial_Wood;
		public static eActorMaterial UpdateDrillStep02 = eActorMaterial.eActorMaterial_Gold;
		public static eActorMaterial UpdateDrillStep03 = eActorMaterial.eActorMaterial_Jade;

		/// <summary>
		/// 27 - 4 + 1 = 24. Static initializers run in textual order, so this line must stay below
		/// the two fields it reads. Placed above them it would read zeros and yield 1.
		/// </summary>
		private static int m_numCollectableMat = (m_lastCollectableMatId - m_firstCollectableMatId + 1);
		public static int NumCollectableMat
		{ get { return m_numCollectableMat; } }

		/// <summary>
		/// Fixed cases are checked first. Only materials not matched by them fall through to
		/// DrillTable, which is indexed by value minus Sand (4).
		/// </summary>
		public static bool CanBeDrilled( eActorMaterial _material )
		{ 
			// White, brown and black chocolate are drillable only while the game setting allows
			// chocolate to be collected; pink and blue are always drillable below.
			if( BELLERO.BTM.GameVars.ChocolateBlockCanBeCollected() )
			{
				if( _material == eActorMaterial.eActorMaterial_WhiteChocolate ) { return true; }
				if( _material == eActorMaterial.eActorMaterial_BrownChocolate ) { return true; }
				if( _material == eActorMaterial.eActorMaterial_BlackChocolate ) { return true; }
			}

			if( _material == eActorMaterial.eActorMaterial_Chest ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_ChestBTM ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_Paint ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_Workshop ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_PinkChocolate ) { return true; }
			if( _material == eActorMaterial.eActorMaterial_BlueChocolate ) { return true; }
			// Sand(4) through Wood(13) are always drillable, whatever DrillTable holds. The table
			// therefore decides only for Dirt(14) and higher.
			if( ((int)_material >= 4) && ((int)_material <= 13) ) { return true; }
			
			// Example: Gold (16) gives index 12 and reads DrillTable[12]. Unknown (28) gives 24,
			// which fails the length check (24) and returns false.
			int index = (int)_material - m_firstCollectableMatId;
			return( DrillTable.Length > index && DrillTable[index] );  
		}

		/// <summary>
		/// Enabling a material also enables every collectable material below it; disabling one also
		/// disables every material above it. Example: enabling Gold (index 12) sets slots 0 to 12
		/// and records 16 as MaxDrillableMatId. Disabling Iron (index 11) then clears slots 11 to
		/// 23.
		/// </summary>
		public static void SetCanBeDrilled( eActorMaterial _material , bool _value )
		{ 
			int index = (int)_material - m_firstCollectableMatId; 
			if( _value == false)
			{
				for (int i = index; i < DrillTable.Length; i++) { DrillTable[i] = _value; }
				// On any disable the recorded maximum drops to -1, whichever material was passed.
				BELLERO.BTM.GameVars.MaxDrillableMatId = -1;
			}
			else
			{
				for (int i = 0 ; i <= index; i++) { DrillTable[i] = _value; }
				BELLERO.BTM.GameVars.MaxDrillableMatId = (int)_material;
			}

			// Any enable sets the shared flag. A disable clears it only for a material below Wood
			// (13): disabling Iron leaves it true, disabling Stone clears it.
			if( _value == true) { bCanDrillAlmostOneThing = true; }
			else
			{
				if( (int)_material < (int)UpdateDrillStep01 )
				{ bCanDrillAlmostOneThing = false; }
			}

		}

		/// <summary>
		/// One slot per collectable material, slot 0 being Sand. All slots start false until
		/// SetCanBeDrilled changes them.
		/// </summary>
		protected static bool[] DrillTable = new bool[m_numCollectableMat];
		protected static bool bCanDrillAlmostOneThing = false;
		public static bool CanDrillAlmostOneThing
		{ get { return bCanDrillAlmostOneThing; } }

		/// <summary>
		/// When true, render skips the on-screen test and always draws.
		/// </summary>
		protected bool m_bAlwaysVisible = false;		
		/// <summary>
		/// Gates FlxSprite.update in update; behaviours still run when this is false.
		/// </summary>
		protected bool m_bCanUpdateOwnerBase = true;		
		protected bool m_bCanUpdateBehaviour = true;		
		/// <summary>
		/// Stored only; nothing in this class reads it.
		/// </summary>
		protected bool m_bDying = false;
		public bool AlwaysVisible
		{ get { return m_bAlwaysVisible; } set { m_bAlwaysVisible = value; } }
		public bool CanUpdateOwnerBase
		{ get { return m_bCanUpdateOwnerBase; } set { m_bCanUpdateOwnerBase = value; } }
		public bool CanUpdateBehaviour
		{ get { return m_bCanUpdateBehaviour; } set { m_bCanUpdateBehaviour = value; } }
		public bool Dying
		{ get { return m_bDying; } set { m_bDying = value; } }

		/// <summary>
		/// Bit set of eSpecialFlag values, changed only through addFlag and removeFlag.
		/// </summary>
		protected int m_specialFlags = (int)eSpecialFlag.eSpecialFlag_None;
		/// <summary>
		/// When true, getLeftRounded and getTopRounded snap to a 64-pixel grid instead of returning
		/// the raw edges.
		/// </summary>
		private bool m_bNeedRoundedSorting = false;

		/// <summary>
		/// Set once by createComponents; until then update does not run any behaviour.
		/// </summary>
		private bool m_bInitialized = false;
		private bool m_bShake = false;
		private Vector2 m_shakeOffset = Vector2.Zero;
		public bool NeedRoundedSorting
		{ get { return m_bNeedRoundedSorting; } set { m_bNeedRoundedSorting = value; } }

		public bool Shake
		{ get { return m_bShake; } set { m_bShake = value; if(!m_bShake){ m_shakeOffset = Vector2.Zero; } } }
		public float ShakeX
		{ get { return m_shakeOffset.X; } set { m_shakeOffset.X = value; } }
		public float ShakeY
		{ get { return m_shakeOffset.Y; } set { m_shakeOffset.Y = value; } }

		/// <summary>
		/// Hold the real position while render draws at the shaken position.
		/// </summary>
		private float m_savex = 0.0f;
		private float m_savey = 0.0f;

		// workaround (state machine???)
		private eActorMaterial m_material = eActorMaterial.eActorMaterial_Unknown;
		public eActorMaterial Material
		{ get { return m_material; } set { m_material = value; } }

		protected BELLERO.Level m_level;
		public Level Level
		{ get { return m_level; } }
		
		/// <summary>
		/// Draw-only list, separate from m_behaviours. Behaviours added here are drawn after the
		/// sprite but are not updated or messaged through this list.
		/// </summary>
		protected List<Behaviour> m_rendererBehaviours = null;
		protected List<Behaviour> m_behaviours = null;
		public List<Behaviour> Behaviours
		{ get { return m_behaviours; } }
		public bool HasBehaviours
		{ get { return ( m_behaviours != null && m_behaviours.Count > 0 ); } }
		/// <summary>
		/// True if at least one behaviour reports HasParam; false when there are no behaviours.
		/// </summary>
		public bool HasBehavioursParams
		{ get { if( HasBehaviours ) { foreach ( Behaviour bh in m_behaviours ) { if(bh.HasParam){ return true; } } } return false; } }
		public bool HasBehavioursParamsOverride
		{ get { if( HasBehaviours ) { foreach ( Behaviour bh in m_behaviours ) { if(bh.HasParamOverride ){ return true; } } } return false; } }

		/// <summary>
		/// Truncates the left edge to a tile index. If TileStep were 64, x = 130 would give 2, and
		/// setting 2 would put x at 128.
		/// </summary>
		public int IndexPosX 
		{ get { return (int)( x / BELLERO.BTM.GameVars.TileStep ); } set { x = (value * BELLERO.BTM.GameVars.TileStep); } }
		/// <summary>
		/// Uses the bottom edge, so the setter places the sprite's bottom on the tile line. If
		/// TileStep were 64 and height 80, setting 3 gives y = 192 - 80 = 112.
		/// </summary>
		public int IndexPosY 
		{ get { return (int)( (y+height) / BELLERO.BTM.GameVars.TileStep ); } set { y = (value * BELLERO.BTM.GameVars.TileStep) - height; } }

		// only for temporally group removal
		protected BelleroGroup m_tmpDeleteLayer;
		public BelleroGroup TmpDeleteLayer
		{ get { return m_tmpDeleteLayer; } set { m_tmpDeleteLayer = value; } }
		
		/// <summary>
		/// Example: with Occupied (8) and Falling (4096) set, the flags are 4104, and
		/// hasFlag(Occupied) gives 4104 &amp; 8 = 8, so true. Passing None always gives false.
		/// </summary>
		public bool hasFlag( eSpecialFlag _flag) { return ((int)_flag & m_specialFlags) > 0 ; }
		public void addFlag( eSpecialFlag _flag) { m_specialFlags |= (int)_flag; } 
		public void removeFlag( eSpecialFlag _flag) { m_specialFlags &= ~(int)_flag; } 
			
		/// <summary>
		/// X = width, Y = height, Z = offset X, W = offset Y. Init is the box as first built; Tweak
		/// is the box to use in play.
		/// </summary>
		protected Vector4 m_bboxInit		= Vector4.Zero;
		protected Vector4 m_bboxTweak		= Vector4.Zero;
		public Vector4 BBoxInit
		{ get { return m_bboxInit; } }
		public Vector4 BBoxTweak
		{ get { return m_bboxTweak; } }
		
		protected float	m_scaleTweak		= 1.0f;
		public float ScaleTweak
		{ get { return m_scaleTweak; } }

		protected string m_friendlyName = "";
		public string FriendlyName
		{ get { return m_friendlyName; } set { m_friendlyName = value; } }

		/// <summary>
		/// Leaves moves, fixed, the bounding boxes and the scale tweak at their defaults.
		/// </summary>
		public Actor() : base()
		{ }

		/// <summary>
		/// Copies the sprite through the base constructor, records its current box as both init and
		/// tweak, and replays its current animation and colour.
		/// </summary>
		public Actor( FlxSprite _visual ) : base( _visual ) 
		{
			_defaultActorPropertiesInit();
			_bboxTweakInit();
			_defaultAnimInit( _visual );
			color = _visual.color;
		}

		/// <summary>
		/// Copy constructor used to clone a template actor into a level.
		/// </summary>
		public Actor( Actor _actor , Level _owner ) : base( _actor ) 
		{
			m_level = _owner;
			
			// hacky stuff
			_defaultActorPropertiesInit();

			if( _actor.HasBehaviours )
			{
				foreach( Behaviour beh in _actor.Behaviours )
				{ 
					// Each behaviour is re-created by id and material with this actor as owner, so
					// the clone gets its own instances rather than sharing the template's.
					Behaviour newBeh = BehaviourManager.InstanciateBehaviour(beh.Id , beh.Material , this); 
					// The flag is true when there is no owning level or the level is not in
					// playable mode.
					newBeh.copyParameters(beh , _owner == null || _owner.PlayableMode == false); 
				}
			}
			
			m_friendlyName = _actor.FriendlyName;
			// Order matters: the init box must record the base-copied width, height and offset
			// before _bboxTweak overwrites them with the template's tweak box.
			_bboxTweakInit();
			_bboxTweak( _actor );
			_scaleTweakInit( _actor );
			
			_defaultAnimInit( _actor );
		}

		/// <summary>
		/// The dead check keeps a second kill from calling deinit on every behaviour again.
		/// </summary>
		public override void kill ()
		{
			if(this.dead) { return; }
			
			if (this.Behaviours != null)
			{
				foreach (Behaviour beh in this.Behaviours) { beh.deinit(); }
			}

			base.kill();
		}

		/// <summary>
		/// Routes to kill, so destroying an actor deinits its behaviours the same way.
		/// </summary>
		public override void destroy ()
		{
			this.kill();
		}

		// Private a priori... stop wasiting time again and crying about it
		protected void _defaultAnimInit( FlxSprite _source )
		{
			// Plays the source's current animation by name, if the source has any animation and
			// one is set.
			if( _source.animations.Count > 0 && _source.CurAnim != null )
			{ play( _source.CurAnim.name ); }
		}
		
		/// <summary>
		/// For FlxSprite these turn off velocity-driven motion and mark the sprite as fixed in
		/// collisions; behaviours are left to move it.
		/// </summary>
		protected void _defaultActorPropertiesInit()
		{ 
			moves = false;
			@fixed = true;
		}

		/// <summary>
		/// Squared distance between centres, with no square root. Centres (0,0) and (3,4) give 25.
		/// </summary>
		public float distanceSquared( Actor _other )
		{ 
			float xdiff	= _other.getCenterX() - getCenterX();
			float ydiff = _other.getCenterY() - getCenterY();

			return ( xdiff*xdiff + ydiff*ydiff );
		}
	

		/// <summary>
		/// Puts back the box recorded at construction, undoing any tweak on width, height and
		/// offset.
		/// </summary>
		public void reinitValueBBoxTweakRelated()
		{
			width = m_bboxInit.X;
			height = m_bboxInit.Y;
			offset.X = (int)m_bboxInit.Z;
			offset.Y = (int)m_bboxInit.W;
		} 

		/// <summary>
		/// Applies the stored tweak box; the offsets are truncated to whole pixels.
		/// </summary>
		public void restaureValueBBoxTweakRelated()
		{
			width = m_bboxTweak.X;
			height = m_bboxTweak.Y;
			offset.X = (int)m_bboxTweak.Z;
			offset.Y = (int)m_bboxTweak.W;
		} 

		protected void _bboxTweakInit()
		{ 
			m_bboxTweak.X = width;
			m_bboxTweak.Y = height;
			m_bboxTweak.Z = offset.X;
			m_bboxTweak.W = offset.Y;
			
			m_bboxInit = m_bboxTweak;
		}

		/// <summary>
		/// Takes the source's tweak box and applies it at once to width, height and offset.
		/// </summary>
		protected void _bboxTweak( Actor _otherActor )
		{ 
			m_bboxTweak = _otherActor.BBoxTweak; 
			
			width = m_bboxTweak.X;
			height  = m_bboxTweak.Y;
			offset.X = (int)m_bboxTweak.Z;
			offset.Y = (int)m_bboxTweak.W;
		}

		/// <summary>
		/// Unlike tweakScale, this writes the sprite's scale as well as the stored value.
		/// </summary>
		protected void _scaleTweakInit( Actor _otherActor )
		{ 
			m_scaleTweak = _otherActor.ScaleTweak; 
			scale = m_scaleTweak;
		}

		/// <summary>
		/// Only stores the value. It reaches the sprite's scale when another actor is copied from
		/// this one, through _scaleTweakInit.
		/// </summary>
		public void tweakScale(float _scale)
		{
			m_scaleTweak = _scale;
		}
		
		/// <summary>
		/// Only stores the box. It takes effect after restaureValueBBoxTweakRelated, or on actors
		/// later copied from this one.
		/// </summary>
		public void tweakBoundingBox( int _width , int _height , int _offsetx , int _offsety )
		{ 
			m_bboxTweak.X = _width;
			m_bboxTweak.Y = _height;
			m_bboxTweak.Z = _offsetx;
			m_bboxTweak.W = _offsety;
		}
		
		/// <summary>
		/// Runs init on each current behaviour exactly once and marks the actor initialized.
		/// Behaviours added after this call do not get init from here.
		/// </summary>
		public void createComponents(Level _levelOwner)
		{
			if (m_bInitialized == false)
			{
				if ( m_behaviours != null )
				{
					foreach (Behaviour beh in m_behaviours ) { beh.init(); }
				}
				m_bInitialized = true;
			}
		}

		/// <summary>
		/// Returns the first behaviour whose Id matches, or null.
		/// </summary>
		public Behaviour getBehaviour( string _idBehaviour )
		{ 
			Behaviour retvalue = null;

			if ( m_behaviours != null )
			{
				foreach (Behaviour beh in m_behaviours) { if(beh.Id == _idBehaviour) { retvalue = beh;  break; } }
			}
			
			return retvalue;
		}

		/// <summary>
		/// Returns null for a missing list or an index at or past the end.
		/// </summary>
		public Behaviour getBehaviour( int _idBehaviourIndex )
		{ 
			if ( m_behaviours != null && m_behaviours.Count > _idBehaviourIndex )
			{
				return m_behaviours[_idBehaviourIndex];
			}
			return null;
		}

		/// <summary>
		/// Behaviours run before the base sprite update, and only after createComponents; each half
		/// can be turned off on its own.
		/// </summary>
		public override void update()
		{ 
			if ( m_bCanUpdateBehaviour && m_bInitialized == true && m_behaviours != null && m_behaviours.Count > 0 )
			{
				foreach (Behaviour beh in m_behaviours) { beh.update(); }
			}		

			if ( m_bCanUpdateOwnerBase ) { base.update(); }
		}

		/// <summary>
		/// The shake offset moves x and y only while drawing and is undone at the end, so game
		/// logic never sees the shaken position.
		/// </summary>
		public override void render(SpriteBatch spriteBatch)
		{ 
			if( m_bShake ) { m_savex=x; m_savey=y; x=x+m_shakeOffset.X; y=y+m_shakeOffset.Y; }
			
			if( m_bAlwaysVisible == true || isVisibleOnScreen() )
			{
				// Zero alpha skips the sprite itself but still lets renderer behaviours draw.
				if ( alpha > 0.0f ) { base.render(spriteBatch); }

				if( m_rendererBehaviours != null )
				{
					foreach( Behaviour beh in m_rendererBehaviours )
					{
						beh.render(spriteBatch);	
					}
				}
			}

			if ( m_bShake ) { x=m_savex; y=m_savey; }
		}

		/// <summary>
		/// Draws only the sprite: no shake, no visibility test, no renderer behaviours.
		/// </summary>
		public void renderBase(SpriteBatch spriteBatch)
		{
			base.render(spriteBatch);	
		}

		/// <summary>
		/// Unlike the other loops, this one has no null check, so the behaviour list must exist
		/// before it is called.
		/// </summary>
		public void notifyBehavioursParameterChanges()
		{
			foreach( Behaviour beh in m_behaviours )
			{
				beh.onParamsChanged();	
			}
		}

		/// <summary>
		/// The list is created on first use.
		/// </summary>
		public void addRendererBehaviour( Behaviour _behaviour )
		{
			if( m_rendererBehaviours == null ) { m_rendererBehaviours = new List<Behaviour>(); }
			m_rendererBehaviours.Add( _behaviour );
		}
		
		public void removeRendererBehaviour( Behaviour _behaviour )
		{
			if( m_rendererBehaviours != null ) { m_rendererBehaviours.Remove( _behaviour ); }
		}

		/// <summary>
		/// Adds to the behaviour list, creating it on first use. This does not run init;
		/// createComponents does that once.
		/// </summary>
		public void addBehaviourObject ( Behaviour _behaviour )
		{
			if ( m_behaviours == null )
			{
				m_behaviours = new List<Behaviour>();
			}			
			m_behaviours.Add( _behaviour );
		}

		public float getTop() { return y; }
		public float getBottom() { return y + height; }
		public float getLeft() { return x; }
		public float getRight() { return x + width; }
		/// <summary>
		/// Right and bottom edges with the sprite offset added.
		/// </summary>
		public float getRightOffseted() { return x + width + offset.X; }
		public float getBottomOffseted() { return y + height + offset.Y; }

		public float getCenterX() { return x + width * 0.5f; }
		public float getCenterY() { return y + height * 0.5f; }
		/// <summary>
		/// Half the sum of the squared sides: a 64 by 64 actor gives (4096 + 4096) * 0.5 = 4096.
		/// </summary>
		public float getRadiusSquared()
		{ return ( width * width + height * height )*0.5f; }

		/// <summary>
		/// Each behaviour does its own collision test; the actor itself tests nothing.
		/// </summary>
		public void checkCollisions()
		{
			
			if ( m_behaviours != null && m_behaviours.Count > 0 )
			{
				foreach ( Behaviour beh in m_behaviours )
				{
					beh.checkCollisions();
				}
			}
		}
		
		protected float _getNormalizedSortIndex()
		{
			return 0.0f;
		}

		// if returns -1 , a B->drawBefore( A )
		// if returns +1 , b is drawn after a
		public int IsoCompare(Actor _other)
		{
			// then, A is drawn before B if it isn't after B //(x == +1 OR y == +1)
			float direction = _other.getRight() - getLeft();
			// Returns -1 only when the other actor's right edge is at or left of this left edge
			// and its top is at or above this bottom; every other case gives 1, and 0 is never
			// returned. Example: this at x 100, y 100, size 64, other with right 64 and top 50
			// gives -36 and -114, so -1.
			float directionDiag = _other.getTop() - getBottom();

			if(direction <= 0.0f && directionDiag <= 0.0f)
			{return -1;}

			return 1;
		}
		
		/// <summary>
		/// Rounds a non-negative left edge to the nearest multiple of 64, with ties rounding up.
		/// Example: 96 has remainder 32, (96 + 32) / 64 = 2, giving 128; 80 has remainder 16, 96 /
		/// 64 truncates to 1, giving 64.
		/// </summary>
		public float getLeftRounded()
		{ 
			if(NeedRoundedSorting)
			{	
				var left = getLeft () ;
				var middle = (left%64.0f);
				int tileX = (int)((left+middle)/64.0f);
				
				return tileX*64.0f;
			}
			else
			{ return getLeft(); }
		}
		
		public float getTopRounded()
		{ 
			if(NeedRoundedSorting)
			{	
				// Shifts the top up by 32 before rounding, so it rounds (top - 32) to the nearest
				// 64. Example: top 130 becomes 98, remainder 34, 132 / 64 truncates to 2, giving
				// 128.
				var top = getTop () - 32;
				
				
				var middle = (top%64.0f);
				int tileY = (int)((top+middle)/64.0f);
				
				return tileY*64.0f;
			}
			else
			{ return getTop(); }
		}
		
		/// <summary>
		/// Every behaviour receives every message, in list order.
		/// </summary>
		public void handleGenericMessage( eGenericMessage _message , Actor _sender = null )
		{
			if ( m_behaviours != null )
			{
				foreach ( Behaviour beh in m_behaviours )
				{
					beh.handleGenericMessage( _message , _sender );
				}
			}
		}
		
		/// <summary>
		/// Builds "name [id key:value ...]" with one bracket per behaviour, listing only editable
		/// int, float and string parameters in that order. An actor without behaviours gives "name
		/// [No Component]". Example: "crate [fall speed:3]".
		/// </summary>
		public string getEditorDescription()
		{ 
			string params_text = m_friendlyName;
			
			if( HasBehaviours )
			{
				foreach ( Behaviour beh in m_behaviours )
				{ 
					params_text = params_text + " [" + beh.Id;
					
					if( beh.IntParamsDictionary != null )
					{
						foreach ( KeyValuePair<string, BehaviourParameter<int>> elem in beh.IntParamsDictionary )
						{ 
							BehaviourParameter<int> paramRef = elem.Value;
							if(paramRef.isEditable())
							{ params_text = params_text + " " + elem.Key + ":" + paramRef.getValue().ToString(); }
						}
					}

					if( beh.FloatParamsDictionary != null )
					{
						foreach ( KeyValuePair<string, BehaviourParameter<float>> elem in beh.FloatParamsDictionary )
						{
							BehaviourParameter<float> paramRef = elem.Value;
							if(paramRef.isEditable())
							{ params_text = params_text + " " + elem.Key + ":" + paramRef.getValue().ToString(); }
						}
					}
					
					if( beh.StringParamsDictionary != null )
					{
						foreach ( KeyValuePair<string, BehaviourParameter<string>> elem in beh.StringParamsDictionary )
						{ 
							BehaviourParameter<string> paramRef = elem.Value;
							if(paramRef.isEditable())
							{ params_text = params_text + " " + elem.Key + ":" + paramRef.getValue(); }
						}
					}
					
					params_text = params_text + "]";
				}
			}
			else
			{ params_text = params_text + " [No Component]"; }
			
			return params_text;
		}

		public Color getEmitterParticuleColor()
		{
			if ( m_material == eActorMaterial.eActorMaterial_Chest && HasBehaviours )
			{
				// A chest whose first behaviour has chestType 1 uses a fixed colour; all other
				// chests use the table.
				var cType = m_behaviours[0].getIntParameter("chestType");
				if( cType == 1 ) { return new Color(135,25,78); }
			}

			return MaterialEnumParticleColorDictionnary[m_material];
		}
	}
}
