// Stand-in for UnityEngine's yield instructions (Unity is absent): what a coroutine may wait on; EngineLoop runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal Func<bool> m_Ready;
		internal bool m_Done;
		internal int m_Frame;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	// a subclass says it has finished by setting isDone (or by overriding it)
	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; protected internal set; }
		public virtual float progress { get { return isDone ? 1f : 0f; } }
	}
}
