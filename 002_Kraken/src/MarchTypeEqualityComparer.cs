using System.Collections.Generic;

/// <summary>
/// Compares MarchType by value and hashes by its integer, for use as a dictionary key comparer.
/// </summary>
public class MarchTypeEqualityComparer : IEqualityComparer<MarchType>
{
    bool IEqualityComparer<MarchType>.Equals(MarchType x, MarchType y)
    {
        return x == y;
    }

    int IEqualityComparer<MarchType>.GetHashCode(MarchType obj)
    {
        return (int)obj;
    }
}
