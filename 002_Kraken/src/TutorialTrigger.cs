/*
 * Defines tutorial triggers, which are equal when their trigger types match, and subclasses that
 * also compare one int, two ints or a string. TutorialTriggerConverter reads a trigger from JSON:
 * GetTriggerObject picks the class for the "trigger_type" number, the fields are filled from the
 * same JSON, and then the type is set from that number. Writing triggers to JSON throws. A trigger
 * whose type matches no TriggerType member counts as ignorable. TutorialStage uses that to judge
 * compatibility and to skip such triggers in sub-steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[Serializable]
[JsonConverter(typeof(TutorialTriggerConverter))]
public class TutorialTrigger : IEquatable<TutorialTrigger>
{
	/// <summary>
	/// The TutorialTrigger types:
	/// 0 - 99   = reserved
	/// 100 - 999 = Map Trigger
	/// 1000 - 1999 = UI Trigger
	/// 2000 - 2999 = Time Trigger
	/// </summary>
	public enum TriggerType
	{
		// UI TRIGGERS
		UI_TRIGGER = 1000,
		NAVIGATION_TRIGGER = 1001,

		// UI STACKS
		UI_STACK_TRIGGER = 1010,
		MENU_STACK_TRIGGER = 1012,
		DIALOG_STACK_TRIGGER = 1014,
		MODAL_STACK_TRIGGER = 1015,
		POPUP_STACK_TRIGGER = 1017,

		TIMER_TRIGGER = 2000,

		// UI MODALS
		CITY_SELECTION_TRIGGER = 2001,
		
		// UI NOTIFICATIONS
		HERO_SELECTION_TRIGGER = 5000,
		TROOP_SELECTION_MAX_TRIGGER = 5010,
		TROOP_SELECTION_ID_TRIGGER = 5011,

		ADVENTURE_STATE_TRIGGER = 5020,

		RESEARCH_SELECTION_TRIGGER = 5030,

		MARCH_READY_TRIGGER = 5040,

		FREE_HEAL_TRIGGER = 5050,
		PAID_HEAL_TRIGGER = 5051,
	}

	public TriggerType triggerType;
	/// <summary>
	/// When set, the trigger is met by being absent from the active set instead of present.
	/// </summary>
	public bool inverted;
	/// <summary>
	/// Lets a trigger with an unknown type still count as compatible; ShouldIgnore does not look at
	/// it.
	/// </summary>
	public bool ignoreCompatibility;

	private static HashSet<int> _triggerKeys = null;
	/// <summary>
	/// Built on the first read from all TriggerType members and reused for every later check.
	/// </summary>
	public static HashSet<int> triggerKeys {
		get {
			if (_triggerKeys == null) {
				var triggers = System.Enum.GetValues(typeof(TriggerType)) as TriggerType[];
				_triggerKeys = new HashSet<int>();
				for (var i = 0; i < triggers.Length; i++) {
					_triggerKeys.Add((int)triggers[i]);
				}
			}
			return _triggerKeys;
		}
	}

	public bool IsCompatible()
	{
		// Example: type number 1234 is no member, so ShouldIgnore is true and the trigger is
		// compatible only when ignoreCompatibility is set.
		return ignoreCompatibility || !ShouldIgnore();
	}

	public bool ShouldIgnore()
	{
		return !triggerKeys.Contains ((int)triggerType);
	}

	public override int GetHashCode()
	{
		var hash = 17;
		// Example: UI_TRIGGER (1000) hashes to 17 * 23 + 1000 = 1391, because an int enum hashes
		// to its value.
		hash = hash * 23 + triggerType.GetHashCode();
		return hash;
	}

	public override bool Equals(Object obj)
	{
		if (obj == null)
		{
			return false;
		}
		var trigger = obj as TutorialTrigger;
		if (trigger == null)
		{
			return false;
		}
		return Equals(trigger);
	}

	public virtual bool Equals(TutorialTrigger other)
	{
		if (other == null)
		{
			return false;
		}
		return (triggerType == other.triggerType);
	}
}

[Serializable]
public class IntTutorialTrigger : TutorialTrigger
{
	public int intParameter;

	public override int GetHashCode()
	{
		var hash = base.GetHashCode();
		// Example: an IntTutorialTrigger of type UI_TRIGGER with parameter 5 gives 1391 * 23 + 5 =
		// 31998.
		hash = hash * 23 + intParameter.GetHashCode();
		return hash;
	}

	public override bool Equals(TutorialTrigger other)
	{
		var trigger = other as IntTutorialTrigger;
		return base.Equals(other) && 
			intParameter == trigger.intParameter;
	}
}

[Serializable]
public class TwoIntTutorialTrigger : TutorialTrigger
{
	public int intParameter1;
	public int intParameter2;

	public override int GetHashCode()
	{
		var hash = base.GetHashCode();
		hash = hash * 23 + intParameter1.GetHashCode();
		hash = hash * 23 + intParameter2.GetHashCode();
		return hash;
	}

	public override bool Equals(TutorialTrigger other)
	{
		var trigger = other as TwoIntTutorialTrigger;
		// Compares both ints in their own order, so (1, 2) and (2, 1) are not equal; the hash also
		// depends on order, since each step multiplies by 23.
		return base.Equals(other) && 
			   intParameter1 == trigger.intParameter1 &&
			   intParameter2 == trigger.intParameter2;
	}
}

[Serializable]
public class StringTutorialTrigger : TutorialTrigger
{
	public string strParameter;

	public override int GetHashCode()
	{
		var hash = base.GetHashCode();
		hash = hash * 23 + strParameter.GetHashCode();
		return hash;
	}

	public override bool Equals(TutorialTrigger other)
	{
		var trigger = other as StringTutorialTrigger;
		// Uses the string == operator, which compares text, so two null parameters also count as
		// equal here.
		return base.Equals(other) &&
			strParameter == trigger.strParameter;
	}
}

public class TutorialTriggerConverter : JsonConverter 
{
	public override bool CanConvert(Type objectType) 
	{
		return typeof(TutorialTrigger).IsAssignableFrom(objectType);
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		JObject jObject = JObject.Load(reader);

		var triggerType = jObject["trigger_type"].Value<int>();
		// The class is chosen before any fields are read, so parameter fields in the JSON land on
		// the matching subclass.
		var trigger = GetTriggerObject((TutorialTrigger.TriggerType)triggerType);

		// Reads from a new reader over the loaded object, because JObject.Load has already used up
		// the original reader.
		serializer.Populate(jObject.CreateReader(), trigger);
		// Set after Populate, so the type always equals the number read from trigger_type.
		trigger.triggerType = (TutorialTrigger.TriggerType)triggerType;

		return trigger;
	}

	/// <summary>
	/// Types not listed, including numbers that match no member, get a plain TutorialTrigger with
	/// no parameter.
	/// </summary>
	public static TutorialTrigger GetTriggerObject(TutorialTrigger.TriggerType triggerType)
	{
		switch (triggerType)
		{
		// UI TRIGGERS
		case TutorialTrigger.TriggerType.UI_TRIGGER:
			return new StringTutorialTrigger();
		case TutorialTrigger.TriggerType.NAVIGATION_TRIGGER:
		case TutorialTrigger.TriggerType.CITY_SELECTION_TRIGGER:

		case TutorialTrigger.TriggerType.TROOP_SELECTION_MAX_TRIGGER:
		case TutorialTrigger.TriggerType.TROOP_SELECTION_ID_TRIGGER:

		case TutorialTrigger.TriggerType.FREE_HEAL_TRIGGER:
		case TutorialTrigger.TriggerType.PAID_HEAL_TRIGGER:

		case TutorialTrigger.TriggerType.HERO_SELECTION_TRIGGER:
		case TutorialTrigger.TriggerType.RESEARCH_SELECTION_TRIGGER:
			return new IntTutorialTrigger();

		// TIME TRIGGERS
		case TutorialTrigger.TriggerType.TIMER_TRIGGER:

		case TutorialTrigger.TriggerType.ADVENTURE_STATE_TRIGGER:
			return new TwoIntTutorialTrigger();

		// EMPTY TRIGGERS
		case TutorialTrigger.TriggerType.UI_STACK_TRIGGER:
		case TutorialTrigger.TriggerType.MENU_STACK_TRIGGER:
		case TutorialTrigger.TriggerType.DIALOG_STACK_TRIGGER:
		case TutorialTrigger.TriggerType.MODAL_STACK_TRIGGER:
		case TutorialTrigger.TriggerType.POPUP_STACK_TRIGGER:

		case TutorialTrigger.TriggerType.MARCH_READY_TRIGGER:
		default:
			return new TutorialTrigger();
		}
	}

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
