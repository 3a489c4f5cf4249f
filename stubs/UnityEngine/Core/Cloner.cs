// Stand-in for UnityEngine's Instantiate (Unity is absent): clones a GameObject with its children and components.
// Fields are copied as the engine's serializer would (user scripts: public or [SerializeField] fields of serializable
// types; the engine's own components: all their fields); references to objects inside the cloned hierarchy are remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject src = original is Component oc ? oc.gameObject : original as GameObject;
			if (src == null)
			{
				return original.CloneMemberwise();
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CreateTree(src, map);
			root.name = src.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map)
			{
				if (kv.Key is Behaviour b)
				{
					((Behaviour)kv.Value).enabled = b.enabled;
				}
				if (kv.Key is Component && !(kv.Key is Transform))
				{
					CopyFields(kv.Key, kv.Value, map, 0);
				}
			}
			Transform rt = root.m_Transform;
			if (parent == null || worldPositionStays)
			{
				rt.localPosition = src.m_Transform.position;
				rt.localRotation = src.m_Transform.rotation;
			}
			rt.SetParent(parent, worldPositionStays);
			if (placement != null)
			{
				rt.position = placement.Item1;
				rt.rotation = placement.Item2;
			}
			root.SetActive(src.m_ActiveSelf);
			return map[original];
		}

		// built inactive so that no message runs before every field is in place
		static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.m_Transform.GetType(), false);
			go.layer = src.layer;
			go.tag = src.tag;
			go.m_Transform.CopyFrom(src.m_Transform);
			map[src] = go;
			map[src.m_Transform] = go.m_Transform;
			for (int i = 1; i < src.m_Components.Count; i++)
			{
				Component c = (Component)Activator.CreateInstance(src.m_Components[i].GetType(), true);
				c.m_GameObject = go;
				go.m_Components.Add(c);
				if (c is MonoBehaviour mb)
				{
					EngineLoop.s_Behaviours.Add(mb);
				}
				map[src.m_Components[i]] = c;
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				GameObject cg = CreateTree(child.m_GameObject, map);
				cg.m_ActiveSelf = child.m_GameObject.m_ActiveSelf;
				cg.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(cg.m_Transform);
			}
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(MonoBehaviour)
				&& t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!f.IsDefined(typeof(NonSerializedAttribute)) && (t.Assembly == s_Engine
						|| ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType))))
					{
						f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
					}
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(t.GetGenericArguments()[0]);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == s_Engine
				|| (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null)
			{
				return null;
			}
			if (v is Object o)
			{
				return map.TryGetValue(o, out Object m) ? m : o;
			}
			Type t = v.GetType();
			if (v is Array a && t.GetArrayRank() == 1)
			{
				Array r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					r.SetValue(CopyValue(a.GetValue(i), map, depth), i);
				}
				return r;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v)
				{
					r.Add(CopyValue(e, map, depth));
				}
				return r;
			}
			if (depth < 10 && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && !(v is Delegate) && t.Assembly != typeof(object).Assembly)
			{
				object r = !t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return v;
		}
	}
}
