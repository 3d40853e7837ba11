using UnityEngine;

/// <summary>
/// Sets a badge's count from code, for views whose badge follows no store.
/// </summary>
public class DummyBadgeDriver : MonoBehaviour
{
    public BasicBadgeController badge;

    public void SetCount(int count)
    {
        if (badge == null)
        {
            badge = GetComponent<BasicBadgeController>();
        }
        if (badge != null)
        {
            badge.BadgeCount = count;
        }
    }
}
