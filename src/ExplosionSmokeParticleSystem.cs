/*
 * Configures a particle system that emits 10 to 20 slow, large smoke particles per effect, each
 * living 1 to 2.5 seconds and drawn with alpha blending.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects, texture)
        {
        }

        protected override void InitializeConstants()
        {
            textureName = Effects.smoke;
            minInitialSpeed = 20;
            maxInitialSpeed = 200;
            minAcceleration = -10;
            maxAcceleration = -50;
            minLifetime = 1.0f;
            maxLifetime = 2.5f;
            minScale = 5.0f;
            maxScale = 7.0f;
            minNumParticles = 10;
            maxNumParticles = 20;
            // Each particle spins at a random rate within ±π/4, so puffs turn either way.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            blendState = BlendState.AlphaBlend;
        }
    }
}
