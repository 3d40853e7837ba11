// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJNIHelper) and ISerializationCallbackReceiver: there is no Java here, calls do nothing and answer defaults.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args) { m_ClassName = className ?? ""; }

		// Empty strings and arrays, stand-in objects, zero values.
		static T Default<T>(string name)
		{
			Type t = typeof(T);
			if (t == typeof(string)) return (T)(object)"";
			if (t.IsArray) return (T)(object)Array.CreateInstance(t.GetElementType(), 0);
			if (t == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass(name);
			if (t == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
			return default(T);
		}

		public void Call(string methodName, params object[] args) { }
		/// <summary>
		/// Answers with a made-up value and never reaches Java, unlike Unity, which invokes the
		/// Java method through JNI; the same holds for CallStatic, Get and GetStatic.
		/// </summary>
		public T Call<T>(string methodName, params object[] args) { return Default<T>(methodName); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return Default<T>(methodName); }
		public T Get<T>(string fieldName) { return Default<T>(fieldName); }
		public T GetStatic<T>(string fieldName) { return Default<T>(fieldName); }
		public void Dispose() { }
		public override string ToString() { return m_ClassName; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNIHelper
	{
		public static bool debug { get; set; }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
