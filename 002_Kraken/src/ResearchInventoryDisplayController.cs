/*
 * Shows one research's icon widget for a research timer tracker, or keeps it hidden. Setup always
 * clears first, then looks up the research by the tracker's ID and reads its requirement. If
 * either is missing, the widget stays transparent and cannot be interacted with.
 */
using JALMELIO;
using JALMELIO.Utility;
using UnityEngine;

public class ResearchInventoryDisplayController : MonoBehaviour 
{
    public ResearchIconWidget widget;
    public CanvasGroup widgetGroup;

    public void Setup(ResearchTimerTracker researchTimerTracker)
    {
        Clean();
        
        Research research;
        if (!Singleton<RequirementStore>.Instance.researches.TryGetValue(researchTimerTracker.ID, out research))
        {
            return;
        }

        // A known research with no requirement is logged, while an unknown ID returns without
        // logging.
        Requirement requirement = research.Requirement;
        if (requirement == null)
        {
            Logging.LogError("{0}: Unknown requirement: ResearchId:{1}", this.GetLogPrefix(), research.researchId);
            return;        
        }
			
        UserRequirement userRequirement = research.UserRequirement;
        widget.Setup(requirement, userRequirement, researchTimerTracker, ResearchIconWidget.State.NORMAL);
        widgetGroup.alpha = 1;
        widgetGroup.interactable = true;
    }
	
    public void Clean()
    {
        // Hiding uses the canvas group's alpha and interactable flag instead of deactivating the
        // GameObject.
        widgetGroup.alpha = 0;
        widgetGroup.interactable = false;
        widget.Clean();
    }
}
