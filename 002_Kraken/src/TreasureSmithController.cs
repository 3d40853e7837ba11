/*
 * Plays an unlocking particle effect and sets activityState while any chest unlock is in progress,
 * refreshing whenever the unlocking collection changes.
 */
using UnityEngine;
using JALMELIO;
using JALMELIO.Extension;

public class TreasureSmithController : BuildingController
{
	public const string ACTIVITY_STATE_CHEST_UNLOCKING = "chest_unlocking";

	ParticleSystem unlockingParticleSystem;

	void Start()
	{
		// Without a first particle system nothing is shown, and since every refresh returns early,
		// activityState stays at its default.
		if (ParticleSystems.Length == 0 || ParticleSystems[0] == null)
		{
			return;
		}

		unlockingParticleSystem = ParticleSystems[0];
		foreach (var psr in unlockingParticleSystem.GetComponentsInChildren<ParticleSystemRenderer>())
		{
			// Every particle renderer takes the building's sorting order.
			psr.sortingOrder = KrakenUtility.BuildingTransformToSortingOrder(gameObject.transform);
			psr.sharedMaterial.RefreshShader();
		}
		RefreshActiveEffect();
	}

	void OnEnable()
	{
		Singleton<ChestStore>.Instance.unlockings.Observe(RefreshActiveEffect);
	}

	void OnDisable()
	{
		Singleton<ChestStore>.Instance.unlockings.RemoveObservation(RefreshActiveEffect);
	}

	private void RefreshActiveEffect()
	{
		if (unlockingParticleSystem == null)
		{
			return;
		}

		if (Singleton<ChestStore>.Instance.unlockings.Count > 0)
		{
			unlockingParticleSystem.Play();
			activityState = ACTIVITY_STATE_CHEST_UNLOCKING;
		}
		else if (unlockingParticleSystem.isPlaying)
		{
			// Stopping and the state reset run only when the effect is playing, so idle
			// notifications raise no state event.
			unlockingParticleSystem.Stop();
			activityState = ACTIVITY_STATE_DEFAULT;
		}
	}
}
