/*
 * Gives each reward type a sort position taken from an editable priority list on a singleton
 * asset.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardDisplayOrder : SingletonScriptableObject<RewardDisplayOrder>
{
    /// <summary>
    /// Defaults to every Reward.Type value in declaration order.
    /// </summary>
    public List<Reward.Type> rewardDisplayPriority = new List<Reward.Type>(System.Enum.GetValues(typeof(Reward.Type)) as Reward.Type[]);

    private Dictionary<Reward.Type, int> _sortOrderByType;
    public Dictionary<Reward.Type, int> sortOrderByType
    {
        get
        {
            if (_sortOrderByType == null)
            {
                _sortOrderByType = new Dictionary<Reward.Type, int>();

                // Built once from Instance rather than this. A type's position is its list index;
                // a type listed twice keeps the later index, and types absent from the list get no
                // entry.
                for (int index = 0; index < Instance.rewardDisplayPriority.Count; ++index)
                {
                    _sortOrderByType[Instance.rewardDisplayPriority[index]] = index;
                }
            }

            return _sortOrderByType;
        }
    }
}
