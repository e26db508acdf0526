/*
 * Configures a flame particle system whose particles move at one settable speed along a
 * caller-given direction and start at a caller-given rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class RocketParticleSystem : ParticleSystem
    {
        public RocketParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects, texture)
        {
            // Default speed. InitializeParticle uses this instead of the min/max initial speed
            // range.
            Velocity = 20;
        }

        public float Velocity { get; set; }

        /// <summary>
        /// Speed and acceleration both scale direction, so with a unit direction a particle moves
        /// at exactly Velocity, and a longer vector speeds it up in proportion. With the zero
        /// acceleration and rotation-speed ranges set below, both of those draws come out 0.
        /// </summary>
        protected override void InitializeParticle(Particle p, Vector2 where, Vector2 direction, float rotation)
        {
            float velocity = Velocity;
            float accel = Helper.RandomBetween(minAcceleration, maxAcceleration);
            float life = Helper.RandomBetween(minLifetime, maxLifetime);
            float scale = Helper.RandomBetween(minScale, maxScale);
            float rotationSpeed = Helper.RandomBetween(minRotationSpeed, maxRotationSpeed);
            p.Initialize(where, velocity * direction, accel * direction, life, scale, rotationSpeed);
            p.Rotation = rotation;
        }

        protected override void InitializeConstants()
        {
            textureName = Effects.Flame;
            minInitialSpeed = 10;
            maxInitialSpeed = 20;
            minAcceleration = 0;
            maxAcceleration = 0;
            minLifetime = 0.01f;
            maxLifetime = 0.3f;
            minScale = 1.0f;
            maxScale = 1.3f;
            minNumParticles = 5;
            maxNumParticles = 5;
            minRotationSpeed = -0;
            maxRotationSpeed = 0;
            blendState = BlendState.AlphaBlend;
        }
    }
}
