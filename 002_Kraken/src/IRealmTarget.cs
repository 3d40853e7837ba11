using UnityEngine;

/// <summary>
/// Something on the realm map that characters can target and attack (a wonder, a titan): where it
/// is, who targets it, and whether it has been killed and may be removed.
/// </summary>
public interface IRealmTarget
{
	GameObject GetTargetGameObject();

	Transform GetTargetTransform();

	void SetTargetedBy(IRealmTarget target);

	void SetUntargetedBy(IRealmTarget target);

	void SetAttackedBy(IRealmTarget attacker);

	void SetTargetKilled(IRealmTarget target);

	void Celebrate();

	void OnKilled();

	bool IsKilled { get; }

	bool ShouldBeRemoved { get; }

	/// <summary>
	/// What this one is targeting itself, if anything.
	/// </summary>
	IRealmTarget target { get; }

	int TargetedByCount { get; }

	int ModelId { get; }
}
