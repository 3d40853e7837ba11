/*
 * Keeps the serialized array of attribute render options and a lookup built from it, answering
 * queries by attribute key, by key plus index, or by attribute string. The lookup is built in
 * OnEnable and has to be rebuilt through ReconstructAttributesDictionary whenever the array
 * changes. Lookups fall back to the UNKNOWN entry and fill in a missing name. For indexed
 * attributes they also substitute a troop, biome or level label into the name, which is used as a
 * format string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// We want this object to be presistent across the game, but we don't want it to lose the sprites
// in it when the scene changes, so we're using a scriptable object instead of a regular monobehaviour
// or singleton
[Serializable]
public class AttributeStringContainer : ScriptableObject {
  public AttributeRenderOptions[] attributeRenderOptions;

  private Dictionary<AttributeKey, AttributeRenderOptions> attributeRenderOptionsByType = new Dictionary<AttributeKey, AttributeRenderOptions>();

  void OnEnable() {
    ReconstructAttributesDictionary();
  }

  public void ReconstructAttributesDictionary() {
    attributeRenderOptionsByType.Clear();
    if (attributeRenderOptions != null) {
      for (int ctr = 0; ctr < attributeRenderOptions.Length; ctr++) {      
        // When the array lists a key twice, the first entry wins and later ones are ignored.
        if (!attributeRenderOptionsByType.ContainsKey(attributeRenderOptions[ctr].attribute)) {
          attributeRenderOptionsByType.Add(attributeRenderOptions[ctr].attribute, attributeRenderOptions[ctr]);
        }
      }
    }
  }

  public bool HasAttributeRenderOptions(AttributeKey attribute) {
    return attributeRenderOptionsByType.ContainsKey (attribute);
  }

  public AttributeRenderOptions GetAttributeRenderOptions(AttributeKey attribute) {
    AttributeRenderOptions retval;
    if (attributeRenderOptionsByType.ContainsKey (attribute)) {
      retval = attributeRenderOptionsByType [attribute];
    } else {
      // A missing key falls back to the UNKNOWN entry; if that is absent too, retval stays a
      // default struct whose name is null.
      attributeRenderOptionsByType.TryGetValue (AttributeKey.UNKNOWN, out retval);
    }
    // A blank name is filled from the database key first, then from the enum name.
    if (string.IsNullOrEmpty (retval.name)) {
      retval.name = attribute.GetDatabaseKey ();
    }
    if (string.IsNullOrEmpty (retval.name)) {
      retval.name = attribute.ToString ();
    }
    return retval;
  }

  public AttributeRenderOptions GetAttributeRenderOptions(AttributeKey attribute, int key) {
    AttributeRenderOptions retval = GetAttributeRenderOptions (attribute);

    AttributeIndexType indexType = attribute.IndexType ();
    // The default label is the index type and key, for example "TROOP_7"; it is kept when no case
    // below replaces it, including when the troop is not found.
    string replaceName = string.Format ("{0}_{1}", indexType, key);
    switch (indexType) {
    case AttributeIndexType.TROOP:
      Troop troop = Singleton<TechTreeStore>.Instance.techTree.troops.GetValueOrNull (key);
      if (troop != null) {
        // The troop's label comes from its stats at the level given by the LEVEL_UNLOCK attribute
        // for that troop; values below 1 are raised to 1 before indexing.
        int building_level = (int)Singleton<AttributeStore>.Instance.QuerySingleIndexed(AttributeType.LEVEL_UNLOCK, 0, AttributeContext.NONE, AttributeTarget.TROOPS, AttributeModifier.ALL, AttributeTarget.PER_TROOP, key);
        building_level = Mathf.Max(building_level, 1);
        replaceName = troop.stats[building_level].name;
      }
      break;
    case AttributeIndexType.BIOME:
            replaceName = WorldService.GetBiomeName(key);
            break;
        case AttributeIndexType.PVE_LEVEL:
        replaceName = string.Format("Lv {0} PVE", key);
        break;
        case AttributeIndexType.HERO_BIOME:
            replaceName = string.Format("{0} Dragon", WorldService.GetBiomeName(key));
            break;
        }
        // The stored name is a format string, so "{0} attack" with key 3 of a PVE_LEVEL attribute
        // becomes "Lv 3 PVE attack"; a name without a placeholder is left unchanged.
        retval.name = string.Format (retval.name, replaceName);
    return retval;
  }

  public AttributeRenderOptions GetAttributeRenderOptions(string attributeString) {
    AttributeRenderOptions retval;
    AttributeStore attributeStore = Singleton<AttributeStore>.Instance;

    AttributeKey attribute = attributeStore.GetAttributeKey (attributeString);
    // Indexed attributes carry an argument inside the string, and it selects the label substituted
    // into the name.
    if (attribute.IsIndexed ()) {
      // This is an "indexed" attribute, so we need to parse the index and pass it along
      int index = attributeStore.ParseAttributeArgument(attributeString);
      retval = GetAttributeRenderOptions(attribute, index);
    } else {
      // This is a non-indexed attribute, so just return the stock render options
      retval = GetAttributeRenderOptions(attribute);
    }
    // A result named UNKNOWN, as the UNKNOWN entry or its enum name would give, is relabeled with
    // the string that was asked for.
    if (retval.name == "UNKNOWN") {
      retval.name = "Unknown attribute: " + attributeString;
    }
    return retval; 
  }
}
