/*
 * Builds report files from database records, writes them to a directory and reports the outcome in
 * a dialog. ExportReport runs one selection query and, for each returned record, fills a new
 * ReportWriter with a row tree: header and sender nodes, record fields, a status row from a second
 * query, and a long run of per-record lookups through ReadQueryValue. It then saves one file per
 * record. ExportPeriodReport instead uses one writer for the whole run, adds seven numbered rows
 * for each checked item that has matching records, and saves a single file. Both use the
 * connection, configuration reader, formatter and message translator held in fields, and both show
 * any exception to the user instead of rethrowing it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using App.RecordEditor;
using Shared;

public sealed partial class ReportBuilder
{
	private Window ownerWindow;

	/// <summary>
	/// The database connection, obtained by resolving a string-table key through
	/// NumberFormatter.Resolve and casting the result; every query in this class goes through it.
	/// </summary>
	private readonly MyConnect connection = (MyConnect)NumberFormatter.Resolve(StringTable.GetString(-490489048));
	/// <summary>
	/// Translates string-table keys into the titles and texts shown in every dialog raised here.
	/// </summary>
	private readonly LookupKey messages = new LookupKey((string)NumberFormatter.Resolve(StringTable.GetString(-490489032)));
	/// <summary>
	/// Used to format dates, numbers, padded indexes and file-name parts, and to format SQL date
	/// parameters.
	/// </summary>
	private readonly NumberFormatter numberFormatter = new NumberFormatter();
	private readonly ConfigReader configReader = new ConfigReader();

	public ReportBuilder()
	{
	}

	/// <summary>
	/// Exports one report file per record of the selection query into directory; number is passed
	/// to the per-record status query. Returns true when every record was written or when the id
	/// list is empty, and false after the first failed directory or file write or after an
	/// exception.
	/// </summary>
	public bool ExportReport(Window owner, ObservableCollection<SelectableItem> items, string number, string directory)
	{
		// Starts true, so a selection that yields no ids counts as success.
		bool success = true;

		try
		{
			// profile and version prefix every data row, reportKind goes into the header and the
			// file name, selectSql is a format string that receives the id list, and insertSql is
			// run once per record.
			string profile = StringTable.GetString(-490524094);
			string version = StringTable.GetString(-490524067);
			string reportKind = StringTable.GetString(-490524055);
			int count = 0;
			string selectSql = StringTable.GetString(-490524036);
			string insertSql = StringTable.GetString(-490523998);

			// Configuration values are read once, before the loop, and are repeated in every file.
			string device = configReader.ReadValue(StringTable.GetString(-490495574), null, null, null);
			string documentNumber = configReader.ReadValue(StringTable.GetString(-490501578), null, null, null);
			string documentDate = configReader.ReadValue(StringTable.GetString(-490502469), null, null, null);
			string operatorId = StripSeparators(configReader.ReadValue(StringTable.GetString(-490502808), null, null, null));
			// Builds the id list from the items; it is inserted into selectSql by string.Format
			// rather than passed as a parameter.
			string ids = configReader.ReadValue(items);
			// With an empty id list, no query runs, no dialog is shown and the method returns
			// true.
			if (ids != string.Empty)
			{
				MyQuery query = connection.AddQuery(string.Format(selectSql, ids), new List<QueryParameter>(), true);
				// success is part of the loop condition, so the first failed write stops the
				// export: later records are not written and the summary dialog is skipped.
				while (query.Status && success)
				{
					// The contractor value of the current record is the id for the status query
					// and for every ReadQueryValue lookup.
					string contractor = query.FieldGet(StringTable.GetString(-490498431));

					// Incremented before the file is written, so after a fully successful run it
					// equals the number of files written.
					count++;
					// A new writer for each record, so each file holds only that record's rows.
					ReportWriter writer = new ReportWriter();
					writer.Begin(StringTable.GetString(-490523914));
					writer.Write(StringTable.GetString(-490521309));
					// Write with a parent list adds a node and returns a list that later calls use
					// as the parent; null places the node at the top. The resulting tree is root,
					// then document, holding a header (kind, fixed value, sender with device and
					// operator) and a rows node that receives the data rows.
					List<ReportRow> root = writer.Write(null, new ReportRow(StringTable.GetString(-490521233), null));
					List<ReportRow> document = writer.Write(root, new ReportRow(StringTable.GetString(-490521229), null));
					List<ReportRow> header = writer.Write(document, new ReportRow(StringTable.GetString(-490521211), null));
					writer.Write(header, new ReportRow(StringTable.GetString(-490521183), reportKind, null));
					writer.Write(header, new ReportRow(StringTable.GetString(-490521140), StringTable.GetString(-490521132), null));
					List<ReportRow> sender = writer.Write(header, new ReportRow(StringTable.GetString(-490521106), null));
					writer.Write(sender, new ReportRow(StringTable.GetString(-490521094), device, null));
					writer.Write(sender, new ReportRow(StringTable.GetString(-490521100), operatorId, null));
					List<ReportRow> rows = writer.Write(document, new ReportRow(StringTable.GetString(-490521598), null));
					// Data rows carry profile and version plus a row name and a value.
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521570), device, null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521568), documentNumber, null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521550), documentDate, null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521532), operatorId, null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521514), query.FieldGet(StringTable.GetString(-490494097)), null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521480), StripSeparators(query.FieldGet(StringTable.GetString(-490498554))), null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521462), numberFormatter.FormatValue(query.FieldGetDate(StringTable.GetString(-490498979))), null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521444), query.FieldGet(StringTable.GetString(-490498965)), null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521426), query.FieldGet(StringTable.GetString(-490498851)), null));
					// Two fields of the record are joined with a string-table separator into one
					// value.
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521424), query.FieldGet(StringTable.GetString(-490498837)) + StringTable.GetString(-490490327) + query.FieldGet(StringTable.GetString(-490498823)), null));
					// A date whose year is 1, as in DateTime.MinValue, is treated as absent and
					// its row is left out; any other date is written formatted.
					if (query.FieldGetDate(StringTable.GetString(-490498222)).Year != 1)
					{
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521406), numberFormatter.FormatValue(query.FieldGetDate(StringTable.GetString(-490498222))), null));
					}

					// Second query keyed by contractor and number. Only its Status is used, to
					// choose between two string-table values for the row written next.
					List<QueryParameter> parameters = new List<QueryParameter>();
					QueryParameter idParameter = new QueryParameter();
					idParameter.SetName(StringTable.GetString(-490498611));
					idParameter.SetValue(contractor);
					parameters.Add(idParameter);
					QueryParameter numberParameter = new QueryParameter();
					numberParameter.SetName(StringTable.GetString(-490498583));
					numberParameter.SetValue(number);
					parameters.Add(numberParameter);
					MyQuery check = connection.AddQuery(insertSql, parameters, true);
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490521388), check.Status ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));

					// Released before the lookups start, since each ReadQueryValue opens its own
					// query.
					check.FreeQuery();
					// Each call adds one row, named by its first string, when the lookup for
					// contractor and the second string finds a value. Values that are not found
					// add no row, so the number of rows varies from file to file. Rows appear in
					// the order of these calls.
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521370), StringTable.GetString(-490520822));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520827), StringTable.GetString(-490520791));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520796), StringTable.GetString(-490520760));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520765), StringTable.GetString(-490520745));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520734), StringTable.GetString(-490520714));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520703), StringTable.GetString(-490520683));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520672), StringTable.GetString(-490520652));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520625), StringTable.GetString(-490520621));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520594), StringTable.GetString(-490520590));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521075), StringTable.GetString(-490521071));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521044), StringTable.GetString(-490521040));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521013), StringTable.GetString(-490520993));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520982), StringTable.GetString(-490520962));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520951), StringTable.GetString(-490520931));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520920), StringTable.GetString(-490520900));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520905), StringTable.GetString(-490520869));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520874), StringTable.GetString(-490520838));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490520843), StringTable.GetString(-490522343));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522348), StringTable.GetString(-490522312));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522317), StringTable.GetString(-490522297));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522286), StringTable.GetString(-490522266));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522255), StringTable.GetString(-490522235));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522224), StringTable.GetString(-490522204));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522177), StringTable.GetString(-490522173));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522146), StringTable.GetString(-490522142));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522115), StringTable.GetString(-490522623));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522596), StringTable.GetString(-490522592));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522565), StringTable.GetString(-490522545));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522534), StringTable.GetString(-490522514));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522503), StringTable.GetString(-490522483));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522472), StringTable.GetString(-490522452));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522457), StringTable.GetString(-490522421));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522426), StringTable.GetString(-490522390));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522395), StringTable.GetString(-490521847));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521852), StringTable.GetString(-490521816));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521821), StringTable.GetString(-490521801));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521790), StringTable.GetString(-490521770));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521759), StringTable.GetString(-490521739));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521728), StringTable.GetString(-490521708));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521681), StringTable.GetString(-490521677));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521650), StringTable.GetString(-490521646));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521619), StringTable.GetString(-490521615));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522100), StringTable.GetString(-490522096));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522069), StringTable.GetString(-490522049));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522038), StringTable.GetString(-490522018));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490522007), StringTable.GetString(-490521987));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521976), StringTable.GetString(-490521956));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521961), StringTable.GetString(-490521925));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521930), StringTable.GetString(-490521894));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521899), StringTable.GetString(-490521863));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490521868), StringTable.GetString(-490527464));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527469), StringTable.GetString(-490527449));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527438), StringTable.GetString(-490527418));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527407), StringTable.GetString(-490527387));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527376), StringTable.GetString(-490527356));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527329), StringTable.GetString(-490527325));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527298), StringTable.GetString(-490527294));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527267), StringTable.GetString(-490527263));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527236), StringTable.GetString(-490527744));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527717), StringTable.GetString(-490527697));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527686), StringTable.GetString(-490527666));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527655), StringTable.GetString(-490527635));
					// Twelve passes of four lookups each give 48 more lookups. Row names are
					// formatted with the index through PadNumber(index, 4) and lookup keys with
					// PadNumber(index, 2); for example, index 7 uses PadNumber(7, 4) and
					// PadNumber(7, 2).
					for (int index = 1; index <= 12; index++)
					{
						string field1 = string.Format(StringTable.GetString(-490527624), numberFormatter.PadNumber(index, 4));
						string field2 = string.Format(StringTable.GetString(-490527605), numberFormatter.PadNumber(index, 4));
						string field3 = string.Format(StringTable.GetString(-490527586), numberFormatter.PadNumber(index, 4));
						string field4 = string.Format(StringTable.GetString(-490527583), numberFormatter.PadNumber(index, 4));
						string definition1 = string.Format(StringTable.GetString(-490527564), numberFormatter.PadNumber(index, 2));
						string definition2 = string.Format(StringTable.GetString(-490527552), numberFormatter.PadNumber(index, 2));
						string definition3 = string.Format(StringTable.GetString(-490527524), numberFormatter.PadNumber(index, 2));
						string definition4 = string.Format(StringTable.GetString(-490527512), numberFormatter.PadNumber(index, 2));
						ReadQueryValue(writer, rows, profile, version, contractor, field1, definition1);
						ReadQueryValue(writer, rows, profile, version, contractor, field2, definition2);
						ReadQueryValue(writer, rows, profile, version, contractor, field3, definition3);
						ReadQueryValue(writer, rows, profile, version, contractor, field4, definition4);
					}

					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490527516), StringTable.GetString(-490526968));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490526973), StringTable.GetString(-490526953));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490526942), StringTable.GetString(-490526922));
					ReadQueryValue(writer, rows, profile, version, contractor, StringTable.GetString(-490526911), StringTable.GetString(-490526893));
					// Closing rows hold the configured document date and the current time from
					// DateTime.Now, so two exports of the same record differ in that row.
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490526866), documentDate, null));
					writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490526864), numberFormatter.FormatValue(DateTime.Now), null));
					// The file name is built from reportKind, the formatted device and a formatted
					// field of the current record, then combined with directory.
					string fileName = Path.Combine(directory, string.Format(StringTable.GetString(-490526846), reportKind, numberFormatter.FormatValue(device), numberFormatter.FormatValue(query.FieldGet(StringTable.GetString(-490494097)))));
					// The directory is ensured before writing; on failure an alert naming the file
					// is shown and success ends the loop.
					success = Directories.EnsureExists(fileName);
					if (success)
					{
						// Saves the row tree to the file; a false result shows an alert naming the
						// file.
						success = writer.Write(fileName, true);
						if (!success)
						{
							Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), string.Format(messages.Translate(StringTable.GetString(-490526808)), fileName), MessageKind.Alert);
						}
					}
					else
					{
						Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), string.Format(messages.Translate(StringTable.GetString(-490526800)), fileName), MessageKind.Alert);
					}

					// Moves to the next record; Status turns false after the last one, which ends
					// the loop.
					query.Skip();
				}

				// Freed after the loop, whether it ended by running out of records or by a failed
				// write.
				query.FreeQuery();
				if (success)
				{
					// The summary with the file count appears only when every record was written.
					Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494374)), string.Format(messages.Translate(StringTable.GetString(-490526760)), count), MessageKind.Information);
				}
			}
		}
		catch (Exception ex)
		{
			// Any exception in the export is shown to the user and not rethrown, and the export
			// reports failure.
			Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), ex.Message, MessageKind.Alert);
			success = false;
		}

		return success;
	}

	internal void AppendNote(ReportTarget target, string key, string value, string format, ExportOptions options)
	{
	}

	/// <summary>
	/// Runs a fixed lookup query with recordId and definition as parameters. When a record is
	/// found, it trims one field, writes it under rows as a row named field, and returns that text.
	/// Otherwise it writes nothing and returns an empty string. The query is freed in both cases.
	/// </summary>
	private string ReadQueryValue(ReportWriter writer, List<ReportRow> rows, string profile, string version, string recordId, string field, string definition)
	{
		MyConnect connect = connection;
		string sql = StringTable.GetString(-490526739);
		List<QueryParameter> parameters = new List<QueryParameter>();
		QueryParameter idParameter = new QueryParameter();
		idParameter.SetName(StringTable.GetString(-490527182));
		idParameter.SetValue(recordId);
		parameters.Add(idParameter);
		QueryParameter typeParameter = new QueryParameter();
		typeParameter.SetName(StringTable.GetString(-490527168));
		typeParameter.SetValue(definition);
		parameters.Add(typeParameter);
		string value;
		MyQuery query = connect.AddQuery(sql, parameters, true);
		if (query.Status)
		{
			// Trimming does not suppress the row: a whitespace-only value is still written, as an
			// empty value.
			value = query.FieldGet(StringTable.GetString(-490527138)).Trim();
			writer.Write(rows, new ReportRow(profile, version, field, value, null));
		}
		else
		{
			value = string.Empty;
		}

		query.FreeQuery();
		return value;
	}

	/// <summary>
	/// Writes one file covering every checked item over the period from dateFrom to dateTo,
	/// filtered by catalog. Returns true only when at least one item matched and the file was
	/// saved.
	/// </summary>
	public bool ExportPeriodReport(Window owner, ObservableCollection<SelectableItem> items, string catalog, DateTime dateFrom, DateTime dateTo, string directory)
	{
		// Starts false, unlike ExportReport, so a run where no item matches returns false and
		// shows a warning.
		bool success = false;
		try
		{
			string profile = StringTable.GetString(-490524094);
			string version = StringTable.GetString(-490524067);
			// One writer for the whole run, so the rows of all items accumulate in the same tree.
			ReportWriter writer = new ReportWriter();
			string reportKind = StringTable.GetString(-490527124);
			int count = 0;
			string selectSql = StringTable.GetString(-490527109);
			string device = configReader.ReadValue(StringTable.GetString(-490495574), null, null, null);
			string operatorId = StripSeparators(configReader.ReadValue(StringTable.GetString(-490502808), null, null, null));
			string firstSetting = configReader.ReadValue(StringTable.GetString(-490528484), null, null, null);
			string secondSetting = configReader.ReadValue(StringTable.GetString(-490528467), null, null, null);
			string thirdSetting = StripSeparators(configReader.ReadValue(StringTable.GetString(-490528450), null, null, null));
			List<QueryParameter> parameters = new List<QueryParameter>();
			writer.Begin(StringTable.GetString(-490523914));
			writer.Write(StringTable.GetString(-490521309));
			List<ReportRow> root = writer.Write(null, new ReportRow(StringTable.GetString(-490521233), null));
			List<ReportRow> document = writer.Write(root, new ReportRow(StringTable.GetString(-490521229), null));
			List<ReportRow> header = writer.Write(document, new ReportRow(StringTable.GetString(-490521211), null));
			writer.Write(header, new ReportRow(StringTable.GetString(-490521183), reportKind, null));
			writer.Write(header, new ReportRow(StringTable.GetString(-490521140), StringTable.GetString(-490521132), null));
			List<ReportRow> sender = writer.Write(header, new ReportRow(StringTable.GetString(-490521106), null));
			writer.Write(sender, new ReportRow(StringTable.GetString(-490521094), device, null));
			writer.Write(sender, new ReportRow(StringTable.GetString(-490521100), operatorId, null));
			List<ReportRow> rows = writer.Write(document, new ReportRow(StringTable.GetString(-490521598), null));
			// The operator and third-setting rows are written only when non-empty after
			// StripSeparators; the first and second settings are always written, even when empty.
			if (operatorId != string.Empty)
			{
				writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528433), operatorId, null));
			}

			if (thirdSetting != string.Empty)
			{
				writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528429), thirdSetting, null));
			}

			writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528409), firstSetting, null));
			writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528375), secondSetting, null));
			// Unchecked items are skipped. The parameter list is cleared and refilled for each
			// item, so each query gets exactly four parameters.
			foreach (SelectableItem item in items)
			{
				if (item.Checked)
				{
					parameters.Clear();
					QueryParameter typeParameter = new QueryParameter();
					typeParameter.SetName(StringTable.GetString(-490496450));
					typeParameter.SetValue(item.Id);
					parameters.Add(typeParameter);
					QueryParameter fromParameter = new QueryParameter();
					fromParameter.SetName(StringTable.GetString(-490496436));
					// Both period bounds pass through FormatSqlDate before they are sent as
					// parameters.
					fromParameter.SetValue(numberFormatter.FormatSqlDate(dateFrom));
					parameters.Add(fromParameter);
					QueryParameter toParameter = new QueryParameter();
					toParameter.SetName(StringTable.GetString(-490496436));
					toParameter.SetValue(numberFormatter.FormatSqlDate(dateTo));
					parameters.Add(toParameter);
					QueryParameter catalogParameter = new QueryParameter();
					catalogParameter.SetName(StringTable.GetString(-490496436));
					catalogParameter.SetValue(catalog);
					parameters.Add(catalogParameter);
					MyQuery query = connection.AddQuery(selectSql, parameters, true);
					// An item with no matching records adds no rows and does not advance count, so
					// numbering has no gaps.
					if (query.Status)
					{
						// Identifying values and the date are read from the first record before
						// the counting loop moves past it.
						string contractor = query.FieldGet(StringTable.GetString(-490494097));
						string contractorType = StripSeparators(query.FieldGet(StringTable.GetString(-490498554)));
						string taxId = StripSeparators(query.FieldGet(StringTable.GetString(-490498116)));
						string storeName = StripSeparators(query.FieldGet(StringTable.GetString(-490528357)));
						long rowCount = 0L;
						count++;
						DateTime issueDate = query.FieldGetDate(StringTable.GetString(-490496436));
						// Counts the matching records by skipping until Status turns false; three
						// records give rowCount 3. Only the first record's fields are written.
						while (query.Status)
						{
							rowCount++;
							query.Skip();
						}

						// Row names are a prefix, PadNumber(count, 4) and a suffix. count was
						// already incremented, so the first matched item uses PadNumber(1, 4) and
						// the second PadNumber(2, 4). Each matched item adds seven rows.
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528350), contractor, null));
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528336), contractorType, null));
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528306), taxId, null));
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528292), StringTable.GetString(-490528278), null));
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528286), storeName, null));
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528272), numberFormatter.FormatValue(issueDate), null));
						// The record count is written through FormatNumber(rowCount, 0).
						writer.Write(rows, new ReportRow(profile, version, StringTable.GetString(-490528343) + numberFormatter.PadNumber(count, 4) + StringTable.GetString(-490528754), numberFormatter.FormatNumber(rowCount, 0), null));
					}

					// Freed for every checked item, matched or not.
					query.FreeQuery();
				}
			}

			// The file is written only when some item matched.
			success = count > 0;
			if (success)
			{
				// The file name is built from reportKind, both formatted dates and the formatted
				// device, so runs for the same period and device produce the same name.
				string fileName = Path.Combine(directory, string.Format(StringTable.GetString(-490528740), new object[]
				{
					reportKind,
					numberFormatter.FormatValue(dateFrom),
					numberFormatter.FormatValue(dateTo),
					numberFormatter.FormatValue(device)
				}));
				success = Directories.EnsureExists(fileName);
				if (success)
				{
					success = writer.Write(fileName, true);
					if (success)
					{
						// The success message includes both the item count and the file name.
						Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494374)), string.Format(messages.Translate(StringTable.GetString(-490528730)), count, fileName), MessageKind.Information);
					}
					else
					{
						Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), string.Format(messages.Translate(StringTable.GetString(-490526808)), fileName), MessageKind.Alert);
					}
				}
				else
				{
					Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), string.Format(messages.Translate(StringTable.GetString(-490526800)), fileName), MessageKind.Alert);
				}
			}
			else
			{
				// No match: a warning is shown and no file is written.
				Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490528695)), messages.Translate(StringTable.GetString(-490528697)), MessageKind.Warning);
			}
		}
		catch (Exception ex)
		{
			// Exceptions are shown as an alert and are not rethrown.
			Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), ex.Message, MessageKind.Alert);
		}

		return success;
	}
}
