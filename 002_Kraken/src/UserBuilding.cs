/*
 * Links a player's building to its tech-tree entry and treats two records as equal when id and
 * level match.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Assertions;

[Serializable]
public class UserBuilding : IEquatable<UserBuilding>
{
    public int levelRegenUnitId;
    public int level;

    /// <summary>
    /// Kept out of JSON since the value is read from the tech tree on each access.
    /// </summary>
    [JsonIgnore]
    public Building Building { get { return Singleton<TechTreeStore>.Instance.techTree.buildings[levelRegenUnitId]; } private set { } }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        UserBuilding objAsUserBuilding = obj as UserBuilding;
        if (objAsUserBuilding == null) return false;
        return Equals(objAsUserBuilding);
    }

    public bool Equals(UserBuilding other)
    {
        if (other == null)
            return false;
        return (this.levelRegenUnitId == other.levelRegenUnitId) && (this.level == other.level);
    }
}
