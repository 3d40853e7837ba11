/*
 * Fills one pooled troop row of a scout report with a troop icon loaded asynchronously, the name
 * with the scouted amount, and formatted attack, defence and load stats. Asset queries made under
 * this component are cleared when it returns to the pool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScoutReportDialogTroopItemController : MonoBehaviour, IPoolableLifecycleListener
{
	public Image troopIcon;

	public TMP_Text nameCountText;

	public TMP_Text attackText;

	public TMP_Text defenceText;

	public TMP_Text loadText;

	private BasePoolableObject _poolableComponent;

	public BasePoolableObject poolableComponent
	{
		get
		{
			if (_poolableComponent == null)
			{
				_poolableComponent = base.gameObject.GetComponent<BasePoolableObject>();
			}
			return _poolableComponent;
		}
	}

	public void Setup(ScoutTroop scoutTroop, long amount)
	{
		Troop valueOrNull = Singleton<TechTreeStore>.Instance.techTree.troops.GetValueOrNull(scoutTroop.troopId, false);
		AssetStore.Instance.GetTroopIconAssetAsync(this, scoutTroop.troopId, scoutTroop.level, delegate(Sprite sprite)
		{
			troopIcon.sprite = sprite;
		}, true);
		// A troop id with no tech-tree entry still renders, with its name shown as "???".
		string arg = (valueOrNull == null) ? "???" : valueOrNull.name;
		nameCountText.text = string.Format("{0} ({1})", arg, KrakenUtility.FormatDecimal(amount, false, false));
		// The stats come from the ScoutTroop itself rather than from the tech-tree entry, so they
		// still show when the name falls back.
		attackText.text = KrakenUtility.FormatDouble(scoutTroop.AttackStats, true, true);
		defenceText.text = KrakenUtility.FormatDouble(scoutTroop.DefenceStats, true, true);
		loadText.text = KrakenUtility.FormatDouble(scoutTroop.LoadStats, true, true);
	}

	public void OnInitialized()
	{
	}

	public void OnGrantedFromPool()
	{
	}

	public void OnReturnToPool()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
	}
}
