using Microsoft.Xna.Framework;

namespace Infinidrill
{
	/// <summary>
	/// A simple Poolable particle with a limited lifetime.
	/// </summary>
	public class Particle
    {
        #region Fields and Properties

        public Vector2 Position;
		public Vector2 Velocity;
		public Vector2 Acceleration;

		float lifetime;
		public float Lifetime
		{
			get { return lifetime; }
			set { lifetime = value; }
		}

		float timeSinceStart;
		public float TimeSinceStart
		{
			get { return timeSinceStart; }
			set { timeSinceStart = value; }
		}

		float scale;
		public float Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		float rotation;
		public float Rotation
		{
			get { return rotation; }
			set { rotation = value; }
		}

		float rotationSpeed;
		public float RotationSpeed
		{
			get { return rotationSpeed; }
			set { rotationSpeed = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this particle is still within its lifetime.
		/// </summary>
		public bool Active
		{
			get { return TimeSinceStart < Lifetime; }
		}

        #endregion

        /// <summary>
        /// Sets the starting properties for this Particle object
        /// </summary>
        /// <param name="position">The particle's position</param>
        /// <param name="velocity">The particle's velocity</param>
        /// <param name="acceleration">The particle's acceleration</param>
        /// <param name="lifetime">The particle's lifetime, in seconds</param>
        /// <param name="scale">The particle's size (1.0 is square texture size, 2.0 is twice as large)</param>
        /// <param name="rotationSpeed">The particle's rotation speed in radians per second</param>
        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration, float lifetime, float scale, float rotationSpeed)
		{
			// Reinitialises every field, so a pooled particle carries nothing from its previous
			// use.
			Position = position;
			Velocity = velocity;
            Acceleration = acceleration;
			Lifetime = lifetime;
			Scale = scale;
			RotationSpeed = rotationSpeed;

			// reset the timeSinceStart property to 0
			TimeSinceStart = 0.0f;

			// Starts at a random angle in [0, 2π) so particles spawned together do not share an
			// orientation.
			Rotation = Helper.RandomBetween(0.0f, MathHelper.TwoPi);
		}

		/// <summary>
		/// Updates the Particle's position and provides its "physics"
		/// </summary>
		/// <param name="dt">The time that should be added to TimeSinceStart</param>
		public void Update(float dt)
		{
			// Velocity is updated before position, so acceleration already affects this step's
			// movement.
			Velocity += Acceleration * dt;
			Position += Velocity * dt;

			Rotation += RotationSpeed * dt;

			// increment the time that has passed since the start
			TimeSinceStart += dt;
		}
	}
}
