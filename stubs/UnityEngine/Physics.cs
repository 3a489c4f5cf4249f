// Stand-in for UnityEngine's physics types (Unity is absent): Collider, BoxCollider, SphereCollider, Rigidbody, Collision,
// Ray, RaycastHit, Physics. Nothing is simulated: bodies keep the values set on them and a raycast hits nothing.
// Contacts are delivered by the start (OnTriggerEnter/OnCollisionEnter through SendMessage) with these types.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	// the box the start tests contacts with (centre and size in the object's space)
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class SphereCollider : Collider
	{
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;

		// an impulse changes the velocity at once (force / mass); nothing else moves the body (the start works out a
		// flight from its velocity and delivers the contacts on the way)
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange)
			{
				velocity += mode == ForceMode.Impulse ? force / mass : force;
			}
		}
		public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }
	}

	// What OnCollisionEnter receives; the start makes one from the other body's collider.
	public class Collision
	{
		public Collision(Collider other) { collider = other; }
		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
