using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    /// <summary>
    /// Base of the particle effects. A subclass sets its ranges in InitializeConstants; the system
    /// keeps howManyEffects bursts' worth of particles and reuses them. Its users add bursts,
    /// update it every frame and draw it through their camera transform.
    /// </summary>
    public abstract class ParticleSystem
    {
        Particle[] particles;
        Queue<Particle> freeParticles;

        protected float minInitialSpeed;
        protected float maxInitialSpeed;
        protected float minAcceleration;
        protected float maxAcceleration;
        protected float minLifetime;
        protected float maxLifetime;
        protected float minScale;
        protected float maxScale;
        protected float minRotationSpeed;
        protected float maxRotationSpeed;
        protected int minNumParticles;
        protected int maxNumParticles;
        protected BlendState blendState = BlendState.AlphaBlend;
        protected Effects textureName;
        protected Vector2 origin;

        public Texture2D Texture { get; set; }

        /// <summary>
        /// Particles now in flight.
        /// </summary>
        public int ActiveParticles
        {
            get { return particles.Length - freeParticles.Count; }
        }

        protected ParticleSystem(int howManyEffects, Texture2D texture)
        {
            InitializeConstants();

            particles = new Particle[howManyEffects * maxNumParticles];
            freeParticles = new Queue<Particle>(particles.Length);
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Particle();
                freeParticles.Enqueue(particles[i]);
            }

            Texture = texture;
            if (texture != null)
                origin = new Vector2(texture.Width / 2, texture.Height / 2);
        }

        protected abstract void InitializeConstants();

        /// <summary>
        /// Starts a burst at where; particles that are all in use leave the burst smaller.
        /// </summary>
        public void AddParticles(Vector2 where)
        {
            int count = Helper.Random.Next(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && freeParticles.Count > 0; i++)
                InitializeParticle(freeParticles.Dequeue(), where);
        }

        /// <summary>
        /// Starts a burst at where that leaves along direction, each particle turned to rotation.
        /// </summary>
        public void AddParticles(Vector2 where, Vector2 direction, float rotation)
        {
            int count = Helper.Random.Next(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && freeParticles.Count > 0; i++)
                InitializeParticle(freeParticles.Dequeue(), where, direction, rotation);
        }

        protected virtual void InitializeParticle(Particle p, Vector2 where)
        {
            Launch(p, where, PickRandomDirection());
        }

        protected virtual void InitializeParticle(Particle p, Vector2 where, Vector2 direction, float rotation)
        {
            Launch(p, where, direction);
            p.Rotation = rotation;
        }

        void Launch(Particle p, Vector2 where, Vector2 direction)
        {
            float velocity = Helper.RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = Helper.RandomBetween(minAcceleration, maxAcceleration);
            float lifetime = Helper.RandomBetween(minLifetime, maxLifetime);
            float scale = Helper.RandomBetween(minScale, maxScale);
            float rotationSpeed = Helper.RandomBetween(minRotationSpeed, maxRotationSpeed);

            p.Initialize(where, velocity * direction, acceleration * direction, lifetime, scale, rotationSpeed);
        }

        protected virtual Vector2 PickRandomDirection()
        {
            float angle = Helper.RandomBetween(0, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Moves every particle in flight and frees those whose lifetime has ended.
        /// </summary>
        public void Update(float dt)
        {
            foreach (Particle p in particles)
            {
                if (!p.Active)
                    continue;
                p.Update(dt);
                if (!p.Active)
                    freeParticles.Enqueue(p);
            }
        }

        /// <summary>
        /// Draws the particles in flight in a batch of its own through transform, each fading out
        /// over its lifetime.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Matrix transform)
        {
            if (Texture == null)
                return;

            spriteBatch.Begin(SpriteSortMode.Deferred, blendState, null, null, null, null, transform);
            foreach (Particle p in particles)
            {
                if (!p.Active)
                    continue;
                float alpha = 1f - p.TimeSinceStart / p.Lifetime;
                spriteBatch.Draw(Texture, p.Position, null, Color.White * alpha, p.Rotation, origin, p.Scale, SpriteEffects.None, 0f);
            }
            spriteBatch.End();
        }
    }
}
