/*
 * Holds one troop type's static data: tier, type, formation and flags, costs in four resources
 * with training and healing times, and TroopStats entries under int keys.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Troop
{
	public int id;
	public string name;
	public int sortRank;
	public int tier;
	public TroopType type;
	public TroopFormation formation;
	public bool allowInjury;
	public bool allowTraining;
	public string unlockHint;
	public int power;
	public int res1;
	public int res2;
	public int res3;
	public int res4;
	public float trainingTime;
	public int healingRes1;
	public int healingRes2;
	public int healingRes3;
	public int healingRes4;
	public float healingTime;

	public Dictionary<int, TroopStats> stats;
}
