/*
 * Component wrapper that exposes a serialized ItemCount to the scene and forwards each setup and
 * cleanup call to it unchanged.
 */
using UnityEngine;

public class ItemCountController : MonoBehaviour
{
	public ItemCount itemCount;

	public void Setup(Sprite sprite, int count, bool positiveZero)
	{
		itemCount.Setup(sprite, count, positiveZero);
	}

	public void SetupForReward(Reward reward, bool positiveZero)
	{
		itemCount.SetupForReward(reward, positiveZero);
	}

	public void Clean()
	{
		itemCount.Clean();
	}
}
