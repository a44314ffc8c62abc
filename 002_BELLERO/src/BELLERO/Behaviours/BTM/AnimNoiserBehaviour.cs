/*
 * Behaviour whose only effect is to play one animation on its owner, picked by the "NoiseAnimId"
 * parameter. init reads that id and plays the matching animation, and it reruns whenever
 * parameters change or parameter overrides finish loading. When the owner spawns while the level
 * is not in playable mode, the id is redrawn at random between the min and max parameters, both
 * included. The per-frame, collision and overlap hooks are empty.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using org.flixel;
using BELLERO.Managers.BTM;
using BELLERO.Tween;

using BELLERO;

namespace BELLERO.Behaviours.BTM
{
    class AnimNoiserBehaviour : Behaviour
    {
        int m_minNoiseAnimId;
        int m_maxNoiseAnimId;
        int m_animId;
        /// <summary>
        /// Static, so all instances draw from one random sequence instead of each seeding its own.
        /// </summary>
        static Random RandomObject = new Random();

        public AnimNoiserBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {

            // Behaviour updates are turned off for the owner, matching the empty update.
            m_owner.CanUpdateBehaviour = false;
        }

        protected override void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = true;
        }

        public override void init()
        {
            

            m_animId = (int)getIntParameter("NoiseAnimId");
            m_owner.play(m_owner.getAnimName(m_animId));
             
        }

        public override void deinit()
        {

        }

        public override void update()
        {

        }

        public override void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {

        }

        public override void checkCollisions()
        {

        }

        public override void handleGenericMessage(Actor.eGenericMessage _message, Actor _sender)
        {
            switch (_message)
            {
                case Actor.eGenericMessage.eGenericMessage_OnEditSpawn:
                {

                    //Si on est en mode edition, on change l animation pour voir da gueule du noiser infoutable
                    if (!m_owner.Level.PlayableMode)
                    {
                            m_minNoiseAnimId = (int)getIntParameter("NoiseMinAnimId");
                            m_maxNoiseAnimId = (int)getIntParameter("NoiseMaxAnimId");


                            // Random.Next excludes its upper bound, hence the +1: min 2 and max 5
                            // give a value from 2 to 5.
                            setIntParameter("NoiseAnimId", RandomObject.Next(m_minNoiseAnimId, m_maxNoiseAnimId + 1));
                    }

                    break;
                }
                default:
                {
                    break;
                }
            }
        }

        public override void onParamsChanged()
        {
            // Rereads the id and replays the animation so a changed parameter shows at once.
            init();
        }

        public override void onLoadParamOverrideDone()
        {
            init();
        }
    }
}
