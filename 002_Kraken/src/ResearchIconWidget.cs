/*
 * Draws a research icon for a requirement: ring, icon, optional add-on, name plaque, level text,
 * timer mask and progress bar, in one of three states. Setup resets the widget with Clean and
 * fills in timer or level data. It then loads a research item asset, either the default one or a
 * named one requested along with the default, and hands it to OnResearchAssetLoaded, which applies
 * the asset and calls SetState. SetState reads the loaded asset, so it relies on that load having
 * happened. The enabled flags let a widget leave out the plaque, level display, status image and
 * progress bar, and the code guards those parts with the flags.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Has no members; its attributes make it run in edit mode and make Unity add a ResearchIconWidget
/// to any object it is attached to.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(ResearchIconWidget))]
public class ResearchIconTool : MonoBehaviour
{

}

public class ResearchIconWidget : MonoBehaviour
{
    // ========================
    //  Nested Classes / Enums
    // ========================

    public enum State
    {
        /// <summary>
        /// Default materials and plaque, with the status image hidden.
        /// </summary>
        NORMAL,
        /// <summary>
        /// Darkened materials and colors, with the locked status sprite.
        /// </summary>
        LOCKED,
        /// <summary>
        /// Blocked ring material and blocked plaque with the blocked status sprite, while the other
        /// materials stay at their defaults.
        /// </summary>
        BLOCKED,
    }

    // ========================
    //  Public Inspector Data
    // ========================

    [Header("Icon")]
    public Image ringImage;
    public Image iconImage;
    public Image iconAddonImage;
    public Image statusImage;
    public Sprite lockedSprite;
    public Sprite blockedSprite;

    [Header("Name Plaque")]
    public bool namePlaqueEnabled = true;
    public Image namePlaqueBackground;
    public TextMeshProUGUI namePlaqueText;
    public Material outlineMaterial;
    public Material shadowMaterial;
    
    [Header("Level Display")]
    public bool levelDisplayEnabled = true;
    public Image levelDisplayImage;
    public TextMeshProUGUI levelDisplayText;

    [Header("Timer Components")]
    public Image radialMaskImage;
    public ClippingTimerDriver radialMaskDriver;
    [Space]
    public ProgressBarTimerDriver progressBarTimerDriver;
    [Space]
    public ProgressBarStyleController progressBarStyleController;
    public Image progressBarBackground;
    public Image progressBarForground;
    public Image progressBarIcon;
    public TextMeshProUGUI progressBarText;

    [Header("Darken Data")]
    public Material darkenMaterial;
    /// <summary>
    /// Multiplied into text colors in the LOCKED state; Unity multiplies colors component by
    /// component, so white times (0.5, 0.5, 0.5, 1) gives mid grey.
    /// </summary>
    public Color darkenColor;

    // ===================
    //  Non-Public Fields
    // ===================

    private Requirement requirement;
    private UserRequirement userRequirement;
    private ResearchTimerTracker timerTracker;
    /// <summary>
    /// Kept so that OnResearchAssetLoaded can reapply, once the asset arrives, the state that Setup
    /// was given.
    /// </summary>
    private State internalState;
    /// <summary>
    /// Null until an asset loads; Clean resets it.
    /// </summary>
    private ResearchItemAsset itemAsset;

    [Space, Tooltip("Can actually be null. Most uses of this class only use the normal state.")]
    public bool statusImageEnabled = true;

    [Space]
    public bool progressBarEnabled = true;

    // ===========
    //  Accessors
    // ===========

    private ColorAssetContainer colorAsset
    {
        get
        {
            return AssetContainerController.Instance.colorAsset;
        }
    }

    // ===========================
    //  Public Member Functions
    // ===========================

    public void Setup(ResearchTimerTracker timerTracker)
    {
        // Passes the widget's current internalState, so a state set by an earlier Setup or
        // SetState carries over.
        Setup(timerTracker.Model.Requirement, timerTracker.Model.UserRequirement, timerTracker, internalState);
    }

    public void Setup(Requirement requirement, UserRequirement userRequirement, ResearchTimerTracker timerTracker, State internalState)
    {
        // Clean runs first, clearing the previous asset, sprites and timer bindings; the new
        // values are stored afterwards so Clean cannot wipe them.
        Clean();

        this.requirement = requirement;
        this.userRequirement = userRequirement;
        this.timerTracker = timerTracker;
        this.internalState = internalState;

        // Setup all data that's not dependent on the asset
        if (timerTracker != null)
        {
            radialMaskDriver.Setup(timerTracker);

            if (progressBarEnabled)
            {
                progressBarTimerDriver.gameObject.SetActive(true);
                progressBarTimerDriver.Setup(timerTracker);
            }

            // Setup level display
            if (levelDisplayEnabled)
            {
                levelDisplayImage.color = Color.clear;
                levelDisplayText.text = string.Empty;
            }

            radialMaskImage.gameObject.SetActive(true);
        }
        else
        {
            radialMaskImage.gameObject.SetActive(false);

            // Setup level display image
            if (levelDisplayEnabled)
            {
                levelDisplayImage.color = Color.white;
                // Shows "current/max", using 0 when the user has no record: level 3 of 5 reads
                // "3/5", and level 5 of 5 reads "MAX".
                if (userRequirement == null || userRequirement.level < requirement.maxLevel)
                {
                    levelDisplayText.text = string.Format("{0}/{1}", userRequirement != null ? userRequirement.level : 0, requirement.maxLevel);
                }
                else
                {
                    levelDisplayText.text = "MAX";
                }
            }
        }

        // Setup the plaque name
        if (namePlaqueEnabled)
        {
            namePlaqueText.text = requirement.name;
        }

        // Load default asset then specific asset if necessary
        var defaultAsset = AssetStore.Instance.GetAsset<ResearchItemAsset>(this, AssetChannel.Research, "Default_Asset");
        if (!string.IsNullOrEmpty(requirement.assetName))
        {
            AssetStore.Instance.GetAssetAsync(this, AssetStore.GetAssetName(AssetChannel.Research, requirement.assetName), OnResearchAssetLoaded, defaultAsset);
        }
        else
        {
            OnResearchAssetLoaded(defaultAsset);
        }
    }

    public void OnResearchAssetLoaded(ResearchItemAsset loadedAsset)
    {
        // Setup data that's dependent on an asset being loaded
        if (loadedAsset != null)
        {
            itemAsset = loadedAsset;

            // Override paint settings
            if (namePlaqueBackground != null)
            {
                namePlaqueBackground.type = Image.Type.Sliced;
            }

            // Setup icon
            if (itemAsset.icon != null)
            {
                iconImage.sprite = itemAsset.icon;
            }

            // Setup ring
            var r = ringImage as RadialGradientImage;
            if (itemAsset.ringAsset != null && r != null)
            {
                r.Radius = itemAsset.ringAsset.radius;
                r.Offset = itemAsset.ringAsset.offset;
            }

            // Setup addon (if necessary)
            if (itemAsset.addon != null)
            {
                iconAddonImage.color = Color.white;
                iconAddonImage.sprite = itemAsset.addon;
                // Unity anchors count up from the bottom, so y is flipped: an addonPosition of
                // (0.8, 0.2) anchors at (0.8, 0.8), near the top right.
                Vector2 newAnchor = new Vector2(itemAsset.addonPosition.x, 1 - itemAsset.addonPosition.y);
                iconAddonImage.rectTransform.anchorMin = newAnchor;
                iconAddonImage.rectTransform.anchorMax = newAnchor;
            }
            else
            {
                iconAddonImage.color = Color.clear;
            }

            // Setup ring asset here since it's attached to the item asset
            if (itemAsset.ringAsset != null)
            {
                ringImage.sprite = itemAsset.ringAsset.ring;
                // maskOverride, when set, replaces the ring asset's mask.
                radialMaskImage.sprite = (itemAsset.maskOverride == null) ? itemAsset.ringAsset.mask : itemAsset.maskOverride;
            }

            // Call this function again to adjust to a specific state
            SetState(internalState);
        }
    }

    /// <summary>
    /// Reads itemAsset without a null check, so it should be called only after an asset has loaded.
    /// </summary>
    public void SetState(State newState)
    {
        internalState = newState;

        // Give all the common ground work
        switch (internalState)
        {
            case State.NORMAL:
                {
                    // Set materials
                    OverrideMaterials(null);

                    // Set ring
                    if (itemAsset.ringAsset != null)
                    {
                        ringImage.material = itemAsset.ringAsset.defaultMaterial;
                    }

                    // Set plaque
                    if (namePlaqueEnabled)
                    {
                        namePlaqueBackground.sprite = itemAsset.defaultPlaque.plaque;
                        namePlaqueText.color = itemAsset.defaultPlaque.textColor;

                        if (itemAsset.defaultPlaque.isOutline)
                        {
                            namePlaqueText.fontSharedMaterial = outlineMaterial;
                            namePlaqueText.outlineColor = itemAsset.defaultPlaque.outlineColor;
                        }
                        else
                        {
                            namePlaqueText.fontSharedMaterial = shadowMaterial;
                            // The shadow material uses the underlay color rather than
                            // outlineColor; TMP's fontMaterial gives this text its own material
                            // instance, so the color change does not reach other texts.
                            namePlaqueText.fontMaterial.SetColor("_UnderlayColor", itemAsset.defaultPlaque.outlineColor);
                        }
                    }

                    // Set status
                    if (statusImageEnabled)
                    {
                        statusImage.color = Color.clear;
                    }
                    break;
                }
            case State.LOCKED:
                {
                    // Set materials
                    OverrideMaterials(darkenMaterial);

                    // Set level
                    if (levelDisplayEnabled)
                    {
                        levelDisplayText.color = darkenColor;
                    }

                    // Set ring
                    if (itemAsset.ringAsset != null)
                    {
                        ringImage.material = itemAsset.ringAsset.lockedMaterial;
                    }

                    // Set plaque
                    if (namePlaqueEnabled)
                    {
                        namePlaqueBackground.sprite = itemAsset.defaultPlaque.plaque;
                        // Multiplying by darkenColor tints the plaque text and its outline toward
                        // that color.
                        namePlaqueText.color = itemAsset.defaultPlaque.textColor * darkenColor;
                        namePlaqueText.outlineColor = itemAsset.defaultPlaque.outlineColor * darkenColor;
                        if (itemAsset.defaultPlaque.isOutline)
                        {
                            namePlaqueText.fontMaterial = outlineMaterial;
                        }
                        else
                        {
                            namePlaqueText.fontMaterial = shadowMaterial;
                        }
                    }

                    // Set progress bar
                    if (progressBarEnabled)
                    {
                        progressBarStyleController.SetStyle(progressBarStyleController.style, progressBarStyleController.background);

                        // Darkens the progress bar text by multiplying its current color.
                        progressBarText.color = progressBarText.color * darkenColor;
                    }

                    // Set status
                    if (statusImageEnabled)
                    {
                        statusImage.color = Color.white;
                        statusImage.sprite = lockedSprite;
                    }
                    break;
                }
            case State.BLOCKED:
                {
                    // Set materials
                    OverrideMaterials(null);

                    // Set ring
                    if (itemAsset.ringAsset != null)
                    {
                        ringImage.material = itemAsset.ringAsset.blockedMaterial;
                    }

                    // Set plaque
                    if (namePlaqueEnabled)
                    {
                        // The blocked state takes its sprite and colors from blockedPlaque.
                        namePlaqueBackground.sprite = itemAsset.blockedPlaque.plaque;
                        namePlaqueText.color = itemAsset.blockedPlaque.textColor;
                        namePlaqueText.outlineColor = itemAsset.blockedPlaque.outlineColor;
                        if (itemAsset.defaultPlaque.isOutline)
                        {
                            namePlaqueText.fontMaterial = outlineMaterial;
                        }
                        else
                        {
                            namePlaqueText.fontMaterial = shadowMaterial;
                        }
                    }

                    // Set status
                    if (statusImageEnabled)
                    {
                        statusImage.color = Color.white;
                        statusImage.sprite = blockedSprite;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// A null material restores each graphic's default material; any other material is applied to
    /// the icon, the add-on and, when enabled, the plaque background and the progress bar parts.
    /// </summary>
    public void OverrideMaterials(Material material)
    {
        iconImage.material = material != null ? material : iconImage.defaultMaterial;
        iconAddonImage.material = material != null ? material : iconAddonImage.defaultMaterial;
        if (namePlaqueEnabled)
        {
            namePlaqueBackground.material = material != null ? material : namePlaqueBackground.defaultMaterial;
        }
        if (progressBarEnabled)
        {
            progressBarBackground.material = material != null ? material : progressBarBackground.defaultMaterial;
            progressBarForground.material = material != null ? material : progressBarForground.defaultMaterial;
            progressBarIcon.material = material != null ? material : progressBarIcon.defaultMaterial;
        }
    }

    /// <summary>
    /// Returns the widget to an empty state: default materials, hidden timer, no sprites, released
    /// asset queries and no tracker.
    /// </summary>
    public void Clean()
    {
        OverrideMaterials(null);

        radialMaskImage.gameObject.SetActive(false);
        radialMaskDriver.Setup(null);
        itemAsset = null;
        ringImage.sprite = null;
        iconImage.sprite = null;
        iconAddonImage.sprite = null;
        radialMaskImage.sprite = null;

        AssetStore.Instance.ClearQueriedAssets(this);

        if (progressBarEnabled)
        {
            progressBarTimerDriver.gameObject.SetActive(false);
            progressBarTimerDriver.Setup(null);
            progressBarStyleController.SetStyle(progressBarStyleController.style, progressBarStyleController.background);
        }

        if (namePlaqueEnabled)
        {
            // Puts the plaque font back on the outline material before the next state is applied.
            namePlaqueText.fontMaterial = outlineMaterial;
            namePlaqueBackground.sprite = null;
        }

        if (levelDisplayEnabled)
        {
            levelDisplayText.color = Color.white;
        }

        // Dropped last, after the drivers above have been set up with null.
        timerTracker = null;
    }
}
