// Stand-in for Unity's ScriptableObject: data assets made with CreateInstance (Awake and OnEnable are sent).
using System;

namespace UnityEngine
{
	[Serializable]
	public class ScriptableObject : Object
	{
		/// <summary>
		/// Unlike Unity, there is no CreateInstance overload taking a class name.
		/// </summary>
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
	}
}
