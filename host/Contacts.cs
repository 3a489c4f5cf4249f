// Not part of the game: the contacts Unity's physics would report in a match (OnTriggerEnter, OnCollisionEnter), worked
// out after each frame from the positions the game's code gives its objects; nothing is moved. A collider is a box (a
// BoxCollider's centre and size, scaled, not rotated).
// - Running: the player's character (layer 8) meets a chaser (9) or a blocker (10), or a chaser meets a blocker: both
//   get OnTriggerEnter when their boxes begin to overlap.
// - A ball that the game sets moving (an impulse) flies from where it stands under gravity: a defender or the goalkeeper
//   (its box where its dive clip takes it) stops it (OnCollisionEnter), the key and the goal's trigger take it in
//   (OnTriggerEnter). When it is stopped, lands or leaves the pitch (the game's bounds) its velocity goes to zero.
using System.Collections.Generic;
using UnityEngine;

namespace FutbolFury.Host
{
	public static class Contacts
	{
		const float Gravity = 9.81f;

		static HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();
		static Rigidbody s_Ball;
		static Vector3 s_Given, s_Position, s_Velocity;
		static readonly HashSet<GameObject> s_Entered = new HashSet<GameObject>();

		// where the goalkeeper reaches while a dive clip plays (up to 2.4 m to a side: the goal's corners are out of reach):
		// its box's centre and size, from where it stands
		static readonly Dictionary<string, Vector3[]> s_Dives = new Dictionary<string, Vector3[]>
		{
			{ "goalkeeper_save_jump", new[] { new Vector3(0f, 1.7f, 0f), new Vector3(1.2f, 1.4f, 1f) } },
			{ "goalkeeper_save_forward", new[] { new Vector3(0f, 0.5f, 0f), new Vector3(1.2f, 1f, 1f) } },
			{ "goalkeeper_save_top_left", new[] { new Vector3(-1.5f, 1.7f, 0f), new Vector3(1.8f, 1.4f, 1f) } },
			{ "goalkeeper_save_bottom_left", new[] { new Vector3(-1.5f, 0.5f, 0f), new Vector3(1.8f, 1f, 1f) } },
			{ "goalkeeper_save_top_right", new[] { new Vector3(1.5f, 1.7f, 0f), new Vector3(1.8f, 1.4f, 1f) } },
			{ "goalkeeper_save_bottom_right", new[] { new Vector3(1.5f, 0.5f, 0f), new Vector3(1.8f, 1f, 1f) } },
		};

		public static void Reset()
		{
			s_Touching.Clear();
			s_Ball = null;
		}

		public static void Step()
		{
			Running();
			Flight(Time.deltaTime);
		}

		static void Running()
		{
			var boxes = new List<BoxCollider>();
			foreach (cCharacterMainCollider c in Object.FindObjectsOfType<cCharacterMainCollider>())
			{
				boxes.Add(c.GetComponent<BoxCollider>());
			}
			foreach (cObstacle o in Object.FindObjectsOfType<cObstacle>())
			{
				boxes.Add(o.GetComponent<BoxCollider>());
			}
			var touching = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < boxes.Count; i++)
			{
				for (int j = i + 1; j < boxes.Count; j++)
				{
					BoxCollider a = boxes[i], b = boxes[j];
					int la = a.gameObject.layer, lb = b.gameObject.layer;
					if (a.enabled && b.enabled && la != lb && (la == 8 || la == 9 || la == 10) && (lb == 8 || lb == 9 || lb == 10) && Overlap(a, b))
					{
						touching.Add((a, b));
						if (!s_Touching.Contains((a, b)))
						{
							a.gameObject.SendMessage("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
							b.gameObject.SendMessage("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
						}
					}
				}
			}
			s_Touching = touching;
		}

		static bool Overlap(BoxCollider a, BoxCollider b)
		{
			Vector3 ca = a.transform.TransformPoint(a.center), cb = b.transform.TransformPoint(b.center);
			Vector3 ha = Vector3.Scale(a.transform.lossyScale, a.size) * 0.5f, hb = Vector3.Scale(b.transform.lossyScale, b.size) * 0.5f;
			return Mathf.Abs(ca.x - cb.x) < ha.x + hb.x && Mathf.Abs(ca.y - cb.y) < ha.y + hb.y && Mathf.Abs(ca.z - cb.z) < ha.z + hb.z;
		}

		static bool Inside(Vector3 p, Vector3 centre, Vector3 size)
		{
			return Mathf.Abs(p.x - centre.x) <= size.x * 0.5f && Mathf.Abs(p.y - centre.y) <= size.y * 0.5f && Mathf.Abs(p.z - centre.z) <= size.z * 0.5f;
		}

		static void Flight(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				if (body.isKinematic || body.velocity == Vector3.zero)
				{
					s_Ball = body == s_Ball ? null : s_Ball;
					continue;
				}
				if (body != s_Ball || body.velocity != s_Given)
				{
					// the game has set it moving: a new flight from where it stands
					s_Ball = body;
					s_Given = s_Velocity = body.velocity;
					s_Position = body.transform.position;
					s_Entered.Clear();
				}
				Fly(body, dt);
			}
		}

