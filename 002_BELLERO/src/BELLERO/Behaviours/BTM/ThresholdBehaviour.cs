#region File Description
//-----------------------------------------------------------------------------
// Threshold behaviour
// 
//-----------------------------------------------------------------------------
#endregion

#region Using directives
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using org.flixel;

using BELLERO.BTM;
using BELLERO.Managers.BTM;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace BELLERO.Behaviours.BTM
{
    //--------------------------------------------
    /// <summary>
    /// Threshold behaviour
    /// </summary>
    class ThresholdBehaviour : Behaviour
    {
        /// <summary>
        /// The owner is drawn at half opacity as soon as the behaviour is built, before init and
        /// whether or not the level is playable.
        /// </summary>
        public ThresholdBehaviour(string _id, Actor _owner, Actor.eActorMaterial _material)
            : base(_id, _owner, _material)
        {
            m_owner.alpha = 0.5f;
        }

        /// <summary>
        /// Fixed and not moving, so the threshold zone stays where the level places it and
        /// collisions do not push it.
        /// </summary>
        override protected void initOwnerFlixelProperties()
        {
            m_owner.@fixed = true;
            m_owner.moves = false;
        }

        override public void init()
        {
        }

        override public void deinit()
        {
        }

        /// <summary>
        /// Acts only once each time the player starts to overlap the zone. It compares this frame's
        /// overlap with last frame's, so a player who stays inside does nothing until they leave
        /// and come back in. Outside playable mode neither flag is updated.
        /// </summary>
        override public void update()
        {
            if( m_owner.Level.PlayableMode == true )
            {
                if ( m_owner.Level.MainPlayer.overlaps( m_owner ) )
                {
                    m_bOverlapWithPlayer = true;
                }
                else
                {
                    m_bOverlapWithPlayer = false;
                }
                
                // Rising edge only: the previous frame had no overlap and this one does.
                if ( m_bOverlapWithPlayerOld == false && m_bOverlapWithPlayer == true )
                {
                    PlayerBehaviour playerBehaviour = m_owner.Level.MainPlayer.getBehaviour("player") as PlayerBehaviour;
                    {
                        bool bDidSomething = false; 
                        // Each int parameter is keyed by a material name and holds the cap for
                        // that material.
                        foreach ( KeyValuePair<string, BehaviourParameter<int>> pair in IntParamsDictionary )
                        {
                            int thresholdValue = pair.Value.getValue();
                            Actor.eActorMaterial mat = Actor.MaterialNameEnumDictionnary[pair.Key];
                            // Only amounts above the cap are cut. For example, with a cap of 3, a
                            // player holding 5 is brought down through
                            // tresholdCollectableAmount(mat, 3), while a player holding exactly 3
                            // is left alone.
                            if ( Actor.IsInCollectableRangeHACK(mat) == true &&
                                 playerBehaviour.getCollectableAmount(mat) > thresholdValue )
                            {
                                playerBehaviour.tresholdCollectableAmount(mat, thresholdValue);
                                bDidSomething = true;
                            }
                        }

                        // The white flash plays only if at least one material was reduced, so
                        // entering with amounts already under every cap gives no feedback.
                        if ( bDidSomething )
                        {
        
                            FlxG.flash.start( Color.White );
                        }
                    }
                    
                }

                // Kept for next frame's edge test.
                m_bOverlapWithPlayerOld = m_bOverlapWithPlayer;
            }
        }

        override public void checkCollisions()
        {
        }

        override public void onOverlapsCallback(FlxSpriteCollisionEvent _event, int _callbackId)
        {
        }

        private bool m_bOverlapWithPlayerOld = false;
        private bool m_bOverlapWithPlayer = false;
    }
}
