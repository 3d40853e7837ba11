/*
 * Lets TimerType be a dictionary or set key, comparing values directly and hashing each by its
 * integer value.
 */
using System;
using System.Collections.Generic;

public class TimerTypeEqualityComparer : IEqualityComparer<TimerType>
{
    bool IEqualityComparer<TimerType>.Equals(TimerType x, TimerType y)
    {
        return x == y;
    }

    int IEqualityComparer<TimerType>.GetHashCode(TimerType obj)
    {
        return (int)obj;
    }
}
