/*
 * Static entry points for ally features: opening the ally dialog, and server calls that fetch
 * status, buy allies and drop allies. Each server call shows an activity indicator on the
 * requesting object and stops it in the success handler. The handler then writes the returned data
 * into AllyStore, and only after that runs the caller's optional callback, so the callback sees
 * the updated store. Failures go to the shared default failure callback built for the same object.
 * GetOrderedMultipliers is a pure helper that ranks eight biome attack multipliers.
 */
using System.Collections.Generic;
using System;
using JALMELIO;
using JALMELIO.Utility;
using UnityEngine;

public class AllyService : AbstractPointsService
{
  public static void AllyLink()
  {
    KrakenScreenController.Instance.ShowDialog<AllyDialogController>();
  }

  /// <summary>
  /// Same as the parameterless overload, but passes the tab the dialog should open on.
  /// </summary>
  public static void AllyLink(AllyDialogController.TabIndex tabIndex)
  {
    KrakenScreenController.Instance.ShowDialog<AllyDialogController>(tabIndex);
  }

  public static void GetStatus(GameObject requestingController, Action callback)
  {
    ActivityIndicatorController.StartActivityIndicator(requestingController);
    AllyManager.GetStatus(
      delegate(AllyStatusPacket response)
      {
          ActivityIndicatorController.StopActivityIndicator(requestingController);

          AllyStore.Instance.OnAllyStatusPacketUpdate(response);

          if (callback != null) callback();
      },
      KrakenUtility.GetDefaultFailureCallback(requestingController)
    );
  }

  public static void BuyAlly(GameObject requestingController, Ally ally, Action<Ally> callback)
  {
    ActivityIndicatorController.StartActivityIndicator(requestingController, true);
    // Sends the ally's cost along with the user id. The callback receives the updated ally from
    // the server reply, not the ally object passed in.
    AllyManager.BuyAlly(ally.userId, ally.cost,
      delegate(AllyUpdate response)
      {
        ActivityIndicatorController.StopActivityIndicator(requestingController);

        AllyStore.Instance.UpdateAlly(response.updatedAlly);
        if (callback != null)
        {
          callback(response.updatedAlly);
        }
      },
      KrakenUtility.GetDefaultFailureCallback(requestingController)
    );
  }

  public static void DropAlly(GameObject requestingController, Ally ally, Action<Ally> callback)
  {
    ActivityIndicatorController.StartActivityIndicator(requestingController, true);
    // Dropping takes two round trips. The first asks for the refund amount and shows it in a
    // confirmation. The drop request is sent only if the user confirms, and cancelling ends the
    // flow with no further request.
    AllyManager.GetDropAllyRefund(ally.userId,
      delegate(AllyDropRefundPacket refundPacket)
      {
        // The indicator is stopped before the modal appears and started again inside the confirm
        // handler for the second request.
        ActivityIndicatorController.StopActivityIndicator(requestingController);

        KrakenScreenController.Instance.ShowConfirmationModal(
          "Drop Ally?",
          string.Format(
            "Are you sure you want to drop {0} for {1}?",
            ally.username,
            KrakenUtility.FormatDecimal(refundPacket.amount)
          ),
          null,
          delegate()
          {
            ActivityIndicatorController.StartActivityIndicator(requestingController, true);
            AllyManager.DropAlly(ally.userId,
              delegate(AllyUpdate allyUpdate)
              {
                ActivityIndicatorController.StopActivityIndicator(requestingController);

                AllyStore.Instance.UpdateAlly(allyUpdate.updatedAlly);
                if (callback != null)
                {
                  callback(allyUpdate.updatedAlly);
                }
              },
              KrakenUtility.GetDefaultFailureCallback(requestingController)
            );
          }
        );
      },
      KrakenUtility.GetDefaultFailureCallback(requestingController)
    );
  }

  public static List<JALMELIO.Tuple<int, int>> GetOrderedMultipliers(
    int biome1AttackMultiplier,
    int biome2AttackMultiplier,
    int biome3AttackMultiplier,
    int biome4AttackMultiplier,
    int biome5AttackMultiplier,
    int biome6AttackMultiplier,
    int biome7AttackMultiplier,
    int biome8AttackMultiplier
  )
  {
    // Pairs each multiplier with its biome number, 1 to 8, so the sorted list still shows which
    // biome each value came from.
    List<JALMELIO.Tuple<int, int>> multipliers = new List<JALMELIO.Tuple<int, int>>(8)
    {
      new JALMELIO.Tuple<int, int>(1, biome1AttackMultiplier),
      new JALMELIO.Tuple<int, int>(2, biome2AttackMultiplier),
      new JALMELIO.Tuple<int, int>(3, biome3AttackMultiplier),
      new JALMELIO.Tuple<int, int>(4, biome4AttackMultiplier),
      new JALMELIO.Tuple<int, int>(5, biome5AttackMultiplier),
      new JALMELIO.Tuple<int, int>(6, biome6AttackMultiplier),
      new JALMELIO.Tuple<int, int>(7, biome7AttackMultiplier),
      new JALMELIO.Tuple<int, int>(8, biome8AttackMultiplier),
    };

    // Negating CompareTo sorts by multiplier, largest first. For multipliers 2,1,5,1,1,1,1,1 the
    // first two entries are (3,5) and (1,2). List.Sort is not stable, so biomes with equal
    // multipliers can come out in any order.
    multipliers.Sort(
      (JALMELIO.Tuple<int, int> x, JALMELIO.Tuple<int, int> y) => -x.Second.CompareTo(y.Second)
    );

    return multipliers;
  }
}
