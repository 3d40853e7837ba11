using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ticks while rewards pour into a counter: each accumulation plays the tick event with the
/// number of items added this frame.
/// </summary>
public class AccumulationAudioEmitter : AudioEmitter
{
    public string accumulateEventName = "animation.reward.accumulate";

    public void Accumulate(int count)
    {
        if (count <= 0 || AudioController.Instance == null)
        {
            return;
        }
        AudioController.Instance.PlayOneshot(accumulateEventName, new Dictionary<string, float> { { "count", count } });
    }
}
