/*
 * Handles taps on the top HUD's resource and gem meters. Gems open the store link unless a store
 * menu is already showing. Food, gold and stone each open that resource's token link, passing zero
 * for the three float arguments.
 */
using UnityEngine;

public class ResourceTopHudController : JALMELIO.UI.AbstractViewController
{
    private bool recording = false;

    [Header("Resource Top Hud")]
    public ResourceMeterController foodMeter;
    public ResourceMeterController goldMeter;
    public ResourceMeterController stoneMeter;

    public BankMeterController jewelMeter;

    protected override void Awake()
    {
        base.Awake();
    }

    public void OnGemsClicked(){
        if (!KrakenScreenController.Instance.HasMenu<StoreMenuController>()){
            StoreService.StoreLink();
        }
    }

    public void OnFoodClicked()
    {
        InventoryService.ResourceTokenLink(ResourceType.FOOD, 0f, 0f, 0f);
    }

    public void OnGoldClicked()
    {
        InventoryService.ResourceTokenLink(ResourceType.GOLD, 0f, 0f, 0f);
    }

    public void OnStoneClicked()
    {
        InventoryService.ResourceTokenLink(ResourceType.STONE, 0f, 0f, 0f);
    }
}
