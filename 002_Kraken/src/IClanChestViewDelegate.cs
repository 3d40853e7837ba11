/// <summary>
/// Opens a clan chest shown in a chest view.
/// </summary>
public interface IClanChestViewDelegate
{
    void CollectChest(UserClanChest userClanChest);
}
