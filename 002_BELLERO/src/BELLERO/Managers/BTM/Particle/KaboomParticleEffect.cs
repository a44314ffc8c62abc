using System;
using Microsoft.Xna.Framework;
using org.flixel;

namespace BELLERO.Managers.BTM.Particle
{
    /// <summary>
    /// An explosion: debris of one colour fly out from a point and fade. Shortly after the start
    /// the receiver gets the Kaboom message, which is when the blast does its work. Pooled by
    /// ParticleManager like RetreiveMaterialParticleEffect, and frozen like it in puzzle mode.
    /// </summary>
    public class KaboomParticleEffect : ParticleEffect
    {
        public static Color Dark = new Color(40, 36, 32);
        public static Color Orange = new Color(255, 128, 0);

        const int NumDebris = 8;
        const float Duration = 0.6f;
        /// <summary>
        /// Seconds from the start to the Kaboom message.
        /// </summary>
        const float KaboomDelay = 0.15f;
        /// <summary>
        /// Tiles the debris travel by the end.
        /// </summary>
        const float Reach = 1.5f;

        ParticleManager m_manager;
        FlxSprite[] m_debris = new FlxSprite[NumDebris];
        Actor m_receiver;
        float m_cx;
        float m_cy;
        float m_elapsed;
        bool m_bKaboomSent;

        public KaboomParticleEffect(ParticleManager _manager)
        {
            m_manager = _manager;
            for (int ii = 0; ii < NumDebris; ++ii)
            {
                m_debris[ii] = new FlxSprite();
                m_debris[ii].createGraphic(12, 12, Color.White);
            }
        }

        public void init(Actor _kaboomEventReceiver, float _cx, float _cy, BelleroGroup _group, Color _color)
        {
            m_receiver = _kaboomEventReceiver;
            m_cx = _cx;
            m_cy = _cy;
            m_elapsed = 0.0f;
            m_bKaboomSent = false;
            for (int ii = 0; ii < NumDebris; ++ii)
            {
                m_debris[ii].color = _color;
                m_debris[ii].alpha = 1.0f;
                _place(ii, 0.0f);
                _group.add(m_debris[ii]);
            }
        }

        public void deinit(BelleroGroup _group)
        {
            for (int ii = 0; ii < NumDebris; ++ii)
            {
                _group.remove(m_debris[ii]);
            }
        }

        public void update()
        {
            if (m_manager.Level.PuzzleMode)
            {
                return;
            }

            m_elapsed += FlxG.elapsed;
            if (!m_bKaboomSent && m_elapsed >= KaboomDelay)
            {
                m_bKaboomSent = true;
                m_receiver.handleGenericMessage(Actor.eGenericMessage.eGenericMessage_Kaboom, m_receiver);
            }

            if (m_elapsed >= Duration)
            {
                m_manager.stopKaboomEmitter(this);
                return;
            }

            float t = m_elapsed / Duration;
            for (int ii = 0; ii < NumDebris; ++ii)
            {
                _place(ii, t);
                m_debris[ii].alpha = 1.0f - t;
            }
        }

        /// <summary>
        /// Debris ii on its own direction, eased out: fast first, slowing towards Reach at t = 1.
        /// </summary>
        private void _place(int _ii, float _t)
        {
            FlxSprite debris = m_debris[_ii];
            double angle = MathHelper.TwoPi * _ii / NumDebris;
            float dist = _t * (2.0f - _t) * Reach * BELLERO.BTM.GameVars.TileStep;
            debris.x = m_cx + (float)Math.Cos(angle) * dist - debris.width * 0.5f;
            debris.y = m_cy + (float)Math.Sin(angle) * dist - debris.height * 0.5f;
        }
    }
}
