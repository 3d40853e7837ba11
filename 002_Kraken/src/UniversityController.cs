/*
 * Plays a research particle effect and sets activityState while any research is running,
 * refreshing whenever the research collection changes.
 */
using UnityEngine;
using JALMELIO;
using JALMELIO.Extension;

public class UniversityController : BuildingController
{
	public const string ACTIVITY_STATE_RESEARCHING = "researching";

	ParticleSystem researchingParticleSystem;

	void Start()
	{
		var baseSortingOrder = KrakenUtility.BuildingTransformToSortingOrder(gameObject.transform);
		// A missing or empty particle array leaves the effect null; the refresh still runs but
		// then changes neither effect nor state.
		researchingParticleSystem = ParticleSystems != null && ParticleSystems.Length > 0 ? ParticleSystems[0] : null;
		if (researchingParticleSystem != null)
		{
			foreach (var psr in researchingParticleSystem.GetComponentsInChildren<ParticleSystemRenderer>())
			{
				// Every particle renderer takes the building's sorting order.
				psr.sortingOrder = baseSortingOrder;
				psr.sharedMaterial.RefreshShader();
			}
		}
		RefreshActiveEffect();
	}

	void OnEnable()
	{
		Singleton<RequirementStore>.Instance.researches.Observe(RefreshActiveEffect);
	}

	void OnDisable()
	{
		Singleton<RequirementStore>.Instance.researches.RemoveObservation(RefreshActiveEffect);
	}

	private void RefreshActiveEffect()
	{
		if (Singleton<RequirementStore>.Instance.researches.Count > 0)
		{
			// With researches running but no particle system, activityState is left unchanged.
			if (researchingParticleSystem != null)
			{
				researchingParticleSystem.Play();
				activityState = ACTIVITY_STATE_RESEARCHING;
			}
		}
		else if (researchingParticleSystem != null && researchingParticleSystem.isPlaying)
		{
			researchingParticleSystem.Stop();
			activityState = ACTIVITY_STATE_DEFAULT;
		}
	}
}
