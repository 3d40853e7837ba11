/*
 * Serializable holder for a list of collected Reward values.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RewardCollectingPacket {
	public List<Reward> collectedRewards;
}
