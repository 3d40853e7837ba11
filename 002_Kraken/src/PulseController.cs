/*
 * Plays a short scale pulse: Pulse jumps the object to a uniform scale of 1 + scaleIncrease, and
 * Update shrinks it linearly back to 1 over 200 ms. Timing reads the real clock, so Unity's time
 * scale does not affect it; calling Pulse again restarts the pulse.
 */
using System;
using UnityEngine;

public class PulseController : MonoBehaviour
{
  private const float pulseMilliseconds = 200f;
  public float scaleIncrease;
  private DateTime startTime;
  private bool pulse;

  public void Pulse()
  {
    pulse = true;
    startTime = DateTime.UtcNow;
  }

  void Update()
  {
    if (pulse)
    {
      float deltaMilliseconds = (float)(DateTime.UtcNow - startTime).TotalMilliseconds;
      float timeProgress = (float)Mathf.Min((deltaMilliseconds / pulseMilliseconds), 1.0f);
      float scale = 1.0f + scaleIncrease * (1.0f - timeProgress);
      transform.localScale = new Vector3(scale, scale, scale);
      // Min caps progress at exactly 1, so this test ends the pulse on a scale of 1.
      if (timeProgress == 1.0f)
      {
        pulse = false;
      }
    }
  }
}
