/*
 * Shows a troop model at the barracks while any troop training is running and removes it when none
 * is. Changes to the training collection or to the per-troop level-unlock attribute re-run
 * RefreshActiveEffect, which takes one training's troop, resolves its level and starts an
 * asynchronous model load only when troop or level changed. OnTroopLoaded then swaps the model in,
 * and a coroutine starts its fighting animation a frame later. activityState follows the same
 * training check.
 */
using JALMELIO.Extension;
using UnityEngine;

public class BarrackController : BuildingController
{
	public const string ACTIVITY_STATE_TRAINING = "barracks_training";
	public GameObject troopParent;

	DisplayedTroop currentDisplayedTroop;
	CityTroopController currentTroop;
	int baseSortingOrder;

	void Start()
	{
		baseSortingOrder = KrakenUtility.BuildingTransformToSortingOrder(gameObject.transform);
		RefreshActiveEffect();
		// A null troopParent falls back to this building's own object, so loaded troops are
		// parented to the building itself.
		if (troopParent == null)
		{
			troopParent = gameObject;
		}
	}

	void OnEnable()
	{
		Singleton<TroopStore>.Instance.troopTrainings.Observe(RefreshActiveEffect);
		Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.PER_TROOP_LEVEL_UNLOCK_ADDITION, RefreshActiveEffect);
	}

	void OnDisable()
	{
		Singleton<TroopStore>.Instance.troopTrainings.RemoveObservation(RefreshActiveEffect);
		Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.PER_TROOP_LEVEL_UNLOCK_ADDITION, RefreshActiveEffect);
	}

	private void RefreshActiveEffect()
	{
		if (Singleton<TroopStore>.Instance.troopTrainings.Count > 0)
		{
			int id = 0;
			// Only the first training the enumeration yields is used; with several trainings, the
			// troop shown depends on the collection's enumeration order.
			foreach (var training in Singleton<TroopStore>.Instance.troopTrainings)
			{
				id = training.Value.troopId;
				break;
			}

			int level = (int)Singleton<AttributeStore>.Instance.QuerySingleIndexed(AttributeType.LEVEL_UNLOCK,
																				   0, AttributeContext.NONE, AttributeTarget.TROOPS,
																				   AttributeModifier.ALL, AttributeTarget.PER_TROOP,
																				   id);
			// The queried value is truncated to int and clamped to at least 1, e.g. a result of 0
			// shows level 1; the level also indexes the stats table below.
			level = Mathf.Max(level, 1);

			DisplayedTroop newDisplayedTroop = new DisplayedTroop
			{
				troopId = id,
				level = level,
				stats = Singleton<TechTreeStore>.Instance.techTree.troops[id].stats[level],
				amount = 1
			};
			// A new load starts only when troop id or level differs, so repeated notifications for
			// the same training don't reload the model. currentDisplayedTroop is set before the
			// load finishes, so a further change during loading starts another load.
			if (currentDisplayedTroop == null || currentDisplayedTroop.troopId != newDisplayedTroop.troopId
				|| currentDisplayedTroop.level != newDisplayedTroop.level)
			{
				currentDisplayedTroop = newDisplayedTroop;
				Actor.ConstructFromBundleAsync<CityTroopController>(AssetChannel.Troop,
				                                                    newDisplayedTroop.stats.displayedAsset,
				                                                    OnTroopLoaded);
			}
			activityState = ACTIVITY_STATE_TRAINING;
		}
		else if (currentTroop != null)
		{
			// This branch runs only once a model has been loaded; before that,
			// currentDisplayedTroop and activityState are left as they were.
			Destroy(currentTroop.gameObject);
			currentDisplayedTroop = null;
			activityState = ACTIVITY_STATE_DEFAULT;
		}
	}

	private void OnTroopLoaded(CityTroopController character)
	{
		if (character != null)
		{
			// The previous model is destroyed only once its replacement has arrived, so the
			// barracks is not left empty while loading.
			if (currentTroop != null)
			{
				Destroy(currentTroop.gameObject);
			}

			character.transform.SetParent(troopParent.transform, false);
			character.transform.localPosition = new Vector3(0.014f, -0.437f, 0f);
			character.transform.localRotation = Quaternion.Euler(65.903f, 90f, -90f);
			character.gameObject.SetActive(true);
			currentTroop = character;

			StartCoroutine(AnimateMyTroop());
		}
		else
		{
			Debug.LogError("Failed to load troop!");
		}
	}

	private System.Collections.IEnumerator AnimateMyTroop()
	{
		// Waits one frame after activating the model before setting the animator flag; the null
		// check covers a model destroyed in that frame.
		yield return null;
		if (currentTroop != null)
		{
			currentTroop.animator.SetBool("fighting", true);
		}
	}

	/// <summary>
	/// Matches the attribute observer's old/new-value callback shape; both values are ignored.
	/// </summary>
	private void RefreshActiveEffect(object oldValue, object newValue)
	{
		RefreshActiveEffect();
	}
}
