/*
 * Serialized attribute entry of a hero tier: name, optional curve id, addition and global flag.
 */
using System;

[Serializable]
public class HeroTierLevelAttribute
{
    public string attribute;
    public int? attributeCurveId;
    public float addition;
    public bool isGlobal;
}
