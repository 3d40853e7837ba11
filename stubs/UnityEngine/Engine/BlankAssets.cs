// Stand-in for Unity's prefab and asset files: blank prefabs (a GameObject with the asked component, its null serialized references filled with blank children) and placeholder assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class BlankAssets
	{
		const int MaxDepth = 8;
		const int MaxObjects = 3000;

		static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<string, Type> s_ComponentByName = new Dictionary<string, Type>();
		static int s_Made;

		// A blank asset of the type asked, named after the last part of the name (a path may be given).
		public static Object Create(Type type, string name)
		{
			if (type == null) type = typeof(GameObject);
			string shortName = ShortName(name);
			if (type == typeof(Object)) type = typeof(GameObject);
			if (type == typeof(GameObject))
			{
				Type guess = ComponentNamed(shortName);
				return guess == null ? MakePrefab(shortName, null).gameObject : MakePrefab(shortName, guess).gameObject;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.IsAbstract || type.IsInterface) { Type guess = ComponentNamed(shortName); if (guess == null || !type.IsAssignableFrom(guess)) return null; type = guess; }
				Type named;
				lock (s_ComponentByName) if (s_NamedPrefabs.TryGetValue(shortName, out named) && type.IsAssignableFrom(named)) type = named;
				return MakePrefab(shortName, type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return Settings(type, shortName);
			Object asset = Placeholder(type, name);
			if ((object)asset != null) asset.name = shortName;
			return asset;
		}

		public static T Create<T>(string name) where T : Object { return Create(typeof(T), name) as T; }

		static string ShortName(string name)
		{
			if (string.IsNullOrEmpty(name)) return "Blank";
			string n = name.Replace('\\', '/');
			int slash = n.LastIndexOf('/');
			if (slash >= 0) n = n.Substring(slash + 1);
			int dot = n.LastIndexOf('.');
			if (dot > 0) n = n.Substring(0, dot);
			return n;
		}

		static Type ComponentNamed(string name)
		{
			lock (s_ComponentByName)
			{
				Type t;
				if (s_ComponentByName.TryGetValue(name, out t)) return t;
				t = null;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (a.IsDynamic) continue;
					foreach (Type c in Runtime.SafeTypes(a))
						if (c.Name == name && typeof(MonoBehaviour).IsAssignableFrom(c) && !c.IsAbstract && !c.IsGenericTypeDefinition) { t = c; break; }
					if (t != null) break;
				}
				s_ComponentByName[name] = t;
				return t;
			}
		}

		static readonly Dictionary<string, Type> s_NamedPrefabs = new Dictionary<string, Type>();

		// The component that the prefab file of this name holds, where the name does not say it (a character's prefab,
		// a building's whose controller is a kind of the one asked for).
		public static void NamePrefab<T>(string name) where T : Component
		{
			lock (s_ComponentByName) s_ComponentByName[name] = s_NamedPrefabs[name] = typeof(T);
		}

		static readonly Dictionary<Type, Func<string, Object>> s_Contents = new Dictionary<Type, Func<string, Object>>();

		// What the asset files of a type hold where a placeholder would be blank (an animator controller's graph), by name.
		public static void RegisterAsset<T>(Func<string, T> content) where T : Object
		{
			lock (s_Contents) s_Contents[typeof(T)] = content;
		}

		static readonly Dictionary<Type, Action<Component>> s_Wiring = new Dictionary<Type, Action<Component>>();

		// What a prefab file holds beyond its references: the editor-wired events (a button's onClick calling its
		// dialog's method). The start registers it per component type (several registrations of a type all run);
		// each blank prefab of that type and each copy of one gets it.
		public static void RegisterPrefab<T>(Action<T> wiring) where T : Component
		{
			lock (s_Wiring)
			{
				Action<Component> earlier;
				s_Wiring.TryGetValue(typeof(T), out earlier);
				s_Wiring[typeof(T)] = c => { if (earlier != null) earlier(c); wiring((T)c); };
			}
		}

		// A part of a prefab that no field names (a button of its own, a section with its controller): a blank child
		// holding the component, its references filled as the prefab's file would hold them.
		public static T AddPart<T>(Transform parent, string name) where T : Component
		{
			GameObject child = new GameObject(name, typeof(RectTransform));
			child.m_Blank = true;
			child.transform.SetParent(parent, false);
			return (T)AddBlank(child, typeof(T));
		}

		// Runs the registered wiring of the component's type on a prefab or on its copy (Instantiate), so that the
		// wired events call into that object.
		internal static void Wire(Component c)
		{
			Action<Component> wiring;
			lock (s_Wiring) s_Wiring.TryGetValue(c.GetType(), out wiring);
			if (wiring != null) wiring(c);
		}

		static Component MakePrefab(string name, Type componentType, int depth = 1)
		{
			Runtime.s_AssetMode++;
			try
			{
				GameObject go = new GameObject(name, typeof(RectTransform));
				go.m_Blank = true;
				if (componentType == null) return go.transform;
				Component c = go.AddComponent(componentType);
				s_Made = 0;
				FillObject(c, go, depth);
				Wire(c);
				return c;
			}
			finally { Runtime.s_AssetMode--; }
		}

		static IEnumerable<FieldInfo> FillableFields(Type type)
		{
			foreach (FieldInfo f in Cloner.Fields(type))
			{
				// The engine's own serialized parts are left as its components make them, but for a scroll view's content
				// and an image's sprite.
				if (f.DeclaringType.Assembly == s_EngineAssembly && f.FieldType != typeof(RectTransform) && f.FieldType != typeof(Sprite)) continue;
				if (!Cloner.IsSerialized(f)) continue;
				// A field hidden from the inspector is set by the code at run time, never in the prefab file.
				if (f.IsDefined(typeof(HideInInspector), true)) continue;
				yield return f;
			}
		}

		static List<Action> s_Pending = new List<Action>();

		// A component the code asks a blank object for, added, filled and wired as the prefab would hold it.
		internal static Component AddBlank(GameObject go, Type type)
		{
			Runtime.SuspendActivation();
			try
			{
				Component c = go.AddComponent(type);
				int made = s_Made;
				s_Made = 0;
				FillObject(c, go, 1);
				s_Made = made;
				Wire(c);
				return c;
			}
			finally { Runtime.ResumeActivation(); }
		}

		// Fills every reference of the target before the references' own fields, so that the first levels are
		// complete whatever the object budget leaves for the deeper ones.
		static void FillObject(object target, GameObject owner, int depth)
		{
			List<Action> outer = s_Pending;
			s_Pending = new List<Action>();
			FillFields(target, owner, depth);
			if (target is Component) ((Component)target).FillBlankParts();
			List<Action> pending = s_Pending;
			s_Pending = outer;
			foreach (Action fill in pending) fill();
		}

		static void FillFields(object target, GameObject owner, int depth)
		{
			foreach (FieldInfo f in FillableFields(target.GetType()))
			{
				object value;
				try { value = f.GetValue(target); } catch (Exception) { continue; }
				Type ft = f.FieldType;
				object filled = null;
				if (value is Object && (Object)value != null) continue;
				if (ft.IsEnum && !ft.IsDefined(typeof(FlagsAttribute), false) && !Enum.IsDefined(ft, value))
				{
					// An enum field is saved with one of its values, as the inspector only offers those.
					Array values = Enum.GetValues(ft);
					if (values.Length > 0) try { f.SetValue(target, values.GetValue(0)); } catch (Exception) { }
					continue;
				}
				if (value != null && !(value is Object))
				{
					if (IsPlainSerializable(ft) && depth < MaxDepth) FillObject(value, owner, depth + 1);
					// A settings asset's list entries hold assets too (a style's sprite).
					else if ((object)owner == null && value is IList entries && depth < MaxDepth)
						foreach (object entry in entries) if (entry != null && IsPlainSerializable(entry.GetType())) FillObject(entry, null, depth + 1);
					continue;
				}
				if (ft == typeof(string)) filled = "";
				else if (ft.IsArray && ft.GetArrayRank() == 1) filled = Array.CreateInstance(ft.GetElementType(), 0);
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) filled = Activator.CreateInstance(ft);
				else if (typeof(Object).IsAssignableFrom(ft)) filled = Reference(ft, f.Name, owner, depth);
				else if (IsPlainSerializable(ft) && depth < MaxDepth)
				{
					try { filled = Runtime.CreateObject(ft); } catch (Exception) { filled = null; }
					if (filled != null) FillObject(filled, owner, depth + 1);
				}
				if (filled == null) continue;
				try { f.SetValue(target, filled); } catch (Exception) { }
			}
		}

		static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();

		// An abstract engine component field (TMP_Text, Graphic, Selectable) holds one of its engine subclasses in a
		// prefab: the nearest one, by name when two are as near.
		internal static Type ConcreteEngineType(Type abstractType)
		{
			if (abstractType.Assembly != s_EngineAssembly) return null;
			lock (s_Concrete)
			{
				Type found;
				if (s_Concrete.TryGetValue(abstractType, out found)) return found;
				int best = int.MaxValue;
				foreach (Type t in Runtime.SafeTypes(s_EngineAssembly))
				{
					if (t.IsAbstract || t.IsGenericTypeDefinition || !abstractType.IsAssignableFrom(t)) continue;
					int distance = 0;
					for (Type b = t; b != abstractType; b = b.BaseType) distance++;
					if (distance < best || (distance == best && string.CompareOrdinal(t.Name, found.Name) < 0)) { best = distance; found = t; }
				}
				s_Concrete[abstractType] = found;
				return found;
			}
		}

		static bool IsPlainSerializable(Type t)
		{
			return t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
				&& t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t) && !t.IsAbstract;
		}

		static object Reference(Type ft, string fieldName, GameObject owner, int depth)
		{
			if (ft == typeof(Object)) return null;
			if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
			{
				if ((object)owner == null) return null;
				if (depth > MaxDepth || s_Made >= MaxObjects) return null;
				// A reference back to a component of the prefab's own objects above (a view naming its controller) points
				// there, as in a prefab file, instead of holding a new copy of that component.
				if (ft.Assembly != s_EngineAssembly)
					for (Transform up = owner.transform; (object)up != null; up = up.parent)
					{
						Component above = up.gameObject.m_Blank ? up.gameObject.FindComponent(ft) : null;
						if ((object)above != null) return above;
					}
				if (fieldName.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase) && !ft.IsAbstract && !typeof(Transform).IsAssignableFrom(ft))
				{
					// A field that holds a prefab refers to a prefab asset of its own, not to a part of the object.
					int made = s_Made;
					Component prefab = MakePrefab(fieldName, ft == typeof(GameObject) ? null : ft, depth + 1);
					s_Made = made + 1;
					return ft == typeof(GameObject) ? (object)prefab.gameObject : prefab;
				}
				if (ft.IsAbstract) ft = ConcreteEngineType(ft);
				if (ft == null || ft.IsAbstract || ft.IsInterface) return null;
				s_Made++;
				GameObject child = new GameObject(fieldName, typeof(RectTransform));
				child.m_Blank = true;
				child.transform.SetParent(owner.transform, false);
				if (ft == typeof(GameObject)) return child;
				if (typeof(Transform).IsAssignableFrom(ft)) return child.GetComponent(ft);
				Component c = child.AddComponent(ft);
				// Unity's default controls are drawn by an Image on their own object, their target graphic.
				if (c is UI.Selectable && child.GetComponent<UI.Graphic>() == null) ((UI.Selectable)c).targetGraphic = child.AddComponent<UI.Image>();
				s_Pending.Add(() => FillObject(c, child, depth + 1));
				return c;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(ft))
			{
				if (ft.IsAbstract) return null;
				return Resources.Load(ft.Name, ft);
			}
			if (ft.IsAbstract) return null;
			Object asset = Placeholder(ft, fieldName);
			if ((object)asset != null) asset.name = fieldName;
			return asset;
		}

		// A ScriptableObject filled from <streamingAssetsPath>/<name>.json when that file exists.
		static ScriptableObject Settings(Type type, string name)
		{
			if (type.IsAbstract) return null;
			ScriptableObject so = ScriptableObject.CreateUnawakened(type);
			so.name = name;
			string file = Path.Combine(Application.streamingAssetsPath, name + ".json");
			if (File.Exists(file))
			{
				try { JsonConvert.PopulateObject(File.ReadAllText(file), so, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace, ContractResolver = UnityFieldsResolver.Instance }); }
				catch (Exception e) { Debug.LogError("Settings file " + file + " could not be read: " + e.Message); }
			}
			int made = s_Made;
			s_Made = 0;
			FillObject(so, null, 1);
			s_Made = made;
			ISerializationCallbackReceiver receiver = so as ISerializationCallbackReceiver;
			if (receiver != null) Runtime.Guard(receiver.OnAfterDeserialize);
			ScriptableObject.Awaken(so);
			return so;
		}

		static Object Placeholder(Type type, string name)
		{
			if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture))
			{
				Texture2D tex = new Texture2D(4, 4);
				tex.name = ShortName(name);
				if (type != typeof(Sprite)) return tex;
				return Sprite.Create(tex, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
			}
			if (type == typeof(Material)) return new Material(Shader.Find("Sprites/Default"));
			if (type == typeof(Shader)) return Shader.Find(ShortName(name));
			if (type == typeof(AudioClip)) return new AudioClip { length = 1f };
			if (typeof(TextAsset).IsAssignableFrom(type)) return new TextAsset(TextFile(name));
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
			Func<string, Object> content;
			lock (s_Contents) s_Contents.TryGetValue(type, out content);
			if (content != null) return content(ShortName(name));
			try { return (Object)Runtime.CreateObject(type); }
			catch (Exception) { return null; }
		}

		// A text asset's content comes from a file of that name in the streaming assets folder when it ships one.
		static byte[] TextFile(string name)
		{
			string root = Application.streamingAssetsPath;
			string rel = (name ?? "").Replace('\\', '/');
			foreach (string candidate in new[] { rel, ShortName(rel) })
				foreach (string ext in new[] { "", ".txt", ".json", ".bytes", ".xml", ".csv" })
				{
					string p = Path.Combine(root, candidate + ext);
					if (candidate.Length > 0 && File.Exists(p)) return File.ReadAllBytes(p);
				}
			return new byte[0];
		}
	}

	// Reads JSON into the fields Unity would serialize: public fields and [SerializeField] private ones, by field name.
	internal sealed class UnityFieldsResolver : DefaultContractResolver
	{
		internal static readonly UnityFieldsResolver Instance = new UnityFieldsResolver();
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		static bool UsesUnityRules(Type t)
		{
			if (t.Assembly == s_Engine || t.Assembly == typeof(object).Assembly) return false;
			return typeof(Object).IsAssignableFrom(t) || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t));
		}

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			if (!UsesUnityRules(objectType)) return base.GetSerializableMembers(objectType);
			List<MemberInfo> l = new List<MemberInfo>();
			foreach (FieldInfo f in Cloner.Fields(objectType))
				if (f.DeclaringType.Assembly != s_Engine && Cloner.IsSerialized(f)) l.Add(f);
			return l;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty p = base.CreateProperty(member, memberSerialization);
			if (member is FieldInfo && UsesUnityRules(member.DeclaringType)) { p.Readable = true; p.Writable = true; }
			return p;
		}
	}
}
