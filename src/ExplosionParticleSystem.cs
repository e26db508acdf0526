/*
 * Sets up a particle system for explosions: additive-blended particles burst out at random speeds
 * and slow to a stop over their lifetime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Infinidrill {
    public class ExplosionParticleSystem :ParticleSystem {
        public ExplosionParticleSystem(int howManyEffects, Texture2D texture) : base(howManyEffects, texture) { }

        protected override void InitializeConstants() {
            textureName = Effects.explosion;
            minInitialSpeed = 40;
            maxInitialSpeed = 500;

            minAcceleration = 0.0f;
            maxAcceleration = 0.0f;

            this.minLifetime = 0.5f;
            this.maxLifetime = 1f;

            this.minScale = 5.0f;
            this.maxScale = 7.0f;

            this.minNumParticles = 30;
            this.maxNumParticles = 35;

            this.minRotationSpeed = (float)-Math.PI / 4;
            this.maxRotationSpeed = (float)Math.PI / 4;

            blendState = BlendState.Additive;
        }

        /// <summary>
        /// The acceleration is set after the base initializer, so it replaces the zero acceleration
        /// range. It points against the velocity with magnitude velocity/lifetime, which brings the
        /// speed to zero at the end of the lifetime. For example, speed 500 and lifetime 0.5 give
        /// 1000 per second of deceleration.
        /// </summary>
        protected override void InitializeParticle(Particle p, Vector2 where) {
            base.InitializeParticle(p, where);
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
    }
}
