/*
 * Lets a scene object start the shared reward-collect animation at its own position. Start fetches
 * the controller from the screen controller, and both overloads pass this transform's position.
 * isWorldObject picks between a world-to-canvas conversion and using the position directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0649

public class RewardBurstingCollectingAnimationControllerDriver : MonoBehaviour
{
    public bool isWorldObject;

    private RewardBurstingCollectingAnimationController rewardBurstingController;

    private void Start()
    {
        rewardBurstingController = KrakenScreenController.Instance.rewardBurstingController;
    }

    public void PlayBurstingCollectingAnimation(IList<Reward> rewards)
    {
        PlayBurstingCollectingAnimation(rewards, false, null);
    }

    public void PlayBurstingCollectingAnimation(IList<Reward> rewards, bool blocking, RewardBurstingCollectingAnimationController.AnimationFinishedCallback animationFinishedCallback)
    {
        rewardBurstingController.PlayAnimation(rewards, transform.position, isWorldObject, blocking, animationFinishedCallback);
    }
}
