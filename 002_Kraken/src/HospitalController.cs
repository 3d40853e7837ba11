/*
 * Switches the hospital between two sprites and drives a healing particle effect from troop store
 * data. Changes to injured troops or healings re-run RefreshActiveEffect: sprite 0 shows when
 * there are no injured troops and no healings, sprite 1 otherwise, while particles and
 * activityState follow healings only.
 */
using UnityEngine;
using JALMELIO;
using JALMELIO.Extension;

public class HospitalController : BuildingController
{
	public const string ACTIVITY_STATE_TROOP_HEALING = "troop_healing";

	ParticleSystem healingParticleSystem;

	void Start()
	{
		// Without a first particle system Start returns before the initial refresh, so sprites are
		// set only once a store change arrives.
		if (ParticleSystems.Length == 0 || ParticleSystems[0] == null)
		{
			return;
		}

		healingParticleSystem = ParticleSystems[0];
		foreach (var psr in healingParticleSystem.GetComponentsInChildren<ParticleSystemRenderer>())
		{
			// Every particle renderer takes the building's sorting order.
			psr.sortingOrder = KrakenUtility.BuildingTransformToSortingOrder(gameObject.transform);
			psr.sharedMaterial.RefreshShader();
		}

		RefreshActiveEffect();
	}

	void OnEnable()
	{
		Singleton<TroopStore>.Instance.cityInjuredTroops.Observe(RefreshActiveEffect);
		Singleton<TroopStore>.Instance.troopHealings.Observe(RefreshActiveEffect);
	}

	void OnDisable()
	{
		Singleton<TroopStore>.Instance.cityInjuredTroops.RemoveObservation(RefreshActiveEffect);
		Singleton<TroopStore>.Instance.troopHealings.RemoveObservation(RefreshActiveEffect);
	}

	private void RefreshActiveEffect()
	{
		if (SpriteRenderers.Length >= 2)
		{
			ulong troopCount = Singleton<TroopStore>.Instance.GetCityInjuredTroopCount();
			if (troopCount == 0 && Singleton<TroopStore>.Instance.troopHealings.Count == 0)
			{
				SpriteRenderers[0].enabled = true;
				SpriteRenderers[1].enabled = false;
			}
			else
			{
				SpriteRenderers[0].enabled = false;
				SpriteRenderers[1].enabled = true;
			}
		}

		// Sprites are updated even when there is no particle system; only the effect and state
		// need it.
		if (healingParticleSystem == null)
		{
			return;
		}

		if (Singleton<TroopStore>.Instance.troopHealings.Count > 0)
		{
			healingParticleSystem.Play();
			activityState = ACTIVITY_STATE_TROOP_HEALING;
		}
		else if (healingParticleSystem.isPlaying)
		{
			// Stopping and the state reset happen only if the effect was playing, so an idle
			// hospital doesn't raise ActivityStateUpdated on each notification.
			healingParticleSystem.Stop();
			activityState = ACTIVITY_STATE_DEFAULT;
		}
	}
}
