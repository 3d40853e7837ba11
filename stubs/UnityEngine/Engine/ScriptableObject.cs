// Stand-in for Unity's ScriptableObject: data assets made with CreateInstance (Awake and OnEnable are sent).
using System;

namespace UnityEngine
{
	[Serializable]
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t;
				try { t = a.GetType(className, false); } catch { continue; }
				if (t == null)
					foreach (Type c in Runtime.SafeTypes(a))
						if (c.Name == className && typeof(ScriptableObject).IsAssignableFrom(c)) { t = c; break; }
				if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			}
			return null;
		}
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = CreateUnawakened(type);
			Awaken(so);
			return so;
		}
		internal static ScriptableObject CreateUnawakened(Type type)
		{
			ScriptableObject so = (ScriptableObject)Runtime.CreateObject(type);
			so.name = "";
			Runtime.RegisterAsset(so);
			return so;
		}
		internal static void Awaken(ScriptableObject so)
		{
			Runtime.SendOptional(so, "Awake");
			Runtime.SendOptional(so, "OnEnable");
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public void SetDirty() { }
	}
}
