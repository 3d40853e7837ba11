/*
 * Holds a player's level in one requirement. The definition is looked up from the tech tree on
 * each access and kept out of JSON, and Equals ignores lastUpdated.
 */
using System;
using Newtonsoft.Json;

public class UserRequirement : IEquatable<UserRequirement> {
	public int requirementId;
	public int level;
	public int lastUpdated;

	[JsonIgnore]
	public Requirement Requirement {
		get {
			return Singleton<TechTreeStore>.Instance.techTree.requirements.GetValueOrDefault(this.requirementId);
		}
		private set {
		}
	}

	public bool Equals(UserRequirement other) {
		if (other == null) {
			return false;
		}
		return this.requirementId == other.requirementId &&
			   this.level == other.level;
	}
}