		static void Fly(Rigidbody body, float dt)
		{
			// what stops the ball (defenders, the goalkeeper) and what takes it in (the key, the goal), as boxes
			var stops = new List<(GameObject, Vector3, Vector3)>();
			var triggers = new List<(GameObject, Vector3, Vector3)>();
			foreach (cDefender d in Object.FindObjectsOfType<cDefender>())
			{
				Box(stops, d.GetComponent<BoxCollider>());
			}
			foreach (cGoalkeeper k in Object.FindObjectsOfType<cGoalkeeper>())
			{
				Animation dive = k.GetComponentInChildren<Animation>();
				Vector3[] reach = null;
				foreach (KeyValuePair<string, Vector3[]> d in s_Dives)
				{
					reach = dive != null && dive.IsPlaying(d.Key) ? d.Value : reach;
				}
				if (reach == null)
				{
					Box(stops, k.GetComponent<BoxCollider>());
				}
				else
				{
					stops.Add((k.gameObject, k.transform.position + reach[0], reach[1]));
				}
			}
			foreach (cKeyCollider key in Object.FindObjectsOfType<cKeyCollider>())
			{
				Box(triggers, key.GetComponent<BoxCollider>());
			}
			foreach (cTargetTrigger target in Object.FindObjectsOfType<cTargetTrigger>())
			{
				Box(triggers, target.GetComponent<BoxCollider>());
			}

			Collider ball = body.GetComponent<Collider>();
			int steps = Mathf.Max(1, (int)System.Math.Ceiling(s_Velocity.magnitude * dt / 0.05f));
			for (int i = 0; i < steps; i++)
			{
				s_Velocity.y -= body.useGravity ? Gravity * dt / steps : 0f;
				Vector3 p = s_Position += s_Velocity * (dt / steps);
				foreach ((GameObject go, Vector3 centre, Vector3 size) in triggers)
				{
					if (Inside(p, centre, size) && s_Entered.Add(go))
					{
						go.SendMessage("OnTriggerEnter", ball, SendMessageOptions.DontRequireReceiver);
					}
				}
				GameObject hit = stops.Find(s => Inside(p, s.Item2, s.Item3)).Item1;
				if (hit != null)
				{
					hit.SendMessage("OnCollisionEnter", new Collision(ball), SendMessageOptions.DontRequireReceiver);
				}
				if (hit != null || p.y < 0f || p.z > 49f || Mathf.Abs(p.x) > 20f)
				{
					// stopped, landed or out of play (the game's bounds)
					body.velocity = Vector3.zero;
					s_Ball = null;
					return;
				}
			}
		}

		static void Box(List<(GameObject, Vector3, Vector3)> boxes, BoxCollider box)
		{
			if (box != null && box.enabled)
			{
				boxes.Add((box.gameObject, box.transform.TransformPoint(box.center), Vector3.Scale(box.transform.lossyScale, box.size)));
			}
		}
	}
}
