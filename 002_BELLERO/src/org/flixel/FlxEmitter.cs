using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace org.flixel
{
    /// <summary>
    /// Throws particles from random points of its box (x, y, width, height): all at once when
    /// Explode is set, else one every SpawnDelay until stopped, reusing the oldest particle when
    /// all are in flight. Each particle lives a random time, then fades at the disappear speed.
    /// </summary>
    public class FlxEmitter : FlxObject
    {
        private List<FlxParticle> m_particles = new List<FlxParticle>();
        /// <summary>
        /// Seconds of life left, per particle; below zero the particle fades.
        /// </summary>
        private List<float> m_lives = new List<float>();
        private int m_next;
        private int m_living;
        private float m_timer;
        private Vector2 m_minSpeed;
        private Vector2 m_maxSpeed;
        private float m_minRotation;
        private float m_maxRotation;
        private float m_minScale = 1f;
        private float m_maxScale = 1f;
        private float m_minLife = 3f;
        private float m_maxLife = 3f;
        private float m_fadeSpeed;
        private Color m_particleColor = Color.White;

        public string Id { get; set; }
        public bool Explode { get; set; }
        /// <summary>
        /// Throws to the other side: horizontal speeds are negated.
        /// </summary>
        public bool MirroringV { get; set; }
        public float SpawnDelay { get; set; }
        public bool Started { get; private set; }
        /// <summary>
        /// Downward acceleration of the particles.
        /// </summary>
        public float gravity { get; set; }
        public Vector2 particleDrag;
        public int countLivingFast { get { return m_living; } }

        public void createSprites(Texture2D Graphics, int Quantity)
        {
            createSprites(Graphics, Quantity, 0, 0);
        }

        /// <summary>
        /// Replaces the particles by Quantity new ones. A null Graphics makes Width x Height
        /// rectangles in the particle colour; zero sizes take the whole texture.
        /// </summary>
        public void createSprites(Texture2D Graphics, int Quantity, int Width, int Height)
        {
            m_particles.Clear();
            m_lives.Clear();
            m_next = 0;
            m_living = 0;
            for (int i = 0; i < Quantity; i++)
            {
                FlxParticle p = new FlxParticle(0f);
                p.loadGraphic(Graphics, false, false, Width, Height);
                p.exists = false;
                m_particles.Add(p);
                m_lives.Add(0f);
            }
        }

        public void lifeTime(float Min, float Max)
        {
            m_minLife = Min;
            m_maxLife = Max;
        }

        /// <summary>
        /// Alpha lost per second once a particle's life is over; zero removes it at once.
        /// </summary>
        public void alphaDisappearSpeed(float Speed)
        {
            m_fadeSpeed = Speed;
        }

        /// <summary>
        /// Also recolours the particles in flight.
        /// </summary>
        public void particuleColor(Color Color)
        {
            m_particleColor = Color;
            foreach (FlxParticle p in m_particles)
            {
                p.color = Color;
            }
        }

        /// <summary>
        /// Range of the particles' spin, degrees per second.
        /// </summary>
        public void setRotation(float Min, float Max)
        {
            m_minRotation = Min;
            m_maxRotation = Max;
        }

        public void setScale(float Min, float Max)
        {
            m_minScale = Min;
            m_maxScale = Max;
        }

        public void setXSpeed(float Min, float Max)
        {
            m_minSpeed.X = Min;
            m_maxSpeed.X = Max;
        }

        public void setYSpeed(float Min, float Max)
        {
            m_minSpeed.Y = Min;
            m_maxSpeed.Y = Max;
        }

        /// <summary>
        /// Emits at once, so the emitter has living particles from here on: every particle when
        /// exploding (and then it is no longer started), else the first of the stream.
        /// </summary>
        public void start()
        {
            Started = true;
            m_timer = 0;
            if (Explode)
            {
                for (int i = 0; i < m_particles.Count; i++)
                {
                    _emit();
                }
                Started = false;
            }
            else
            {
                _emit();
            }
        }

        /// <summary>
        /// Stops emitting; particles in flight live on.
        /// </summary>
        public void stop()
        {
            Started = false;
        }

        private static float _between(float _min, float _max)
        {
            return _min + FlxU.random() * (_max - _min);
        }

        private void _emit()
        {
            if (m_particles.Count == 0)
            {
                return;
            }
            int i = m_next;
            m_next = (m_next + 1) % m_particles.Count;
            FlxParticle p = m_particles[i];
            if (!p.exists)
            {
                m_living++;
            }
            p.exists = true;
            p.scale = _between(m_minScale, m_maxScale);
            p.x = x + FlxU.random() * width - p.width * 0.5f;
            p.y = y + FlxU.random() * height - p.height * 0.5f;
            p.velocity.X = _between(m_minSpeed.X, m_maxSpeed.X) * (MirroringV ? -1f : 1f);
            p.velocity.Y = _between(m_minSpeed.Y, m_maxSpeed.Y);
            p.acceleration.Y = gravity;
            p.drag = particleDrag;
            p.angle = 0;
            p.angularVelocity = _between(m_minRotation, m_maxRotation);
            p.color = m_particleColor;
            p.alpha = 1f;
            p.scrollFactor = scrollFactor;
            m_lives[i] = _between(m_minLife, m_maxLife);
        }

        public override void update()
        {
            float elapsed = FlxG.elapsed;
            if (Started)
            {
                m_timer += elapsed;
                if (SpawnDelay <= 0)
                {
                    _emit();
                }
                else
                {
                    while (m_timer >= SpawnDelay)
                    {
                        m_timer -= SpawnDelay;
                        _emit();
                    }
                }
            }

            for (int i = 0; i < m_particles.Count; i++)
            {
                FlxParticle p = m_particles[i];
                if (!p.exists)
                {
                    continue;
                }
                p.update();
                m_lives[i] -= elapsed;
                if (m_lives[i] <= 0)
                {
                    p.alpha -= m_fadeSpeed * elapsed;
                    if (m_fadeSpeed <= 0 || p.alpha <= 0)
                    {
                        p.exists = false;
                        m_living--;
                    }
                }
            }
        }

        public override void render(SpriteBatch spriteBatch)
        {
            foreach (FlxParticle p in m_particles)
            {
                if (p.exists && p.visible)
                {
                    p.render(spriteBatch);
                }
            }
        }
    }
}
