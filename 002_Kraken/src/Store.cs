/// <summary>
/// Short access to the store singletons, e.g. <c>Store.timeSyncStore.CurrentServerTime</c>.
/// </summary>
public static class Store
{
  public static TimeSyncStore timeSyncStore
  {
    get { return TimeSyncStore.Instance; }
  }

  public static TechTreeStore techTreeStore
  {
    get { return TechTreeStore.Instance; }
  }

  public static RealmStore realmStore
  {
    get { return RealmStore.Instance; }
  }
}
