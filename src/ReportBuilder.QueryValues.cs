/*
 * Builds report summary figures by running named, parameterised queries through the shared
 * connection and combining the single numeric fields they return. WriteSummaryRows runs a first
 * query over a scope and a from/to range, and uses its status to pick a branch. It then sums and
 * weights many single-value lookups made through QuerySingleValue and appends four formatted rows
 * to the writer. The three lookup helpers build scope, from and key parameters, adding the to
 * parameter only when toValue is not one fixed sentinel, which also selects a different query
 * name. Each helper frees its query before returning and yields zero when the query reports
 * failure.
 */
using System.Collections.Generic;
using App.RecordEditor;
using Shared;

public sealed partial class ReportBuilder
{
	/// <summary>
	/// Produces four rows in a fixed order under one group and section: the adjusted valueB, the
	/// weighted value, firstSum and secondSum. Each figure comes from separate QuerySingleValue
	/// calls that share the same range and scope.
	/// </summary>
	private void WriteSummaryRows(ReportWriter writer, List<ReportRow> rows, string groupName, string sectionName, string scope, string fromValue, string toValue, string firstLabel, string secondLabel, string thirdLabel, string fourthLabel, double firstFactor, double secondFactor)
	{
		double weightedValue;
		double surcharge;
		double firstSum;
		double secondSum;
		double valueA;
		double valueB;
		double valueC;
		MyQuery query;
		// The setting is read as a percentage and turned into a fraction, so a stored 7.5 gives a
		// rate of 0.075 for the surcharge on valueC.
		double rate = numberFormatter.ParseDouble(configReader.ReadSetting("¤TA", null)) / 100.0;
		MyConnect target = connection;
		string name = "¤A]";
		// scopeList, fromList and toList are all the same list instance, so the parameters end up
		// in the order scope, from, to.
		System.Collections.Generic.List<QueryParameter> list = new System.Collections.Generic.List<QueryParameter>();
		System.Collections.Generic.List<QueryParameter> scopeList = list;
		QueryParameter scopeParameter = new QueryParameter();
		scopeParameter.SetName("¤BY");
		scopeParameter.SetValue(scope);
		scopeList.Add(scopeParameter);
		System.Collections.Generic.List<QueryParameter> fromList = list;
		QueryParameter fromParameter = new QueryParameter();
		fromParameter.SetName("¤BB");
		fromParameter.SetValue(fromValue);
		fromList.Add(fromParameter);
		System.Collections.Generic.List<QueryParameter> toList = list;
		QueryParameter toParameter = new QueryParameter();
		toParameter.SetName("¤BE");
		toParameter.SetValue(toValue);
		toList.Add(toParameter);
		// Only this query's Status is used below; it decides whether firstSum is filled in or left
		// at zero.
		query = target.AddQuery(name, list, true);
		if (query.Status)
		{
			// The escaped and plain literals here are the same characters, so valueA, valueB and
			// valueC use the same keys in both branches.
			valueA = QuerySingleValue(fromValue, toValue, "\u00A4I]", scope);
			valueB = QuerySingleValue(fromValue, toValue, "¤BV", scope);
			valueC = QuerySingleValue(fromValue, toValue, "¤CJ", scope);
			// Example: with valueB 5, valueA 10, firstFactor 2 and secondFactor 3, the weighted
			// value is 5*2 + 10*3 = 40. With valueC 4 and rate 0.1, the surcharge of 0.4 later
			// raises it to 40.4.
			weightedValue = valueB * firstFactor + valueA * secondFactor;
			surcharge = valueC * rate;
			firstSum = QuerySingleValue(fromValue, toValue, "¤J_", scope);
			firstSum = firstSum + QuerySingleValue(fromValue, toValue, "¤J@", scope);
			firstSum = firstSum + QuerySingleValue(fromValue, toValue, "¤I]", scope);
			firstSum = firstSum + QuerySingleValue(fromValue, toValue, "¤CI", scope);
			secondSum = QuerySingleValue(fromValue, toValue, "\u00A4B]", scope);
			secondSum = secondSum + QuerySingleValue(fromValue, toValue, "¤BM", scope);
			secondSum = secondSum + QuerySingleValue(fromValue, toValue, "¤BO", scope);
			secondSum = secondSum + QuerySingleValue(fromValue, toValue, "¤BI", scope);
			// valueC is added to valueB only after valueB has fed the weighted value, so the
			// factor never applies to valueC. With the numbers above, the first row shows 9.
			valueB = valueB + valueC;
			weightedValue = weightedValue + surcharge;
		}
		else
		{
			// Same lookups as the success branch except firstSum, which is not queried at all when
			// the first query failed.
			valueA = QuerySingleValue(fromValue, toValue, "¤I]", scope);
			valueB = QuerySingleValue(fromValue, toValue, "¤BV", scope);
			valueC = QuerySingleValue(fromValue, toValue, "¤CJ", scope);
			weightedValue = valueB * firstFactor + valueA * secondFactor;
			surcharge = valueC * rate;
			weightedValue = weightedValue + surcharge;
			firstSum = 0;
			secondSum = QuerySingleValue(fromValue, toValue, "¤B]", scope);
			secondSum = secondSum + QuerySingleValue(fromValue, toValue, "¤BM", scope);
			secondSum = secondSum + QuerySingleValue(fromValue, toValue, "¤BO", scope);
			secondSum = secondSum + QuerySingleValue(fromValue, toValue, "¤BI", scope);
			valueB = valueB + valueC;
		}
		// Every figure is formatted with zero decimals, so fractional parts such as the 0.4
		// surcharge are not shown in the row.
		writer.AddNode(rows, new ReportRow(groupName, sectionName, firstLabel, numberFormatter.FormatNumber(valueB, 0), null));
		writer.AddNode(rows, new ReportRow(groupName, sectionName, secondLabel, numberFormatter.FormatNumber(weightedValue, 0), null));
		writer.AddNode(rows, new ReportRow(groupName, sectionName, thirdLabel, numberFormatter.FormatNumber(firstSum, 0), null));
		writer.AddNode(rows, new ReportRow(groupName, sectionName, fourthLabel, numberFormatter.FormatNumber(secondSum, 0), null));
		// The first query is released through the connection only after all rows are written, on
		// both branches.
		connection.FreeQuery(query);
	}

