// Stand-in for Unity's animation types (Animator, AnimatorStateInfo, StateMachineBehaviour, Animation, AnimationClip, AnimationEvent, AnimationCurve, Keyframe...): parameters and states are kept and recorded, a state's clip calls its events, curves really evaluate; nothing moves.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public class AnimatorControllerParameter
	{
		public string name { get; set; }
		public AnimatorControllerParameterType type { get; set; }
		public float defaultFloat { get; set; }
		public int defaultInt { get; set; }
		public bool defaultBool { get; set; }
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_Name;
		internal int m_Path;
		internal int m_Tag;
		internal float m_NormalizedTime;
		internal float m_Length;
		internal float m_Speed;
		internal bool m_Loop;
		public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
		public float normalizedTime { get { return m_NormalizedTime; } }
		public float length { get { return m_Length; } }
		public float speed { get { return m_Speed; } }
		public bool loop { get { return m_Loop; } }
	}

	// The controller asset's graph as the editor saves it, reduced to what is seen: the base layer's states in order,
	// the first whose condition holds on an animator's parameters being the one it plays, with its tag, its clip (the
	// motion) and behaviours.
	public class RuntimeAnimatorController : Object
	{
		internal readonly List<(string name, string tag, Func<Animator, bool> when, AnimationClip motion, StateMachineBehaviour[] behaviours)> m_States = new List<(string, string, Func<Animator, bool>, AnimationClip, StateMachineBehaviour[])>();

		public RuntimeAnimatorController AddState(string name, string tag, Func<Animator, bool> when, params StateMachineBehaviour[] behaviours)
		{
			return AddState(name, tag, when, null, behaviours);
		}

		public RuntimeAnimatorController AddState(string name, string tag, Func<Animator, bool> when, AnimationClip motion, params StateMachineBehaviour[] behaviours)
		{
			m_States.Add((name, tag, when, motion, behaviours));
			return this;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
	}

	// The animator keeps the parameters and states it is given, records triggers (TriggerHistory) and played states
	// (StateHistory), and reports the last state played as current, its normalized time running with Time at one
	// second a loop. With a controller, a change of its parameters moves it to the controller's state that fits them
	// (its behaviours told of the exit and the entry), the triggers being used up by the move. A state's clip runs with
	// the frame loop while the animator is active: it calls the events it lists on its object's scripts as their times
	// pass, and once a clip that does not loop is over the animator moves on to the state that fits (a state that
	// still fits plays again).
	public class Animator : Behaviour
	{
		static readonly List<Animator> s_Playing = new List<Animator>();

		sealed class Param
		{
			public AnimatorControllerParameterType Type;
			public float Value;
		}
		sealed class LayerState
		{
			public string Name = "";
			public string Tag = "";
			public float StartTime;
			public AnimationClip Clip;
			public float ClipTime;
		}

		readonly Dictionary<string, Param> m_Params = new Dictionary<string, Param>();
		readonly List<string> m_ParamOrder = new List<string>();
		readonly Dictionary<int, LayerState> m_Layers = new Dictionary<int, LayerState>();
		readonly List<string> m_TriggerHistory = new List<string>();
		readonly List<string> m_StateHistory = new List<string>();

		public IList<string> TriggerHistory { get { return m_TriggerHistory; } }
		public IList<string> StateHistory { get { return m_StateHistory; } }

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public static int StringToHash(string name)
		{
			if (name == null) return 0;
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		Param Get(string name, AnimatorControllerParameterType type)
		{
			Param p;
			if (!m_Params.TryGetValue(name, out p))
			{
				p = new Param { Type = type };
				m_Params[name] = p;
				m_ParamOrder.Add(name);
			}
			return p;
		}
		float Value(string name) { Param p; return m_Params.TryGetValue(name, out p) ? p.Value : 0f; }

		public AnimatorControllerParameter[] parameters
		{
			get
			{
				List<AnimatorControllerParameter> l = new List<AnimatorControllerParameter>();
				foreach (string n in m_ParamOrder) l.Add(new AnimatorControllerParameter { name = n, type = m_Params[n].Type });
				return l.ToArray();
			}
		}

		public void SetBool(string name, bool value) { Param p = Get(name, AnimatorControllerParameterType.Bool); p.Value = value ? 1f : 0f; Follow(); }
		public bool GetBool(string name) { return Value(name) != 0f; }
		public void SetFloat(string name, float value) { Get(name, AnimatorControllerParameterType.Float).Value = value; Follow(); }
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
		public void SetInteger(string name, int value) { Get(name, AnimatorControllerParameterType.Int).Value = value; Follow(); }
		public void SetTrigger(string name)
		{
			Get(name, AnimatorControllerParameterType.Trigger).Value = 1f;
			m_TriggerHistory.Add(name);
			Follow();
		}
		public void ResetTrigger(string name) { Param p; if (m_Params.TryGetValue(name, out p)) p.Value = 0f; }

		// Moves to the controller's first state that fits the parameters, when that is another one (or the same one
		// again once its clip is over).
		void Follow(bool clipOver = false)
		{
			if ((object)runtimeAnimatorController == null) return;
			foreach (var state in runtimeAnimatorController.m_States)
			{
				if (!state.when(this)) continue;
				LayerState s = Layer(0);
				if (state.name == s.Name && !clipOver) return;
				foreach (var left in runtimeAnimatorController.m_States)
					if (left.name == s.Name) foreach (StateMachineBehaviour b in left.behaviours) b.OnStateExit(this, GetCurrentAnimatorStateInfo(0), 0);
				Play(state.name, 0);
				foreach (Param p in m_Params.Values) if (p.Type == AnimatorControllerParameterType.Trigger) p.Value = 0f;
				foreach (StateMachineBehaviour b in state.behaviours) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
				return;
			}
		}

		LayerState Layer(int layer)
		{
			if (layer < 0) layer = 0;
			LayerState s;
			if (!m_Layers.TryGetValue(layer, out s)) { s = new LayerState(); m_Layers[layer] = s; }
			return s;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime)
		{
			LayerState s = Layer(layer);
			string n = stateName ?? "";
			int dot = n.LastIndexOf('.');
			s.Name = dot >= 0 ? n.Substring(dot + 1) : n;
			s.Tag = "";
			s.Clip = null;
			if ((object)runtimeAnimatorController != null)
				foreach (var state in runtimeAnimatorController.m_States) if (state.name == s.Name) { s.Tag = state.tag; s.Clip = state.motion; }
			s.StartTime = Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime);
			m_StateHistory.Add(s.Name);
			if ((object)s.Clip == null || layer > 0) return;
			s.ClipTime = (float.IsInfinity(normalizedTime) ? 0f : normalizedTime) * s.Clip.length;
			if (!s_Playing.Contains(this)) s_Playing.Add(this);
		}

		// Runs the base layer's clips of the active animators by a frame: the events whose time passed are called, a
		// clip that does not loop and is over moves its animator on.
		internal static void RunClips()
		{
			foreach (Animator animator in s_Playing.ToArray())
			{
				LayerState s = animator.Layer(0);
				if (animator.m_Destroyed || (object)s.Clip == null) { s_Playing.Remove(animator); continue; }
				if (!animator.isActiveAndEnabled) continue;
				AnimationClip clip = s.Clip;
				float from = s.ClipTime;
				s.ClipTime += Time.deltaTime * animator.speed;
				bool loops = clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong;
				foreach (AnimationEvent e in clip.events)
					if (e.time >= from && e.time < s.ClipTime && (object)s.Clip == clip && !animator.m_Destroyed)
						animator.m_GameObject.SendMessage(e.functionName, null, SendMessageOptions.RequireReceiver);
				if ((object)s.Clip != clip || animator.m_Destroyed) continue;
				if (loops && s.ClipTime >= clip.length) s.ClipTime -= clip.length;
				else if (!loops && s.ClipTime >= clip.length) { s.Clip = null; animator.Follow(true); }
			}
		}
		public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
		public void Play(int stateNameHash, int layer, float normalizedTime) { Play("#" + stateNameHash, layer, normalizedTime); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState s = Layer(layerIndex);
			string layerName = layerIndex <= 0 ? "Base Layer" : "Layer " + layerIndex;
			AnimatorStateInfo i = new AnimatorStateInfo();
			i.m_Name = s.Name.StartsWith("#") ? ParseHash(s.Name) : StringToHash(s.Name);
			i.m_FullPath = s.Name.StartsWith("#") ? i.m_Name : StringToHash(layerName + "." + s.Name);
			i.m_Path = i.m_FullPath;
			i.m_Tag = StringToHash(s.Tag);
			i.m_Length = 1f;
			i.m_Speed = speed;
			i.m_NormalizedTime = Math.Max(0f, (Time.time - s.StartTime) * speed);
			return i;
		}
		static int ParseHash(string s) { int h; int.TryParse(s.Substring(1), out h); return h; }
		public bool IsInTransition(int layerIndex) { return false; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	// Hermite curve through its keys, as Unity evaluates it.
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] m_Keys;

		public AnimationCurve() { m_Keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone(); Sort(); }

		public Keyframe[] keys { get { return (Keyframe[])m_Keys.Clone(); } set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Sort(); } }
		public int length { get { return m_Keys.Length; } }
		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		void Sort() { Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }

		public float Evaluate(float time)
		{
			if (m_Keys.Length == 0) return 0f;
			if (m_Keys.Length == 1) return m_Keys[0].value;
			Keyframe first = m_Keys[0], last = m_Keys[m_Keys.Length - 1];
			float span = last.time - first.time;
			if (span > 0f && (time < first.time || time > last.time))
			{
				WrapMode mode = time < first.time ? preWrapMode : postWrapMode;
				if (mode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
				else if (mode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
			}
			if (time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			for (int i = 0; i < m_Keys.Length - 1; i++)
			{
				Keyframe a = m_Keys[i], b = m_Keys[i + 1];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
				return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
			}
			return last.value;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
	}

	// A call that a clip makes to its animator's object at a time of the clip (seconds).
	public sealed class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
	}

	public sealed class AnimationClip : Object
	{
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

		public float length { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public AnimationEvent[] events { get { return m_Events.ToArray(); } }
		public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
	}

	// Legacy Animation: plays its clip (or a named one) for the clip's length, or until stopped when it loops.
	public sealed class Animation : Behaviour
	{
		readonly List<string> m_Played = new List<string>();
		string m_Current;
		float m_Start;
		bool m_Playing;

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		// The names played, in order (for the Player and tests).
		public IList<string> PlayHistory { get { return m_Played; } }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing) return false;
				bool loops = wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || ((object)clip != null && (clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong));
				float length = (object)clip == null ? 1f : clip.length;
				return loops || Time.time - m_Start < length;
			}
		}
		public bool Play() { return (object)clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			if (animation == null) return false;
			m_Current = animation;
			m_Start = Time.time;
			m_Playing = true;
			m_Played.Add(animation);
			return true;
		}
		public void Stop() { m_Playing = false; }
	}
}
