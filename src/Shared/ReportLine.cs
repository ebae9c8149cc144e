/// <summary>
/// A template line of a report section, filled with its value while the report runs.
/// </summary>
public class ReportLine
{
	public string Section { get; set; }

	public string Name { get; set; }

	public string Value { get; set; }

	public bool IsActive { get; set; }

	public string GetKey() => Name;

	public string GetValue() => Value;

	public void SetValue(string value)
	{
		Value = value;
	}
}

/// <summary>
/// One row of a period's results, found by its key.
/// </summary>
public class ResultRow
{
	public string Key { get; set; }

	public string Code { get; set; }

	public double Total { get; set; }

	public double Percent { get; set; }

	public double Minimum { get; set; }

	public double Deduction { get; set; }

	public double Extra { get; set; }

	public double Rate { get; set; }

	public string GetKey() => Key;

	public string GetLabel() => Code;

	public string GetText() => GetLabel();

	// GetDouble is the row's total; quantity and extra are added together, tax is the deduction,
	// amount the rate and gross the percent field.
	public double GetDouble() => Total;

	public double GetQuantity() => Minimum;

	public double GetExtraQuantity() => Extra;

	public double GetAmount() => Rate;

	public double GetTaxAmount() => Deduction;

	public double GetGrossAmount() => Percent;
}
