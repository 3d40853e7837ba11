/*
 * Tech tree definition of a wonder: id, name, display assets, numeric type and an optional biome
 * id.
 */
using System;
using UnityEngine;

[Serializable]
public class Wonder
{
  public int id;
  public string name;
  public string displayedAsset;
  public string displayedPreviewBannerAsset;
  public string displayedResultBannerAsset;
  public int wonderType;
  public int? biomeId;
}
