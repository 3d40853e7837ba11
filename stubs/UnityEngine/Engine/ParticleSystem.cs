// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: play state, time and module settings are kept; no particles are drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, MeshRenderer = 13, SkinnedMeshRenderer = 14, Rectangle = 18, SpriteRenderer = 20 }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public sealed class ParticleSystemRenderer : Renderer { }

	public sealed class ParticleSystem : Component
	{
		/// <summary>
		/// Only a constant is kept, unlike Unity's MinMaxCurve, which also has curve and
		/// random-between modes.
		/// </summary>
		[Serializable]
		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public MinMaxCurve(float constant) : this() { this.constant = constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		// Settings shared by the module views (Unity's modules are views onto the system); Instantiate copies them.
		[Serializable]
		internal sealed class Settings
		{
			public float Duration = 5f;
			public bool Loop = true;
			public float StartDelay;
			public float StartLifetime = 5f;
			public bool PlayOnAwake = true;
			public float SimulationSpeed = 1f;
			public int MaxParticles = 1000;
			public bool EmissionEnabled = true;
			public float RateOverTime = 10f;
			public bool ShapeEnabled = true;
			public ParticleSystemShapeType ShapeType = ParticleSystemShapeType.Cone;
			public MeshRenderer MeshRenderer;
			public SkinnedMeshRenderer SkinnedMeshRenderer;
		}

		public struct MainModule
		{
			readonly Settings s;
			public float duration { get { return s.Duration; } set { s.Duration = value; } }
			public bool loop { get { return s.Loop; } set { s.Loop = value; } }
		}

		public struct EmissionModule
		{
			readonly Settings s;
			internal EmissionModule(Settings s) { this.s = s; }
			public bool enabled { get { return s.EmissionEnabled; } set { s.EmissionEnabled = value; } }
			public MinMaxCurve rate { get { return s.RateOverTime; } set { s.RateOverTime = value.constant; } }
		}

		public struct ShapeModule
		{
			readonly Settings s;
			internal ShapeModule(Settings s) { this.s = s; }
			public bool enabled { get { return s.ShapeEnabled; } set { s.ShapeEnabled = value; } }
			public ParticleSystemShapeType shapeType { get { return s.ShapeType; } set { s.ShapeType = value; } }
			public MeshRenderer meshRenderer { get { return s.MeshRenderer; } set { s.MeshRenderer = value; } }
			public SkinnedMeshRenderer skinnedMeshRenderer { get { return s.SkinnedMeshRenderer; } set { s.SkinnedMeshRenderer = value; } }
		}

		Settings m_Settings = new Settings();
		[NonSerialized] bool m_Playing;
		[NonSerialized] bool m_Paused;
		[NonSerialized] bool m_Emitting;
		[NonSerialized] float m_Start;
		[NonSerialized] float m_PausedTime;
		[NonSerialized] int m_Emitted;

		Settings S { get { if (m_Settings == null) m_Settings = new Settings(); return m_Settings; } }
		public EmissionModule emission { get { return new EmissionModule(S); } }
		public ShapeModule shape { get { return new ShapeModule(S); } }

		// Legacy properties.
		public float duration { get { return S.Duration; } }
		public bool loop { get { return S.Loop; } set { S.Loop = value; } }
		public bool playOnAwake { get { return S.PlayOnAwake; } set { S.PlayOnAwake = value; } }
		public float startDelay { get { return S.StartDelay; } set { S.StartDelay = value; } }
		public float startLifetime { get { return S.StartLifetime; } set { S.StartLifetime = value; } }

		float Elapsed { get { return m_Paused ? m_PausedTime : (Time.time - m_Start) * S.SimulationSpeed; } }
		// A system that does not loop is done when its last particle has lived: delay + duration + lifetime.
		bool Finished { get { return !S.Loop && Elapsed >= S.StartDelay + S.Duration + S.StartLifetime; } }

		public bool isPlaying { get { return m_Playing && !m_Paused && !Finished; } }
		public float time
		{
			get { float e = Math.Max(0f, Elapsed - S.StartDelay); return S.Duration > 0f ? (S.Loop ? e % S.Duration : Math.Min(e, S.Duration)) : 0f; }
			set { m_Start = Time.time - (value + S.StartDelay) / Math.Max(0.0001f, S.SimulationSpeed); }
		}

		IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			if (!withChildren) return new[] { this };
			return GetComponentsInChildren<ParticleSystem>(true);
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				if (p.m_Paused) { p.m_Paused = false; p.m_Start = Time.time - p.m_PausedTime / Math.Max(0.0001f, p.S.SimulationSpeed); }
				else if (!p.isPlaying) { p.m_Start = Time.time; p.m_Emitted = 0; }
				p.m_Playing = true;
				p.m_Emitting = true;
			}
		}
		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				p.m_Emitting = false;
				p.m_Paused = false;
				p.m_Playing = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_Emitted = 0;
			}
		}
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) p.m_Emitted = 0; }
		/// <summary>
		/// No particle is created here; only a count rises, and it is capped at MaxParticles,
		/// unlike Unity, where Emit spawns real particles.
		/// </summary>
		public void Emit(int count) { m_Emitted = Math.Min(S.MaxParticles, m_Emitted + Math.Max(0, count)); }
	}
}
