/*
 * Serialized attribute of a relic slot: attribute name, numeric value and global flag.
 */
using System;

[Serializable]
public class HeroTierRelicSlotAttribute
{
    public string attribute;
    public float value;
    public bool isGlobal;
}
