// Stand-in for PlayMaker's Fsm and FsmState: states of actions joined by named events, run by the owning PlayMakerFSM each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class FsmState
	{
		public const string FinishedEvent = "FINISHED";

		private readonly List<FsmStateAction> actions = new List<FsmStateAction>();
		internal readonly Dictionary<string, string> transitions = new Dictionary<string, string>();

		internal FsmState(Fsm fsm, string name)
		{
			Fsm = fsm;
			Name = name;
		}

		public string Name { get; private set; }
		public Fsm Fsm { get; private set; }
		/// <summary>Adds an action; actions are entered in the order added.</summary>
		public FsmState AddAction(FsmStateAction action)
		{
			action.Fsm = Fsm;
			action.State = this;
			actions.Add(action);
			return this;
		}

		/// <summary>Leaves this state for toState when eventName is sent while it is active.</summary>
		public FsmState AddTransition(string eventName, string toState)
		{
			transitions[eventName] = toState;
			return this;
		}

		internal List<FsmStateAction> ActionList { get { return actions; } }
	}

	public class Fsm
	{
		private const int MaxTransitionsPerCall = 100;

		private readonly Dictionary<string, FsmState> states = new Dictionary<string, FsmState>();
		private readonly Dictionary<string, string> globalTransitions = new Dictionary<string, string>();
		private int transitionDepth;

		public Fsm(MonoBehaviour owner, string name = "FSM")
		{
			Owner = owner;
			Name = name;
		}

		public string Name { get; set; }
		public MonoBehaviour Owner { get; private set; }
		public GameObject GameObject { get { return Owner == null ? null : Owner.gameObject; } }

		/// <summary>The state entered when the FSM starts (the first state added unless set).</summary>
		public string StartState { get; set; }

		public FsmState ActiveState { get; private set; }
		public string ActiveStateName { get { return ActiveState == null ? string.Empty : ActiveState.Name; } }
		private bool Started { get; set; }

		public FsmState AddState(string name, params FsmStateAction[] actions)
		{
			var state = new FsmState(this, name);
			foreach (FsmStateAction action in actions) state.AddAction(action);
			states[name] = state;
			if (StartState == null) StartState = name;
			return state;
		}

		/// <summary>Goes to toState when eventName is sent, whatever the active state (a global transition).</summary>
		public void AddGlobalTransition(string eventName, string toState)
		{
			globalTransitions[eventName] = toState;
		}

		public FsmState GetState(string name)
		{
			FsmState state;
			return states.TryGetValue(name, out state) ? state : null;
		}

		/// <summary>The same states, transitions and action settings for another owner (a copy made by Instantiate).</summary>
		internal Fsm CopyFor(MonoBehaviour owner)
		{
			var copy = new Fsm(owner, Name) { StartState = StartState };
			foreach (KeyValuePair<string, string> t in globalTransitions) copy.globalTransitions[t.Key] = t.Value;
			foreach (FsmState state in states.Values)
			{
				FsmState stateCopy = copy.AddState(state.Name);
				foreach (FsmStateAction action in state.ActionList) stateCopy.AddAction(action.Copy());
				foreach (KeyValuePair<string, string> t in state.transitions) stateCopy.AddTransition(t.Key, t.Value);
			}
			copy.StartState = StartState;
			return copy;
		}

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null || ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner) return GameObject;
			return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
		}

		public void Start()
		{
			if (Started) return;
			Started = true;
			if (StartState != null) SwitchState(GetState(StartState));
		}

		/// <summary>Sends an event: the active state's transition for it, else a global one, is taken. An FSM sent one
		/// before its first frame (a pooled copy set up as it is taken) starts then.</summary>
		public void Event(string eventName)
		{
			if (eventName == null || !Started && ((object)Owner == null || !Owner.isActiveAndEnabled)) return;
			Start();
			string target;
			if (ActiveState != null && ActiveState.transitions.TryGetValue(eventName, out target)
				|| globalTransitions.TryGetValue(eventName, out target))
			{
				SwitchState(GetState(target));
			}
		}

		/// <summary>Runs OnUpdate of the active state's unfinished actions.</summary>
		public void Update()
		{
			FsmState state = ActiveState;
			if (state == null) return;
			foreach (FsmStateAction action in state.ActionList.ToArray())
			{
				if (ActiveState != state) return;
				if (!action.Finished) action.OnUpdate();
			}
			CheckFinished(state);
		}

		private void SwitchState(FsmState next)
		{
			if (next == null) return;
			if (transitionDepth >= MaxTransitionsPerCall)
			{
				Debug.LogError("PlayMaker: too many transitions in one go on " + Name + " (loop at state " + next.Name + ")");
				return;
			}
			transitionDepth++;
			try
			{
				FsmState previous = ActiveState;
				if (previous != null)
				{
					foreach (FsmStateAction action in previous.ActionList) action.OnExit();
				}
				ActiveState = next;
				foreach (FsmStateAction action in next.ActionList) action.Finished = false;
				foreach (FsmStateAction action in next.ActionList.ToArray())
				{
					// An action that sent an event has already moved the FSM on; the rest are not entered.
					if (ActiveState != next) return;
					action.OnEnter();
				}
				CheckFinished(next);
			}
			finally
			{
				transitionDepth--;
			}
		}

		private void CheckFinished(FsmState state)
		{
			if (ActiveState != state) return;
			foreach (FsmStateAction action in state.ActionList)
			{
				if (!action.Finished) return;
			}
			Event(FsmState.FinishedEvent);
		}
	}
}
