using UnityEngine;

/// <summary>
/// One entry of a clan rank display (a rank or one of its permissions).
/// </summary>
public interface IRankDatum
{
    string ReuseId { get; }

    string DisplayName { get; }

    string DisplayValue { get; }

    Sprite DisplayIcon { get; }

    void Clean();
}
