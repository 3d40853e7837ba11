using JALMELIO.Observation;
using JALMELIO.UI;

/// <summary>
/// Each new store replaces any earlier singleton of its type and joins response hook transactions.
/// </summary>
public abstract class BaseStore<T> : Singleton<T>, IScreenObserver where T : BaseStore<T> {
    private bool inStoreTrx = false;
    protected readonly AggregatedTransactional storeTrx = new AggregatedTransactional(new ITransactional[]{});

    public BaseStore(){
        BaseScreenController.ObserveScreen(this as IScreenObserver);

        // Override the singleton instance with this one only
        if (_instance != null){
            // Unregistering first keeps only one registered instance per store type when a store
            // is built again.
            SingletonUtility.UnregisterSingleton<BaseStore<T>>(_instance);
        }

        _instance = this as T;
        SingletonUtility.RegisterSingleton(this); 

        // The hook fires with true when response processing begins and false when it ends.
        BaseApplication.Instance.remoteClient.AddResponseHookTransactionObserver(OnResponseHookTransactionChanged);
    }

    /** Store Transaction handling.
        Automatically observes for any changes during data processing and commits them
        when we stop processing data.
        The process is Processing Started -> [Changes to Observables] -> Processing End -> Commit/Rollback

        All ObservableObject changes will issue Changed/Committed/Rolledback events depending
        if the ObservableObject is in a transaction or not.
    */
    public void OnResponseHookTransactionChanged(bool inTransaction){
        if (inTransaction){
            OnResponseHookTransactionStarted();
        } else {
            OnResponseHookTransactionEnded();
        }
    }
    public virtual void OnResponseHookTransactionStarted(){
        // BeginTransaction is only attempted when no store transaction is open, so a repeated
        // start does not begin a nested one.
        inStoreTrx = inStoreTrx || storeTrx.BeginTransaction();
    }
    public virtual void OnResponseHookTransactionEnded(){
        // An end without a matching successful begin does nothing.
        if (inStoreTrx){
            // Changes made while processing responses are committed together here, so observers
            // see one commit instead of each change.
            storeTrx.CommitTransaction(false);
            inStoreTrx = false;
        }
    }

    public virtual void OnScreenStarted(BaseScreenController screen){

    }

    public void RegisterObservableForUpdate<T0>(string hook, T0 observable, ResponseHookCallback<T0> postCallback = null){
        // Responses for this hook are written into the given observable instead of a fresh object.
        InsertionConverter<T0> converter = new InsertionConverter<T0>(observable);
        BaseApplication.Instance.remoteClient.AddResponseHook<T0>(hook, this, null, converter, postCallback);
    }
}
