/// <summary>
/// A player as an ally: who they are, what hiring them costs, their attack bonus per biome (1 to
/// 8) and, when someone has hired them, that owner.
/// </summary>
public class Ally
{
	/// <summary>
	/// The player who currently has the ally hired.
	/// </summary>
	public class Owner
	{
		public int userId;
		public string username;
		public int? groupId;
		public string groupTag;
	}

	public int userId;
	public string username;
	public int? groupId;
	public string groupTag;
	public int avatarType;
	public int avatarId;

	public long cost;

	public int biome1AttackMultiplier;
	public int biome2AttackMultiplier;
	public int biome3AttackMultiplier;
	public int biome4AttackMultiplier;
	public int biome5AttackMultiplier;
	public int biome6AttackMultiplier;
	public int biome7AttackMultiplier;
	public int biome8AttackMultiplier;

	public Owner owner;

	public bool Owned
	{
		get
		{
			return owner != null;
		}
	}

	public bool OwnedByMe
	{
		get
		{
			return owner != null && owner.userId == UserStore.Instance.gameUser.userId;
		}
	}
}
