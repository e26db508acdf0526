/*
 * Configures the shared particle system for short-lived smoke puffs. It sets the ranges the base
 * class draws each particle from, narrows each puff's direction to a near-vertical upward cone,
 * and adds a random sideways push.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Infinidrill
{
    public class SmokePlumeParticleSystem : ParticleSystem
    {
        public SmokePlumeParticleSystem(int howManyEffects, Texture2D texture)
            : base(howManyEffects, texture)
        {
        }

        protected override void InitializeConstants()
        {
            textureName = Infinidrill.Effects.smoke;
            minInitialSpeed = 20;
            maxInitialSpeed = 100;
            minAcceleration = 0.0f;
            maxAcceleration = 00.0f;
            minLifetime = 0.2f;
            maxLifetime = 0.5f;
            minScale = 0.1f;
            maxScale = 0.3f;
            minNumParticles = 5;
            maxNumParticles = 8;
            // Each particle spins at up to π/8 either way.
            minRotationSpeed = -MathHelper.PiOver4 / 2.0f;
            maxRotationSpeed = MathHelper.PiOver4 / 2.0f;
            blendState = BlendState.AlphaBlend;
        }

        protected override Vector2 PickRandomDirection()
        {
            // return a unit vector with a random direction
            double degrees = Helper.RandomBetween(MathHelper.ToRadians(80), MathHelper.ToRadians(100));
            Vector2 direction = Vector2.Zero;
            direction.X = (float)Math.Cos(degrees);
            direction.Y = (float)-Math.Sin(degrees);
            return direction;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);
            // The base settings give zero acceleration, so this added 10 to 50 on X makes every
            // puff drift toward positive X as it rises.
            p.Acceleration.X += Helper.RandomBetween(10, 50);
        }


    }
}
