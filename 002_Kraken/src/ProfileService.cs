/*
 * Opens user profiles and totals the player's power. ProfileLink shows the profile dialog directly
 * for the signed-in user. For anyone else it first fetches that user's packet from the server
 * while an activity indicator covers the top HUD. GetPower adds troop strength from the tech tree
 * to the value queried for the POWER attribute.
 */
using UnityEngine;

public class ProfileService : AbstractPointsService{
    public static void ProfileLink(int userId)
    {
        if (userId == UserStore.Instance.gameUser.userId) // for current user
        {
            KrakenScreenController.Instance.ShowDialog<ProfileDialogController>();
        }
        else
        {
            // The same HUD object is used to start and stop the indicator and is handed to the
            // default failure callback.
            GameObject viewRegion = KrakenScreenController.Instance.topHud.gameObject;
            ActivityIndicatorController.StartActivityIndicator(viewRegion);
            UserManager.GetOtherUserPacket(
                userId,
                (userPacket) =>
                {
                    // Success Callback
                    ActivityIndicatorController.StopActivityIndicator(viewRegion);
                    KrakenScreenController.Instance.ShowDialog<ProfileDialogController>(userPacket);
                },
                KrakenUtility.GetDefaultFailureCallback(viewRegion)
            );
        }
    }

    public static ulong GetPower()
    {
        ulong towerPower = 0;
        towerPower = (ulong)Singleton<AttributeStore>.Instance.Query(AttributeType.POWER, 0);
        
        // Each troop count, in the city or on a march, is multiplied by that troop's tech-tree
        // power; for example 10 troops of power 3 add 30. Troop ids missing from the tech tree are
        // skipped.
        TechTreeDictionary<int, Troop> troops = Singleton<TechTreeStore>.Instance.techTree.troops;
        // calculate power of troop on city
        foreach (var city in Singleton<TroopStore>.Instance.cityTroops)
        {
            Troop troop = null;
            troops.TryGetValue(city.Key, out troop);
            if (troop != null)
            {
                towerPower += city.Value * (uint)troop.power;
            }
        }
        // calculate power of troop on march
        foreach (var march in Singleton<TroopStore>.Instance.marchTroops.Values)
        {
            foreach (var march_troop in march)
            {
                Troop troop = null;
                troops.TryGetValue(march_troop.Key, out troop);
                if (troop != null)
                {
                    towerPower += march_troop.Value * (uint)troop.power;
                }
            }
        }
        return towerPower;
    }

}
