using UnityEngine;
using System;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Extension;


[RequireComponent (typeof(AudioEmitter))]
public class GatheringActivityController : ActivityController
{
	/// <summary>
	/// The gathering instance identifier.
	/// </summary>
	private int gatheringInstanceId;
	
	/// <summary>
	/// Whether this activity is being deleted
	/// </summary>
	private bool deleting;
	
	/// <summary>
	/// The site owner indicators.
	/// </summary>
	public Sprite[] siteOwnerIndicators;
	
	/// <summary>
	/// Our site owner indicator
	/// </summary>
	public SpriteRenderer siteOwnerIndicator;
	
	/// <summary>
	/// The looting effect.
	/// </summary>
	private ParticleSystem lootingEffect;

	/// <summary>
	/// Have the characters have been spawned.
	/// </summary>
	private bool charactersSpawned;
	
	/// <summary>
	/// Have we scheduled the destory invoke
	/// </summary>
	private bool destroyInvokeScheduled;
	
	/// <summary>
	/// List of defensive dragons associated with this gathering.
	/// This list is populated with all dragons in the defensive march.
	/// </summary>
	public readonly List<RealmDragonController> defensiveDragons = new List<RealmDragonController>();

	/// <summary>
	/// List of defensive troops associated with this gathering.
	/// This list is populated with all troops in the defensive march.
	/// </summary>
	public readonly List<RealmTroopController> defensiveTroops = new List<RealmTroopController>();

	/// <summary>
	/// The angles used for spawning defensive characters.
	/// </summary>
	public readonly float[] SpawnAngles = RealmHelper.CalculateCharacterAngles(RealmHelper.CHARACTER_COUNT);

	/// <summary>
	/// The asset store.
	/// </summary>
	private AssetStore assetStore { get { return AssetStore.Instance; } }
	
	public override bool IsDestroying { get { return destroyInvokeScheduled; } }
	
	public override void UpdateModel(Activity activity)
	{
		// Keep the previous model so its gathering observation can be dropped if the gathering id
		// changes.
		Activity oldValue = this.activity;
		base.UpdateModel (activity);
		
		gatheringInstanceId = activity.objectId;

		// If the gathering id is different than the old gathering
		if (oldValue != null && oldValue.objectId != gatheringInstanceId)
		{
			// Stop observing the old gathering
			Singleton<CombatStore>.Instance.gatheringResults.RemoveObservationOnKey(oldValue.objectId, OnGatheringUpdate);
			oldValue = null;
			DisableLootingEffect();
		}
		
		DateTime serverTime = Singleton<TimeSyncStore>.Instance.CurrentServerTime;

		// If we have active start and end dates
		if (activity.StartDateTime.HasValue && activity.StartDateTime.Value <= serverTime && activity.EndDateTime.HasValue && activity.EndDateTime.Value >= serverTime)
		{
			RealmHelper.OwnerColorType ownerColorType = RealmHelper.GetOwnerColorType(activity.ownerUserId, activity.ownerGroupId, false);

			// The site owner indicator type...
			switch (ownerColorType)
			{
				case RealmHelper.OwnerColorType.CLAN:
					siteOwnerIndicator.sprite = siteOwnerIndicators[1];
					break;
					
				case RealmHelper.OwnerColorType.ENEMY:
					siteOwnerIndicator.sprite = siteOwnerIndicators[2];
					break;
					
				default:
					siteOwnerIndicator.sprite = siteOwnerIndicators[0];
					break;
			}

			// The site owner indicator sort order
			siteOwnerIndicator.sortingOrder = RealmHelper.GetObjectBaseSortingOrder();
			
			// Set up site's resource looting particle effect
			Site site = Singleton<RealmStore>.Instance.sites.GetValueOrDefault(activity.siteKey);
			// The lootingEffect null check keeps repeated updates from taking a second pooled
			// effect.
			if (site != null && site.level != null && lootingEffect == null)
			{
				ResourceNode resourceNode = Singleton<TechTreeStore>.Instance.techTree.resourceNodes.GetValueOrDefault(site.level.Value, false);
				if (resourceNode != null)
				{
					ObjectPool objectPool = SingletonBehaviour<RealmController>.Instance.GetObjectPoolForReward(resourceNode.RewardType, resourceNode.rewardId);
					if (objectPool != null)
					{
						lootingEffect = objectPool.GetObject<ParticleSystem>();
						lootingEffect.transform.SetParent(transform, false);
						lootingEffect.Clear();
						lootingEffect.Play();
					}
				}
			}
			
			// Create the characters in regular mode
			if (!charactersSpawned && InitializeCharacters())
			{
				charactersSpawned = true;
			}
		}
		else
		{
			DisableLootingEffect();
			siteOwnerIndicator.sprite = null;
		}
	}
	
