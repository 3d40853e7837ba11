// Stand-in for Unity's Instantiate: copies an object tree and its components' serialized fields; references inside the copy point into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if ((object)srcGo == null && (object)srcComp != null) srcGo = srcComp.gameObject;
			if ((object)srcGo == null) return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			int assetMode = Runtime.s_AssetMode;
			Runtime.s_AssetMode = 0;
			Runtime.SuspendActivation();
			GameObject copy;
			try
			{
				copy = CopyTree(srcGo, map);
				foreach (KeyValuePair<Object, Object> kv in map)
				{
					Component from = kv.Key as Component;
					if ((object)from == null || from is Transform) continue;
					CopyFields(from, (Component)kv.Value, map);
				}
				foreach (Object made in new List<Object>(map.Values)) if (made is Component && !(made is Transform)) BlankAssets.Wire((Component)made);
				copy.name = srcGo.name + "(Clone)";
				Transform t = copy.transform;
				if (position.HasValue)
				{
					if ((object)parent != null) t.SetParent(parent, false);
					t.position = position.Value;
					t.rotation = rotation ?? Quaternion.identity;
				}
				else
				{
					if ((object)parent != null) t.SetParent(parent, false);
					if (worldPositionStays || (object)parent == null)
					{
						t.position = srcGo.transform.position;
						t.rotation = srcGo.transform.rotation;
					}
				}
			}
			finally
			{
				Runtime.s_AssetMode = assetMode;
				Runtime.ResumeActivation();
			}
			if (copy.activeInHierarchy) Runtime.Activate(copy);
			return (object)srcComp != null ? map[srcComp] : copy;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			bool rect = src.transform is RectTransform;
			GameObject go = rect ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Blank = src.m_Blank;
			go.tag = src.tag;
			go.layer = src.layer;
			go.transform.CopyLocal(src.transform);
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = Runtime.CreateComponent(c.GetType());
				nc.m_GameObject = go;
				go.m_Components.Add(nc);
				Behaviour b = c as Behaviour;
				if ((object)b != null) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				map[c] = nc;
			}
			foreach (Transform child in src.transform.m_Children)
			{
				if (child.m_Destroyed) continue;
				GameObject cc = CopyTree(child.gameObject, map);
				cc.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cc.transform);
			}
			foreach (Component c in go.m_Components) if (!(c is Transform)) Runtime.ComponentAdded(c);
			return go;
		}

		static Object CloneAsset(Object original)
		{
			if (original is Material) { Material m = new Material((Material)original); m.name = original.name + " (Instance)"; return m; }
			Object copy = (Object)Runtime.CreateObject(original.GetType());
			CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
			copy.name = original.name + "(Clone)";
			if (copy is ScriptableObject) { Runtime.RegisterAsset(copy); Runtime.SendOptional(copy, "Awake"); Runtime.SendOptional(copy, "OnEnable"); }
			return copy;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (f.DeclaringType.Assembly == s_EngineAssembly) return true;
			if (f.IsPublic) return true;
			return f.IsDefined(typeof(SerializeField), true);
		}

		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				if (!IsSerialized(f)) continue;
				object v = CopyValue(f.GetValue(from), map, 0);
				if (v == Skip) continue;
				try { f.SetValue(to, v); }
				catch (Exception) { }
			}
		}

		// Delegates (runtime listeners) are not serialized: the copy keeps what its constructor made.
		static readonly object Skip = new object();

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Delegate) return Skip;
			Object o = v as Object;
			if ((object)o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.IsPointer) return v;
			// Values nested more than eight levels deep are shared with the original instead of
			// copied, while Unity's serializer stops at its depth limit and leaves them out.
			if (depth > 8) return v;
			Array arr = v as Array;
			if (arr != null)
			{
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) { object e = CopyValue(arr.GetValue(i), map, depth + 1); if (e != Skip) na.SetValue(e, i); }
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in src) { object c = CopyValue(e, map, depth + 1); if (c != Skip) nl.Add(c); }
				return nl;
			}
			// Dictionaries are copied entry by entry here, although Unity does not serialize them
			// and its clone keeps what the constructor made.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary src = (IDictionary)v;
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in src) { object c = CopyValue(e.Value, map, depth + 1); if (c != Skip) nd[CopyValue(e.Key, map, depth + 1)] = c; }
				return nd;
			}
			if (t.IsValueType)
			{
				if (t.Namespace == "UnityEngine" && t.Assembly == s_EngineAssembly) return v;
				object boxed = v;
				foreach (FieldInfo f in Fields(t))
					if (!f.IsStatic && !f.IsLiteral) { object c = CopyValue(f.GetValue(v), map, depth + 1); if (c != Skip) try { f.SetValue(boxed, c); } catch (Exception) { } }
				return boxed;
			}
			// A public field whose class lacks [Serializable] falls past this check and stays
			// shared with the original, while Unity leaves the clone's field as its constructor
			// made it.
			if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
			{
				object n;
				try { n = Runtime.CreateObject(t); } catch (Exception) { return v; }
				foreach (FieldInfo f in Fields(t))
					if (IsSerialized(f) || (t.Assembly == s_EngineAssembly && !f.IsStatic && !f.IsLiteral && !f.IsNotSerialized))
					{ object c = CopyValue(f.GetValue(v), map, depth + 1); if (c != Skip) try { f.SetValue(n, c); } catch (Exception) { } }
				return n;
			}
			// Not serialized by Unity: the copy shares it (dictionaries, delegates, plain objects).
			return v;
		}
	}
}
