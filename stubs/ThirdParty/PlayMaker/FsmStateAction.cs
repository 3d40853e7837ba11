// Stand-in for PlayMaker's FsmStateAction and action attributes: the base of the actions a state runs on enter, each frame and on exit.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category) { Category = category; }
		public string Category { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string text) { Text = text; }
		public string Text { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute
	{
	}

	public abstract class FsmStateAction
	{
		/// <summary>The state machine running this action.</summary>
		public Fsm Fsm { get; internal set; }

		/// <summary>The state this action belongs to.</summary>
		public FsmState State { get; internal set; }

		/// <summary>The GameObject that owns the state machine.</summary>
		public GameObject Owner { get { return Fsm == null ? null : Fsm.GameObject; } }

		/// <summary>True once the action has called Finish; it then gets no more OnUpdate calls.</summary>
		public bool Finished { get; internal set; }

		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }

		/// <summary>A fresh copy of the action's settings, for the FSM of an instantiated copy.</summary>
		internal FsmStateAction Copy()
		{
			var copy = (FsmStateAction)MemberwiseClone();
			copy.Fsm = null;
			copy.State = null;
			copy.Finished = false;
			return copy;
		}

		/// <summary>Ends the action; when every action of the state has finished the FSM sends FINISHED.</summary>
		public void Finish()
		{
			Finished = true;
		}
	}
}