	public override void OnActivityUpdate(Activity oldValue, Activity newValue)
	{
		// No changes are applied if the realm is paused and the store's paused animations flag is set. 
		// The latest changes will be applied in the buffer
		if (Singleton<RealmStore>.Instance.Paused)
		{
			return;
		}
		
		if (newValue == null)
		{
			// We are deleting, but we need to determine if it's instant or not. We can do this by checking the last activities
			RealmStore realms = Singleton<RealmStore>.Instance;
			RealmKey key = activity.key;
			realms.activities.RemoveObservationOnKey(key, OnActivityUpdate);

			// The last known activity, or else the current one, decides how the removal is played
			// out.
			Activity instantActivity = realms.lastActivities.GetValueOrDefault(key);
			if (instantActivity == null)
			{
				instantActivity = this.activity;
			}

			if (instantActivity != null)
			{
				OnActivityDeleted(instantActivity);
			}
			else
			{
				base.OnActivityUpdate(oldValue, newValue);
			}
			return;
		}
		base.OnActivityUpdate(oldValue, newValue);
	}

	private void OnActivityDeleted(Activity oldActivity)
	{
		deleting = true;

		// Check to see if we have already determined if we are instant or not
		ResourceGathering gatheringResult = Singleton<CombatStore>.Instance.gatheringResults.GetValueOrDefault(gatheringInstanceId);
		if (oldActivity.OwnedByMe)
		{
			if (gatheringResult != null && gatheringResult.completed)
			{
				// We are instant
				OnGatheringUpdate(gatheringResult, gatheringResult);
			}
			else if(oldActivity.IsInstant)
			{
				Destroy();
			}
			else
			{
				// It's up to the store observer
				Singleton<CombatStore>.Instance.gatheringResults.ObserveKey(gatheringInstanceId, OnGatheringUpdate);
			}
		}
		else
		{
			// Activities owned by others are removed once any returning defence march is done.
			DestroyWithDelay();
		}
	}

	/// <summary>
	/// Destroy the instance.
	/// </summary>
	public override bool Destroy()
	{
		// Cancel any sceduled invokes
		CancelInvoke("Destroy");
		destroyInvokeScheduled = false;
		charactersSpawned = false;
		DisableLootingEffect();
		siteOwnerIndicator.sprite = null;
		
		// Stop observing the gathering
		Singleton<CombatStore>.Instance.gatheringResults.RemoveObservationOnKey(gatheringInstanceId, OnGatheringUpdate);
		gatheringInstanceId = -1;

		foreach (RealmTroopController characterController in defensiveTroops)
		{
			characterController.Destroy();
		}
		defensiveTroops.Clear();

		foreach (RealmDragonController characterController in defensiveDragons)
		{
			characterController.Destroy();
		}
		defensiveDragons.Clear();

		deleting = false;
		return base.Destroy();
	}

	/// <summary>
	/// Schedules a delayed destroy for when the character disappears.
	/// </summary>
	public void DestroyWithDelay()
	{
		// The delay is the returning march's remaining seconds until it reaches its source; zero
		// or negative destroys at once.
		float delay = 0;
		// Ensure we don't destroy this before the defensive character's march
		March defenseMarch = Singleton<RealmStore>.Instance.marches.GetValueOrDefault(activity.initiatorMarchKey);
		if (defenseMarch != null && defenseMarch.returning)
		{
			delay = (float)(defenseMarch.sourceTime - Singleton<TimeSyncStore>.Instance.CurrentServerTimestamp);
		}

		if (delay > 0)
		{
			destroyInvokeScheduled = true;
			Invoke("Destroy", delay);
		}
		else
		{
			Destroy();
		}
	}

	/// <summary>
	/// Disables the looting effect.
	/// </summary>
	private void DisableLootingEffect()
	{
		if (lootingEffect != null)
		{
			lootingEffect.Clear();
			lootingEffect.GetComponent<PoolableObject>().Destroy();
			lootingEffect = null;
		}
	}

	/// <summary>
	/// Raises the gathering is complete event.
	/// </summary>
	/// <param name="oldValue">Old gathering.</param>
	/// <param name="newValue">New gathering.</param>
	private void OnGatheringUpdate(ResourceGathering oldValue, ResourceGathering newValue)
	{
		if (newValue == null || !newValue.completed)
		{
			return;
		}
			
		// Observation stops before destroying so a later completed update cannot schedule another
		// destroy.
		Singleton<CombatStore>.Instance.gatheringResults.RemoveObservationOnKey(gatheringInstanceId, OnGatheringUpdate);
		DestroyWithDelay();
	}

