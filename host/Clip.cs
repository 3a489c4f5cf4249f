// Not part of the game: the animation clips the scenes' animator controllers would play. A state entered through a
// trigger plays for the clip's length, then does what the clip's end does in the game's animator: the behaviours of the
// state it leads into (e.g. cPageStaticOn) take over, and an animation event calls its method on the animator's object.
// A Pose is a clip's first keyframe: the transforms it animates start where the scene placed them.
using System;
using UnityEngine;

namespace FutbolFury.Host
{
	public class Clip : StateMachineBehaviour
	{
		readonly float m_Length;
		readonly string m_Event;
		readonly StateMachineBehaviour[] m_Next;
		float m_Time;
		bool m_Ended;

		// a clip of `length` seconds that leads into a state whose behaviours are `next`
		public Clip(float length, params StateMachineBehaviour[] next) : this(length, null, next) { }

		// a clip of `length` seconds whose animation event (at its end) calls `eventMethod` on the animator's object
		public Clip(float length, string eventMethod, params StateMachineBehaviour[] next)
		{
			m_Length = length;
			m_Event = eventMethod;
			m_Next = next;
		}

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			m_Time = 0f;
			m_Ended = false;
			Step(animator, stateInfo, layerIndex);
		}

		public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (m_Ended)
			{
				foreach (StateMachineBehaviour b in m_Next)
				{
					b.OnStateUpdate(animator, stateInfo, layerIndex);
				}
				return;
			}
			m_Time += Time.deltaTime;
			Step(animator, stateInfo, layerIndex);
		}

		void Step(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (m_Time + 1e-4f < m_Length)
			{
				return;
			}
			m_Ended = true;
			if (m_Event != null)
			{
				animator.gameObject.SendMessage(m_Event, SendMessageOptions.DontRequireReceiver);
			}
			foreach (StateMachineBehaviour b in m_Next)
			{
				b.OnStateEnter(animator, stateInfo, layerIndex);
			}
		}
	}

	public class Pose : StateMachineBehaviour
	{
		readonly Transform[] m_Transforms;
		readonly Vector3[] m_Positions;

		public Pose(params Transform[] transforms)
		{
			m_Transforms = transforms;
			m_Positions = Array.ConvertAll(transforms, t => t.localPosition);
		}

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			for (int i = 0; i < m_Transforms.Length; i++)
			{
				m_Transforms[i].localPosition = m_Positions[i];
			}
		}
	}
}
