/*
 * Keeps the player's requirement levels and their current research in observable dictionaries.
 * Both are fed by the "user_requirements" and "research" response hooks and by full game state
 * updates. Requirement updates are merged into the stored ones, and a null value removes its key.
 * A research update replaces the stored research, so at most one entry is kept. When research
 * becomes null after the game has loaded, a ResearchComplete toast is shown. ResearchAvailable
 * checks the tech tree for a research requirement whose next level exists and whose prerequisites
 * are met.
 */
using System.Collections.Generic;

using JALMELIO.Observation;

using Newtonsoft.Json;

/// <summary>
/// Requirement store
/// </summary>
public class RequirementStore : KrakenBaseStore<RequirementStore>
{
    #region API endpoints

    /// <summary>
    /// User requirements
    /// </summary>
    public readonly ObservableDictionary<int, UserRequirement> userRequirements;

    /// <summary>
    /// Research
    /// </summary>
    public readonly ObservableDictionary<int, Research> researches;

    /// <summary>
    /// Constructor
    /// </summary>
    public RequirementStore()
    {
        storeTrx.Add(userRequirements = new ObservableDictionary<int, UserRequirement>());
        storeTrx.Add(researches = new ObservableDictionary<int, Research>());

        // Add response hook user_requirements API updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<Dictionary<int, UserRequirement>>("user_requirements", this, OnUserRequirementsUpdate);

        // Add response hook research API updates
        KrakenApplication.Instance.remoteClient.AddResponseHook<Research>("research", this, OnResearchUpdate);
    }

    /// <summary>
    /// In app toast clicked
    /// </summary>
    /// <param name="toast">Toast.</param>
    public void OnToastClick(ToastOverlayController<ToastType>.ToastNotification toast)
    {
        ResearchService.ResearchLink();
    }

    /// <summary>
    /// Update user requirement data
    /// </summary>
    /// <param name="updatedUserRequirements">User requirement.</param>
    public void OnUserRequirementsUpdate(Dictionary<int, UserRequirement> updatedUserRequirements)
    {
        // A null payload is ignored, and the stored requirements stay as they were.
        if (updatedUserRequirements != null)
        {
            ProcessUserRequirements(updatedUserRequirements);
        }
    }

    private void ProcessUserRequirements(Dictionary<int, UserRequirement> updatedUserRequirements)
    {
        if (updatedUserRequirements != null)
        {
            // Edits are grouped between BeginTransaction and CommitTransaction, and the commit
            // runs only when BeginTransaction returned true.
            bool completeTransaction = userRequirements.BeginTransaction();

            foreach (int key in updatedUserRequirements.Keys)
            {
                // A null value in the update deletes that requirement, and any other value
                // overwrites it. Keys missing from the update are left untouched.
                if (updatedUserRequirements[key] == null)
                {
                    userRequirements.Remove(key);
                }
                else
                {
                    userRequirements[key] = updatedUserRequirements[key];
                }
            }

            if (completeTransaction)
            {
                userRequirements.CommitTransaction();
            }
            // UnfoldingStore is notified after the commit, and this happens even when the update
            // held no keys.
            Singleton<UnfoldingStore>.Instance.OnRequirementUpdate();
        } 
    }

    /// <summary>
    /// On research update
    /// </summary>
    /// <param name="research">Research.</param>
    public void OnResearchUpdate(Research research)
    {
        ProcessResearch(research);
    }
    
    private void ProcessResearch(Research research)
    {
        bool completeTransaction = researches.BeginTransaction();
        if (gameLoaded && research == null && researches.Count > 0)
        {
            Research existingToast = null;
            // Only the first value is read, which is enough because this method clears the
            // dictionary before adding at most one research.
            foreach (Research toast in researches.Values)
            {
                existingToast = toast;
                break;
            }
            ToastOverlayController<ToastType>.ToastNotification toastResearch = new ToastOverlayController<ToastType>.ToastNotification(ToastType.ResearchComplete, OnToastClick);
            toastResearch.arguments = new object[]{existingToast.level, existingToast.Requirement.name};
            KrakenScreenController.Instance.toastOverlay.EnqueueToast(toastResearch);
        }

        // Research is replaced, not merged, so a null update leaves the dictionary empty.
        researches.Clear();

        if (research != null)
        {
            researches[research.researchId] = research;
        }

        if (completeTransaction)
        {
            researches.CommitTransaction();
        }
    }

    /// <summary>
    /// Updates all data with game state
    /// </summary>
    /// <param name="gameState">Game state.</param>
    public void OnGameStateUpdate(GameState gameState)
    {
        // Research is processed before requirements.
        ProcessResearch(gameState.research);
        ProcessUserRequirements(gameState.userRequirements);
    }

    /// <summary>
    /// Check if the next level for any research still there
    /// </summary>
    /// <returns>true, if new research, false otherwise.</returns>
    public bool ResearchAvailable()
    {
        bool isNewResearch = false;

        foreach (Requirement requirement in Singleton<TechTreeStore>.Instance.techTree.requirements.Values)
        {
            UserRequirement userRequirement = null;

            // A research requirement qualifies when the user has no entry, which means the next
            // level is 1, or when the requirement defines the next level. For example, user level
            // 2 qualifies only if the levels contain key 3.
            if (requirement.type == RequirementType.RESEARCH && (!userRequirements.TryGetValue(requirement.id, out userRequirement) || requirement.levels.ContainsKey(userRequirement.level + 1)))
            {
                // A null category prerequisite set counts as met.
                if (requirement.Category.prerequisites == null || requirement.Category.prerequisites.AreMet(true))
                {
                    // The next level's own prerequisites must also be met; if they are not, the
                    // loop moves on to the next requirement.
                    if (requirement.levels[(userRequirement == null ? 1 : userRequirement.level + 1)].prerequisites != null)
                    {
                        if (!requirement.levels[(userRequirement == null ? 1 : userRequirement.level + 1)].prerequisites.AreMet(true))
                        {
                            continue;
                        }
                    }
                    isNewResearch = true;
                    break;
                }
            }
        }

        return isNewResearch;
    }

    /// <summary>
    /// Gets the research requirement id.
    /// </summary>
    /// <returns>The research requirement id.</returns>
    public int GetResearchRequirementId()
    {
        // Returns 0 when no research is stored.
        int researchRequirementId = 0;
        foreach (Research researchObj in researches.Values)
        {
            if (researchObj != null)
            {
                researchRequirementId = researchObj.researchId;
                break;
            }
        }
        return researchRequirementId;
    }

    #endregion
}
