/*
 * Identifies a map site by x, y, site type and id, and can be built from a resource gathering, a
 * scout result or a combat. Biome id and name are looked up from WorldService on first read and
 * cached per instance.
 */
using UnityEngine;

public class Spot
{
    public int x;
    public int y;
    public SiteType type;
    public int id;

    int? _biomeId;
    string _biomeName;

    public Spot()
    {
        this.x = this.y = 0;
        this.type = 0;
        this.id = 0;
    }

    public Spot(int x, int y, SiteType type, int id)
    {
        this.x = x;
        this.y = y;
        this.type = type;
        this.id = id;
    }

    public Spot(ResourceGathering gathering) {
        this.x = gathering.x;
        this.y = gathering.y;
        this.type = SiteType.RESOURCE_NODE;
        this.id = gathering.instanceId;
    }

    public Spot(ScoutResult scout) {
        this.x = scout.x;
        this.y = scout.y;
        this.type = scout.targetType;
        this.id = scout.targetId;
    }

    /// <summary>
    /// A combat's spot is its defender's site.
    /// </summary>
    public Spot(Combat combat) {
        this.x = combat.x;
        this.y = combat.y;
        this.type = combat.defenderType;
        this.id = combat.defenderId;
    }

    public int BiomeId
    {
        get
        {
            // No value means not yet looked up; the lookup then runs at most once per instance.
            if (!_biomeId.HasValue)
            {
                _biomeId = WorldService.GetBiomeId(x, y);
            }
            return _biomeId.Value;
        }
    }

    public string BiomeName
    {
        get
        {
            if (_biomeName == null)
            {
                _biomeName = WorldService.GetBiomeName(x, y);
            }
            return _biomeName;
        }
    }
}
