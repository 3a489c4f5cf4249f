// Stand-in for UnityEngine's animation types (Unity is absent): Animator, AnimatorStateInfo, StateMachineBehaviour,
// Animation, AnimationState, AnimationClip, AnimationCurve and Keyframe. Nothing is animated: parameters and clip
// states keep the values set on them. AnimationCurve.Evaluate does the real interpolation. An Animator runs the state
// behaviours that the start attaches to it (AddState), as Unity's animator controller would when a trigger leads into
// a state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int shortNameHash;
	}

	public abstract class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class Animator : Behaviour
	{
		// A copy (Instantiate) shares the controller's states but starts with fresh parameters in the entry state.
		[NonSerialized] readonly List<string> m_Triggers = new List<string>();	// in the order they were set
		[NonSerialized] readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		[NonSerialized] string m_State;
		readonly Dictionary<string, StateMachineBehaviour[]> m_States = new Dictionary<string, StateMachineBehaviour[]>();

		public void SetTrigger(string name) { if (!m_Triggers.Contains(name)) { m_Triggers.Add(name); } }
		public void SetBool(string name, bool value) { m_Bools[name] = value; }
		public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(name, out v) && v; }

		// --- The start's handle (not Unity's API): the controller the scene would give this animator. ---

		// Setting trigger `trigger` moves the animator into a state whose behaviours are `behaviours`.
		public void AddState(string trigger, params StateMachineBehaviour[] behaviours) { m_States[trigger] = behaviours; }

		// The trigger whose state the animator is in, or null (entry state).
		public string currentState { get { return m_State; } }

		public bool IsTriggerSet(string name) { return m_Triggers.Contains(name); }

		// The animators' step in a frame, after the scripts' Update (EngineLoop or the start calls this once a frame):
		// in each animator the first set trigger that leads into a state is used up, the old state's behaviours get
		// OnStateExit and the new one's OnStateEnter; otherwise the current state's behaviours get OnStateUpdate. A
		// disabled animator goes back to its entry state, as in Unity.
		public static void UpdateAll()
		{
			foreach (GameObject go in EngineLoop.AllObjects)
			{
				foreach (Animator a in go.GetComponents<Animator>())
				{
					a.Step();
				}
			}
		}

		void Step()
		{
			if (!isActiveAndEnabled)
			{
				m_State = null;
				return;
			}
			foreach (string trigger in new List<string>(m_Triggers))
			{
				if (m_States.ContainsKey(trigger))
				{
					m_Triggers.Remove(trigger);
					Call(m_State, 2);
					m_State = trigger;
					Call(m_State, 0);
					return;
				}
			}
			Call(m_State, 1);
		}

		void Call(string state, int what)
		{
			if (state == null)
			{
				return;
			}
			foreach (StateMachineBehaviour b in m_States[state])
			{
				if (what == 0)
				{
					b.OnStateEnter(this, default(AnimatorStateInfo), 0);
				}
				else if (what == 1)
				{
					b.OnStateUpdate(this, default(AnimatorStateInfo), 0);
				}
				else
				{
					b.OnStateExit(this, default(AnimatorStateInfo), 0);
				}
			}
		}
	}

	public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
	}

	// Legacy animation: a clip's state is made when it is first named; playing only marks it. The clips are assets that
	// a copy (Instantiate) shares; the states are each animation's own.
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
		[NonSerialized] readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		[NonSerialized] string m_Playing;

		public AnimationCullingType cullingType { get; set; } = AnimationCullingType.BasedOnRenderers;
		public bool isPlaying { get; private set; }

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (!m_States.TryGetValue(name, out s))
				{
					AnimationClip clip;
					if (!m_Clips.TryGetValue(name, out clip))
					{
						clip = new AnimationClip { name = name };
						m_Clips[name] = clip;
					}
					s = new AnimationState { name = name, clip = clip };
					m_States[name] = s;
				}
				return s;
			}
		}

		public bool IsPlaying(string name) { return isPlaying && m_Playing == name; }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string animation) { m_Playing = animation; return Play(); }
		public AnimationState PlayQueued(string animation)
		{
			if (!isPlaying)
			{
				Play(animation);
			}
			return this[animation];
		}
		public void Stop() { isPlaying = false; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	// A Hermite spline through its keys (each key's out- and the next key's in-tangent), held at the ends.
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float t = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0)
			{
				return 0f;
			}
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; ++i)
			{
				if (time < keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float dt = b.time - a.time;
					if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
					{
						return a.value;
					}
					float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
					return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
						+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