	/// <summary>
	/// Initializes the characters.
	/// </summary>
	private bool InitializeCharacters()
	{
		// If several marches match, the last one found is used.
		MarchController goingMarchController = null;
		IEnumerable<March> gatheringMarches = Singleton<RealmStore>.Instance.GetMarchesWithTargetActivity(activity.key);
		foreach (March march in gatheringMarches)
		{
			// Only user gathering marches that have already arrived at this exact gathering
			// instance count.
			if (march.marchType == MarchType.USER_GATHERING && march.ArrivalDateTime <= Singleton<TimeSyncStore>.Instance.CurrentClientTime && march.targetActivityId != null && march.targetActivityId == gatheringInstanceId)
			{
				goingMarchController = SingletonBehaviour<RealmController>.Instance.GetMarchController(march.key);
			}
		}

		// Returns false so UpdateModel tries again on a later update.
		if(goingMarchController == null)
		{
			return false;
		}

		// Loop through the march's characters to gather troops
		foreach (RealmCharacterController character in goingMarchController.characters)
		{
			// Troops and dragons are each capped at CHARACTER_COUNT, which also bounds SpawnAngles
			// indices below.
			if (defensiveTroops.Count >= RealmHelper.CHARACTER_COUNT)
			{
				break;
			}
			
			RealmTroopController troopController = character as RealmTroopController;
			
			if (troopController == null)
			{
				continue;
			}
			
			// Copies start at the march characters' positions, and the march's own characters are
			// hidden so only these show.
			RealmTroopController controller = RealmHelper.CreateCharacter(gameObject, characterContainer, troopController.troop, null, CombatSide.NONE, troopController.transform.localPosition) as RealmTroopController;
			controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
			defensiveTroops.Add(controller);
		}
		
		// Loop through the march's characters to gather dragons
		foreach (RealmDragonController character in goingMarchController.dragons)
		{
			if (defensiveDragons.Count >= RealmHelper.CHARACTER_COUNT)
			{
				break;
			}
			
			RealmDragonController controller = RealmHelper.CreateCharacter(gameObject, characterContainer, null, character.hero, CombatSide.NONE, character.transform.localPosition) as RealmDragonController;
			controller.animator.SetSortingOrder(false, RealmCharacterAnimator.ParentType.ACTIVITY);
			defensiveDragons.Add(controller);
		}
		
		// Hide the member and let the activity display it instead.
		goingMarchController.SetCharactersActive(false);
		
		for (int i = 0; i < defensiveTroops.Count; i++)
		{
			Vector2 relativePosition = GetTroopPosition(i);
			RealmTroopController character = defensiveTroops[i];
			character.Spawn(relativePosition);
		}
		
		for (int i = 0; i < defensiveDragons.Count; i++)
		{
			Vector2 relativePosition = GetDragonGatheringPosition(i);
			RealmDragonController character = defensiveDragons[i];
			character.Spawn(relativePosition);
		}

		return true;
	}

	/// <summary>
	/// Index must be below CHARACTER_COUNT, the length of SpawnAngles.
	/// </summary>
	public Vector2 GetTroopPosition(int index)
	{
		return RealmHelper.CalculateCharacterPosition(RealmLayoutTileController.TILE_UPPER_CENTER, RealmLayoutTileController.TILE_LOWER_CENTER, SpawnAngles[index], RealmHelper.GATHERING_TROOP_DISTANCE_MULTIPLIER, true);
	}

	public Vector2 GetDragonGatheringPosition(int index)
	{
		return RealmHelper.CalculateCharacterPosition(RealmLayoutTileController.TILE_UPPER_CENTER, RealmLayoutTileController.TILE_TOP, SpawnAngles[index], RealmHelper.GATHERING_DRAGON_DISTANCE_MULTIPLIER, true);
	}

	/// <summary>
	/// Ownership moves to the combat activity; the lists are cleared so Destroy here will not
	/// destroy the handed-off characters.
	/// </summary>
	public List<RealmCharacterController> HandoffCharacters(CombatActivityController combatActivity)
	{
		List<RealmCharacterController> result = new List<RealmCharacterController>();
		
		foreach (RealmTroopController troopController in defensiveTroops)
		{
			troopController.HandoffTo(combatActivity.gameObject);
			result.Add(troopController);
		}
		defensiveTroops.Clear();

		foreach (RealmDragonController characterController in defensiveDragons)
		{
			characterController.HandoffTo(combatActivity.gameObject);
			result.Add(characterController);
		}
		defensiveDragons.Clear();

		return result;
	}

	/// <summary>
	/// Returns false when the character is neither troop nor dragon, or its list is already full;
	/// the character is then left with its current parent.
	/// </summary>
	public bool TakeOverCharacter(RealmCharacterController character)
	{
		bool added = false;
		if (character as RealmTroopController != null)
		{
			RealmTroopController controller = character as RealmTroopController;
			if (defensiveTroops.Count < RealmHelper.CHARACTER_COUNT)
			{
				controller.HandoffTo(gameObject);
				defensiveTroops.Add(controller);
				added = true;
			}
		}
		else if (character as RealmDragonController != null)
		{
			RealmDragonController controller = character as RealmDragonController;
			if (defensiveDragons.Count < RealmHelper.CHARACTER_COUNT)
			{
				controller.HandoffTo(gameObject);
				defensiveDragons.Add(controller);
				added = true;
			}
		}
		return added;
	}

	public void OnGatheringMarchLeft(MarchController marchController)
	{
		//make sure it is my march
		if(marchController.march == null || marchController.march.ownerUserId == activity.ownerUserId)
		{
			CancelInvoke("Destroy");
			Destroy();
		}
	}
}
