/*
 * Holds the quest state sent by the server and merges partial updates into it. Each quest list
 * sits in a private field that stays null until a payload or a getter fills it, so Update can tell
 * a list the payload lacked from one it sent empty. Update copies over only the parts that are
 * present. Equals and GetHashCode compare whole snapshots and treat a missing list like an empty
 * one.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The quest lists as the server sends them under "quests", with the timer-quest slots and the
/// next refresh times. A list missing from a payload reads as empty but is not merged by Update.
/// </summary>
public class QuestInfo
{
	private List<CityQuest> _cityQuests;
	private List<CityTimerQuest> _cityTimerQuests;
	private List<ClanTimerQuest> _clanTimerQuests;
	private List<RealmQuest> _realmQuests;
	private List<StoryQuest> _storyQuests;

	public int? lastUpdated;

	public int? cityTimerQuestOngoing;
	public int? cityTimerQuestSlotsRemaining;
	public int? cityTimerQuestRefreshTime;

	public int? clanTimerQuestOngoing;
	public int? clanTimerQuestSlotsRemaining;
	public int? clanTimerQuestRefreshTime;

	public int? realmQuestRefreshTime;

	public List<CityQuest> cityQuests
	{
		// Reading a list creates and stores an empty one, so the field is no longer null after any
		// read. If that happens on an update object, Update will replace the kept list with that
		// empty list.
		get { return _cityQuests ?? (_cityQuests = new List<CityQuest>()); }
		set { _cityQuests = value; }
	}

	public List<CityTimerQuest> cityTimerQuests
	{
		get { return _cityTimerQuests ?? (_cityTimerQuests = new List<CityTimerQuest>()); }
		set { _cityTimerQuests = value; }
	}

	public List<ClanTimerQuest> clanTimerQuests
	{
		get { return _clanTimerQuests ?? (_clanTimerQuests = new List<ClanTimerQuest>()); }
		set { _clanTimerQuests = value; }
	}

	public List<RealmQuest> realmQuests
	{
		get { return _realmQuests ?? (_realmQuests = new List<RealmQuest>()); }
		set { _realmQuests = value; }
	}

	public List<StoryQuest> storyQuests
	{
		get { return _storyQuests ?? (_storyQuests = new List<StoryQuest>()); }
		set { _storyQuests = value; }
	}

	/// <summary>
	/// Takes every part the update carries; parts it lacks are kept.
	/// </summary>
	public void Update(QuestInfo update)
	{
		if (update == null)
		{
			return;
		}

		// The update's list objects are taken by reference, not copied, so both QuestInfo
		// instances then hold the same lists.
		if (update._cityQuests != null) _cityQuests = update._cityQuests;
		if (update._cityTimerQuests != null) _cityTimerQuests = update._cityTimerQuests;
		if (update._clanTimerQuests != null) _clanTimerQuests = update._clanTimerQuests;
		if (update._realmQuests != null) _realmQuests = update._realmQuests;
		if (update._storyQuests != null) _storyQuests = update._storyQuests;

		// Nullable values are taken only when set. A value the update lacks leaves the current
		// one, so a field cannot be cleared back to null this way.
		if (update.lastUpdated.HasValue) lastUpdated = update.lastUpdated;
		if (update.cityTimerQuestOngoing.HasValue) cityTimerQuestOngoing = update.cityTimerQuestOngoing;
		if (update.cityTimerQuestSlotsRemaining.HasValue) cityTimerQuestSlotsRemaining = update.cityTimerQuestSlotsRemaining;
		if (update.cityTimerQuestRefreshTime.HasValue) cityTimerQuestRefreshTime = update.cityTimerQuestRefreshTime;
		if (update.clanTimerQuestOngoing.HasValue) clanTimerQuestOngoing = update.clanTimerQuestOngoing;
		if (update.clanTimerQuestSlotsRemaining.HasValue) clanTimerQuestSlotsRemaining = update.clanTimerQuestSlotsRemaining;
		if (update.clanTimerQuestRefreshTime.HasValue) clanTimerQuestRefreshTime = update.clanTimerQuestRefreshTime;
		if (update.realmQuestRefreshTime.HasValue) realmQuestRefreshTime = update.realmQuestRefreshTime;
	}

	/// <summary>
	/// Equal when every value and every quest (by its data) match.
	/// </summary>
	public override bool Equals(object obj)
	{
		var other = obj as QuestInfo;
		if (other == null)
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}

		// Two unset values compare equal here. The list getters run on both objects, so this call
		// fills any missing lists with empty ones. Each pair of lists must then match in order,
		// using the quests' own Equals.
		return lastUpdated == other.lastUpdated &&
			   cityTimerQuestOngoing == other.cityTimerQuestOngoing &&
			   cityTimerQuestSlotsRemaining == other.cityTimerQuestSlotsRemaining &&
			   cityTimerQuestRefreshTime == other.cityTimerQuestRefreshTime &&
			   clanTimerQuestOngoing == other.clanTimerQuestOngoing &&
			   clanTimerQuestSlotsRemaining == other.clanTimerQuestSlotsRemaining &&
			   clanTimerQuestRefreshTime == other.clanTimerQuestRefreshTime &&
			   realmQuestRefreshTime == other.realmQuestRefreshTime &&
			   cityQuests.SequenceEqual(other.cityQuests) &&
			   cityTimerQuests.SequenceEqual(other.cityTimerQuests) &&
			   clanTimerQuests.SequenceEqual(other.clanTimerQuests) &&
			   realmQuests.SequenceEqual(other.realmQuests) &&
			   storyQuests.SequenceEqual(other.storyQuests);
	}

	public override int GetHashCode()
	{
		unchecked
		{
			int hash = 17;
			// Only lastUpdated and the list sizes feed the hash, and Equals checks all of them
			// too, so equal snapshots hash alike. The getters again create any missing lists.
			hash = hash * 31 + lastUpdated.GetHashCode();
			hash = hash * 31 + cityQuests.Count;
			hash = hash * 31 + cityTimerQuests.Count;
			hash = hash * 31 + clanTimerQuests.Count;
			hash = hash * 31 + realmQuests.Count;
			hash = hash * 31 + storyQuests.Count;
			return hash;
		}
	}
}
