/*
 * Keeps the latest ally stats from remote responses tagged ally_stats_info in an observable that
 * is added to the store's storeTrx list.
 */
using JALMELIO;
using JALMELIO.Observation;

public class BaseAllyStore : BaseStore<BaseAllyStore>
{
    public ObservableObject<BaseAllyStatsInfo> allyStatsInfo;

    public BaseAllyStore() : base() {
        this.storeTrx.Add(this.allyStatsInfo = new ObservableObject<BaseAllyStatsInfo>());
        BaseApplication.Instance.remoteClient.AddResponseHook<BaseAllyStatsInfo>("ally_stats_info", this, info => {
            this.allyStatsInfo.val = info;
        });
    }
}
