/*
 * Spreads a burst of particles over 30 frames, passes the same counts to an optional audio
 * emitter, then destroys its object after one particle lifetime.
 */
using UnityEngine;
using System.Collections;
using JALMELIO.Extension;

public class RewardAccumulationController : MonoBehaviour
{
	private const int FRAME_LENGTH = 30;
	public ParticleSystem particle;
	public AccumulationAudioEmitter audioEmitter;

	void Start()
	{
		if (SingletonBehaviour<NavigationController>.Instance.notInRealmView)
		{
			// Outside realm view the continuous emission rate is zero; explicit Emit calls below
			// still produce particles.
			ParticleSystem.EmissionModule emission = particle.emission;
			emission.rate = 0f;
				
		}

		foreach (var psr in GetComponentsInChildren<ParticleSystemRenderer>())
		{
			psr.material.RefreshShader();
		}
	}

	public void Accumulate(int count)
	{
		StartCoroutine(Emit(count));
	}

	private IEnumerator Emit(int count)
	{
		// Fractional counts carry over between frames, e.g. count 45 gives 1.5 per frame, emitting
		// 1, 2, 1, 2 and so on for 45 in total.
		float rate = count / (float)FRAME_LENGTH;
		float pendingAccumulation = 0;
		for (int frame = 0; frame < FRAME_LENGTH; frame++)
		{
			pendingAccumulation += rate;
			int toEmit = Mathf.FloorToInt(pendingAccumulation);
			if (toEmit > 0)
			{
				pendingAccumulation -= toEmit;
				particle.Emit(toEmit);
				if (audioEmitter != null)
				{
					audioEmitter.Accumulate(toEmit);
				}
			}
			yield return null;
		}

		// Waiting one particle lifetime lets the last emitted particles finish before the object
		// is destroyed.
		yield return new WaitForSeconds(particle.startLifetime);

		Destroy(gameObject);
	}
}