	/// <summary>
	/// Returns one field of the matching record and also fills three ref values from the same
	/// record. All three ref values are overwritten in every case, so values passed in by the
	/// caller never survive the call.
	/// </summary>
	private double QueryValueWithTotals(string fromValue, string toValue, string key, string scope, ref double firstExtra, ref double secondExtra, ref double thirdExtra)
	{
		System.Collections.Generic.List<QueryParameter> list;
		MyQuery myQuery;
		double num = 0;
		string status;
		string name = "¤BM";
		string error = "¤BY";
		list = new System.Collections.Generic.List<QueryParameter>();
		// Comparing toValue with this sentinel decides both the query name and whether the to
		// parameter is sent. With the sentinel, only scope, from and key are passed.
		if (toValue == "¤BO")
		{
			list.Clear();
			System.Collections.Generic.List<QueryParameter> scopeList = list;
			QueryParameter scopeParameter = new QueryParameter();
			scopeParameter.SetName("¤BY");
			scopeParameter.SetValue(scope);
			scopeList.Add(scopeParameter);
			System.Collections.Generic.List<QueryParameter> fromList = list;
			QueryParameter fromParameter = new QueryParameter();
			fromParameter.SetName("¤BB");
			fromParameter.SetValue(fromValue);
			fromList.Add(fromParameter);
			System.Collections.Generic.List<QueryParameter> keyList = list;
			QueryParameter keyParameter = new QueryParameter();
			keyParameter.SetName("¤BC");
			keyParameter.SetValue(key);
			keyList.Add(keyParameter);
			status = error;
		}
		else
		{
			status = name;
			System.Collections.Generic.List<QueryParameter> scopeList = list;
			QueryParameter scopeParameter = new QueryParameter();
			scopeParameter.SetName("¤BY");
			scopeParameter.SetValue(scope);
			scopeList.Add(scopeParameter);
			System.Collections.Generic.List<QueryParameter> fromList = list;
			QueryParameter fromParameter = new QueryParameter();
			fromParameter.SetName("¤BB");
			fromParameter.SetValue(fromValue);
			fromList.Add(fromParameter);
			System.Collections.Generic.List<QueryParameter> toList = list;
			QueryParameter toParameter = new QueryParameter();
			toParameter.SetName("¤BE");
			toParameter.SetValue(toValue);
			toList.Add(toParameter);
			System.Collections.Generic.List<QueryParameter> keyList = list;
			QueryParameter keyParameter = new QueryParameter();
			keyParameter.SetName("¤BC");
			keyParameter.SetValue(key);
			keyList.Add(keyParameter);
		}
		// The query name chosen above and the parameter list built for it must match, since each
		// branch passes a different number of parameters.
		myQuery = connection.AddQuery(status, list, true);
		if (myQuery.Status)
		{
			num = myQuery.FieldGetDouble("¤ID");
			firstExtra = myQuery.FieldGetDouble("¤I_");
			secondExtra = myQuery.FieldGetDouble("¤BN");
			thirdExtra = myQuery.FieldGetDouble("¤BP");
		}
		else
		{
			// On failure the extras are set to zero, and the return value stays at its initial
			// zero.
			firstExtra = 0;
			secondExtra = 0;
			thirdExtra = 0;
		}
		// The query is freed whether or not it succeeded, after every field has been read.
		myQuery.FreeQuery();
		return num;
	}

