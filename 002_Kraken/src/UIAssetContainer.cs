/*
 * Central store of UI assets: activity and city-selection sprites, miscellaneous toggle and icon
 * sprites, button styles, and progress bar styles and backgrounds. OnEnable indexes the button and
 * progress bar arrays into dictionaries keyed by their enums, and the Get methods read those
 * dictionaries, returning null when nothing matches. ActivityAsset resolves its sprites by asset
 * name through a map it builds on first use. An editor context-menu command rewrites button
 * materials so that buttons sharing a font share one material.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using TMPro;
using UnityEngine;

public class UIAssetContainer : ScriptableObject
{
    [System.Serializable]
    public class ActivityAsset
    {
        public Sprite goal;
        public Sprite build;
        public Sprite clearCorpse;
        public Sprite research;
        public Sprite quest;
        public Sprite train;
        public Sprite heal;
        public Sprite march;
        public Sprite attack;
        public Sprite attackDisabled;
        public Sprite defend;
        public Sprite defendDisabled;
        public Sprite scout;
        public Sprite scoutDisabled;
        public Sprite loot;
        public Sprite lootDisabled;
        public Sprite dragon;
        public Sprite chest;
        public Sprite collectGold;
        public Sprite collectFood;
        public Sprite ally;
        public Sprite allyReduced;
        
        /// <summary>
        /// Null until the first Get with a non-empty name. After that the map keeps the sprites
        /// assigned at that time, so reassigning a field later does not change what Get returns.
        /// </summary>
        private Dictionary<string, Sprite> sprites;

        /// <summary>
        /// An empty or null name returns null without building the map. The map is keyed by each
        /// sprite asset's name, not its field name, so callers pass asset names. Two fields holding
        /// sprites with the same name make the collection initializer throw.
        /// </summary>
        public Sprite Get(string name)
        {
            Sprite sprite = null;

            if(!string.IsNullOrEmpty(name))
            {
                if(sprites == null)
                {
                    sprites = new Dictionary<string, Sprite>()
                    {
                        { goal.name, goal },
                        { build.name, build },
                        { clearCorpse.name, clearCorpse },
                        { research.name, research },
                        { quest.name, quest },
                        { train.name, train },
                        { heal.name, heal },
                        { march.name, march },
                        { attack.name, attack },
                        { attackDisabled.name, attackDisabled },
                        { defend.name, defend },
                        { defendDisabled.name, defendDisabled },
                        { scout.name, scout },
                        { scoutDisabled.name, scoutDisabled },
                        { loot.name, loot },
                        { dragon.name, dragon },
                        { chest.name, chest },
                        { collectGold.name, collectGold },
                        { collectFood.name, collectFood },
                        { ally.name, ally },
                        { allyReduced.name, allyReduced },
                    };
                }
                sprite = sprites.GetValueOrNull(name);
            }
            
            return sprite;
        }
    }

    [System.Serializable]
	public class CitySelectionButtonAsset
	{
		public Sprite info;
		public Sprite upgrade;
		public Sprite destroy;
		public Sprite attack;
	}

	[System.Serializable]
    public class MiscAsset
	{
		public Sprite toggleOn;
		public Sprite toggleOff;
        public Sprite trashOn;
        public Sprite trashOff;
        public Sprite trashIconOn;
        public Sprite trashIconOff;
        public Sprite arrowExpand;
        public Sprite arrowCollapse;
        public Sprite chatOn;
        public Sprite chatOff;
        public Sprite errorIcon;
	}

    [System.Serializable]
    public class ButtonAsset
    {
        public ButtonStyleEnum style;
        [Space]
        public Sprite buttonActive;
		public Sprite buttonInactive;
        public Sprite buttonOverlay;
        [Space]
        public Font font;
        public TMP_FontAsset tmpFont;
        public Material tmpMaterial;
        public Color textColor;
        public Color outlineColor;
        [Space]
        public float height;
        public float pressedOffset;
        [Space]
		public Material actionableMaterial;
		public Material inactionableMaterial;
    }

    [System.Serializable]
    public class ProgressBarAsset
    {
        public ProgressBarSizeEnum size;
        public ProgressBarStyleEnum style;
        public Sprite progressBarSprite;

        public Font font;
        public TMP_FontAsset internalTMPFont;
        public Material internalTMPMaterial;
        public int fontSize;
        public Color textColor;
        public Color outlineColor;

        public Font externalFont;
        public TMP_FontAsset externalTMPFont;
        public Material externalTMPMaterial;
        public Color externalTextColor;
    }

    [System.Serializable]
    public class ProgressBarBackgroundAsset
    {
        public ProgressBarSizeEnum size;
        public ProgressBarBackgroundEnum background;
        public Sprite progressBarBackgroundSprite;
        public Color progressBarBackgroundColor;
        public float height;
    }

    public ActivityAsset activity;
	public CitySelectionButtonAsset citySelectionButton;
	public MiscAsset misc;
    public ButtonAsset[] buttons;
    public ProgressBarAsset[] progressBars;
    public ProgressBarBackgroundAsset[] progressBarBackgrounds;
    /// <summary>
    /// Filled by OnEnable from the inspector arrays. The progress bar maps are nested, keyed by
    /// size first and then by style or background.
    /// </summary>
    private readonly Dictionary<ButtonStyleEnum, ButtonAsset> buttonAssets = new Dictionary<ButtonStyleEnum, ButtonAsset>();
    private readonly Dictionary<ProgressBarSizeEnum, Dictionary<ProgressBarStyleEnum, ProgressBarAsset>> progressBarAssets = new Dictionary<ProgressBarSizeEnum, Dictionary<ProgressBarStyleEnum, ProgressBarAsset>>();
    private readonly Dictionary<ProgressBarSizeEnum, Dictionary<ProgressBarBackgroundEnum, ProgressBarBackgroundAsset>> progressBarBackgroundAssets = new Dictionary<ProgressBarSizeEnum, Dictionary<ProgressBarBackgroundEnum, ProgressBarBackgroundAsset>>();
    
    
    [ContextMenu("FIX MATERIALS N SHIT")]
    void FixMaterialsOnButtons()
    {
        Dictionary<TMP_FontAsset, Material> fontToMaterial = new Dictionary<TMP_FontAsset, Material>();
        for(int i=0; i<buttons.Length;++i){
            if(fontToMaterial.ContainsKey(buttons[i].tmpFont)){
                buttons[i].tmpMaterial = fontToMaterial[buttons[i].tmpFont];
            } else {
                fontToMaterial[buttons[i].tmpFont] = buttons[i].tmpMaterial;
            }
        }
    }

    /// <summary>
    /// Entries are assigned by indexer, not Add, so a repeated style, or a repeated size and style
    /// pair, keeps the last array entry instead of throwing.
    /// </summary>
    private void OnEnable()
    {
        foreach(var buttonAsset in buttons)
        {
            buttonAssets[buttonAsset.style] = buttonAsset;
        }

        foreach(var barAsset in progressBars)
        {
            // Creates the inner table the first time a size appears, so each size keeps its own
            // set of styles.
            if(!progressBarAssets.ContainsKey(barAsset.size))
            {
                progressBarAssets[barAsset.size] = new Dictionary<ProgressBarStyleEnum, ProgressBarAsset>();
            }

            progressBarAssets[barAsset.size][barAsset.style] = barAsset;
        }

        foreach(var backgroundAsset in progressBarBackgrounds)
        {
            if(!progressBarBackgroundAssets.ContainsKey(backgroundAsset.size))
            {
                progressBarBackgroundAssets[backgroundAsset.size] = new Dictionary<ProgressBarBackgroundEnum, ProgressBarBackgroundAsset>();
            }
            
            progressBarBackgroundAssets[backgroundAsset.size][backgroundAsset.background] = backgroundAsset;
        }
    }

    /// <summary>
    /// Returns null when no button in the array has this style.
    /// </summary>
    public ButtonAsset GetButtonAsset(ButtonStyleEnum style)
    {
        ButtonAsset buttonAsset = null;

        buttonAssets.TryGetValue(style, out buttonAsset);

        return buttonAsset;
    }

    /// <summary>
    /// Returns null when the size has no entries or has no bar of that style. The ContainsKey check
    /// keeps a missing size from throwing.
    /// </summary>
    public ProgressBarAsset GetProgressBarAsset(ProgressBarSizeEnum size, ProgressBarStyleEnum style)
    {
        ProgressBarAsset barAsset = null;

        if(progressBarAssets.ContainsKey(size))
        {
            progressBarAssets[size].TryGetValue(style, out barAsset);
        }

        return barAsset;
    }

    /// <summary>
    /// Same two-level lookup as GetProgressBarAsset, keyed by background instead of style.
    /// </summary>
    public ProgressBarBackgroundAsset GetProgressBarBackgroundAsset(ProgressBarSizeEnum size, ProgressBarBackgroundEnum background)
    {
        ProgressBarBackgroundAsset backgroundAsset = null;

        if(progressBarBackgroundAssets.ContainsKey(size))
        {
            progressBarBackgroundAssets[size].TryGetValue(background, out backgroundAsset);
        }

        return backgroundAsset;
    }
}
