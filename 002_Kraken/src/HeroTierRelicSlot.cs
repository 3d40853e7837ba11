/*
 * Relic slot data of a hero tier, with a lazily built view that maps each relic attribute name to
 * its value.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class HeroTierRelicSlot
{
    public int slotId;
    public int relicId;
    public float levelRequired;

    // attributes: (tailing from HeroRelic)
    public Dictionary<string, HeroTierRelicSlotAttribute> relicAttributes;

    [NonSerialized]
    private Dictionary<string, float> _SimpleAttributes;
    /// <summary>
    /// Built on first read by copying each entry's value under the same key, then cached, so later
    /// changes to relicAttributes do not show in it. Writes through the private setter are ignored.
    /// </summary>
    public Dictionary<string, float> SimpleAttributes
    {
        get
        {
            if (_SimpleAttributes == null)
            {
                _SimpleAttributes = new Dictionary<string, float>();
                Dictionary<string, HeroTierRelicSlotAttribute>.
                Enumerator enumerator = relicAttributes.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    _SimpleAttributes[enumerator.Current.Key] =
                      enumerator.Current.Value.value;
                }
            }
            return _SimpleAttributes;
        }
        private set
        {

        }
    }
}
