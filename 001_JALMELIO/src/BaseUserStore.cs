/*
 * Keeps the current GameUser in an observable that joins the store transaction, so each "user"
 * response replaces its value and observers get the change when the store commits.
 */
using JALMELIO.Observation;

public class BaseUserStore : BaseStore<BaseUserStore> {
    public ObservableObject<GameUser> observableGameUser;

    public BaseUserStore(){
        storeTrx.Add(observableGameUser = new ObservableObject<GameUser>());

        BaseApplication.Instance.remoteClient.AddResponseHook<GameUser>("user", this, OnUserUpdate);
    }
    
    public GameUser gameUser { get { return observableGameUser.val; } }

    // ------------ Packet Callbacks ------------
    public virtual void OnUserUpdate(GameUser user) {
        observableGameUser.val = user;
    }
}