	/// <summary>
	/// Works like QueryValueWithTotals but uses its own pair of query names and reads a fourth
	/// extra field. All four ref values are overwritten on success and on failure alike.
	/// </summary>
	private double QueryValueWithBreakdown(string fromValue, string toValue, string key, string scope, ref double firstExtra, ref double secondExtra, ref double thirdExtra, ref double fourthExtra)
	{
		System.Collections.Generic.List<QueryParameter> list;
		MyQuery myQuery;
		double num = 0;
		string status;
		string error = "¤BI";
		string name = "¤BB";
		list = new System.Collections.Generic.List<QueryParameter>();
		// The sentinel value of toValue drops the to parameter and selects the query name held in
		// name. Any other value sends all four parameters under the other name.
		if (toValue == "¤BO")
		{
			list.Clear();
			System.Collections.Generic.List<QueryParameter> scopeList = list;
			QueryParameter scopeParameter = new QueryParameter();
			scopeParameter.SetName("¤BY");
			scopeParameter.SetValue(scope);
			scopeList.Add(scopeParameter);
			System.Collections.Generic.List<QueryParameter> fromList = list;
			QueryParameter fromParameter = new QueryParameter();
			fromParameter.SetName("¤BB");
			fromParameter.SetValue(fromValue);
			fromList.Add(fromParameter);
			System.Collections.Generic.List<QueryParameter> keyList = list;
			QueryParameter keyParameter = new QueryParameter();
			keyParameter.SetName("¤BC");
			keyParameter.SetValue(key);
			keyList.Add(keyParameter);
			status = name;
		}
		else
		{
			status = error;
			System.Collections.Generic.List<QueryParameter> scopeList = list;
			QueryParameter scopeParameter = new QueryParameter();
			scopeParameter.SetName("¤BY");
			scopeParameter.SetValue(scope);
			scopeList.Add(scopeParameter);
			System.Collections.Generic.List<QueryParameter> fromList = list;
			QueryParameter fromParameter = new QueryParameter();
			fromParameter.SetName("¤BB");
			fromParameter.SetValue(fromValue);
			fromList.Add(fromParameter);
			System.Collections.Generic.List<QueryParameter> toList = list;
			QueryParameter toParameter = new QueryParameter();
			toParameter.SetName("¤BE");
			toParameter.SetValue(toValue);
			toList.Add(toParameter);
			System.Collections.Generic.List<QueryParameter> keyList = list;
			QueryParameter keyParameter = new QueryParameter();
			keyParameter.SetName("¤BC");
			keyParameter.SetValue(key);
			keyList.Add(keyParameter);
		}
		myQuery = connection.AddQuery(status, list, true);
		// The main value and all four extras are read from the same result record before it is
		// freed.
		if (myQuery.Status)
		{
			num = myQuery.FieldGetDouble("¤ID");
			firstExtra = myQuery.FieldGetDouble("¤I_");
			secondExtra = myQuery.FieldGetDouble("¤BN");
			thirdExtra = myQuery.FieldGetDouble("¤BP");
			fourthExtra = myQuery.FieldGetDouble("¤BS");
		}
		else
		{
			firstExtra = 0;
			secondExtra = 0;
			thirdExtra = 0;
			fourthExtra = 0;
		}
		myQuery.FreeQuery();
		return num;
	}

