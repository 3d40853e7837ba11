/*
 * Defines tutorial hooks, which are equal when their hook types match, and subclasses that also
 * compare an int or a string parameter. TutorialHookConverter reads a hook from JSON: it picks the
 * class from the "hook_type" number, fills the fields from the same JSON, then sets hookType from
 * that number. Writing hooks to JSON throws. IsCompatible accepts a hook whose type is a HookType
 * member, or any hook that has ignoreCompatibility set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
[JsonConverter(typeof(TutorialHookConverter))]
public class TutorialHook : IEquatable<TutorialHook>
{
	/// <summary>
	/// The TutorialHook types:
	/// 0 - 99   = reserved
	/// 100 - 999 = Map Hooks
	/// 1000 - 1999 = UI Hooks
	/// 2000 - 2999 = Gameobject Hooks
	/// 5000 - 5999 = Tutorial Manager Hooks
	/// </summary>
	public enum HookType
	{
		FORCE_LAND_SELECTION = 100,
		HIGHLIGHT_LAND       = 101,

		
		DISABLE_INTERACTIVITY     = 1000,
		FORCE_INTERACTIVITY       = 1001,
		DISABLE_ALL_INTERACTIVITY = 1002,
		
		FORCE_HIDE_ALL_UI = 1010,
		FORCE_HIDE_UI = 1011,
		FORCE_SHOW_UI = 1012,
		
		DISABLE_GAMEOBJECT    = 2000,
		HIGHLIGHT_GAMEOBJECT  = 2001,
		POINT_GAMEOBJECT      = 2002,

		PREVENT_AUTO_FILL  = 5000,
		CLEAR_PREVIOUS_SELECTION = 5001
	}

	public HookType hookType;
	public int? startSubStep;
	public int? endSubStep;
	public string description;
	public bool ignoreCompatibility;

	private static HashSet<int> _hookKeys = null;
	/// <summary>
	/// Built on the first read from all HookType members and reused after that; a type number from
	/// data that matches no member is missing from the set.
	/// </summary>
	public static HashSet<int> hookKeys {
		get {
			if (_hookKeys == null) {
				var hooks = System.Enum.GetValues(typeof(HookType)) as HookType[];
				_hookKeys = new HashSet<int>();
				for (var i = 0; i < hooks.Length; i++) {
					_hookKeys.Add((int)hooks[i]);
				}
			}
			return _hookKeys;
		}
	}

	public bool IsCompatible()
	{
		return ignoreCompatibility || hookKeys.Contains ((int)hookType);
	}

	public override int GetHashCode()
	{
		var hash = 17;
		// Example: FORCE_LAND_SELECTION (100) gives 17 * 23 + 100 = 491, because an int enum
		// hashes to its value.
		hash = hash * 23 + hookType.GetHashCode();
		return hash;
	}

	public override bool Equals(System.Object obj)
	{
		if (obj == null)
		{
			return false;
		}
		var trigger = obj as TutorialHook;
		if (trigger == null)
		{
			return false;
		}
		return Equals(trigger);
	}

	public virtual bool Equals(TutorialHook other)
	{
		if (other == null)
		{
			return false;
		}
		return (hookType == other.hookType);
	}
}

[Serializable]
public class IntTutorialHook : TutorialHook
{
	public int intParameter;

	public override int GetHashCode()
	{
		var hash = base.GetHashCode();
		// Adds the parameter to the base hash, so hooks of the same type with different parameters
		// usually hash differently.
		hash = hash * 23 + intParameter.GetHashCode();
		return hash;
	}

	public override bool Equals(TutorialHook other)
	{
		var trigger = other as IntTutorialHook;
		// The base check compares hook types first; the parameter is compared only when the types
		// match.
		return base.Equals(other) && 
			intParameter == trigger.intParameter;
	}
}

[Serializable]
public class StringTutorialHook : TutorialHook
{
	public string strParameter;

	public override int GetHashCode()
	{
		var hash = base.GetHashCode();
		hash = hash * 23 + strParameter.GetHashCode();
		return hash;
	}

	public override bool Equals(TutorialHook other)
	{
		var trigger = other as StringTutorialHook;
		return base.Equals(other) &&
			strParameter.Equals(trigger.strParameter);
	}
}

public class TutorialHookConverter : JsonConverter 
{
	public override bool CanConvert(Type objectType) 
	{
		return typeof(TutorialHook).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		JObject jObject = JObject.Load(reader);

		var hookId = jObject["hook_type"].Value<int>();
		object hook = null;

		// Types not listed here, including numbers that match no HookType, get the plain base
		// class with no parameter.
		switch (hookId)
		{
		// UI OBJECT HOOKS
		case (int)TutorialHook.HookType.DISABLE_GAMEOBJECT:
		case (int)TutorialHook.HookType.HIGHLIGHT_GAMEOBJECT:
		case (int)TutorialHook.HookType.POINT_GAMEOBJECT:
		case (int)TutorialHook.HookType.DISABLE_INTERACTIVITY:
		case (int)TutorialHook.HookType.FORCE_INTERACTIVITY:
		case (int)TutorialHook.HookType.FORCE_HIDE_UI:
		case (int)TutorialHook.HookType.FORCE_SHOW_UI:
			hook = new StringTutorialHook();
			break;
		case (int)TutorialHook.HookType.FORCE_LAND_SELECTION:
		case (int)TutorialHook.HookType.HIGHLIGHT_LAND:
			hook = new IntTutorialHook();
			break;
		default:
			hook = new TutorialHook();
			break;
		}

		// Populate reads from a new reader over the loaded object, because JObject.Load has
		// already used up the original reader.
		serializer.Populate (jObject.CreateReader (),hook);
		((TutorialHook)hook).hookType = (TutorialHook.HookType)hookId;
		return hook;
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
