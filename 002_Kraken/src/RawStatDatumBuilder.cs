/*
 * Fluent builder for RawStatDatum: Start creates a fresh datum, each setter writes one property
 * and returns the builder for chaining, and Build hands out the datum.
 */
using UnityEngine;

public class RawStatDatumBuilder
{
	private RawStatDatum currentDatum;

	/// <summary>
	/// Private, so every builder goes through Start and begins with a new datum carrying
	/// RawStatDatum's defaults.
	/// </summary>
	private RawStatDatumBuilder()
	{
		currentDatum = new RawStatDatum();
	}

	public static RawStatDatumBuilder Start()
	{
		return new RawStatDatumBuilder();
	}


	public RawStatDatumBuilder SetReuseId(string value)
	{
		currentDatum.ReuseId = value;
		return this;
	}

	public RawStatDatumBuilder SetCategory(string value)
	{
		currentDatum.Category = value;
		return this;
	}

	public RawStatDatumBuilder SetCategorySortOrder(int value)
	{
		currentDatum.CategorySortOrder = value;
		return this;
	}

	public RawStatDatumBuilder SetSortOrder(int value)
	{
		currentDatum.SortOrder = value;
		return this;
	}

	public RawStatDatumBuilder SetShouldDisplay(bool value)
	{
		currentDatum.ShouldDisplay = value;
		return this;
	}

	public RawStatDatumBuilder SetDisplayName(string value)
	{
		currentDatum.DisplayName = value;
		return this;
	}

	/// <summary>
	/// Sets the current and historic values to the same string; a later SetDisplayValue or
	/// SetHistoricValue can still override either one.
	/// </summary>
	public RawStatDatumBuilder SetValues(string value)
	{
		currentDatum.DisplayValue = value;
		currentDatum.HistoricValue = value;
		return this;
	}

	public RawStatDatumBuilder SetDisplayValue(string value)
	{
		currentDatum.DisplayValue = value;
		return this;
	}

	public RawStatDatumBuilder SetHistoricValue(string value)
	{
		currentDatum.HistoricValue = value;
		return this;
	}

	public RawStatDatumBuilder SetHistoricComparison(int value)
	{
		currentDatum.HistoricComparison = value;
		return this;
	}

	public RawStatDatumBuilder SetDisplayIcon(Sprite value)
	{
		currentDatum.DisplayIcon = value;
		return this;
	}

	/// <summary>
	/// Returns the builder's single instance, not a copy, so calling Build twice gives the same
	/// object and setters called afterwards still change it.
	/// </summary>
	public IStatDatum Build()
	{
		return currentDatum;
	}
}