	/// <summary>
	/// Returns a single numeric field for one key, or zero when the query fails. WriteSummaryRows
	/// calls it once per key, so each key costs its own query.
	/// </summary>
	private double QuerySingleValue(string fromValue, string toValue, string key, string scope)
	{
		System.Collections.Generic.List<QueryParameter> list;
		MyQuery myQuery;
		string status;
		string error = "¤BI";
		string name = "¤BB";
		list = new System.Collections.Generic.List<QueryParameter>();
		double num = 0;
		// Uses the same two query names and the same sentinel rule as QueryValueWithBreakdown, but
		// only the main field is read.
		if (toValue == "¤BO")
		{
			list.Clear();
			System.Collections.Generic.List<QueryParameter> scopeList = list;
			QueryParameter scopeParameter = new QueryParameter();
			scopeParameter.SetName("¤BY");
			scopeParameter.SetValue(scope);
			scopeList.Add(scopeParameter);
			System.Collections.Generic.List<QueryParameter> fromList = list;
			QueryParameter fromParameter = new QueryParameter();
			fromParameter.SetName("¤BB");
			fromParameter.SetValue(fromValue);
			fromList.Add(fromParameter);
			System.Collections.Generic.List<QueryParameter> keyList = list;
			QueryParameter keyParameter = new QueryParameter();
			keyParameter.SetName("¤BC");
			keyParameter.SetValue(key);
			keyList.Add(keyParameter);
			status = name;
		}
		else
		{
			list.Clear();
			System.Collections.Generic.List<QueryParameter> scopeList = list;
			QueryParameter scopeParameter = new QueryParameter();
			scopeParameter.SetName("¤BY");
			scopeParameter.SetValue(scope);
			scopeList.Add(scopeParameter);
			System.Collections.Generic.List<QueryParameter> fromList = list;
			QueryParameter fromParameter = new QueryParameter();
			fromParameter.SetName("¤BB");
			fromParameter.SetValue(fromValue);
			fromList.Add(fromParameter);
			System.Collections.Generic.List<QueryParameter> toList = list;
			QueryParameter toParameter = new QueryParameter();
			toParameter.SetName("¤BE");
			toParameter.SetValue(toValue);
			toList.Add(toParameter);
			System.Collections.Generic.List<QueryParameter> keyList = list;
			QueryParameter keyParameter = new QueryParameter();
			keyParameter.SetName("¤BC");
			keyParameter.SetValue(key);
			keyList.Add(keyParameter);
			status = error;
		}
		myQuery = connection.AddQuery(status, list, true);
		// num keeps its initial zero when Status is false, so a failed lookup adds nothing to the
		// sums in WriteSummaryRows.
		if (myQuery.Status)
		{
			num = myQuery.FieldGetDouble("¤ID");
		}
		myQuery.FreeQuery();
		return num;
	}
}
