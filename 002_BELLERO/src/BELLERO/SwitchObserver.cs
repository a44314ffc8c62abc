/*
 * Holds the level's switch and door behaviours and relays messages between them by door id.
 * Switches and doors are registered with addSwitch and addDoor. initializeDoorsAndSwitches then
 * lets each switch announce itself to its target doors, and afterwards sends every door its
 * base-init message. allDoorOpen reports whether every registered door is in the open state.
 */
using System.Collections.Generic;
using org.flixel;
using Microsoft.Xna.Framework;
using BELLERO.Behaviours;
using BELLERO.Behaviours.BTM;
namespace BELLERO
{ 
    namespace Managers
    {
        namespace BTM
        {
            public class SwitchObserver
            {
                protected List<BlocSwitchBehaviour> m_switches = null;
                protected List<DoorBehaviour> m_doors = null;

                private Level m_level;
                public SwitchObserver(Level _level)
                {
                    m_level = _level;
                    // 20 and 30 are initial capacities only. Either list grows if more entries are
                    // added.
                    m_doors = new List<DoorBehaviour>(20);
                    m_switches = new List<BlocSwitchBehaviour>(30);
                }

                public void addSwitch(BlocSwitchBehaviour _switchBehaviour)
                {
                    m_switches.Add(_switchBehaviour);
                }

                public void addDoor(DoorBehaviour _switchBehaviour)
                {
                    m_doors.Add(_switchBehaviour);
                }

                public bool allDoorOpen()
                {
                    // Both lists are created in the constructor, so with no doors registered the
                    // loop checks nothing and the method returns true.
                    if (m_doors == null)
                    {
                        return false;
                    }

                    for (int ii = 0; ii < m_doors.Count; ++ii)
                    {
                        if (m_doors[ii].State != DoorBehaviour.eDoorState.eSwitchState_Open)
                        {
                            return false;
                        }
                    }
                    return true;
                }

                public void propagateMessageToDoor(Actor _sender, string _doorId, Actor.eGenericMessage _message)
                {
                    foreach (DoorBehaviour door in m_doors)
                    {
                        // Door ids are compared by string value, and every door sharing the id
                        // gets the message, not just the first.
                        if (door.DoorId == _doorId)
                        {
                            door.handleGenericMessage(_message, _sender);
                        }
                    }
                }

                /// <summary>
                /// Switch counts are delivered before DoorBaseInit, so each door has received all
                /// its increments by the time its base init runs. A door targeted by two switches
                /// receives two SwitchCountIncrease messages.
                /// </summary>
                public void initializeDoorsAndSwitches()
                {
                    if (m_switches.Count > 0)
                    {
                        foreach (BlocSwitchBehaviour sw in m_switches)
                        {
                            propagateMessageToDoor(sw.Owner, sw.TargetDoorId, Actor.eGenericMessage.eGenericMessage_SwitchCountIncrease);
                        }
                    }

                    if (m_doors.Count > 0)
                    {
                        foreach (DoorBehaviour door in m_doors)
                        {
                            door.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_DoorBaseInit, door.Owner);
                        }
                    }
                }

            }
        }
    }
}
