/*
 * Holds one world PvE instance's ids, its hitpoints and an optional rating.
 */
using Newtonsoft.Json;
using UnityEngine;

public class PveInstance
{
  public int pveId;
  public int instanceId;
  public long hitpoints;
  public int? rating;
}
