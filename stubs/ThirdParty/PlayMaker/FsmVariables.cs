// Stand-in for PlayMaker's FSM variables (FsmBool, FsmFloat, FsmInt, FsmString, FsmGameObject, FsmOwnerDefault): named values an action reads.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class NamedVariable
	{
		public string Name { get; set; }

		/// <summary>True when the field was left set to "None" in the action, so it holds no value.</summary>
		public bool IsNone { get; set; }
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }
		public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }
		public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }
		public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; }
		public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }
		public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
	}

	public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

	/// <summary>Either the FSM's own GameObject (the default) or one given in the action.</summary>
	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public FsmGameObject GameObject { get; set; }
	}
}
