/*
 * Configures a particle system that fires one fast particle per effect, which slows to a stop over
 * its life. UpdateTexture swaps the texture and recentres its draw origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class BlockParticleSystemExplosion : ParticleSystem
    {
        public BlockParticleSystemExplosion(int howManyEffects, Texture2D texture)
            : base(howManyEffects, texture)
        {
        }

        protected override void InitializeConstants()
        {
            minInitialSpeed = 800;
            maxInitialSpeed = 800;
            minAcceleration = -1500;
            maxAcceleration = -1500;
            minLifetime = 0.33f;
            maxLifetime = 0.5f;
            minScale = 0.1f;
            maxScale = 1.2f;
            minNumParticles = 1;
            maxNumParticles = 1;
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            blendState = BlendState.Opaque;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            // The base setup runs first, so the acceleration assigned below replaces the one it
            // drew from the -1500 range. A speed of 800 with a 0.4 s life gets 2000 against its
            // motion, which at a constant rate cancels the speed at exactly 0.4 s (800 − 2000 ×
            // 0.4 = 0).
            base.InitializeParticle(p, where);

            // Expand outwards then the particles are killed
            p.Acceleration = -p.Velocity / p.Lifetime;
        }

        public void UpdateTexture(Texture2D texture)
        {
            Texture = texture;
            // This is integer division, so a 33-pixel-wide texture gets origin X 16.
            origin.X = texture.Width / 2;
            origin.Y = texture.Height / 2;
        }
    }
}
