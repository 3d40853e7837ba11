/*
 * Carries a world state and names the march a request concerned; RequestMarch finds it by matching
 * both march type and object id.
 */
using UnityEngine;

public class UserMarchPacket
{
  public WorldStatePacket worldState;
  public MarchType requestMarchType;
  public int requestMarchId;

  public March RequestMarch {
    get {
      var requestMarch = (March)null;

      // Linear scan that returns the first match, or null when none matches.
      foreach (var m in worldState.marches.Values)
      {
        if(m.marchType == requestMarchType && m.objectId == requestMarchId)
        {
          requestMarch = m;

          break;
        }
      }

      return requestMarch;
    }
  }
}
