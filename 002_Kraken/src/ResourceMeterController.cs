/*
 * Keeps one HUD meter in step with a single resource entry. Start subscribes to that resource's
 * key in the store's observable dictionary and to its creation events, then draws the current
 * value once. Every change runs ResourceUpdate, which rewrites the amount, cap, fill and rate
 * widgets, skipping any that are unassigned. Creation events only pulse the amount text. OnDestroy
 * drops the dictionary observation.
 */
using JALMELIO.Observation;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0649

public class ResourceMeterController : MonoBehaviour
{
    public Image icon;

    public ResourceType resourceType;

    //Either Text or TextMeshProUGUI
    public Text amountText;
    public TMPro.TextMeshProUGUI amountTextTMP;

    public Text capText;
    public Image amountFill;

    public GameObject rateContainer;
    public Text rateText;

    public string DISPLAY_FORMAT;

    private PulseController ratePulseController;
    private PulseController amountPulseController;

    private ObservableDictionary<int, Resource> displayedResources;
    
    private void Start()
    {
        displayedResources = Singleton<ResourceStore>.Instance.displayedResources;
        displayedResources.ObserveKey((int)resourceType, OnUpdate);
        SingletonBehaviour<ResourceUpdateController>.Instance.ObserveResourceCreations(resourceType, OnActiveGeneration);

        if (rateText != null)
        {
            ratePulseController = rateText.GetComponent<PulseController>();
        }

        if (amountText != null)
        {
            amountPulseController = amountText.GetComponent<PulseController>();
        }

        // When both text components are assigned, the TextMeshPro one's PulseController wins
        // because it is read last.
        if (amountTextTMP != null)
        {
            amountPulseController = amountTextTMP.GetComponent<PulseController>();
        }

        // Draws the current value right away, since the observer only fires on later changes.
        ResourceUpdate(displayedResources[(int)resourceType]);
    }

    private void OnDestroy()
    {
        Singleton<ResourceStore>.Instance.displayedResources.RemoveObservationOnKey((int)resourceType, OnUpdate);
    }

    public void OnUpdate(Resource oldValue, Resource newValue)
    {
        ResourceUpdate(newValue);
    }

    public void OnActiveGeneration(ResourceType resourceType)
    {
        if (amountPulseController != null)
        {
            amountPulseController.Pulse();
        }
    }

    private void ResourceUpdate(Resource resource)
    {
        // Villagers keep two decimals by truncation, e.g. 3.456 → 345 → 3.45; every other type is
        // floored, e.g. 12.9 → 12.
        float displayAmount = resourceType == ResourceType.VILLAGER ? ((int)(resource.amount * 100f)) / 100f : Mathf.Floor(resource.amount);

        if (amountText != null)
        {
            amountText.text = ApplyDisplayFormat(displayAmount);
        }

        if (amountTextTMP != null)
        {
            amountTextTMP.text = ApplyDisplayFormat(displayAmount);
        }

        if (capText != null && resource.cap != null)
        {
            capText.text = "/" + ApplyDisplayFormat((float)resource.cap);
        }

        if (amountFill != null && resource.cap != null)
        {
            // Uses the rounded-down display amount. A cap of 0 gives 0 instead of dividing, and
            // 150 of cap 100 gives 1.5, which is clamped to 1 below.
            float amountFillRatio = (float)resource.cap > 0 ? displayAmount/(float)resource.cap : 0;
            amountFill.fillAmount = amountFillRatio <= 1? amountFillRatio: 1;
        }

        string newRateText = resource.rate + "/sec";
        // Comparing against the current text means the pulse plays only when the rate changes, not
        // on every amount update.
        if (rateText != null && newRateText != rateText.text) {
            rateText.text = newRateText;
            ratePulseController.Pulse();
        }

        if (rateContainer != null)
        {
            rateContainer.SetActive(resource.rate != 0);
        }
    }

    private string ApplyDisplayFormat(float value)
    {
        if(DISPLAY_FORMAT == string.Empty)
        {
            // The cast to long drops any fraction, so on this path a villager amount of 3.45 is
            // shown as 3.
            return KrakenUtility.FormatTruncatedDecimal((long)value, true, true);
        }

        return string.Format(DISPLAY_FORMAT, value);
    }
}
