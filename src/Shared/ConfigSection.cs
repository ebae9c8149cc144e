using MySqlConnector;

/// <summary>
/// The handle of a transaction opened by MyConnect.BeginTransaction. Callers only pass it on.
/// </summary>
public class ConfigSection
{
	internal ConfigSection(MySqlTransaction transaction)
	{
		Transaction = transaction;
	}

	internal MySqlTransaction Transaction { get; }
}
