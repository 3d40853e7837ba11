// Stand-in for Unity's player loop: EngineLoop runs frames (Start, Update, coroutines, Invoke timers, animation clips, LateUpdate, end of frame, Destroy).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
		static float s_FrameTime = 1f / 30f;

		public static float FrameTime { get { return s_FrameTime; } set { s_FrameTime = value > 0f ? value : s_FrameTime; } }
		public static event Action OnFrame;
		// True while Frame() runs (scene loads asked for then happen at the end of the frame).
		public static bool InFrame { get; private set; }
		// The frame loop's thread: the one that last ran Frame() (before any frame, the one that first used EngineLoop).
		public static Thread MainThread { get; private set; } = Thread.CurrentThread;

		// Queues an action to run at the start of the next frame on the frame loop's thread. Thread-safe.
		public static void Post(Action a) { if (a != null) s_Posted.Enqueue(a); }

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Frame()
		{
			MainThread = Thread.CurrentThread;
			InFrame = true;
			try
			{
				Time.Advance(s_FrameTime);
				Action a;
				int posted = s_Posted.Count;
				while (posted-- > 0 && s_Posted.TryDequeue(out a)) Runtime.Guard(a);
				Runtime.RunStarts();
				// No FixedUpdate or physics step runs in this loop, while Unity calls FixedUpdate
				// on its fixed timestep before Update.
				Runtime.RunMessage("Update");
				Action hook = OnFrame;
				if (hook != null) Runtime.Guard(hook);
				Runtime.RunCoroutines(false);
				Runtime.RunInvokes();
				Animator.RunClips();
				Runtime.RunMessage("LateUpdate");
				Runtime.RunCoroutines(true);
				Runtime.RunDestroys();
				SceneManagement.SceneManager.RunPending();
				Runtime.RunDestroys();
				Input.EndFrame();
			}
			finally { InFrame = false; }
		}

		// The project's Script Execution Order (a script's order, 0 by default): of the objects that come alive together,
		// the scripts of a lower order wake and are enabled first.
		public static void SetExecutionOrder(Type script, int order) { Runtime.s_ExecutionOrder[script] = order; }

		// Sends OnApplicationQuit to every live MonoBehaviour.
		public static void Quit() { Runtime.Broadcast("OnApplicationQuit", null); Application.s_IsQuitting = true; }
		// Sends OnApplicationPause(paused) to every live MonoBehaviour.
		public static void Pause(bool paused) { Runtime.Broadcast("OnApplicationPause", paused); }
	}

	// Book-keeping behind GameObject, MonoBehaviour and the frame loop.
	internal static class Runtime
	{
		sealed class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Name;
			public float Time;
			public float Rate;
			public bool Cancelled;
		}

		internal static int s_AssetMode;
		static int s_SuspendActivation;
		static readonly List<GameObject> s_Suspended = new List<GameObject>();
		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<Object> s_Assets = new List<Object>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Behaviour> s_StartQueue = new List<Behaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<KeyValuePair<Object, float>> s_TimedDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static readonly Dictionary<Type, int> s_ExecutionOrder = new Dictionary<Type, int>();

		// ---- reflection ----
		internal static IEnumerable<Type> SafeTypes(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { List<Type> l = new List<Type>(); foreach (Type t in e.Types) if (t != null) l.Add(t); return l; }
			catch { return new Type[0]; }
		}

		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			(Type, string, int) key = (type, name, paramCount);
			MethodInfo m;
			lock (s_Methods)
				if (s_Methods.TryGetValue(key, out m)) return m;
			m = null;
			for (Type t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length == paramCount && !mi.IsGenericMethodDefinition && !mi.IsAbstract) { m = mi; break; }
			lock (s_Methods) s_Methods[key] = m;
			return m;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		internal static void Guard(Action a)
		{
			try { a(); } catch (Exception e) { Debug.LogException(e); }
		}

		// Calls a message method if the object has one; a returned IEnumerator runs as a coroutine.
		internal static bool SendOptional(Object target, string name, params object[] args)
		{
			MethodInfo m = FindMethod(target.GetType(), name, args.Length);
			if (m == null) return false;
			object r = Call(target, m, args);
			MonoBehaviour mb = target as MonoBehaviour;
			if (r is IEnumerator && (object)mb != null) StartCoroutine(mb, (IEnumerator)r, null);
			return true;
		}

		internal static bool SendMessageTo(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = value != null ? FindMethod(mb.GetType(), name, 1) : null;
			if (m != null) { Call(mb, m, new[] { value }); return true; }
			m = FindMethod(mb.GetType(), name, 0);
			if (m != null) { object r = Call(mb, m, new object[0]); if (r is IEnumerator) StartCoroutine(mb, (IEnumerator)r, null); return true; }
			m = value == null ? FindMethod(mb.GetType(), name, 1) : null;
			if (m != null && !m.GetParameters()[0].ParameterType.IsValueType) { Call(mb, m, new object[] { null }); return true; }
			return false;
		}

		internal static object CreateObject(Type type)
		{
			try { return Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
		}

		internal static Component CreateComponent(Type type)
		{
			Component c = (Component)CreateObject(type);
			Behaviour b = c as Behaviour;
			if ((object)b != null) b.m_Enabled = true;
			return c;
		}

		// ---- registries ----
		internal static void RegisterGameObject(GameObject go) { s_GameObjects.Add(go); }
		internal static void RegisterAsset(Object o) { s_Assets.Add(o); }

		internal static GameObject[] LiveGameObjects()
		{
			List<GameObject> l = new List<GameObject>(s_GameObjects.Count);
			foreach (GameObject go in s_GameObjects) if (!go.m_Destroyed && !go.m_IsAsset) l.Add(go);
			return l.ToArray();
		}
		internal static Object[] LiveAssets()
		{
			List<Object> l = new List<Object>();
			foreach (Object o in s_Assets) if (!o.m_Destroyed) l.Add(o);
			return l.ToArray();
		}
		internal static int RootSiblingIndex(GameObject go)
		{
			int i = 0;
			foreach (GameObject g in s_GameObjects)
			{
				if (g == go) return i;
				if (!g.m_Destroyed && (object)g.transform.m_Parent == null && g.m_SceneHandle == go.m_SceneHandle) i++;
			}
			return 0;
		}

		// ---- life cycle ----
		internal static void SuspendActivation() { s_SuspendActivation++; }
		internal static void ResumeActivation()
		{
			if (--s_SuspendActivation > 0) return;
			GameObject[] pending = s_Suspended.ToArray();
			s_Suspended.Clear();
			foreach (GameObject go in pending)
				if (!go.m_Destroyed && go.activeInHierarchy) Activate(go);
		}

		internal static void ComponentAdded(Component c)
		{
			if (c is MonoBehaviour) s_Behaviours.Add((MonoBehaviour)c);
			Behaviour b = c as Behaviour;
			if ((object)b == null || !c.m_GameObject.activeInHierarchy) return;
			if (s_SuspendActivation > 0) { if (!s_Suspended.Contains(c.m_GameObject)) s_Suspended.Add(c.m_GameObject); return; }
			AwakeAndEnable(b);
		}

		static void AwakeAndEnable(Behaviour b)
		{
			if (b.m_Destroyed || b.m_Awaking || !b.m_GameObject.activeInHierarchy) return;
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				b.m_Awaking = true;
				try { if (b is MonoBehaviour) SendOptional(b, "Awake"); }
				finally { b.m_Awaking = false; }
			}
			if (b.m_Enabled && !b.m_OnEnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
			{
				b.m_OnEnableCalled = true;
				if (b is MonoBehaviour) SendOptional(b, "OnEnable");
				if (!b.m_Started && !b.m_StartQueued) { b.m_StartQueued = true; s_StartQueue.Add(b); }
			}
		}

		internal static void Activate(GameObject root)
		{
			if (s_SuspendActivation > 0) { if (!s_Suspended.Contains(root)) s_Suspended.Add(root); return; }
			List<GameObject> all = new List<GameObject>(root.Hierarchy(false));
			List<Behaviour> behaviours = new List<Behaviour>();
			foreach (GameObject go in all)
				foreach (Component c in go.m_Components)
					if (c is Behaviour) behaviours.Add((Behaviour)c);
			foreach (Behaviour b in behaviours.OrderBy(b => { int order; s_ExecutionOrder.TryGetValue(b.GetType(), out order); return order; }))
				if (b.m_GameObject.activeInHierarchy) AwakeAndEnable(b);
			foreach (GameObject go in all)
				foreach (Component c in go.m_Components.ToArray())
				{
					ParticleSystem ps = c as ParticleSystem;
					if ((object)ps != null && ps.playOnAwake && !ps.isPlaying && go.activeInHierarchy) ps.Play(false);
				}
		}

		internal static void Deactivate(GameObject root)
		{
			List<GameObject> all = new List<GameObject>(root.Hierarchy(true));
			foreach (GameObject go in all)
				foreach (Component c in go.m_Components.ToArray())
				{
					Behaviour b = c as Behaviour;
					if ((object)b == null) continue;
					if (b.m_OnEnableCalled)
					{
						b.m_OnEnableCalled = false;
						if (b is MonoBehaviour) SendOptional(b, "OnDisable");
					}
					if (b is MonoBehaviour) StopCoroutines((MonoBehaviour)b, co => true);
				}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.m_Destroyed || (object)b.m_GameObject == null || !b.m_GameObject.activeInHierarchy) return;
			if (b.m_Enabled)
			{
				if (s_SuspendActivation > 0 && !b.m_Awoken) return;
				AwakeAndEnable(b);
			}
			else if (b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = false;
				if (b is MonoBehaviour) SendOptional(b, "OnDisable");
			}
		}

		internal static void RunStarts()
		{
			Behaviour[] queue = s_StartQueue.ToArray();
			s_StartQueue.Clear();
			foreach (Behaviour b in queue)
			{
				b.m_StartQueued = false;
				if (b.m_Destroyed || b.m_Started || !b.isActiveAndEnabled) continue;
				b.m_Started = true;
				if (b is MonoBehaviour) SendOptional(b, "Start");
			}
		}

		internal static void RunMessage(string name)
		{
			// Update and LateUpdate reach behaviours in the order they were added, and
			// SetExecutionOrder has no effect on that order, while Unity's Script Execution Order
			// also orders these calls.
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_Started || !mb.m_OnEnableCalled) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, 0);
				if (m != null) Call(mb, m, null);
			}
		}

		// Sends a message to the enabled MonoBehaviours of an active object (and, when asked, of its active children).
		internal static void SendToActive(GameObject go, string name, bool withChildren)
		{
			if (go.m_IsAsset || !go.activeInHierarchy) return;
			IEnumerable<GameObject> targets = withChildren ? (IEnumerable<GameObject>)new List<GameObject>(go.Hierarchy(false)) : new[] { go };
			foreach (GameObject g in targets)
				foreach (Component c in g.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ((object)mb != null && mb.m_OnEnableCalled && !mb.m_Destroyed) SendOptional(mb, name);
				}
		}

		internal static void Broadcast(string name, object arg)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_Awoken) continue;
				if (arg == null) SendOptional(mb, name); else SendOptional(mb, name, arg);
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.m_Destroyed || (object)owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			if (co.m_Stepping) return;
			co.m_Stepping = true;
			try
			{
				co.m_LastStepFrame = Time.frameCount;
				co.m_Wait = null;
				while (!co.m_Done)
				{
					if (co.m_Stack.Count == 0) { co.m_Done = true; return; }
					IEnumerator top = co.m_Stack.Peek();
					bool moved;
					try { moved = top.MoveNext(); }
					catch (Exception e) { Debug.LogException(e); co.m_Done = true; return; }
					if (co.m_Done) return;
					if (!moved) { co.m_Stack.Pop(); continue; }
					object cur = top.Current;
					if (cur is IEnumerator) { co.m_Stack.Push((IEnumerator)cur); continue; }
					Coroutine other = cur as Coroutine;
					if (other != null && other.m_Done) continue;
					WaitForSeconds w = cur as WaitForSeconds;
					if (w != null) co.m_WaitUntil = Time.time + w.m_Seconds;
					co.m_Wait = cur;
					return;
				}
			}
			finally { co.m_Stepping = false; }
		}

		static bool Ready(Coroutine co)
		{
			object w = co.m_Wait;
			if (w == null) return true;
			if (w is WaitForSeconds) return Time.time >= co.m_WaitUntil;
			if (w is WaitForEndOfFrame) return false;
			if (w is Coroutine) return ((Coroutine)w).m_Done;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		internal static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done) continue;
				MonoBehaviour owner = co.m_Owner;
				if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
				if (endOfFrame)
				{
					if (co.m_Wait is WaitForEndOfFrame) Step(co);
				}
				else if (co.m_LastStepFrame < Time.frameCount && Ready(co)) Step(co);
			}
			// A coroutine waiting for another one that finished in this pass resumes in the same frame.
			bool resumed = !endOfFrame;
			while (resumed)
			{
				resumed = false;
				foreach (Coroutine co in s_Coroutines.ToArray())
				{
					Coroutine other = co.m_Wait as Coroutine;
					if (co.m_Done || other == null || !other.m_Done || co.m_LastStepFrame >= Time.frameCount) continue;
					if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
					Step(co);
					resumed = true;
				}
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines)
				if ((object)co.m_Owner == owner && !co.m_Done && match(co)) co.m_Done = true;
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
		{
			s_Invokes.Add(new InvokeEntry { Owner = owner, Name = name, Time = Time.time + Math.Max(0f, time), Rate = rate });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			foreach (InvokeEntry e in s_Invokes)
				if ((object)e.Owner == owner && (name == null || e.Name == name)) e.Cancelled = true;
		}
		internal static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (e.Cancelled || Time.time < e.Time) continue;
				if (e.Owner.m_Destroyed) { e.Cancelled = true; continue; }
				if (e.Rate > 0f) e.Time += e.Rate; else e.Cancelled = true;
				MethodInfo m = FindMethod(e.Owner.GetType(), e.Name, 0);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Name + " couldn't be called."); e.Cancelled = true; continue; }
				object r = Call(e.Owner, m, null);
				if (r is IEnumerator && !e.Owner.m_Destroyed && e.Owner.m_GameObject.activeInHierarchy) StartCoroutine(e.Owner, (IEnumerator)r, e.Name);
			}
			s_Invokes.RemoveAll(e => e.Cancelled);
		}

		// ---- Destroy ----
		internal static void ScheduleDestroy(Object obj, float t)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			if (t > 0f) { s_TimedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); return; }
			if (obj.m_DestroyPending) return;
			obj.m_DestroyPending = true;
			s_DestroyQueue.Add(obj);
		}

		internal static void RunDestroys()
		{
			for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
				if (Time.time >= s_TimedDestroys[i].Value)
				{
					ScheduleDestroy(s_TimedDestroys[i].Key, 0f);
					s_TimedDestroys.RemoveAt(i);
				}
			while (s_DestroyQueue.Count > 0)
			{
				Object[] queue = s_DestroyQueue.ToArray();
				s_DestroyQueue.Clear();
				foreach (Object o in queue) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if ((object)go != null) { DestroyGameObject(go); return; }
			Component c = obj as Component;
			if ((object)c != null)
			{
				if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); c.m_DestroyPending = false; return; }
				DestroyComponent(c, true);
				c.m_GameObject.m_Components.Remove(c);
				return;
			}
			obj.m_Destroyed = true;
			s_Assets.Remove(obj);
			if (obj is ScriptableObject) { SendOptional(obj, "OnDisable"); SendOptional(obj, "OnDestroy"); }
		}

		static void DestroyComponent(Component c, bool sendDisable)
		{
			Behaviour b = c as Behaviour;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)b != null && sendDisable && b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = false;
				if ((object)mb != null) SendOptional(b, "OnDisable");
			}
			if ((object)mb != null && mb.m_Awoken) SendOptional(mb, "OnDestroy");
			c.m_Destroyed = true;
			if ((object)mb != null)
			{
				s_Behaviours.Remove(mb);
				StopCoroutines(mb, co => true);
				CancelInvoke(mb, null);
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.activeInHierarchy) Deactivate(go);
			List<GameObject> all = new List<GameObject>(go.Hierarchy(true));
			foreach (GameObject g in all)
				foreach (Component c in g.m_Components.ToArray())
					if (!c.m_Destroyed) DestroyComponent(c, false);
			Transform parent = go.transform.m_Parent;
			if ((object)parent != null) parent.m_Children.Remove(go.transform);
			foreach (GameObject g in all)
			{
				g.m_Destroyed = true;
				s_GameObjects.Remove(g);
			}
		}
	}
}
