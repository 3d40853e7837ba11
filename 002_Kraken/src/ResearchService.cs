/*
 * Opens research screens and drives starting and speeding up research. The ResearchLink overloads
 * show the research menu only once the research unfolding step is reached, and an alert otherwise.
 * ResearchStart checks the requested requirement and level in the tech tree. It then either starts
 * research at once or, when a research is already running, offers to speed that one up first.
 * Speedups are paid with points through ResearchSpeedup or with items through
 * ResearchSpeedupToken, and both block research-complete toasts while the request is in flight.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ResearchService : AbstractPointsService {
    public static void ResearchLink() {
        if (ResearchUnfolded()) {
            KrakenScreenController.Instance.ShowDialog<ResearchMenuController>();
        }
        else {
            KrakenScreenController.Instance.ShowAlertModal(
                "Cannot Research!",
                "You'll need to rebuild the university to perform research"
            );
        }
    }

    public static void ResearchLink(Requirement target) {
        if (ResearchUnfolded()) {
            KrakenScreenController.Instance.ShowDialog<ResearchMenuController>();
            if (target != null) {
                // The tree dialog opens over the menu, on the target requirement's category, with
                // that requirement passed along.
                KrakenScreenController.Instance.ShowDialog<ResearchTreeDialogController>(target.Category, target);
            }
        }
        else {
            KrakenScreenController.Instance.ShowAlertModal(
                "Cannot Research!",
                "You'll need to rebuild the university to perform research"
            );
        }
    }
    
    public static void ResearchLink(bool openOngoingResearch) {
        bool ongoingResearchOpened = false;
        if (openOngoingResearch) {
            Research ongoingResearch = null;
            // Only the first entry the researches dictionary yields is used; the loop breaks at
            // once.
            foreach (var researchPair in Singleton<RequirementStore>.Instance.researches) {
                ongoingResearch = researchPair.Value;
                break;
            }
            if (ongoingResearch != null) {
                KrakenScreenController.Instance.ShowDialog<ResearchMenuController>();
                KrakenScreenController.Instance.ShowDialog<ResearchTreeDialogController>(
                    ongoingResearch.Requirement.Category, 
                    true,
                    false
                );
                
                ongoingResearchOpened = true;
            }
        }
        // Falls back to the plain menu when the flag is false or no research is under way.
        if (!ongoingResearchOpened) {
            ResearchLink();
        }
    }

    public static bool ResearchUnfolded() {
        return UnfoldingService.IsUnfolded(UnfoldingStep.RESEARCH, 1);
    }

    public static bool ResearchAvailable() {
        return Singleton<RequirementStore>.Instance.ResearchAvailable();
    }

    public static void ResearchStart(GameObject requestingController, int requirementId, int level) {
        RequirementLevel reqLevel;

        Requirement req;
        if (
            !Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(requirementId, out req)
        ) {
            // Missing tech-tree data ends the attempt with a restart prompt; the first argument is
            // a key built from the requirement id, or from the id and level.
            KrakenUtility.PromptToRestartGame(
                string.Format("requirement_missing_{0}", requirementId),
                string.Format("Could not find information about research {0}.  Please restart the game!", requirementId),
                "Cannot Research"
            );
            return;
        }
        if (!req.levels.TryGetValue(level, out reqLevel)) {
            KrakenUtility.PromptToRestartGame(
                string.Format("requirement_missing_{0}_{1}", requirementId, level),
                string.Format("Could not find information about research {0} level {1}.  Please restart the game!", requirementId, level),
                "Cannot Research"
            );
            return;
        }

        // Deferred so it can run either directly or after the running research is sped up. Each of
        // the four base costs goes through the RESEARCH_COST attribute query before
        // ConfirmResources. The server call is sent only from its confirm delegate.
        OperationContinueCallback startResearch = delegate () {
            AttributeStore attrStore = Singleton<AttributeStore>.Instance;
            float c1 = attrStore.Query(AttributeType.RESEARCH_COST, reqLevel.costRes1);
            float c2 = attrStore.Query(AttributeType.RESEARCH_COST, reqLevel.costRes2);
            float c3 = attrStore.Query(AttributeType.RESEARCH_COST, reqLevel.costRes3);
            float c4 = attrStore.Query(AttributeType.RESEARCH_COST, reqLevel.costRes4);
            ConfirmResources(
                requestingController,
                c1,
                c2,
                c3,
                c4,
                delegate () {
                    SendResearchCall(requestingController, requirementId, level, true);
                }
            );
        };

        // A running research blocks a new one, and the player is offered the speedup store for it
        // instead.
        if (Singleton<RequirementStore>.Instance.researches.Count > 0) {
            int ongoingId = Singleton<RequirementStore>.Instance.GetResearchRequirementId();
            if (ongoingId > 0) {
                ResearchTimerTracker tracker = (ResearchTimerTracker)SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.RESEARCH, ongoingId);
                StoreService.SpeedupStoreLink(
                    tracker,
                    true,
                    delegate () {
                        InventoryService.ResearchSpeedupLink(tracker);
                    },
                    delegate () {
                        // startResearch is handed to ResearchSpeedup as its continue callback for
                        // the points purchase.
                        ResearchSpeedup(requestingController, tracker, startResearch);
                    }
                );
            }
            else {
                // An entry in researches without a positive requirement id shows an alert instead.
                KrakenScreenController.Instance.ShowAlertModal(
                    "Cannot research",
                    "Another research is already in progress"
                );
            }
        }
        else {
            startResearch();
        }
    }

    private static void SendResearchCall(GameObject requestingController, int requirementId, int level, bool usePoints) {
        ActivityIndicatorController.StartActivityIndicator(requestingController);

        // The purchase is sent only after the created-resources sync succeeds; if the sync fails,
        // the default failure callback runs and nothing is bought.
        SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(delegate (JObject data) {
            PurchaseManager.BuyResearch(
                requirementId,
                level,
                usePoints,
                delegate (JObject purchaseData) {
                    // Only the indicator is stopped here; no other response handling happens in
                    // this method.
                    ActivityIndicatorController.StopActivityIndicator(requestingController);
                },
                KrakenUtility.GetDefaultFailureCallback(requestingController)
            );
        },
        KrakenUtility.GetDefaultFailureCallback(requestingController));
    }

    public static void ResearchSpeedup(GameObject requestingController, ResearchTimerTracker tracker, OperationContinueCallback continueCallback = null) {
        Research research = tracker.Model;
        if (research != null) {
            // The title reads, for example, "Finish researching Farming lv3" for level 3 of a
            // requirement named Farming.
            string name = Singleton<TechTreeStore>.Instance.techTree.requirements[research.researchId].name;
            string title = String.Format("Finish researching {0} lv{1}", name, research.level);
            OperationContinueCallback c = delegate () {
                // Research-complete toasts are blocked before the request, and the same blocker
                // array goes to both the success and failure callbacks.
                ToastType[] toastBlockers = new ToastType[]{ ToastType.ResearchComplete };
                BeginToastBlocks(toastBlockers);

                PointsManager.BuyResearchSpeedup(
                    research.researchId,
                    research.level,
                    PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "research", toastBlockers),
                    OperationFailureRemoteCallback(requestingController, null, toastBlockers)
                );
            };

            // The speedup request runs only through c, which ConfirmPoints receives along with the
            // tracker's speedup cost.
            ConfirmPoints(requestingController, tracker.GetSpeedupCost(), "Speed Up", title, c);
        }
        else {
            KrakenScreenController.Instance.ShowAlertModal(
                "Missing Research",
                "The research you are speeding up is missing!"
            );
        }
    }

    public static void ResearchSpeedupToken(GameObject requestingController, ResearchTimerTracker tracker, int itemId, int amount, OperationContinueCallback continueCallback = null) {
        // A cleaned tracker, or one whose ID has no entry in researches, returns without a request
        // or indicator.
        if (tracker.State != TimerState.STATE_CLEANED) {
            Research research;
            if (!Singleton<RequirementStore>.Instance.researches.TryGetValue(tracker.ID, out research)) {
                return;
            }

            ActivityIndicatorController.StartActivityIndicator(requestingController);

            ToastType[] toastBlockers = new ToastType[]{ ToastType.ResearchComplete };
            BeginToastBlocks(toastBlockers);

            // Spends amount of the item itemId on the speedup instead of points; the success and
            // failure callbacks are built as in ResearchSpeedup.
            ItemManager.SpeedupResearch(
                research.researchId,
                research.level,
                itemId,
                amount,
                PointsOperationSuccessRemoteCallback(requestingController, continueCallback, "research", toastBlockers),
                OperationFailureRemoteCallback(requestingController, null, toastBlockers)
            );
        }
    }
}
