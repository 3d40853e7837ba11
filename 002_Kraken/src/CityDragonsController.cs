using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts the player's dragons into the city: one CityDragonController per hatched dragon, loaded
/// from the dragon's tier asset, kept in step with its hero through HeroStore. Wandering dragons
/// share the city's waypoints and each gets its own flight layer, so they do not cross at one
/// height; dragons on standby are numbered for their places around a target.
/// </summary>
public class CityDragonsController : MonoBehaviour
{
	private const string CITY_STATE = "City";

	[Header("Flight")]
	public Transform dragonContainer;
	public Transform[] wanderWaypoints;

	private readonly Dictionary<int, CityDragonController> dragons = new Dictionary<int, CityDragonController>();
	private readonly HashSet<int> loading = new HashSet<int>();
	private readonly List<CityDragonController> wandering = new List<CityDragonController>();
	private readonly List<CityDragonController> standing = new List<CityDragonController>();

	private void OnEnable()
	{
		Singleton<HeroStore>.Instance.userHeroes.Observe(OnHeroesUpdate);
		OnHeroesUpdate();
	}

	private void OnDisable()
	{
		if (Singleton<HeroStore>.Instance != null)
		{
			Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(OnHeroesUpdate);
			foreach (var entry in dragons)
			{
				if (entry.Value != null)
				{
					Singleton<HeroStore>.Instance.userHeroes.RemoveObservationOnKey(entry.Key, entry.Value.OnUserHeroUpdate);
				}
			}
		}
	}

	private void OnDestroy()
	{
		if (AssetStore.Instance != null)
		{
			AssetStore.Instance.ClearQueriedAssets(this);
		}
	}

	/// <summary>
	/// Adds dragons for newly hatched heroes and removes those whose hero left.
	/// </summary>
	private void OnHeroesUpdate()
	{
		var heroes = Singleton<HeroStore>.Instance.userHeroes;
		foreach (var hero in heroes.Values)
		{
			if (hero != null && hero.active && !dragons.ContainsKey(hero.heroType) && !loading.Contains(hero.heroType))
			{
				SpawnDragon(hero);
			}
		}
		foreach (var heroType in new List<int>(dragons.Keys))
		{
			UserHero hero;
			if (!heroes.TryGetValue(heroType, out hero) || hero == null || !hero.active)
			{
				RemoveDragon(heroType);
			}
		}
	}

	private void SpawnDragon(UserHero hero)
	{
		HeroTier tier = hero.HeroTier;
		if (tier == null || string.IsNullOrEmpty(tier.displayedAsset))
		{
			return;
		}
		int heroType = hero.heroType;
		loading.Add(heroType);
		Actor.ConstructFromBundleAsync<CityDragonController>(this, AssetChannel.Dragon, tier.displayedAsset, CITY_STATE, dragon =>
		{
			loading.Remove(heroType);
			if (dragon == null)
			{
				return;
			}
			if (this == null || dragons.ContainsKey(heroType))
			{
				Destroy(dragon.gameObject);
				return;
			}
			dragon.transform.SetParent(dragonContainer != null ? dragonContainer : transform, false);
			dragon.manager = this;
			dragon.waypoints = new List<Vector3>();
			if (wanderWaypoints != null)
			{
				foreach (var waypoint in wanderWaypoints)
				{
					if (waypoint != null)
					{
						dragon.waypoints.Add(waypoint.localPosition);
					}
				}
			}
			dragons[heroType] = dragon;
			Singleton<HeroStore>.Instance.userHeroes.ObserveKey(heroType, dragon.OnUserHeroUpdate);
			UserHero current;
			Singleton<HeroStore>.Instance.userHeroes.TryGetValue(heroType, out current);
			dragon.OnUserHeroUpdate(null, current);
		});
	}

	private void RemoveDragon(int heroType)
	{
		CityDragonController dragon;
		if (!dragons.TryGetValue(heroType, out dragon))
		{
			return;
		}
		dragons.Remove(heroType);
		if (dragon != null)
		{
			Singleton<HeroStore>.Instance.userHeroes.RemoveObservationOnKey(heroType, dragon.OnUserHeroUpdate);
			wandering.Remove(dragon);
			standing.Remove(dragon);
			Destroy(dragon.gameObject);
		}
	}

	/// <summary>
	/// A wandering dragon takes the lowest flight layer no other wandering dragon holds.
	/// </summary>
	public void OnDragonWanderStart(CityDragonController dragon)
	{
		standing.Remove(dragon);
		if (!wandering.Contains(dragon))
		{
			wandering.Add(dragon);
		}
		var taken = new HashSet<int>();
		foreach (var other in wandering)
		{
			if (other != dragon && other != null)
			{
				taken.Add(other.flightLayer);
			}
		}
		int layer = 0;
		while (taken.Contains(layer))
		{
			layer++;
		}
		dragon.flightLayer = layer;
	}

	public void OnDragonWanderEnd(CityDragonController dragon)
	{
		wandering.Remove(dragon);
		dragon.flightLayer = -1;
	}

	/// <summary>
	/// Standby dragons are numbered in the order they arrive, which spreads them around the target.
	/// </summary>
	public void OnDragonStandby(CityDragonController dragon)
	{
		wandering.Remove(dragon);
		dragon.flightLayer = -1;
		if (!standing.Contains(dragon))
		{
			standing.Add(dragon);
		}
		standing.RemoveAll(other => other == null);
		for (int i = 0; i < standing.Count; i++)
		{
			standing[i].combatIndex = i;
		}
	}
}
