// Stand-in for UnityEngine's object model (Unity is absent): Object, GameObject, Component, Behaviour, MonoBehaviour —
// hierarchy, active flags, components, messages by name, Instantiate, Destroy; the loop itself is in EngineLoop.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		static int s_NextId;
		int m_InstanceID = ++s_NextId;
		string m_Name;
		internal bool m_Destroyed;

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public int GetInstanceID() { return m_InstanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// a destroyed object compares equal to null, as in Unity
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : o == null && IsNull(this); }
		public override int GetHashCode() { return m_InstanceID; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, worldPositionStays, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, false, Tuple.Create(position, rotation));
		}
		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null); }

		internal Object CloneMemberwise()
		{
			Object o = (Object)MemberwiseClone();
			o.m_InstanceID = ++s_NextId;
			o.name = name + "(Clone)";
			return o;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { EngineLoop.QueueDestroy(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (go != null)
			{
				go.m_DontDestroy = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] all = FindObjectsOfType<T>();
			return all.Length > 0 ? all[0] : null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var list = new List<T>();
			foreach (GameObject go in EngineLoop.s_Objects)
			{
				if (go.activeInHierarchy)
				{
					if (go is T g)
					{
						list.Add(g);
					}
					foreach (Component c in go.m_Components)
					{
						if (c is T t)
						{
							list.Add(t);
						}
					}
				}
			}
			return list.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true, m_ActiveCached, m_DontDestroy;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
			: this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform), true)
		{
			foreach (Type t in components)
			{
				if (!typeof(Transform).IsAssignableFrom(t))
				{
					AddComponent(t);
				}
			}
		}
		internal GameObject(string name, Type transformType, bool active)
		{
			this.name = name;
			m_ActiveSelf = active;
			m_ActiveCached = active;
			m_Transform = (Transform)Activator.CreateInstance(transformType, true);
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			EngineLoop.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get { return m_Tag; } set { m_Tag = value; } }
		public bool CompareTag(string tag) { return m_Tag == tag; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return !m_Destroyed && m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy); }
		}
		public void SetActive(bool value)
		{
			if (m_ActiveSelf != value)
			{
				m_ActiveSelf = value;
				EngineLoop.RefreshActive(this);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (r.m_Type0 != null && GetComponent(r.m_Type0) == null)
				{
					AddComponent(r.m_Type0);
				}
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(m_Transform is RectTransform))
				{
					m_Transform.ReplaceWith(new RectTransform());
				}
				return m_Transform;
			}
			if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
			{
				Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour mb && !m_Destroyed)
			{
				EngineLoop.s_Behaviours.Add(mb);
				if (activeInHierarchy)
				{
					EngineLoop.Wake(mb);
				}
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T t)
				{
					return t;
				}
			}
			return default(T);
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			Collect(list, true, false, false);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(list, includeInactive, true, true);
			return list.Count > 0 ? list[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(list, includeInactive, false, true);
			return list.ToArray();
		}
		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (includeInactive || t.m_GameObject.activeInHierarchy)
				{
					T found = t.m_GameObject.GetComponent<T>();
					if (found != null)
					{
						return found;
					}
				}
			}
			return default(T);
		}

		// depth first, this object before its children
		void Collect<T>(List<T> list, bool includeInactive, bool firstOnly, bool children)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			foreach (Component c in m_Components)
			{
				if (c is T t)
				{
					list.Add(t);
					if (firstOnly)
					{
						return;
					}
				}
			}
			if (children)
			{
				foreach (Transform ch in m_Transform.m_Children.ToArray())
				{
					ch.m_GameObject.Collect(list, includeInactive, firstOnly, true);
					if (firstOnly && list.Count > 0)
					{
						return;
					}
				}
			}
		}

		public void SendMessage(string methodName) { Send(methodName, false, null, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, object value) { Send(methodName, true, value, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, false, null, options, false); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, true, value, options, false); }
		public void BroadcastMessage(string methodName) { Send(methodName, false, null, SendMessageOptions.RequireReceiver, true); }
		public void BroadcastMessage(string methodName, object value) { Send(methodName, true, value, SendMessageOptions.RequireReceiver, true); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Send(methodName, false, null, options, true); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, true, value, options, true); }

		void Send(string methodName, bool hasArg, object value, SendMessageOptions options, bool broadcast)
		{
			var targets = new List<Component>();
			Collect(targets, false, false, broadcast);
			bool received = false;
			foreach (Component c in targets)
			{
				received |= !c.m_Destroyed && Messages.Call(c, methodName, hasArg, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// finds an active object by name, or by a path of names from a root ("Root/Child")
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject go in EngineLoop.s_Objects)
			{
				if (go.name == parts[0] && go.activeInHierarchy && (parts.Length == 1 || go.m_Transform.m_Parent == null))
				{
					GameObject found = parts.Length == 1 ? go : go.m_Transform.Find(parts[1])?.gameObject;
					if (found != null && found.activeInHierarchy)
					{
						return found;
					}
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject?.m_Transform; } }
		public override string name
		{
			get { return m_GameObject?.name; }
			set
			{
				if (m_GameObject != null)
				{
					m_GameObject.name = value;
				}
			}
		}
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }
		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }
		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object value) { m_GameObject.BroadcastMessage(methodName, value); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled != value)
				{
					m_Enabled = value;
					if (this is MonoBehaviour mb)
					{
						EngineLoop.EnabledChanged(mb);
					}
				}
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_EnableCalled, m_Started;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }
		public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(this, c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, c => true); }
		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, 0f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { EngineLoop.CancelInvokes(this, null); }
		public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }
		public bool IsInvoking() { return EngineLoop.IsInvoking(this, null); }
		public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }
		public static void print(object message) { Debug.Log(message); }
	}
}
