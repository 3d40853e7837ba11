using System.Collections.Generic;

/// <summary>
/// Compares ActivityType by value and hashes by its integer, for use as a dictionary key comparer.
/// </summary>
public class ActivityTypeEqualityComparer : IEqualityComparer<ActivityType>
{
    bool IEqualityComparer<ActivityType>.Equals(ActivityType x, ActivityType y)
    {
        return x == y;
    }

    int IEqualityComparer<ActivityType>.GetHashCode(ActivityType obj)
    {
        return (int)obj;
    }
}
