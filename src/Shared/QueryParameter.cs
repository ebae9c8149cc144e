/// <summary>
/// A named SQL parameter. The SQL binds its '?' placeholders by position in list order, so the
/// name only tells the caller's intent and may repeat, as for a from/to pair.
/// </summary>
public class QueryParameter
{
	public string Name { get; set; }

	public string Value { get; set; }

	public string VarNam { get => Name; set => Name = value; }

	public string VarVal { get => Value; set => Value = value; }

	public void SetName(string name)
	{
		Name = name;
	}

	public void SetValue(string value)
	{
		Value = value;
	}
}
