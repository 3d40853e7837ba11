using System.Collections.Generic;

/// <summary>
/// The player's state as the server sends it under "game_state" and in login packets. Every slice is
/// optional: a slice left out of a response stays null, and the stores skip or clear it as they
/// each decide (GameStateObserver hands the whole object to them in a fixed order).
/// </summary>
public class GameState
{
	public AllyStatsInfo allyStatsInfo;
	public Dictionary<int, int> bankAccounts;
	public List<int> blockedUserIds;
	public Dictionary<int, Bookmark> bookmarks;
	public Dictionary<int, Combat> combats;
	public Dictionary<int, CompetitionInstance> competitionInstances;
	public Dictionary<int, UserCompetition> competitionProgresses;
	public List<UserConversation> conversations;
	public List<Crafting> craftings;
	public List<GlobalMessage> globalMessages;
	public List<GroupChat> groupChats;
	public List<GroupComment> groupComments;
	public GroupInfo groupInfo;
	public List<GroupMember> groupMembers;
	public GroupTopic groupTopic;
	public List<HeroRankTimer> heroRankTimers;
	public List<HeroTierTimer> heroTierTimers;
	public Dictionary<int, Land> lands;
	public List<Mail> mails;
	public int maxCreationsPerSync;
	public List<Notice> notices;
	public int? noticesLastViewedId;
	public int productionInterrupted;
	public QuestInfo quests;
	public RecoveryResources recoveryResources;
	public Research research;
	public Dictionary<int, ResourceGathering> resourceGatherings;
	public Dictionary<int, Resource> resources;
	public Dictionary<int, ScoutResult> scoutResults;
	public TroopHealing troopHealing;
	public TroopTraining troopTraining;
	public List<Unlocking> unlockings;
	public Dictionary<int, long> unlootableResources;
	public UserCity userCity;
	public ClanChestRewardStats userClanChestRewardStats;
	public List<UserClanChest> userClanChests;
	public Dictionary<int, Energy> userEnergy;
	public List<UserExperienceUnit> userEquipment;
	public List<UserHero> userHeroes;
	public Dictionary<int, UserCounterUnit> userItems;
	public Dictionary<int, UserLandState> userLandStates;
	public Dictionary<int, UserRequirement> userRequirements;
	public List<UserRewardContainer> userRewardContainers;
	public Dictionary<int, Dictionary<int, UserTroops>> userTroops;
	public List<UserTutorialStage> userTutorialStages;
	public World world;
	public WorldStatePacket worldState;
}
