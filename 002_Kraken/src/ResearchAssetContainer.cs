/*
 * Maps integer research categories to icons set in the inspector, with a default icon for
 * categories that have none.
 */
using System.Collections.Generic;
using JALMELIO.Extension;
using UnityEngine;

[System.Serializable]
public class ResearchAssetContainer : ScriptableObject
{
    [System.Serializable]
    public class CategoryMapping
    {
        public int category;
        public Sprite icon;
    }

    public CategoryMapping[] categoryIcons;
    public Sprite defaultIcon;

    private Dictionary<int, Sprite> categoryIconMap = new Dictionary<int, Sprite>();

    private void OnEnable()
    {
        foreach(var categoryIconMapping in categoryIcons)
        {
            // Add throws if two mappings share a category number.
            categoryIconMap.Add(categoryIconMapping.category, categoryIconMapping.icon);
        }
    }

    public Sprite GetResearchCategoryIcon(RequirementCategory requirementCategory)
    {
        Sprite icon = null;
        categoryIconMap.TryGetValue(requirementCategory.category, out icon);

        // Falls back to defaultIcon both when the category is unmapped and when its mapping has no
        // icon assigned.
        icon = icon == null ? defaultIcon : icon;

        return icon;
    }
}
