using UnityEngine;

/// <summary>
/// One line of a stats display: a value (and the value before, for comparison) under a category,
/// with its place in the list.
/// </summary>
public interface IStatDatum
{
    string ReuseId { get; }

    string Category { get; }

    int CategorySortOrder { get; }

    int SortOrder { get; }

    bool ShouldDisplay { get; }

    string DisplayName { get; }

    string DisplayValue { get; }

    string HistoricValue { get; }

    /// <summary>
    /// Sign of the change from the historic value to the current one.
    /// </summary>
    int HistoricComparison { get; }

    Sprite DisplayIcon { get; }

    void Clean();
}
