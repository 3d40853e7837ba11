/*
 * Lists the dragon food items one hero can use in a table and feeds the chosen item to that hero.
 * Setup records the hero type from its single argument. OnShow subscribes to hero and item changes
 * and runs both handlers once, so the XP display and table are filled before any change arrives;
 * OnHide removes both subscriptions. Each item change rebuilds the food list from the store, keeps
 * only items valid for that hero and sorts it before reloading the table.
 */
using UnityEngine;
using System.Collections.Generic;
using JALMELIO.Observation;
using JALMELIO.Utility;
using Tacticsoft;

public class FeedDragonInventoryController : AbstractInventoryController
{
    #region Exposed to Inspector

    public DragonXpController dragonXpController;

    #endregion

    #region Fields

    /// <summary>
    /// Holds int.MinValue until Setup receives a UserHero; both the hero lookup and the food filter
    /// use it.
    /// </summary>
    private int heroType = int.MinValue;
    private List<InventoryCounterUnit> food = new List<InventoryCounterUnit>(16);

    public override bool PermitOveruse { get { return true; } }

    #endregion

    #region IInventoryItemActionDelegate

    public override void Use(InventoryCounterUnit inventoryCounterUnit, int amount)
    {
        // Sends the feed request for this hero with the item's id and the chosen amount.
        HeroService.FeedHero(gameObject, heroType, inventoryCounterUnit.id, amount);
    }

    #endregion

    #region BaseDialogController

    public override void Setup(params object[] args)
    {
        UserHero hero = null;

        // Any argument count other than one, or an argument that is not a UserHero, leaves
        // heroType unchanged and logs an error.
        if (args.Length == 1)
        {
            hero = args[0] as UserHero;
        }

        if (hero != null)
        {
            heroType = hero.heroType;
        }
        else
        {
            Logging.LogError("must pass in a UserHero");
        }
    }

    public override void OnShow()
    {
        Singleton<HeroStore>.Instance.userHeroes.Observe(OnUserHeroesUpdate);
        Singleton<ItemStore>.Instance.userItems.Observe(OnUserItemsUpdate);

        OnUserHeroesUpdate();
        OnUserItemsUpdate();
        StartCoroutine(DelayedTableRefresh());
    }

    public override void OnHide()
    {
        Singleton<ItemStore>.Instance.userItems.RemoveObservation(OnUserItemsUpdate);
        Singleton<HeroStore>.Instance.userHeroes.RemoveObservation(OnUserHeroesUpdate);
    }

    #endregion

    #region Observers

    void OnUserHeroesUpdate()
    {
        UserHero hero;

        // If the hero is gone, the XP display keeps its last setup and only an error is logged.
        if (Singleton<HeroStore>.Instance.userHeroes.TryGetValue(heroType, out hero))
        {
            dragonXpController.Setup(hero, "Feeding ");
        }
        else
        {
            Logging.LogError("userHero " + heroType + " no longer exists");
        }
    }

    void OnUserItemsUpdate()
    {
        // The list is rebuilt from scratch on every item change, so food that is used up or
        // removed drops out of the table.
        food.Clear();
        List<DragonFoodCounterUnit> foodUnits = Singleton<ItemStore>.Instance.GetItemsOfType<DragonFoodCounterUnit>(
            CounterUnitType.DragonFood,
            delegate (DragonFoodCounterUnit unit)
            {
                return unit.ValidForHero(heroType);
            });

        for (int i = 0; i < foodUnits.Count; i++)
        {
            food.Add(foodUnits[i]);
        }

        food.Sort(new InventoryCounterUnitComparer());
        tableView.ReloadData();
    }

    #endregion

    #region Tacticsoft.ITableViewDataSource

    public override int GetNumberOfRowsForTableView(Tacticsoft.TableView tableView)
    {
        return food.Count;
    }

    public override Tacticsoft.TableViewCell GetCellForRowInTableView(Tacticsoft.TableView tableView, int row)
    {
        InventoryItemController inventoryItem;
        TableViewCell cell = tableView.GetOrCreateCell(itemPrefab, itemParent, itemPrefab.reuseIdentifier, out inventoryItem);

        // Rows format their number with "{0:F0} XP", so 250 reads "250 XP".
        inventoryItem.Setup(this, food[row], "{0:F0} XP", true, true);

        return cell;
    }
    #endregion
}
