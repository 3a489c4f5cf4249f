// Stand-in for how UnityEngine calls script messages by name (Unity is absent): Awake, Update, SendMessage targets...
// found by reflection on the component's class and its bases, public or not, with no argument or the one given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

		// most derived first
		static MethodInfo[] All(Type type, string name)
		{
			if (!s_Cache.TryGetValue((type, name), out MethodInfo[] found))
			{
				var list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
						{
							list.Add(m);
						}
					}
				}
				s_Cache[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		internal static MethodInfo Find(Type type, string name, bool hasArg, object arg)
		{
			MethodInfo none = null;
			foreach (MethodInfo m in All(type, name))
			{
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 0)
				{
					none = none ?? m;
				}
				else if (hasArg && (arg == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(arg)))
				{
					return m;
				}
			}
			return none;
		}

		// true when the component has the method; an exception it throws is logged, as the engine does
		internal static bool Call(Component c, string name, bool hasArg = false, object arg = null)
		{
			MethodInfo m = Find(c.GetType(), name, hasArg, arg);
			if (m == null)
			{
				return false;
			}
			try
			{
				object r = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
				if (r is IEnumerator e && c is MonoBehaviour mb)
				{
					mb.StartCoroutine(e);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return true;
		}
	}
}
