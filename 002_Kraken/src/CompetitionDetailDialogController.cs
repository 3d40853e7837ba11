/*
 * Shows one competition's details in a table view, looked up by the instance id that Setup reads
 * from its arguments. OnShow subscribes to the store's competition instances and progresses, makes
 * this dialog the table's data source and refreshes. OnHide removes both subscriptions. Each
 * refresh runs LoadCompetition, which looks up the instance and the player's progress and splits
 * the reward tiers into a fixed list and a leaderboard list. The table then builds an overview row
 * followed by up to two tier rows.
 */
using System.Collections.Generic;
using Tacticsoft;
using UnityEngine;

/// <summary>
/// Details of one competition: its overview (theme, timer, how to score, progress) and its reward
/// tiers, the fixed ones and the leaderboard ones, kept current from the competition store.
/// Args: the competition instance id.
/// </summary>
public class CompetitionDetailDialogController : KrakenDialogController, ITableViewDataSource
{
    public TableView tableView;
    public CompetitionDetailOverviewController overviewPrefab;
    public CompetitionDetailTierRewardsRowController tierRewardsPrefab;
    public ObjectPool rewardObjectPool;

    private int instanceId;
    private CompetitionInstance instance;
    private UserCompetition progress;
    private readonly List<CompetitionReward> fixedTiers = new List<CompetitionReward>();
    private readonly List<CompetitionReward> leaderboardTiers = new List<CompetitionReward>();

    public override void Setup(params object[] args)
    {
        // Empty args or a non-int first argument give id 0. The lookups then usually find nothing,
        // and the table has no rows.
        instanceId = args.Length > 0 && args[0] is int ? (int)args[0] : 0;
        LoadCompetition();
    }

    public override void OnShow()
    {
        base.OnShow();
        CompetitionStore store = Singleton<CompetitionStore>.Instance;
        // The same callback is registered on both collections, so OnHide must remove both
        // registrations.
        store.competitionInstances.Observe(OnCompetitionUpdate);
        store.competitionProgresses.Observe(OnCompetitionUpdate);
        if (tableView != null)
        {
            tableView.dataSource = this;
        }
        // Loads and reloads right away with what the store already holds.
        OnCompetitionUpdate();
    }

    public override void OnHide()
    {
        CompetitionStore store = Singleton<CompetitionStore>.Instance;
        if (store != null)
        {
            store.competitionInstances.RemoveObservation(OnCompetitionUpdate);
            store.competitionProgresses.RemoveObservation(OnCompetitionUpdate);
        }
        base.OnHide();
    }

    private void OnCompetitionUpdate()
    {
        LoadCompetition();
        if (tableView != null)
        {
            tableView.ReloadData();
        }
    }

    private void LoadCompetition()
    {
        CompetitionStore store = Singleton<CompetitionStore>.Instance;
        // TryGetValue sets a missing entry to null, which clears a competition left over from an
        // earlier load.
        store.competitionInstances.TryGetValue(instanceId, out instance);
        store.competitionProgresses.TryGetValue(instanceId, out progress);
        fixedTiers.Clear();
        leaderboardTiers.Clear();
        // Without progress the tier lists stay empty, so only the overview row appears.
        if (instance != null && progress != null)
        {
            int maxFixedTierScore;
            instance.GetCompetitionRewardTiers(progress, out maxFixedTierScore, fixedTiers, leaderboardTiers);
        }
    }

    #region ITableViewDataSource

    /// <summary>
    /// The overview, then a row of fixed tiers and a row of leaderboard tiers when there are any.
    /// </summary>
    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        if (instance == null)
        {
            return 0;
        }
        // For example, 2 fixed tiers and no leaderboard tiers give 2 rows: the overview and the
        // fixed row.
        return 1 + (fixedTiers.Count > 0 ? 1 : 0) + (leaderboardTiers.Count > 0 ? 1 : 0);
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        if (row == 0)
        {
            return CompetitionDetailOverviewController.GetHeight(instance);
        }
        return CompetitionDetailTierRewardsRowController.GetHeight(TiersForRow(row));
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        if (row == 0)
        {
            CompetitionDetailOverviewController overview = tableView.GetReusableCell(overviewPrefab.reuseIdentifier) as CompetitionDetailOverviewController;
            if (overview == null)
            {
                overview = Instantiate(overviewPrefab);
                overview.name = overviewPrefab.name;
            }
            overview.UpdateWithInfo(instance, progress, fixedTiers);
            return overview;
        }

        CompetitionDetailTierRewardsRowController tiers = tableView.GetReusableCell(tierRewardsPrefab.reuseIdentifier) as CompetitionDetailTierRewardsRowController;
        if (tiers == null)
        {
            tiers = Instantiate(tierRewardsPrefab);
            tiers.name = tierRewardsPrefab.name;
        }
        // Setup runs on every use, so reused cells also get the pool.
        tiers.Setup(rewardObjectPool);
        tiers.UpdateWithRewards(TiersForRow(row), progress);
        return tiers;
    }

    private List<CompetitionReward> TiersForRow(int row)
    {
        // Row 1 holds the fixed tiers when there are any; otherwise row 1, and always row 2, hold
        // the leaderboard tiers.
        return row == 1 && fixedTiers.Count > 0 ? fixedTiers : leaderboardTiers;
    }

    #endregion
}
