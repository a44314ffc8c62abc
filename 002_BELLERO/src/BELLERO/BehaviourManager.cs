/*
 * Turns a component id into a behaviour object attached to its actor. The string overload looks
 * the material up from the id, then defers to the material overload, whose switch picks the
 * concrete class. Each class gets the same three arguments: id, owner and material. The new
 * behaviour is added to the owner before it is returned, so callers receive one the actor already
 * holds.
 */
using BELLERO.Behaviours.BTM;
using BELLERO.Behaviours.Blocman;

namespace BELLERO
{
    /// <summary>
    /// Builds the behaviour named by a component id and attaches it to its actor. The id is a
    /// material friendly name (Actor.MaterialNameEnumDictionnary), and the material picks the
    /// class; every block material gets a BlocBehaviour.
    /// </summary>
    public static class BehaviourManager
    {
        /// <summary>
        /// The id must be a key of Actor.MaterialNameEnumDictionnary; the dictionary indexer throws
        /// KeyNotFoundException for any other id, before anything is built.
        /// </summary>
        public static Behaviour InstanciateBehaviour(string _id, Actor _owner)
        {
            return InstanciateBehaviour(_id, Actor.MaterialNameEnumDictionnary[_id], _owner);
        }

        /// <summary>
        /// Takes the material directly, so here the id is only passed on to the constructor and
        /// need not be a dictionary key.
        /// </summary>
        public static Behaviour InstanciateBehaviour(string _id, Actor.eActorMaterial _material, Actor _owner)
        {
            Behaviour behaviour;
            switch (_material)
            {
                case Actor.eActorMaterial.eActorMaterial_Player: behaviour = new PlayerBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Ennemy: behaviour = new EnnemyBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Spawnpoint: behaviour = new SpawnpointBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Portal: behaviour = new PortalBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Door: behaviour = new DoorBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Switch: behaviour = new BlocSwitchBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_TriggerDialog: behaviour = new TriggerDialogBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Spawnsound: behaviour = new SpawnsoundBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_SpawnBackground: behaviour = new SpawnBackgroundBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Text: behaviour = new SpawnText(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_Threshold: behaviour = new ThresholdBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_AnimNoiser: behaviour = new AnimNoiserBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_SpawnWorkshop: behaviour = new SpawnWorkshopBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_UnbreakableSlimeSpawn: behaviour = new SpawnSlimeDropBehaviour(_id, _owner, _material); break;
                case Actor.eActorMaterial.eActorMaterial_SlimeDrop: behaviour = new SlimeDropBehaviour(_id, _owner, _material); break;
                // Any material without its own case lands here, including enum values added later,
                // so a new special material builds a BlocBehaviour until it gets a case.
                default: behaviour = new BlocBehaviour(_id, _owner, _material); break;
            }
            // Attaching here means a caller that also calls addBehaviourObject on the result hands
            // the same object to the owner twice.
            _owner.addBehaviourObject(behaviour);
            return behaviour;
        }
    }
}
