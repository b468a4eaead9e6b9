using UnityEngine;

namespace ylands
{
	/// <summary>
	/// A damped spring pulling a 2D point towards Target: a = (Stiffness * (Target - Position) -
	/// Damping * Velocity) / Mass, stepped by Update.
	/// </summary>
	public class Spring2d
	{
		public Vector2 Position;
		public Vector2 Target;
		public Vector2 Velocity;
		public float Mass;
		public float Stiffness;
		public float Damping;

		public Spring2d(Vector2 position, Vector2 target, Vector2 velocity, float mass, float stiffness, float damping)
		{
			Position = position;
			Target = target;
			Velocity = velocity;
			Mass = mass;
			Stiffness = stiffness;
			Damping = damping;
		}

		public void Update(float deltaTime)
		{
			Vector2 acceleration = (Stiffness * (Target - Position) - Damping * Velocity) / Mass;
			Velocity += acceleration * deltaTime;
			Position += Velocity * deltaTime;
		}
	}
}
