/*
 * Shows the uncollected gold on the notice tab and collects it. Setup caches the amount and hides
 * the container when it is not positive. OnCollectClicked sends the collect request and plays the
 * reward animation with the amount cached at click time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using JALMELIO.Extension;
using Tacticsoft;
using Newtonsoft.Json.Linq;

public class AllyDialogProfitController : MonoBehaviour {

    public GameObject container;
    public TMP_Text profitText;
    public ButtonStyleController profitButton;
    public RewardBurstingCollectingAnimationControllerDriver profitButtonRewardAnimation;

    private GameObject parent;
    private long profit;

    public void Setup(GameObject parent) {
        this.parent = parent;
        profit = AllyStore.Instance.unlootableResources.GetValueOrDefault(ResourceType.GOLD);
        profitText.text = KrakenUtility.FormatDecimal(profit, false);
        container.SetActive(profit > 0);
    }

    public void OnCollectClicked() {
        // Copied before the request so the animation uses the amount shown when clicked, even if
        // Setup runs again before the callback.
        long cachedProfit = profit;
        ResourceManager.CollectUnlootableResources((JObject response) => {
            profitButtonRewardAnimation.PlayBurstingCollectingAnimation(new List<Reward>() {
                new Reward(Reward.Type.RESOURCE, 1, (int) cachedProfit)
            });
        }, KrakenUtility.GetDefaultFailureCallback(parent));
    }

}
