/// <summary>
/// Registers a hook for "user" responses and exposes the shared instance and game user, cast to
/// this game's UserStore and User types.
/// </summary>
public sealed class UserStore : BaseUserStore {

  public UserStore() {
    SingletonBehaviour<BaseApplication>.Instance.remoteClient.AddResponseHook<User>("user", this, this.OnUserUpdate);
  }

  public static new UserStore Instance {
    get { return (UserStore)_instance; }
  }
  public new User gameUser {
    get { return (User)base.gameUser; }
  }
}
