/*
 * Sets up particle effects of one opaque particle each, spinning up to pi/4 either way and slowing
 * to rest within 0.4 to 0.7 seconds; the texture can be swapped later.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class BlockParticleSystem : ParticleSystem
    {
        public BlockParticleSystem(int howManyEffects, Texture2D texture) : 
            base(howManyEffects, texture)
        {

        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 40;
            maxInitialSpeed = 100;

            minAcceleration = 0;
            maxAcceleration = 0;

            minLifetime = 0.4f;
            maxLifetime = 0.7f;

            minScale = 0.1f;
            maxScale = 0.5f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            blendState = BlendState.Opaque;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);

            // Replaces the base acceleration with one that cancels the velocity over the lifetime:
            // a velocity of 80 over 0.5 seconds gives -160, and the minimum lifetime of 0.4 keeps
            // the divisor above zero.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        public void UpdateTexture(Texture2D texture)
        {
            Texture = texture;
        }
    }
}
