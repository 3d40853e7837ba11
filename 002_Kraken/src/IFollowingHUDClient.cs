using UnityEngine;

/// <summary>
/// A HUD element kept over a world object by the following HUD.
/// </summary>
public interface IFollowingHUDClient
{
    /// <summary>
    /// The element moved over the target.
    /// </summary>
    RectTransform FollowTransform { get; }

    /// <summary>
    /// Whether the element shrinks with the target's distance.
    /// </summary>
    bool ScalesWithDepth { get; }

    /// <summary>
    /// The smallest size the element shrinks to.
    /// </summary>
    float MinimumScale { get; }

    /// <summary>
    /// Told when the HUD stops following for it (the target went away).
    /// </summary>
    void ForceStopFollowing();
}
