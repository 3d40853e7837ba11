// Stand-in for Unity's Resources, ResourceRequest and AssetBundle: loads hand out blank prefabs and placeholder assets (BlankAssets).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		// The same path and type give the same asset, as in Unity.
		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			if (systemTypeInstance == null || systemTypeInstance == typeof(Object)) systemTypeInstance = typeof(GameObject);
			string key = path + "|" + systemTypeInstance.FullName;
			Object o;
			if (s_Cache.TryGetValue(key, out o) && o != null) return o;
			o = BlankAssets.Create(systemTypeInstance, path);
			if (o != null) s_Cache[key] = o;
			return o;
		}
		// The asset is ready at once; the request is done at the start of the next frame.
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			EngineLoop.Post(r.Finish);
			return r;
		}
		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			EngineLoop.Post(op.Finish);
			return op;
		}
	}

	// The bundle file is not read: the assets asked of it are blank prefabs and placeholders.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
			AssetBundle b = new AssetBundle();
			b.name = Path.GetFileName(path);
			return b;
		}
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object LoadAsset(string name, Type type)
		{
			string key = name + "|" + type.FullName;
			Object o;
			if (m_Assets.TryGetValue(key, out o) && o != null) return o;
			o = BlankAssets.Create(type, name);
			m_Assets[key] = o;
			return o;
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) m_Assets.Clear();
		}
	}
}
