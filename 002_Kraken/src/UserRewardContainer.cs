/// <summary>
/// Holds the player-owned count of one reward container, with an optional state; its definition is
/// looked up from the tech tree by rewardContainerId.
/// </summary>
public class UserRewardContainer {
	public enum State {
		LOCKED = 1,
		COLLECTABLE = 2,
	}

	public int instanceId;
	public int rewardContainerId;
	public State? state;
	public int count;
	public int receive_date;

	public RewardContainer RewardContainer {
		get {
			return Singleton<TechTreeStore>.Instance.techTree.rewardContainers.GetValueOrDefault(this.rewardContainerId);
		}
		private set {
		}
	}
}
