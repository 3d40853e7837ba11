// Stand-in for Unity's SceneManagement: scenes are built by registered builders (no scene files), loaded, tracked and unloaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	[Serializable]
	public struct Scene : IEquatable<Scene>
	{
		int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }

		public int handle { get { return m_Handle; } }
		SceneManager.SceneData Data { get { return SceneManager.DataFor(m_Handle); } }
		public string name { get { SceneManager.SceneData d = Data; return d == null ? null : d.Name; } set { SceneManager.SceneData d = Data; if (d != null) d.Name = value; } }
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> l = new List<GameObject>();
			GetRootGameObjects(l);
			return l.ToArray();
		}
		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			foreach (GameObject go in Runtime.LiveGameObjects())
				if ((object)go.transform.m_Parent == null && go.m_SceneHandle == m_Handle) rootGameObjects.Add(go);
		}

		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
		public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
		public bool Equals(Scene other) { return other.m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		internal sealed class SceneData
		{
			public int Handle;
			public string Name;
			public int BuildIndex;
			public bool Loaded;
		}

		sealed class Builder
		{
			public string Name;
			public int BuildIndex;
			public Action<Scene> Build;
		}

		sealed class PendingLoad
		{
			public Builder Builder;
			public LoadSceneMode Mode;
			public AsyncOperation Operation;
		}

		static readonly List<Builder> s_Builders = new List<Builder>();
		static readonly List<SceneData> s_Scenes = new List<SceneData>();
		static readonly List<PendingLoad> s_PendingLoads = new List<PendingLoad>();
		static readonly List<AsyncOperation> s_ToFinish = new List<AsyncOperation>();
		static int s_NextHandle = 1;
		static int s_Active;
		static int s_Target;
		static int s_DontDestroyHandle;
		static int s_LoadDepth;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// The Player registers what each scene holds: build(scene) creates the scene's objects.
		public static void RegisterScene(string name, int buildIndex, Action<Scene> build)
		{
			s_Builders.RemoveAll(b => b.Name == name || b.BuildIndex == buildIndex);
			s_Builders.Add(new Builder { Name = name, BuildIndex = buildIndex, Build = build });
		}

		public static int sceneCount { get { return s_Scenes.Count(s => s.Loaded && s.Handle != s_DontDestroyHandle); } }

		internal static SceneData DataFor(int handle)
		{
			foreach (SceneData d in s_Scenes) if (d.Handle == handle) return d;
			return null;
		}
		internal static Scene SceneForHandle(int handle) { return new Scene(handle); }

		// Scene that new GameObjects go to: the scene being built, else the active scene (made on first use).
		internal static int TargetSceneHandle()
		{
			if (s_Target != 0) return s_Target;
			if (DataFor(s_Active) == null)
			{
				SceneData d = NewScene("Untitled", -1);
				s_Active = d.Handle;
			}
			return s_Active;
		}

		static SceneData NewScene(string name, int buildIndex)
		{
			SceneData d = new SceneData { Handle = s_NextHandle++, Name = name, BuildIndex = buildIndex, Loaded = true };
			s_Scenes.Add(d);
			return d;
		}

		internal static void MoveToDontDestroyOnLoad(GameObject root)
		{
			if (s_DontDestroyHandle == 0) s_DontDestroyHandle = NewScene("DontDestroyOnLoad", -1).Handle;
			root.m_SceneHandle = s_DontDestroyHandle;
		}

		public static Scene GetActiveScene() { TargetSceneHandle(); return new Scene(s_Active); }
		public static bool SetActiveScene(Scene scene)
		{
			SceneData d = DataFor(scene.handle);
			if (d == null || !d.Loaded) return false;
			s_Active = d.Handle;
			return true;
		}
		public static Scene GetSceneAt(int index)
		{
			List<SceneData> loaded = s_Scenes.Where(s => s.Loaded && s.Handle != s_DontDestroyHandle).ToList();
			return index >= 0 && index < loaded.Count ? new Scene(loaded[index].Handle) : new Scene(0);
		}
		public static Scene GetSceneByName(string name)
		{
			SceneData d = s_Scenes.FirstOrDefault(s => s.Loaded && s.Name == name);
			return new Scene(d == null ? 0 : d.Handle);
		}

		// The build settings' path of a scene, as SceneUtility gives it; empty where no scene has the index.
		internal static string ScenePathFor(int buildIndex)
		{
			Builder b = s_Builders.FirstOrDefault(x => x.BuildIndex == buildIndex);
			// The folder is fixed here, so every path is Assets/Scenes/ followed by the builder's
			// name and .unity, whatever path the scene has in Unity's build settings.
			return b == null ? "" : "Assets/Scenes/" + b.Name + ".unity";
		}

		static Builder FindBuilder(string name)
		{
			string n = name;
			int slash = n.LastIndexOf('/');
			// Only the file name is kept, so any path ending in a registered name matches that
			// builder, whereas Unity compares a path with the scene's exact path in the build
			// settings.
			if (slash >= 0) n = n.Substring(slash + 1);
			if (n.EndsWith(".unity")) n = n.Substring(0, n.Length - 6);
			Builder b = s_Builders.FirstOrDefault(x => x.Name == n);
			// Here an unknown scene throws ArgumentException, whereas Unity logs this error and
			// loads nothing, and its LoadSceneAsync then returns null.
			if (b == null) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings (no builder registered).");
			return b;
		}
		static Builder FindBuilder(int index)
		{
			Builder b = s_Builders.FirstOrDefault(x => x.BuildIndex == index);
			if (b == null) throw new ArgumentException("Scene with build index " + index + " couldn't be loaded (no builder registered).");
			return b;
		}

		// Loads at once when called outside a frame, else (or when called while a scene loads) at the end of the current frame, as Unity does.
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(FindBuilder(sceneName), mode); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Load(FindBuilder(sceneBuildIndex), mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return QueueAsync(FindBuilder(sceneName), mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return QueueAsync(FindBuilder(sceneBuildIndex), mode); }

		static AsyncOperation QueueAsync(Builder b, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			op.SetProgress(0f);
			s_PendingLoads.Add(new PendingLoad { Builder = b, Mode = mode, Operation = op });
			return op;
		}

		static void Load(Builder b, LoadSceneMode mode)
		{
			if (EngineLoop.InFrame || s_LoadDepth > 0)
			{
				s_PendingLoads.Add(new PendingLoad { Builder = b, Mode = mode });
				return;
			}
			DoLoad(b, mode);
		}

		static void DoLoad(Builder b, LoadSceneMode mode)
		{
			s_LoadDepth++;
			try { DoLoadNow(b, mode); }
			finally { s_LoadDepth--; }
		}

		static void DoLoadNow(Builder b, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (SceneData d in s_Scenes.ToArray())
					if (d.Loaded && d.Handle != s_DontDestroyHandle) DoUnload(d);
			SceneData data = NewScene(b.Name, b.BuildIndex);
			Scene scene = new Scene(data.Handle);
			if (mode == LoadSceneMode.Single || DataFor(s_Active) == null || !DataFor(s_Active).Loaded) s_Active = data.Handle;
			int oldTarget = s_Target;
			s_Target = data.Handle;
			Runtime.SuspendActivation();
			try { if (b.Build != null) b.Build(scene); }
			catch (Exception e) { Debug.LogException(e); }
			finally
			{
				s_Target = oldTarget;
				Runtime.ResumeActivation();
			}
			if (mode == LoadSceneMode.Single) Time.s_LevelLoadTime = Time.s_Time;
			Action<Scene, LoadSceneMode> loaded = sceneLoaded;
			if (loaded != null) Runtime.Guard(() => loaded(scene, mode));
		}

		static void DoUnload(SceneData d)
		{
			// As Unity unloads a scene: every object of it is disabled before any is destroyed.
			GameObject[] roots = new Scene(d.Handle).GetRootGameObjects();
			foreach (GameObject go in roots) Runtime.Deactivate(go);
			foreach (GameObject go in roots) Object.DestroyImmediate(go);
			d.Loaded = false;
			// Another loaded scene becomes the active one, as in Unity.
			if (s_Active == d.Handle) s_Active = s_Scenes.Where(s => s.Loaded && s.Handle != s_DontDestroyHandle).Select(s => s.Handle).FirstOrDefault();
		}

		public static bool UnloadScene(string sceneName) { return UnloadNow(GetSceneByName(sceneName)); }
		public static bool UnloadScene(Scene scene) { return UnloadNow(scene); }

		static bool UnloadNow(Scene scene)
		{
			SceneData d = DataFor(scene.handle);
			if (d == null || !d.Loaded) return false;
			DoUnload(d);
			return true;
		}

		// Run by EngineLoop at the end of each frame: finishes the operations whose scene loaded a frame ago, then performs the queued loads.
		internal static void RunPending()
		{
			foreach (AsyncOperation op in s_ToFinish.ToArray()) op.Finish();
			s_ToFinish.Clear();
			foreach (PendingLoad p in s_PendingLoads.ToArray())
			{
				s_PendingLoads.Remove(p);
				DoLoad(p.Builder, p.Mode);
				if (p.Operation != null) { p.Operation.SetProgress(0.9f); s_ToFinish.Add(p.Operation); }
			}
		}
	}

	public static class SceneUtility
	{
		public static string GetScenePathByBuildIndex(int buildIndex) { return SceneManager.ScenePathFor(buildIndex); }
	}
}
