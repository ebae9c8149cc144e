/*
 * Builds one month's report inside a database transaction and then exports the stored rows to a
 * file. RunMonthlyReport loads line templates for two sections and the period's result rows, fills
 * the header lines from configuration and its arguments, then runs a fixed chain of writer methods
 * for each record. The chain shares the header list, the detail list, the result rows, the
 * per-record type queries and the ref accumulators. The transaction is committed only when the
 * reset and every insert report success, and only then does ExportReportFile run. ExportReportFile
 * queries the stored rows without the transaction, writes a header and grouped blocks, and offers
 * to open the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Shared;

public sealed partial class ReportBuilder {
    /// <summary>
    /// Returns true on every path, including after a rollback or a caught exception, so callers
    /// learn of failures only through the dialogs shown here. The parameters year and month must
    /// parse to a valid calendar month, because both are used to build DateTime values before any
    /// database work starts.
    /// </summary>
    public Boolean RunMonthlyReport(Window window, string year, string month,
                                    string title, string subtitle, string period,
                                    string remark, string signature,
                                    string outputFolder) {
        // headerLines and lineFormat are declared outside the try block; the catch handler does
        // not use them.
        List<ReportLine> headerLines;
        string lineFormat;
        // Stays null until BeginTransaction runs, so the catch handler rolls back only when a
        // transaction was actually started.
        ConfigSection transaction = null;
        // Stored on the instance before anything else, so the window is set even when a later step
        // throws.
        this.ownerWindow = window;
        try {
            MyQuery records;
            string department, companyName;
            List<ReportLine> detailLines;
            List<ResultRow> resultRows;
            MyQuery periodQuery;
            MyQuery[] typeQueries;
            string[] typeLabels;
            string shiftNumber;
            string[] types;
            string keyFormat, amountFormat;
            DateTime periodStart, periodEnd;
            string extraFormat;
            MyQuery lineQuery;
            ResultRow resultRow;
            List<QueryParameter> parameters;
            MyQuery countQuery;
            string percentText;
            bool success;
            MyQuery totalsQuery;
            bool showExtra;
            string lineSql, summarySql, countSql, headerSection, detailSection;
            double baseAmount;
            int firstCount, secondCount;
            // The same string-table entry is the "on" marker for useAlternative, showExtra, each
            // template line's IsActive flag and the per-record skip check. A configured value
            // counts only when it matches that entry exactly, with no trimming.
            bool useAlternative = this.configReader.Lookup(
                                  StringTable.GetString(-490529115), null, null, null) ==
                                  StringTable.GetString(-490494205);
            this.configReader.Lookup(StringTable.GetString(-490524758), null, null, null);
            bool totalFlag;
            // Every SQL text and section name comes from the string table. lineSql serves both
            // template sections. countSql is a format string with one placeholder, filled
            // differently for each of the two count queries.
            string shiftSql = StringTable.GetString(-490529099);
            string typeSql = StringTable.GetString(-490530420);
            string periodSql = StringTable.GetString(-490530746);
            lineSql = StringTable.GetString(-490530586);
            string totalsSql = StringTable.GetString(-490530010);
            summarySql = StringTable.GetString(-490529962);
            string detailSql = StringTable.GetString(-490529877);
            string totalsSqlFirst = StringTable.GetString(-490530213);
            string totalsSqlSecond = StringTable.GetString(-490530114);
            string reportSql = StringTable.GetString(-490479132);
            string totalsFillSql = StringTable.GetString(-490535663);
            string resetSql = StringTable.GetString(-490535600);
            string rowsSql = StringTable.GetString(-490535523);
            string sectionSql = StringTable.GetString(-490535890);
            countSql = StringTable.GetString(-490535764);
            string calculationSql = StringTable.GetString(-490535074);
            string periodReportSql = StringTable.GetString(-490535027);
            // headerSection and detailSection use the same string-table entries that are later
            // passed to ExportReportFile as its section and subSection, so the export reads back
            // the rows written for these two sections.
            headerSection = StringTable.GetString(-490534982);
            detailSection = StringTable.GetString(-490534986);
            // The four type codes are indexed 0 to 3 to match typeQueries, typeLabels and the
            // per-record loop. types[0] is also the fixed type parameter of the records query.
            // types[2] and types[3] are two of the three values that trigger the extra amount
            // line.
            types = new string[] { StringTable.GetString(-490493339), StringTable.GetString(-490493315),
                                   StringTable.GetString(-490493323), StringTable.GetString(-490493299) };
            headerLines = new List<ReportLine>();
            detailLines = new List<ReportLine>();
            resultRows = new List<ResultRow>();
            parameters = new List<QueryParameter>();
            // keyFormat composes a ResultRow key from five values in this order: shift number,
            // year, month, type and a suffix. The period query builds its keys and the label
            // lookup builds its search keys with this same format, so the argument order must stay
            // identical in both places or FindKeyIndex never matches.
            keyFormat = StringTable.GetString(-490534974);
            typeQueries = new MyQuery[4];
            showExtra = this.configReader.Lookup(
                        StringTable.GetString(-490534936), null, null, null) ==
                        StringTable.GetString(-490494205);
            double monthAmount, firstRate, secondRate;
            // An unparsable year or month, or a month outside 1 to 12, makes the DateTime
            // constructor throw. The catch handler then reports it, and because no transaction
            // exists yet, nothing is rolled back.
            DateTime monthStart = new DateTime(this.numberFormatter.ToInt(year),
                                               this.numberFormatter.ToInt(month), 1);
            // The last day comes from DaysInMonth. For example, year 2024 and month 2 give day 29,
            // while year 2023 and month 2 give day 28.
            DateTime monthEnd = new DateTime(this.numberFormatter.ToInt(year),
                                             this.numberFormatter.ToInt(month),
                                             DateTime.DaysInMonth(
                                             monthStart.Year, monthStart.Month));
            // monthAmount reads one of two configuration keys, chosen by whether the month
            // argument equals one specific string. The comparison is an exact string match, so a
            // different spelling of the same month picks the other key.
            monthAmount = this.numberFormatter.ToDouble(
                          this.configReader.GetValue(month == StringTable.GetString(-490472544) ?
                          StringTable.GetString(-490534923) : StringTable.GetString(-490534937), null));
            // baseAmount, firstRate and secondRate are read once here and reused unchanged for
            // every record in the loop.
            baseAmount = this.numberFormatter.ToDouble(this.configReader.GetValue(StringTable.GetString(-490481489), null));
            firstRate = this.numberFormatter.ToDouble(this.configReader.GetValue(StringTable.GetString(-490535420), null));
            secondRate = this.numberFormatter.ToDouble(this.configReader.GetValue(StringTable.GetString(-490535404), null));
            // The period passed to the writers is exactly the calendar month computed above.
            periodStart = monthStart;
            periodEnd = monthEnd;
            // Any non-zero integer in this setting turns the adjustment step on; zero turns it
            // off.
            bool adjusted = this.numberFormatter.ToInt(
                            this.configReader.GetValue(StringTable.GetString(-490535388), null)) != 0;
            // Loads the header-section templates. Status is true while a current row exists and
            // Skip advances. Each line starts with an empty Value, which the ApplyOperation calls
            // fill in later.
            lineQuery = this.connection.AddQuery(lineSql,
                            new List<QueryParameter> {
                            new QueryParameter { Name = StringTable.GetString(-490535371),
                                                 Value = headerSection }
                            }, true);
            while (lineQuery.Status) {
                headerLines.Add(new ReportLine {
                    Section = headerSection,
                    Name = lineQuery.FieldGet(StringTable.GetString(-490535357)),
                    Value = String.Empty,
                    IsActive = lineQuery.FieldGet(StringTable.GetString(-490535343))
                               == StringTable.GetString(-490494205)
                });
                lineQuery.Skip();
            }
            lineQuery.FreeQuery();

            // Same statement and loop as above, for the detail section. Because these Values are
            // cleared for every record, detail lines hold only the current record's output.
            lineQuery = this.connection.AddQuery(lineSql,
                            new List<QueryParameter> {
                            new QueryParameter { Name = StringTable.GetString(-490535371),
                                                 Value = detailSection }
                            }, true);
            while (lineQuery.Status) {
                detailLines.Add(new ReportLine {
                    Section = detailSection,
                    Name = lineQuery.FieldGet(StringTable.GetString(-490535357)),
                    Value = String.Empty,
                    IsActive = lineQuery.FieldGet(StringTable.GetString(-490535343))
                               == StringTable.GetString(-490494205)
                });
                lineQuery.Skip();
            }
            lineQuery.FreeQuery();

            // Opened before the transaction and kept open until after the commit or rollback. The
            // same query object is handed to InsertDetailRows for every record and to
            // InsertAdjustedRows once at the end.
            totalsQuery = this.connection.AddQuery(totalsSql, new List<QueryParameter>(), true);

            // Loads every result row for the year and month into memory. The label lookup searches
            // these rows by key for each record and type, and the writers also receive them.
            periodQuery = this.connection.AddQuery(periodSql,
                              new List<QueryParameter> {
                              new QueryParameter { Name = StringTable.GetString(-490494534), Value = year },
                              new QueryParameter { Name = StringTable.GetString(-490494520), Value = month }
                              }, true);
            while (periodQuery.Status) {
                // Key packs five fields in keyFormat order. Code is trimmed so that trailing
                // padding from the column does not affect later comparisons.
                resultRow = new ResultRow {
                    Key = String.Format(keyFormat,
                                        periodQuery.FieldGet(StringTable.GetString(-490498597)),
                                        periodQuery.FieldGet(StringTable.GetString(-490494534)),
                                        periodQuery.FieldGet(StringTable.GetString(-490494520)),
                                        periodQuery.FieldGet(StringTable.GetString(-490493353)),
                                        periodQuery.FieldGet(StringTable.GetString(-490494816))),
                    Total = periodQuery.FieldGetDouble(StringTable.GetString(-490494155)),
                    Percent = periodQuery.FieldGetDouble(StringTable.GetString(-490494141)),
                    Minimum = periodQuery.FieldGetDouble(StringTable.GetString(-490498445)),
                    Deduction = periodQuery.FieldGetDouble(StringTable.GetString(-490535313)),
                    Extra = periodQuery.FieldGetDouble(StringTable.GetString(-490535299)),
                    Rate = periodQuery.FieldGetDouble(StringTable.GetString(-490535285)),
                    Code = periodQuery.FieldGet(StringTable.GetString(-490535271)).Trim()
                };
                resultRows.Add(resultRow);
                periodQuery.Skip();
            }
            periodQuery.FreeQuery();

            // The record query is filtered by year, month and types[0]. If it returns no row, no
            // transaction is started, nothing is written, and an error dialog is shown instead.
            records = this.connection.AddQuery(shiftSql,
                          new List<QueryParameter> {
                          new QueryParameter { Name = StringTable.GetString(-490498401), Value = year },
                          new QueryParameter { Name = StringTable.GetString(-490498585),
                                               Value = StringTable.GetString(-490493339) },
                          new QueryParameter { Name = StringTable.GetString(-490498583), Value = year },
                          new QueryParameter { Name = StringTable.GetString(-490498481), Value = month }
                          }, true);
            if (records.Status) {
                // These three formats are assigned only on this path, and every writer below
                // depends on them.
                lineFormat = StringTable.GetString(-490503023);
                amountFormat = StringTable.GetString(-490477592);
                extraFormat = StringTable.GetString(-490495515);
                // Reused across records: each entry is overwritten for every type in every record,
                // so no label survives from one record to the next.
                typeLabels = new string[] { String.Empty, String.Empty, String.Empty, String.Empty };
                string labelFirst, labelSecond, labelThird;
                // Configuration values are trimmed first and then passed through StripSeparators
                // before they go into header lines.
                string headerValue1 = StripSeparators(this.configReader.Lookup(
                                      StringTable.GetString(-490535273), null, null, null).Trim());
                string headerValue2 = StripSeparators(this.configReader.Lookup(
                                      StringTable.GetString(-490535257), null, null, null).Trim());
                string headerValue3 = StripSeparators(this.configReader.Lookup(
                                      StringTable.GetString(-490535224), null, null, null).Trim());
                percentText = this.configReader.Lookup(
                              StringTable.GetString(-490495574), null, null, null).Trim();
                companyName = StripSeparators(this.configReader.Lookup(
                              StringTable.GetString(-490502808), null, null, null).Trim());
                department = StripSeparators(this.configReader.Lookup(
                             StringTable.GetString(-490528450), null, null, null).Trim());
                // From here on every statement and configuration lookup passes this transaction,
                // so the reset, the header values and all inserted rows commit or roll back
                // together.
                transaction = this.connection.BeginTransaction();
                // Any non-negative result counts as success, including zero affected rows. Only a
                // negative return value keeps the record loop from running and leads to a
                // rollback.
                success = this.connection.Execute(
                          resetSql,
                          new List<QueryParameter> {
                          new QueryParameter { Name = StringTable.GetString(-490535226), Value = year },
                          new QueryParameter { Name = StringTable.GetString(-490535212), Value = month }
                          }, transaction) >= 0;
                ApplyOperation(headerLines, StringTable.GetString(-490521568), lineFormat, companyName);
                ApplyOperation(headerLines, StringTable.GetString(-490521550), lineFormat, headerValue1);
                ApplyOperation(headerLines, StringTable.GetString(-490521532), lineFormat, department);
                ApplyOperation(headerLines, StringTable.GetString(-490521480), lineFormat, headerValue2);
                ApplyOperation(headerLines, StringTable.GetString(-490521462), lineFormat, headerValue3);
                labelThird = labelSecond = labelFirst = String.Empty;
                // With no department, the whole percentText goes into a single header line.
                // Otherwise SplitLabel fills up to three parts by ref, and any part it leaves
                // untouched keeps the empty value assigned just above.
                if (department == String.Empty) {
                    ApplyOperation(headerLines, StringTable.GetString(-490526245), lineFormat, percentText);
                } else {
                    SplitLabel(percentText, ref labelFirst, ref labelSecond, ref labelThird);
                    ApplyOperation(headerLines, StringTable.GetString(-490521444), lineFormat, labelFirst);
                    ApplyOperation(headerLines, StringTable.GetString(-490521426), lineFormat, labelSecond);
                    ApplyOperation(headerLines, StringTable.GetString(-490521424), lineFormat, labelThird);
                }
                // These six values are looked up inside the transaction, so they can reflect
                // changes made earlier in it, such as the reset.
                ApplyOperation(headerLines, StringTable.GetString(-490526697), lineFormat,
                               this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490501578), null));
                ApplyOperation(headerLines, StringTable.GetString(-490526663), lineFormat,
                               this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490502469), null));
                ApplyOperation(headerLines, StringTable.GetString(-490526645), lineFormat,
                               this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490527888), null));
                ApplyOperation(headerLines, StringTable.GetString(-490526627), lineFormat,
                               this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490527859), null));
                ApplyOperation(headerLines, StringTable.GetString(-490526609), lineFormat,
                               this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490527846), null));
                ApplyOperation(headerLines, StringTable.GetString(-490535198), lineFormat,
                               this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490528484), null));
                ApplyOperation(headerLines, StringTable.GetString(-490535180), lineFormat,
                               StripSeparators(this.configReader.Lookup(transaction,
                                                        StringTable.GetString(-490528467), null)));
                // The month's first and last days, formatted by the same formatter used for the
                // export header.
                ApplyOperation(headerLines, StringTable.GetString(-490536698), lineFormat,
                               this.numberFormatter.Format(monthStart));
                ApplyOperation(headerLines, StringTable.GetString(-490536664), lineFormat,
                               this.numberFormatter.Format(monthEnd));
                ApplyOperation(headerLines, StringTable.GetString(-490526493), lineFormat, title);
                ApplyOperation(headerLines, StringTable.GetString(-490526475), lineFormat, subtitle);
                ApplyOperation(headerLines, StringTable.GetString(-490536646), lineFormat, period);
                // Gets a fixed text only when the showExtra setting matches the on marker;
                // otherwise it gets an empty string.
                ApplyOperation(headerLines, StringTable.GetString(-490536628), lineFormat,
                               showExtra ? StringTable.GetString(-490525323) : String.Empty);
                ApplyOperation(headerLines, StringTable.GetString(-490536610), lineFormat, remark);
                ApplyOperation(headerLines, StringTable.GetString(-490536608), lineFormat, signature);
                // Both counts stay 0 when their query returns no row.
                firstCount = 0;
                secondCount = 0;
                // countSql is formatted with a different string for each of the two count queries,
                // while both use the same year and month parameters.
                countQuery = this.connection.AddQuery(
                                 String.Format(countSql, StringTable.GetString(-490503023)),
                                 new List<QueryParameter> {
                                 new QueryParameter { Name = StringTable.GetString(-490498583), Value = year },
                                 new QueryParameter { Name = StringTable.GetString(-490498481), Value = month }
                                 }, true, transaction);
                if (countQuery.Status) {
                    firstCount = this.numberFormatter.ToInt(countQuery.FieldGet(StringTable.GetString(-490494522)));
                }
                countQuery.FreeQuery();
                countQuery = this.connection.AddQuery(
                                 String.Format(countSql, StringTable.GetString(-490497330)),
                                 new List<QueryParameter> {
                                 new QueryParameter { Name = StringTable.GetString(-490498583), Value = year },
                                 new QueryParameter { Name = StringTable.GetString(-490498481), Value = month }
                                 }, true, transaction);
                if (countQuery.Status) {
                    secondCount = this.numberFormatter.ToInt(countQuery.FieldGet(StringTable.GetString(-490494522)));
                }
                countQuery.FreeQuery();
                // The marker line is set only when the first count is positive and the second is
                // zero. For example, counts 3 and 0 set it, while 3 and 1, or 0 and 0, leave it
                // unset.
                if (firstCount > 0) {
                    if (secondCount == 0) {
                        ApplyOperation(headerLines, StringTable.GetString(-490536590), lineFormat,
                                       StringTable.GetString(-490496323));
                    }
                }
                // Both of these run once, before any record is processed, and write through the
                // same transaction.
                FillReportTotals(transaction, headerLines, year, month, lineFormat, companyName,
                                 department, totalsFillSql, showExtra);
                WriteQuerySection(transaction, headerLines, year, month, sectionSql, lineFormat,
                                  companyName, department);
                // Company and department go into six more header keys after the two calls above.
                ApplyOperation(headerLines, StringTable.GetString(-490532209), lineFormat, companyName);
                ApplyOperation(headerLines, StringTable.GetString(-490532207), lineFormat, department);
                ApplyOperation(headerLines, StringTable.GetString(-490536572), lineFormat, companyName);
                ApplyOperation(headerLines, StringTable.GetString(-490536554), lineFormat, department);
                ApplyOperation(headerLines, StringTable.GetString(-490536520), lineFormat, companyName);
                ApplyOperation(headerLines, StringTable.GetString(-490536502), lineFormat, department);
                // The loop stops at the first failed InsertDetailRows. Any records after that
                // point are never processed, and the transaction is then rolled back below.
                while (success && records.Status) {
                    // A record is skipped when its configured flag, looked up inside the
                    // transaction, equals the on marker. Skip must run before continue, because
                    // without it the loop would test the same row forever.
                    if (this.configReader.Lookup(StringTable.GetString(-490536484),
                                                 StringTable.GetString(-490536489),
                                                 records.FieldGet(StringTable.GetString(-490536475)),
                                                 StringTable.GetString(-490536461), transaction)
                            == StringTable.GetString(-490494205)) {
                        records.Skip();
                        continue;
                    }
                    // These accumulators start at zero for every shift. They are passed by ref
                    // through both WriteSummaryRows calls, so values from one shift never
                    // carry into the next.
                    bool rowFlag = false;
                    // totalFlag is declared outside the loop but reset here for each record before
                    // WriteSummaryRows sets it by ref.
                    totalFlag = false;
                    double firstTotal = 0d;
                    double secondTotal = 0d;
                    double thirdTotal = 0d;
                    shiftNumber = records.FieldGet(StringTable.GetString(-490498611));
                    // For each type, the shared parameters list is cleared and rebuilt, so no
                    // parameter from the previous type is left in it. typeQueries[i] stays open
                    // after the label is read, because the writers receive the whole array.
                    for (int i = 0; i < 4; i++) {
                        parameters.Clear();
                        parameters.Add(new QueryParameter {
                            Name = StringTable.GetString(-490498401),
                            Value = year
                        });
                        parameters.Add(new QueryParameter {
                            Name = StringTable.GetString(-490498611),
                            Value = shiftNumber
                        });
                        parameters.Add(new QueryParameter {
                            Name = StringTable.GetString(-490498585),
                            Value = types[i]
                        });
                        parameters.Add(new QueryParameter {
                            Name = StringTable.GetString(-490498583),
                            Value = year
                        });
                        parameters.Add(new QueryParameter {
                            Name = StringTable.GetString(-490498481),
                            Value = month
                        });
                        typeQueries[i] = this.connection.AddQuery(typeSql,
                                                                  parameters, true, transaction);
                        if (typeQueries[i].Status) {
                            // The label is chosen in order: a fixed label if a result row exists
                            // with the first suffix, else another fixed label for the second
                            // suffix, else the type query's own field. When rows exist for both
                            // suffixes, the first suffix wins.
                            if (FindKeyIndex(resultRows, String.Format(keyFormat,
                                                     shiftNumber, year,
                                                     month,
                                                     types[i],
                                                     StringTable.GetString(-490536959))) >= 0) {
                                typeLabels[i] = StringTable.GetString(-490536932);
                            } else if (FindKeyIndex(
                                            resultRows,
                                            String.Format(
                                                             keyFormat,
                                                             shiftNumber,
                                                             year,
                                                             month,
                                                             types[i],
                                                             StringTable.GetString(-490536937)))
                                         >= 0) {
                                typeLabels[i] = StringTable.GetString(-490536926);
                            }
                            else {
                                typeLabels[i] = typeQueries[i].FieldGet(
                                                     StringTable.GetString(-490494161));
                            }
                        } else {
                            // A type with no row for this record gets an empty label, so the
                            // writers can tell which types are absent.
                            typeLabels[i] = String.Empty;
                        }
                    }
                    // Clears the detail values so the writers start each record from empty detail
                    // lines.
                    foreach (ReportLine detailLine in detailLines) {
                        detailLine.Value = String.Empty;
                    }
                    // The same fixed value is applied with amountFormat at the start of every
                    // record.
                    ApplyOperation(headerLines, StringTable.GetString(-490536899), amountFormat,
                                   StringTable.GetString(-490496323));
                    // The extra line is set when the record's field equals one of three values,
                    // two of which are types[2] and types[3].
                    if (records.FieldGet(StringTable.GetString(-490526168))
                            == StringTable.GetString(-490503138)
                            || records.FieldGet(StringTable.GetString(-490526168))
                            == StringTable.GetString(-490493323)
                            || records.FieldGet(StringTable.GetString(-490526168))
                            == StringTable.GetString(-490493299)) {
                        ApplyOperation(headerLines, StringTable.GetString(-490536881), amountFormat,
                                       StringTable.GetString(-490496323));
                    }
                    // The order of these calls matters. firstTotal, secondTotal, thirdTotal and
                    // rowFlag reach the second WriteSummaryRows only through the refs filled by
                    // the first one, which calculates them. totalFlag, also set there by ref, is then passed by value
                    // to AppendQueryReport.
                    WriteRecordDetails(transaction, detailLines, year, month, records,
                                       lineFormat, companyName, department, percentText,
                                       periodStart, periodEnd);
                    WriteSummaryRows(transaction, detailLines, resultRows, year, month, records,
                                    shiftNumber, lineFormat, amountFormat, extraFormat,
                                    companyName, department, percentText, periodStart, periodEnd,
                                    typeLabels, types, keyFormat, ref firstTotal, ref secondTotal,
                                    ref thirdTotal, ref rowFlag, ref totalFlag,
                                    calculationSql, typeQueries);
                    WriteSummaryRows(transaction, headerLines, detailLines, resultRows, year, month,
                                     records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                     companyName, department, percentText, periodStart, periodEnd,
                                     typeLabels, types, keyFormat, ref firstTotal, ref secondTotal,
                                     ref thirdTotal, ref rowFlag, summarySql, typeQueries);
                    // The remaining writers receive the same shared lists, labels and open type
                    // queries. They differ in their SQL texts and in the configuration values
                    // passed at the end of each call.
                    WriteDetailRows(transaction, headerLines, detailLines, resultRows, year, month,
                                    records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                    companyName, department, periodStart, periodEnd,
                                    typeLabels, types, keyFormat, summarySql, detailSql,
                                    typeQueries);
                    // firstRate, baseAmount and showExtra are the values read before the loop,
                    // identical for every record.
                    WriteTotalRows(transaction, headerLines, detailLines, resultRows, year, month,
                                   records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                   companyName, department, periodStart, periodEnd,
                                   typeLabels, types, keyFormat, totalsSqlFirst, totalsSqlSecond,
                                   typeQueries, firstRate, baseAmount, showExtra);
                    AppendQueryReport(transaction, headerLines, detailLines, resultRows, year, month,
                                      records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                      companyName, department, periodStart, periodEnd,
                                      typeLabels, types, keyFormat, reportSql, typeQueries,
                                      monthAmount, totalFlag);
                    AppendAmountRows(transaction, headerLines, detailLines, resultRows, year, month,
                                     records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                     companyName, department, periodStart, periodEnd,
                                     typeLabels, types, keyFormat, typeQueries);
                    AppendDetailRows(transaction, headerLines, detailLines, resultRows, year, month,
                                     records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                     companyName, department, periodStart, periodEnd,
                                     typeLabels, types, keyFormat, typeQueries, secondRate);
                    // useAlternative comes from the configuration comparison made at the start and
                    // is the same for every record.
                    AppendTotalRows(transaction, headerLines, detailLines, resultRows, year, month,
                                    records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                    companyName, department, periodStart, periodEnd,
                                    typeLabels, types, keyFormat, typeQueries, useAlternative);
                    AppendSummaryRows(transaction, headerLines, detailLines, resultRows, year, month,
                                      records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                      companyName, department, periodStart, periodEnd,
                                      typeLabels, types, keyFormat, typeQueries);
                    BuildPeriodReport(transaction, headerLines, detailLines, resultRows, year, month,
                                      records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                      companyName, department, periodStart, periodEnd,
                                      typeLabels, types, keyFormat, typeQueries,
                                      periodReportSql, baseAmount);
                    BuildQueryRows(transaction, headerLines, detailLines, resultRows, year, month,
                                   records, shiftNumber, lineFormat, amountFormat, extraFormat,
                                   companyName, department, periodStart, periodEnd,
                                   typeLabels, types, keyFormat, typeQueries, rowsSql);
                    // The record's success decides whether the loop continues. The record is still
                    // advanced with Skip afterwards, even when the insert fails.
                    success = InsertDetailRows(transaction, headerLines, detailLines, resultRows,
                                               shiftNumber, year, month, lineFormat, amountFormat,
                                               extraFormat, typeQueries, totalsQuery);
                    records.Skip();
                }
                // Adjusted rows are inserted once, after all records, and only when every record
                // succeeded.
                if (success) {
                    success = InsertAdjustedRows(transaction, headerLines, detailLines, year, month,
                                                 lineFormat, totalsQuery, adjusted);
                    if (success) {
                        // Commit comes before ExportReportFile because the export queries run
                        // without the transaction. A commit that fails writes no file.
                        if (this.connection.Commit(transaction)) {
                            // The export is passed the string-table entries of headerSection and
                            // detailSection, so it reads back the two sections written here. Its
                            // return value is not checked. When Commit returns false, neither the
                            // export nor a rollback call follows.
                            ExportReportFile(window, outputFolder, year, month,
                                             StringTable.GetString(-490536879),
                                             StringTable.GetString(-490534982),
                                             StringTable.GetString(-490534986));
                        }
                    } else {
                        // A failed adjustment insert discards the whole month, including the reset
                        // and all detail rows.
                        this.connection.Rollback(transaction);
                    }
                } else {
                    this.connection.Rollback(transaction);
                }
                // Freed only on this path, after the transaction has ended.
                totalsQuery.FreeQuery();
            } else {
                // Shown when the record query returned nothing. No transaction was begun on this
                // path.
                Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                                    this.messages.Get(StringTable.GetString(-490536852)),
                                    MessageKind.Error);
            }
            // Runs whether or not the record query had rows.
            records.FreeQuery();
        } catch (Exception ex) {
            // Rolls back only if BeginTransaction was reached. An exception thrown before that
            // point shows the dialog without touching the database.
            if (transaction != null) {
                this.connection.Rollback(transaction);
            }
            Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                                ex.Message, MessageKind.Error);
        }
        return true;
    }

    /// <summary>
    /// Writes a file from rows already stored for section and subSection, running every query
    /// without a transaction. Always returns true; failures appear only as dialogs.
    /// </summary>
    public Boolean ExportReportFile(Window window, string folder, string year,
                                    string month, string reportName, string section,
                                    string subSection) {
        // The wait cursor is reset after the try/catch, so it is restored whether the body
        // finishes normally or throws.
        Mouse.OverrideCursor = Cursors.Wait;
        try {
            List<QueryParameter> parameters;
            string text;
            FileWriter writer;
            MyQuery rows, nameQuery, groups;
            string fileName;
            ReportWriter reportWriter;
            // percentText, company and department are read from configuration again here instead
            // of being passed in. For company and department, StripSeparators runs before Trim.
            string percentText = this.configReader.Lookup(
                                 StringTable.GetString(-490495574), null, null, null).Trim();
            string companyName = StripSeparators(this.configReader.Lookup(
                                 StringTable.GetString(-490502808), null, null, null)).Trim();
            string lineEnd;
            MyQuery customerQuery;
            string groupKey;
            string department = StripSeparators(this.configReader.Lookup(
                                StringTable.GetString(-490528450), null, null, null)).Trim();
            bool found = false;
            string rowFormat, footer, groupSql, nameSql;
            string[] nameKinds;
            string firstName, secondName, command, headerFormat, groupHeaderFormat,
                   customerSql, currentDirectory;
            // The period bounds are derived the same way as in RunMonthlyReport, so the same
            // invalid year or month throws and lands in the catch below.
            DateTime periodStart = new DateTime(this.numberFormatter.ToInt(year),
                                                this.numberFormatter.ToInt(month), 1);
            DateTime periodEnd = new DateTime(periodStart.Year, periodStart.Month,
                                 DateTime.DaysInMonth(periodStart.Year, periodStart.Month));
            // The name is built from the report name, year, month and formatted percentText.
            // Replace runs on the formatted name before Combine, so spaces in the name become
            // underscores while spaces in the folder path are kept.
            fileName = Path.Combine(folder, String.Format(
                                    StringTable.GetString(-490536834),
                                                   reportName, year,
                                                   month,
                                                   this.numberFormatter.Format(percentText)
                             ).Replace(' ', '_'));
            Directories.Ensure(fileName);
            writer = new FileWriter(fileName, 512);
            // FileMode.Create overwrites an existing file of the same name. When Open fails, the
            // file name is shown in the error dialog.
            if (writer.Open(FileMode.Create)) {
                reportWriter = new ReportWriter();
                headerFormat = StringTable.GetString(-490536825);
                lineEnd = StringTable.GetString(-490535961);
                rowFormat = StringTable.GetString(-490536418);
                groupHeaderFormat = StringTable.GetString(-490536375);
                footer = StringTable.GetString(-490533536);
                groupSql = StringTable.GetString(-490533495);
                nameSql = StringTable.GetString(-490533389);
                customerSql = StringTable.GetString(-490533768);
                nameKinds = new string[] { StringTable.GetString(-490528409),
                                           StringTable.GetString(-490528375) };
                parameters = new List<QueryParameter>();
                // companyName goes through StripSeparators a second time.
                companyName = StripSeparators(companyName);
                parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533739), Value = year });
                parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535226), Value = month });
                parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535212), Value = section });
                // The same groupSql text serves both the header-section query and the subsection
                // query, each with its own parameter list.
                groups = this.connection.AddQuery(groupSql, parameters, true);
                if (groups.Status) {
                    // Written once, before the section's rows, with the encoded percentText and
                    // the formatted period bounds.
                    text = String.Format(headerFormat, section,
                                         reportWriter.Encode(percentText),
                                         companyName, department,
                                         this.numberFormatter.Format(periodStart),
                                         this.numberFormatter.Format(periodEnd));
                    writer.Write(text, 0, text.Length);
                    // One rowFormat line per header-section row: a code field and the encoded,
                    // trimmed text.
                    while (groups.Status) {
                        text = String.Format(rowFormat,
                                             groups.FieldGet(StringTable.GetString(-490533725)),
                                             reportWriter.Encode(groups.FieldGet(
                                                 StringTable.GetString(-490533711)).Trim()));
                        writer.Write(text, 0, text.Length);
                        groups.Skip();
                    }
                    writer.Write(lineEnd, 0, lineEnd.Length);
                    parameters.Clear();
                    parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535226), Value = year });
                    parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535212), Value = month });
                    parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533681), Value = subSection });
                    // Rows are consumed in blocks of consecutive equal keys. Rows with the same
                    // key that are not adjacent would produce a second block.
                    rows = this.connection.AddQuery(groupSql, parameters, true);
                    if (rows.Status) {
                        while (rows.Status) {
                            // The key of the block's first row drives the two name lookups and the
                            // customer lookup for the whole block.
                            groupKey = rows.FieldGet(StringTable.GetString(-490533739));
                            parameters.Clear();
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533739), Value = groupKey });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535226), Value = year });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535212), Value = month });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533681), Value = subSection });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533725), Value = nameKinds[0] });
                            // The two lookups differ only in the name kind. A kind with no row
                            // gives an empty name in the block header.
                            nameQuery = this.connection.AddQuery(nameSql, parameters, true);
                            if (nameQuery.Status) {
                                firstName = nameQuery.FieldGet(StringTable.GetString(-490533711));
                            } else {
                                firstName = String.Empty;
                            }
                            nameQuery.FreeQuery();
                            parameters.Clear();
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533739), Value = groupKey });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535226), Value = year });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490535212), Value = month });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533681), Value = subSection });
                            parameters.Add(new QueryParameter { Name = StringTable.GetString(-490533725), Value = nameKinds[1] });
                            nameQuery = this.connection.AddQuery(nameSql, parameters, true);
                            if (nameQuery.Status) {
                                secondName = nameQuery.FieldGet(StringTable.GetString(-490533711));
                            } else {
                                secondName = String.Empty;
                            }
                            nameQuery.FreeQuery();
                            // The key is read again from the current row. At this point that row
                            // is still the block's first row, so the value equals groupKey.
                            customerQuery = this.connection.AddQuery(customerSql,
                                                new List<QueryParameter> {
                                                new QueryParameter {
                                                    Name = StringTable.GetString(-490498431),
                                                    Value = rows.FieldGet(StringTable.GetString(-490533739))
                                                }
                                                }, true);
                            // found becomes true once any block has a customer row. The
                            // confirmation prompt below depends on it.
                            if (customerQuery.Status) {
                                found = true;
                                text = String.Format(groupHeaderFormat, subSection,
                                                     reportWriter.Encode(percentText),
                                                     companyName, department,
                                                     reportWriter.Encode(customerQuery.FieldGet(
                                                         StringTable.GetString(-490494097)).Trim()),
                                                     customerQuery.FieldGet(StringTable.GetString(-490498554)),
                                                     firstName, secondName);
                                writer.Write(text, 0, text.Length);
                                // The block's first row always matches groupKey, so this loop, and
                                // the skip loop below, advance at least one row. That guarantees
                                // the outer loop finishes.
                                while (rows.Status && groupKey == rows.FieldGet(StringTable.GetString(-490533739))) {
                                    text = String.Format(rowFormat,
                                                         rows.FieldGet(StringTable.GetString(-490533725)),
                                                         reportWriter.Encode(rows.FieldGet(
                                                             StringTable.GetString(-490533711))));
                                    writer.Write(text, 0, text.Length);
                                    rows.Skip();
                                }
                                writer.Write(lineEnd, 0, lineEnd.Length);
                            } else {
                                // A block without a customer row is passed over completely, so it
                                // leaves no trace in the file.
                                while (rows.Status && groupKey == rows.FieldGet(StringTable.GetString(-490533739))) {
                                    rows.Skip();
                                }
                            }
                            customerQuery.FreeQuery();
                        }
                    }
                    // The footer is written whether or not any block was written.
                    writer.Write(footer, 0, footer.Length);
                    writer.Close();
                    rows.FreeQuery();
                    // When no block had a customer row, the file has still been written with its
                    // header and footer, but the open prompt is replaced by an error dialog.
                    if (found) {
                        if (Dialogs.Ask(window, this.messages.Get(StringTable.GetString(-490494374)),
                                        String.Format(this.messages.Get(StringTable.GetString(-490533667)),
                                                      percentText, fileName), MessageKind.Question)) {
                            // The current directory is saved before the launch and restored after
                            // the attempt, whether LaunchApplication succeeded or threw.
                            currentDirectory = Directory.GetCurrentDirectory();
                            command = String.Format(StringTable.GetString(-490529127), fileName);
                            try {
                                LaunchApplication(window, command);
                            } catch (Exception launchError) {
                                // The launch error message is shown together with the full command
                                // text.
                                Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                                     launchError.Message + StringTable.GetString(-490496363) + command,
                                     MessageKind.Error);
                            }
                            Directory.SetCurrentDirectory(currentDirectory);
                        }
                    } else {
                        Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                                 String.Format(this.messages.Get(StringTable.GetString(-490533653))),
                                 MessageKind.Error);
                    }
                } else {
                    // Shown when the header section has no rows. In that case the file receives
                    // nothing beyond what Open produced.
                    Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                             String.Format(this.messages.Get(StringTable.GetString(-490533635))),
                             MessageKind.Error);
                }
                groups.FreeQuery();
                writer.Close();
            } else {
                Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                         String.Format(this.messages.Get(StringTable.GetString(-490533105)), fileName),
                         MessageKind.Error);
            }
        } catch (Exception ex) {
            // Catches any failure in the export, including errors from the file path or the
            // queries, and shows its message. It does not rethrow.
            Dialogs.ShowMessage(window, this.messages.Get(StringTable.GetString(-490494365)),
                     ex.Message, MessageKind.Error);
        }
        Mouse.OverrideCursor = null;
        return true;
    }
}
