/*
 * Identifies a land's PvE entry by land id and index, compares records by those two ids, and
 * caches the resolved LandPve from the tech-tree store.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Assertions;

[Serializable]
public class UserLandPve : IEquatable<UserLandPve>
{
    public int landId;
    public int landPveIndex;

    /// <summary>
    /// Excluded from serialization so only the ids are stored.
    /// </summary>
    [NonSerialized]
    private LandPve _landPve;

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        UserLandPve objAsUserLandPve = obj as UserLandPve;
        if (objAsUserLandPve == null) return false;
        return Equals(objAsUserLandPve);
    }

    public bool Equals(UserLandPve other)
    {
        if (other == null)
            return false;
        return (this.landId == other.landId) && (this.landPveIndex == other.landPveIndex);
    }

    public LandPve LandPve
    {
        get
        {
            // A null lookup result is not cached, so the store is asked again on the next read.
            if (_landPve == null)
            {
                _landPve = Singleton<TechTreeStore>.Instance.GetLandPveByLandId(landId, landPveIndex);
            }
            return _landPve;
        }
        private set
        {
            _landPve = value;
        }
    }
}
