/*
 * Exports one report file per checked client for a chosen year and month. A single ReportWriter
 * tree is built first: a header branch with sender and period sub-nodes, and a data branch. For
 * each checked item a client query supplies identity rows, and one client field then picks a
 * layout: one month read directly, three months with a period query per month, or a three-month
 * range read with one query. QueryTotals, QueryBalances and QueryPeriodBalances supply the
 * amounts. Header rows are added last, the writer is saved, and the user may then open the last
 * file name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using App.RecordEditor;
using Shared;
using Shared.Data;
using Shared.Other;

public sealed partial class ReportBuilder {
    /// <summary>
    /// Returns true only when at least one client file was saved. Failures inside are shown to the
    /// user through Dialogs, with owner as the parent window, and are not rethrown. year and month
    /// arrive as text: the raw strings go into query parameters and the file name, while
    /// numberFormatter.ToInt converts them wherever a DateTime or month arithmetic is needed.
    /// folder is the directory used for every file written in this call.
    /// </summary>
    public bool ExportReports(Window owner, ObservableCollection<SelectableItem> items, string year, string month, string folder) {
        ReportWriter writer;
        List<ReportRow> dataNode;
        string groupName, rowName;
        MyQuery client, extraQuery, periodQuery;
        double amount;
        DateTime date;
        List<QueryParameter> parameters;
        QueryParameter parameter;
        string prefix, index, monthText, fromMonth, toMonth;
        int monthNumber;
        string clientNumber;
        double monthTotal, blockTotal, periodTotal;
        string fileName;
        bool hasPrimary;
        // Starts false, so an empty selection or an exception before any save returns false. The
        // same variable also holds the PrepareFile and Save results inside the loop and is
        // overwritten by the saved-count test after it. If an exception escapes after a successful
        // save, the value it held at that moment is what the method returns.
        bool result = false;
        try {
            DateTime periodEnd;
            string senderNumber;
            DateTime periodStart;
            bool hasSecondary, hasTertiary;
            List<ReportRow> headerNode;
            // reportType is used twice: as the value of a fixed header row and as the first
            // argument of both file name formats, so it becomes the start of every file name.
            string reportType = StringTable.GetString(-490524769);
            // groupName and rowName are the first two arguments of every data row added under
            // dataNode, so all per-client rows share this group and row naming and differ only by
            // key and value.
            groupName = StringTable.GetString(-490524094);
            rowName = StringTable.GetString(-490524067);
            writer = new ReportWriter();
            List<ReportRow> senderNode;
            string periodQueryName, firstPart, secondPart;
            int savedCount, intValue, blockIndex, rowNumber;
            double firstSum, secondSum;
            int entryNumber;
            List<ReportRow> bodyNode, periodNode;
            double partOne;
            string reference, officeCode;
            // officeId, like the other configuration values read before the loop, is read once and
            // shared by every client. Its row is written only when the value is not blank after
            // trimming, so a blank setting simply omits the row.
            string officeId = configReader.ReadString(StringTable.GetString(-490524758), null, null, null);
            string prefixPart, officeName, fileStamp;
            double ratePercent, partTwo, partThree, partFour;
            string periodCode, periodLabel, periodNumber, command;
            List<ReportRow> documentNode;
            // The four query names are resolved once. clientQueryName drives the per-item client
            // row. periodQueryName is used by all three layouts. extraQueryName feeds the
            // single-month extra section, and periodExtraQueryName feeds the numbered extra rows
            // of the range layout.
            string clientQueryName = StringTable.GetString(-490524742);
            periodQueryName = StringTable.GetString(-490525104);
            string extraQueryName = StringTable.GetString(-490524973);
            string periodExtraQueryName = StringTable.GetString(-490526428);
            // fileName keeps the last name built inside the loop. It is not reset per client, and
            // the closing dialog and launch command both use it.
            fileName = string.Empty;
            // savedCount rises only when Save returns true. Its final value alone decides whether
            // the method reports success and offers to open the file.
            savedCount = 0;
            // fileStamp is read as text and later passed through numberFormatter.FormatDate to
            // form the last part of each file name. It is read once, so every file written in one
            // call carries the same stamp.
            fileStamp = configReader.ReadString(StringTable.GetString(-490495574), null, null, null);
            // ratePercent is applied as a percentage of a base amount in two layouts: amount / 100
            // * ratePercent. With a rate of 21 and an amount of 2000, the rate row shows 420.
            ratePercent = numberFormatter.ToDouble(configReader.ReadSetting(StringTable.GetString(-490481489), null));
            // One parameter list serves every query in the method. Each query build starts with
            // Clear, so parameters from the client query never leak into the period or extra
            // queries, or the other way round.
            parameters = new List<QueryParameter>();
            // senderNumber and officeCode pass through StripSeparators before use. officeName is
            // used exactly as read, and its row is written only when it is not empty.
            senderNumber = StripSeparators(configReader.ReadString(StringTable.GetString(-490502808), null, null, null));
            officeCode = StripSeparators(configReader.ReadString(StringTable.GetString(-490528467), null, null, null));
            officeName = configReader.ReadString(StringTable.GetString(-490528484), null, null, null);
            // Begin and SetRoot run once, before any node is added. All later AddNode calls for
            // every client go into this one writer.
            writer.Begin(StringTable.GetString(-490523914));
            writer.SetRoot(StringTable.GetString(-490521309));
            // Node tree: documentNode is added with a null parent, bodyNode sits under it, and
            // headerNode and dataNode sit under bodyNode. Each AddNode returns the List<ReportRow>
            // that later calls pass as the parent handle.
            documentNode = writer.AddNode(null, new ReportRow(StringTable.GetString(-490521233), null));
            bodyNode = writer.AddNode(documentNode, new ReportRow(StringTable.GetString(-490521229), null));
            headerNode = writer.AddNode(bodyNode, new ReportRow(StringTable.GetString(-490521211), null));
            // These two header rows are written once for the whole export, not per client: one
            // carries reportType, the other a fixed table value.
            writer.AddNode(headerNode, new ReportRow(StringTable.GetString(-490521183), reportType, null));
            writer.AddNode(headerNode, new ReportRow(StringTable.GetString(-490521140), StringTable.GetString(-490526311), null));
            // senderNode and periodNode are created empty here. Each processed client appends
            // three sender rows and two period rows to them after its layout branch.
            senderNode = writer.AddNode(headerNode, new ReportRow(StringTable.GetString(-490521106), null));
            periodNode = writer.AddNode(headerNode, new ReportRow(StringTable.GetString(-490526317), null));
            // dataNode receives every per-client data row. Nothing in this method removes nodes
            // between clients, so rows from earlier clients stay in the tree when later clients
            // are added and saved.
            dataNode = writer.AddNode(bodyNode, new ReportRow(StringTable.GetString(-490521598), null));
            // Only items with Checked set are processed. Unchecked items cause no query, no rows
            // and no file. With no checked item the loop does nothing, and the method ends with
            // the message for the nothing-saved case.
            foreach (SelectableItem item in items) {
                if (item.Checked) {
                    // The client query takes two parameters, item.Id and year. month is not part
                    // of this lookup and is used only by the later queries.
                    parameters.Clear();
                    parameter = new QueryParameter();
                    parameter.SetName(StringTable.GetString(-490498431));
                    parameter.SetValue(item.Id);
                    parameters.Add(parameter);
                    parameter = new QueryParameter();
                    parameter.SetName(StringTable.GetString(-490498401));
                    parameter.SetValue(year);
                    parameters.Add(parameter);
                    // The client query is opened per checked item and freed at the end of that
                    // item, whether or not it returned a row.
                    client = connection.AddQuery(clientQueryName, parameters, true);
                    // Status is used as "a current row is available": the loops further down run
                    // while Status holds and advance with Skip. A checked item whose client query
                    // returns no row is passed over silently, with no rows, no file and no dialog.
                    if (client.Status) {
                        // Default period is the whole calendar month, set again for each client.
                        // The last day comes from DateTime.DaysInMonth, so month 02 ends on the
                        // 28th, or on the 29th in a leap year. The three-month and period branches
                        // overwrite both dates later.
                        periodStart = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(month), 1);
                        periodEnd = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(month), DateTime.DaysInMonth(periodStart.Year, periodStart.Month));
                        // clientNumber is cleared when it equals one specific table value, then
                        // stripped of separators. The cleaned value is reused in several data rows
                        // of every layout and in the sender header.
                        clientNumber = client.FieldGet(StringTable.GetString(-490498554));
                        if (clientNumber == StringTable.GetString(-490490334)) {
                            clientNumber = string.Empty;
                        }
                        clientNumber = StripSeparators(clientNumber);
                        // reference is stripped of separators here and trimmed again when written.
                        // Its row appears only when something remains after trimming.
                        reference = StripSeparators(client.FieldGet(StringTable.GetString(-490526303)));
                        StripSeparators(client.FieldGet(StringTable.GetString(-490526273)));
                        // Every data row has the same five-argument shape: groupName, rowName, a
                        // key from StringTable, the value, and a trailing null. The sender and
                        // client numbers are the first two rows written for each client.
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521570), senderNumber, null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521568), clientNumber, null));
                        // The row is added only when the field is not blank after Trim. The field
                        // is read twice, once for the test and once for the value.
                        if (client.FieldGet(StringTable.GetString(-490526259)).Trim() != string.Empty) {
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521532), client.FieldGet(StringTable.GetString(-490526259)).Trim(), null));
                        }
                        if (officeId.Trim().Trim() != string.Empty) {
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521514), officeId.Trim(), null));
                        }
                        if (reference.Trim() != string.Empty) {
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521480), reference.Trim(), null));
                        }
                        // The three parts are set to empty only before the first SplitLabel call.
                        // The later calls pass the same variables again without clearing them, so
                        // any part SplitLabel leaves unassigned keeps the earlier call's value.
                        prefixPart = string.Empty;
                        firstPart = string.Empty;
                        secondPart = string.Empty;
                        SplitLabel(client.FieldGet(StringTable.GetString(-490494097)).Trim(), ref prefixPart, ref firstPart, ref secondPart);
                        // Only prefixPart is optional. The firstPart and secondPart rows after it
                        // are always written, even when they are empty.
                        if (prefixPart != string.Empty) {
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521462), prefixPart.Trim(), null));
                        }
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521444), firstPart.Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521426), secondPart.Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490521424), client.FieldGet(StringTable.GetString(-490525405)), null));
                        // The label comes from one client field when that field is not blank after
                        // trimming. Otherwise it falls back to the same field used in the first
                        // SplitLabel call. Only the first and second parts are written from this
                        // split.
                        SplitLabel(client.FieldGet(StringTable.GetString(-490528089)).Trim() != string.Empty ? client.FieldGet(StringTable.GetString(-490528089)).Trim() : client.FieldGet(StringTable.GetString(-490494097)).Trim(), ref prefixPart, ref firstPart, ref secondPart);
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526245), firstPart.Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526227), secondPart.Trim(), null));
                        // The value is one of two fixed table strings, picked by comparing a
                        // client field with a constant. The same comparison decides, in each
                        // layout, whether two more flag rows are written.
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526209), client.FieldGet(StringTable.GetString(-490526719)) == StringTable.GetString(-490526689) ? StringTable.GetString(-490496323) : StringTable.GetString(-490493315), null));
                        // A third split from another client field. As before, only firstPart and
                        // secondPart are written, and prefixPart is ignored.
                        SplitLabel(client.FieldGet(StringTable.GetString(-490498883)).Trim(), ref prefixPart, ref firstPart, ref secondPart);
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526697), firstPart.Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526663), secondPart.Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526645), client.FieldGet(StringTable.GetString(-490498965)).Trim(), null));
                        // Date fields go through FieldGetDate and numberFormatter.FormatDate. The
                        // text fields around it are only trimmed.
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526627), numberFormatter.FormatDate(client.FieldGetDate(StringTable.GetString(-490498979))), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526609), client.FieldGet(StringTable.GetString(-490498851)).Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526607), client.FieldGet(StringTable.GetString(-490498837)).Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526589), client.FieldGet(StringTable.GetString(-490526571)).Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526557), client.FieldGet(StringTable.GetString(-490526539)).Trim(), null));
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526525), client.FieldGet(StringTable.GetString(-490526507)).Trim(), null));
                        // Both office rows come from configuration read before the loop, so every
                        // client gets the same values. Each is written only when it is not empty.
                        if (officeName != string.Empty) {
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526493), officeName, null));
                        }
                        if (officeCode != string.Empty) {
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526475), officeCode, null));
                        }
                        // Last row common to all layouts. Everything after it depends on the
                        // client field tested next.
                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525945), client.FieldGet(StringTable.GetString(-490498116)), null));
                        // One client field picks the layout. One table value gives a single month
                        // using year and month directly. A second value gives three calendar
                        // months ending at month, with one period query per month. Either of two
                        // further values gives a three-month range read with one query. Any other
                        // value adds no layout rows, but header rows and a file are still
                        // produced.
                        if (client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490496323)) {
                            // Period query parameters: item.Id, year, then month twice under the
                            // same parameter name. The range layout passes fromMonth and toMonth
                            // in that same pair of positions, so here the range covers just this
                            // month.
                            parameters.Clear();
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498611));
                            parameter.SetValue(item.Id);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498583));
                            parameter.SetValue(year);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498481));
                            parameter.SetValue(month);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498481));
                            parameter.SetValue(month);
                            parameters.Add(parameter);
                            // In this layout only the period query's first row is read. No Skip
                            // loop runs, and every later reference to periodQuery in this branch,
                            // including the extra section and the block after it, uses that same
                            // row.
                            periodQuery = connection.AddQuery(periodQueryName, parameters, true);
                            if (periodQuery.Status) {
                                // The period start and end dates from the period row are written
                                // under two keys here. They are repeated under further keys below
                                // and in the extra section.
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525913), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525879), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525861), StringTable.GetString(-490525843), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490528409), StringTable.GetString(-490525323), null));
                                // These two rows are added only when a configuration value equals
                                // a specific table string. The second row carries another
                                // configuration value passed through StripSeparators.
                                if (configReader.ReadString(StringTable.GetString(-490525851), null, null, null) == StringTable.GetString(-490494808)) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525835), StringTable.GetString(-490525323), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525799), StripSeparators(configReader.ReadString(StringTable.GetString(-490525779), null, null, null)), null));
                                }
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525764), senderNumber, null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525746), clientNumber, null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525744), StringTable.GetString(-490496323), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525726), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525708), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526202), periodQuery.FieldGet(StringTable.GetString(-490526168)), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526170), periodQuery.FieldGet(StringTable.GetString(-490526136)), null));
                                // The period field is parsed with ToInt and written back out with
                                // a format string from the table. The row therefore shows the
                                // formatted number, not the field's raw text.
                                intValue = numberFormatter.ToInt(periodQuery.FieldGet(StringTable.GetString(-490526104)));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526138), intValue.ToString(StringTable.GetString(-490498231)), null));
                                // The four part accumulators are zeroed before this layout's first
                                // QueryTotals call. The same variables are then passed by
                                // reference to every later call in the branch. What QueryTotals
                                // does with them is defined in that method.
                                partOne = 0d;
                                partTwo = 0d;
                                partThree = 0d;
                                partFour = 0d;
                                // Each flag is true only when its total is strictly greater than
                                // zero, so zero and negative totals both give false. The flag rows
                                // below write one of two table strings depending on the flag.
                                hasPrimary = QueryTotals(year, month, StringTable.GetString(-490526106), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                hasSecondary = QueryTotals(year, month, StringTable.GetString(-490526095), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                hasTertiary = QueryTotals(year, month, StringTable.GetString(-490526068), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526073), hasPrimary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                // These two rows are written only when the client field compared
                                // earlier does not equal its constant. The first shows a client
                                // field, and the second shows hasTertiary.
                                if (client.FieldGet(StringTable.GetString(-490526719)) != StringTable.GetString(-490526689)) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526039), client.FieldGet(StringTable.GetString(-490526021)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                }
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490526007), hasSecondary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                if (client.FieldGet(StringTable.GetString(-490526719)) != StringTable.GetString(-490526689)) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525989), hasTertiary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                }
                                // This flag row reflects a client field, not a computed total. The
                                // row is "on" only when the field equals the on value exactly.
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525971), client.FieldGet(StringTable.GetString(-490525953)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                // amount first holds one total, written unrounded through
                                // FormatNumber with 0 as its second argument. It is then scaled by
                                // ratePercent: 2000 / 100 * 21 gives 420, which becomes the next
                                // row.
                                amount = QueryTotals(year, month, StringTable.GetString(-490531571), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531560), numberFormatter.FormatNumber(amount, 0), null));
                                amount = amount / 100d * ratePercent;
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531540), numberFormatter.FormatNumber(amount, 0), null));
                                // These four rows appear only when a numeric period field is above
                                // zero: two more totals, then the period dates again under their
                                // own keys.
                                if (periodQuery.FieldGetDouble(StringTable.GetString(-490531536)) > 0d) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531506), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490531502), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531475), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490531471), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531444), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531440), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                }
                                // This repeats the total that set hasPrimary and enters the block
                                // only when it is above zero. Inside, monthTotal collects four
                                // totals, and with hasPrimary a fifth total is added before the
                                // remainder is computed.
                                if (QueryTotals(year, month, StringTable.GetString(-490526106), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d) {
                                    // This first total is written but not added to monthTotal.
                                    // monthTotal starts at the next assignment, which sets it and
                                    // amount at once.
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531420), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490496227), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    monthTotal = amount = QueryTotals(year, month, StringTable.GetString(-490526095), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531384), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = QueryTotals(year, month, StringTable.GetString(-490526068), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    monthTotal += amount;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531364), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = QueryTotals(year, month, StringTable.GetString(-490531360), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    monthTotal += amount;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531333), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = QueryTotals(year, month, StringTable.GetString(-490531825), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    monthTotal += amount;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531814), numberFormatter.FormatNumber(amount, 0), null));
                                    if (hasPrimary) {
                                        // The fifth term joins monthTotal without a row of its
                                        // own. It affects only the remainder computed next.
                                        monthTotal += QueryTotals(year, month, StringTable.GetString(-490531794), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        amount = QueryTotals(year, month, StringTable.GetString(-490531783), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        // The remainder is a comparison total minus monthTotal,
                                        // clamped at zero. With terms 300, 200, 100, 50 and 150,
                                        // monthTotal is 800: a comparison total of 1000 leaves
                                        // 200, and one of 700 gives -100, which is written as 0.
                                        amount -= monthTotal;
                                        if (amount < 0d) {
                                            amount = 0d;
                                        }
                                        // This row shows another total fetched on its own. It does
                                        // not take part in the remainder arithmetic. The remainder
                                        // row follows it.
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531788), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490531752), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531757), numberFormatter.FormatNumber(amount, 0), null));
                                    }
                                }
                                // This total row is always written. The following total is
                                // fetched, then tested above zero. When positive, the same total
                                // is fetched again for its row and a second row follows. Otherwise
                                // one row with the same key shows a different total.
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531737), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490531701), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                amount = QueryTotals(year, month, StringTable.GetString(-490531706), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                if (amount > 0d) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531695), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490531706), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531675), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490531639), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                } else {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531695), numberFormatter.FormatNumber(QueryTotals(year, month, StringTable.GetString(-490496111), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                }
                            }
                            // These three rows come after the period block and are added whether
                            // or not the period query had a row.
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531644), senderNumber, null));
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531626), clientNumber, null));
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531592), StringTable.GetString(-490496323), null));
                            // Extra query parameters: the client row's own id field (not item.Id),
                            // then year and month. Its parameter names differ from those of the
                            // period query.
                            parameters.Clear();
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490479545));
                            parameter.SetValue(client.FieldGet(StringTable.GetString(-490498431)));
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490479531));
                            parameter.SetValue(year);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490531062));
                            parameter.SetValue(month);
                            parameters.Add(parameter);
                            extraQuery = connection.AddQuery(extraQueryName, parameters, true);
                            // The extra section depends on both the extra query having a row and
                            // at least one of two of its fields being non-empty. Otherwise it is
                            // left out, and processing moves straight on to the period-type check.
                            if (extraQuery.Status) {
                                if (extraQuery.FieldGet(StringTable.GetString(-490531048)) != string.Empty || extraQuery.FieldGet(StringTable.GetString(-490531050)) != string.Empty) {
                                    // The first five rows repeat values from the period query's
                                    // current row under the extra section's own keys, so the
                                    // section carries its own copy of the period data.
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531036), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531018), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530984), periodQuery.FieldGet(StringTable.GetString(-490526168)), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530966), periodQuery.FieldGet(StringTable.GetString(-490526136)), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530948), periodQuery.FieldGet(StringTable.GetString(-490526104)), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530930), extraQuery.FieldGet(StringTable.GetString(-490531048)), null));
                                    // Each of these date fields is used only when it has at least
                                    // four characters. Characters 0-1 are parsed as the month and
                                    // 2-3 as the day, combined with year. For "0315", the month
                                    // comes from "03" and the day from "15". A pair that is not a
                                    // valid month and day makes the DateTime constructor throw,
                                    // which reaches the outer catch and stops the whole export.
                                    if (extraQuery.FieldGet(StringTable.GetString(-490530926)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530926)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530926)).Substring(2, 2)));
                                        // The row gets an empty value when the built date's year
                                        // is 1. Otherwise it shows the formatted date. Fields
                                        // shorter than four characters produce no row at all.
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530912), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    if (extraQuery.FieldGet(StringTable.GetString(-490530892)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530892)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530892)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530878), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    // Between the date pairs, single value rows copy extra query
                                    // fields as read, without trimming. Each one leads a pair of
                                    // optional date rows built the same way.
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530858), extraQuery.FieldGet(StringTable.GetString(-490530822)), null));
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531320)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531320)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531320)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531322), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531286)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531286)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531286)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531272), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531252), extraQuery.FieldGet(StringTable.GetString(-490531248))));
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531218)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531218)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531218)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531204), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531200)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531200)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531200)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531170), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531166), extraQuery.FieldGet(StringTable.GetString(-490531146))));
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531132)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531132)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531132)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531118), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531098)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531098)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531098)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531084), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532584), extraQuery.FieldGet(StringTable.GetString(-490532564)), null));
                                    if (extraQuery.FieldGet(StringTable.GetString(-490532550)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532550)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532550)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532536), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    if (extraQuery.FieldGet(StringTable.GetString(-490532516)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532516)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532516)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532502), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532482), extraQuery.FieldGet(StringTable.GetString(-490532478)), null));
                                    if (extraQuery.FieldGet(StringTable.GetString(-490532464)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532464)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532464)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532434), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    if (extraQuery.FieldGet(StringTable.GetString(-490532430)).Length >= 4) {
                                        date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532430)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532430)).Substring(2, 2)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532416), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                    }
                                    // When a flag field equals the on value, the period dates are
                                    // written once more under two keys that belong to this flag.
                                    if (extraQuery.FieldGet(StringTable.GetString(-490532396)) == StringTable.GetString(-490494205)) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532382), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532362), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                    }
                                }
                            }
                            // extraQuery is freed whether or not it returned a row.
                            extraQuery.FreeQuery();
                            if (periodQuery.Status) {
                                // A second pass over the period row. It applies only when a type
                                // field equals one of two table values, and it builds on whatever
                                // the extra section did or did not add.
                                if (periodQuery.FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490527797) || periodQuery.FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490495342)) {
                                    // The five period rows are added only when FindNode returns
                                    // null for that key under dataNode, so they are not written
                                    // when such a row already exists. The period number is written
                                    // here with plain ToString and no format string.
                                    if (writer.FindNode(dataNode, StringTable.GetString(-490532824)) == null) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531036), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490531018), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530984), periodQuery.FieldGet(StringTable.GetString(-490526168)), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530966), periodQuery.FieldGet(StringTable.GetString(-490526136)), null));
                                        intValue = numberFormatter.ToInt(periodQuery.FieldGet(StringTable.GetString(-490526104)));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490530948), intValue.ToString(), null));
                                    }
                                    // Which of the two matched type values is present picks the
                                    // pair of keys used for the period start and end dates.
                                    if (periodQuery.FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490495342)) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532806), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532786), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                    } else if (periodQuery.FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490527797)) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532782), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532762), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                    }
                                }
                            }
                            // periodQuery is freed once the single-month layout is done, after
                            // both the extra section and the type check have read its row.
                            periodQuery.FreeQuery();
                        } else if (client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490493315)) {
                            // There are three key formats, one for each month of the three-month
                            // span in order. Each is filled with the zero-based row counter's
                            // padded value to make a key prefix.
                            string[] prefixFormats = new string[] {
                                StringTable.GetString(-490532726),
                                StringTable.GetString(-490532730),
                                StringTable.GetString(-490532718)
                            };
                            // The span runs from day 1 of month - 2 to the last day of month, in
                            // the same year. For month 6, it starts on day 1 of month 4 and ends
                            // on day 30 of month 6, the value DaysInMonth gives for June. month
                            // must be at least 3 here, because a month value of 0 or below makes
                            // the DateTime constructor throw.
                            periodStart = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(month) - 2, 1);
                            periodEnd = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(month), DateTime.DaysInMonth(periodStart.Year, numberFormatter.ToInt(month)));
                            // The two sums and the four part accumulators are zeroed once for this
                            // client. They then carry across all three months.
                            firstSum = 0d;
                            secondSum = 0d;
                            partOne = 0d;
                            partTwo = 0d;
                            partThree = 0d;
                            partFour = 0d;
                            // The header-style rows here use the computed span, not period query
                            // dates. The flag row always gets the same table value.
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525913), numberFormatter.FormatDate(periodStart), null));
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525879), numberFormatter.FormatDate(periodEnd), null));
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525861), StringTable.GetString(-490475319), null));
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490528375), StringTable.GetString(-490525323), null));
                            // The first pass adds up two totals per month over the span. For month
                            // 6, it queries months 4, 5 and 6, each passed through PadNumber with
                            // width 2. monthNumber is then reset for the second pass.
                            monthNumber = periodStart.Month;
                            for (; monthNumber <= periodEnd.Month; monthNumber++) {
                                firstSum += QueryTotals(year, numberFormatter.PadNumber(monthNumber, 2), StringTable.GetString(-490496227), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                secondSum += QueryTotals(year, numberFormatter.PadNumber(monthNumber, 2), StringTable.GetString(-490532690), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                            }
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532679), numberFormatter.FormatNumber(firstSum, 0), null));
                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532659), numberFormatter.FormatNumber(secondSum, 0), null));
                            // blockIndex advances with monthNumber, so month - 2, month - 1 and
                            // month use prefixFormats[0], [1] and [2]. The span always has exactly
                            // three months, so the index stays within the array.
                            blockIndex = 0;
                            monthNumber = periodStart.Month;
                            while (monthNumber <= periodEnd.Month) {
                                // rowNumber restarts for each month, so each block numbers its own
                                // period rows from 1. Keys stay unique because each block has its
                                // own prefix format.
                                rowNumber = 0;
                                parameters.Clear();
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490498611));
                                parameter.SetValue(item.Id);
                                parameters.Add(parameter);
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490498583));
                                parameter.SetValue(year);
                                parameters.Add(parameter);
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490498481));
                                parameter.SetValue(numberFormatter.PadNumber(monthNumber, 2));
                                parameters.Add(parameter);
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490498481));
                                parameter.SetValue(numberFormatter.PadNumber(monthNumber, 2));
                                parameters.Add(parameter);
                                // The from and to month parameters carry the same month, so each
                                // query covers one month of the span.
                                periodQuery = connection.AddQuery(periodQueryName, parameters, true);
                                // Every period row of the month gets a full set of rows under its
                                // own prefix. The loop ends when Skip leaves no current row.
                                while (periodQuery.Status) {
                                    rowNumber++;
                                    // The prefix is the block's format filled with
                                    // PadNumber(rowNumber, 4). Every key in this loop is the
                                    // prefix joined with a table key.
                                    prefix = string.Format(prefixFormats[blockIndex], numberFormatter.PadNumber(rowNumber, 4));
                                    monthText = numberFormatter.PadNumber(monthNumber, 2);
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532655), senderNumber, null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532627), clientNumber, null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532615), StringTable.GetString(-490496323), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532619), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532095), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532067), periodQuery.FieldGet(StringTable.GetString(-490526168)), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532055), periodQuery.FieldGet(StringTable.GetString(-490526136)), null));
                                    intValue = numberFormatter.ToInt(periodQuery.FieldGet(StringTable.GetString(-490526104)));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532059), intValue.ToString(StringTable.GetString(-490498231)), null));
                                    // QueryBalances gets an extra argument, a field of the current
                                    // period row. The flags and amounts in this loop are therefore
                                    // tied to each period row, not to the whole month.
                                    hasPrimary = QueryBalances(year, monthText, StringTable.GetString(-490526106), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                    hasSecondary = QueryBalances(year, monthText, StringTable.GetString(-490526095), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                    hasTertiary = QueryBalances(year, monthText, StringTable.GetString(-490526068), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532047), hasPrimary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                    if (client.FieldGet(StringTable.GetString(-490526719)) != StringTable.GetString(-490526689)) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532019), client.FieldGet(StringTable.GetString(-490526021)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532007), hasSecondary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                    if (client.FieldGet(StringTable.GetString(-490526719)) != StringTable.GetString(-490526689)) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532011), hasTertiary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531999), client.FieldGet(StringTable.GetString(-490525953)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                    // Same base amount and ratePercent scaling as in the
                                    // single-month layout. Here the result is computed per period
                                    // row.
                                    amount = QueryBalances(year, monthText, StringTable.GetString(-490531571), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531971), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = amount / 100d * ratePercent;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531957), numberFormatter.FormatNumber(amount, 0), null));
                                    if (periodQuery.FieldGetDouble(StringTable.GetString(-490531536)) > 0d) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531943), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490531502), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531945), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490531471), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531931), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474090))), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531917), numberFormatter.FormatDate(periodQuery.FieldGetDate(StringTable.GetString(-490474076))), null));
                                    }
                                    // Same gating as the single-month block: the total that set
                                    // hasPrimary is queried again and must be above zero. The
                                    // first two rows inside are written without being summed.
                                    if (QueryBalances(year, monthText, StringTable.GetString(-490526106), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531903), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490532690), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531873), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490496227), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        // blockTotal is assigned here rather than added to, so it
                                        // starts fresh for each period row. The next three totals
                                        // are added to it, and with hasPrimary a fifth term is
                                        // added before the remainder.
                                        blockTotal = amount = QueryBalances(year, monthText, StringTable.GetString(-490526095), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531859), numberFormatter.FormatNumber(amount, 0), null));
                                        amount = QueryBalances(year, monthText, StringTable.GetString(-490526068), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        blockTotal += amount;
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490531845), numberFormatter.FormatNumber(amount, 0), null));
                                        amount = QueryBalances(year, monthText, StringTable.GetString(-490531360), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        blockTotal += amount;
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532343), numberFormatter.FormatNumber(amount, 0), null));
                                        amount = QueryBalances(year, monthText, StringTable.GetString(-490531825), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        blockTotal += amount;
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532345), numberFormatter.FormatNumber(amount, 0), null));
                                        if (hasPrimary) {
                                            blockTotal += QueryBalances(year, monthText, StringTable.GetString(-490531794), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                            amount = QueryBalances(year, monthText, StringTable.GetString(-490531783), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                            // The remainder is clamped at zero as before. Terms
                                            // summing to 500 against a comparison total of 450
                                            // give -50, which is written as 0.
                                            amount -= blockTotal;
                                            if (amount < 0d) {
                                                amount = 0d;
                                            }
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532331), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490531752), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532317), numberFormatter.FormatNumber(amount, 0), null));
                                        }
                                    }
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532303), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490531701), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    // As in the single-month layout, a positive total gives two
                                    // rows. Otherwise a single row with the same key shows a
                                    // different total.
                                    amount = QueryBalances(year, monthText, StringTable.GetString(-490531706), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    if (amount > 0d) {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532273), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490531706), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532259), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490531639), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    } else {
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, prefix + StringTable.GetString(-490532273), numberFormatter.FormatNumber(QueryBalances(year, monthText, StringTable.GetString(-490496111), client.FieldGet(StringTable.GetString(-490498431)), periodQuery.FieldGet(StringTable.GetString(-490498585)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    }
                                    // Skip moves to the next period row of this month, and the
                                    // loop stops once Status turns false.
                                    periodQuery.Skip();
                                }
                                // Each month's query is freed before moving on, then both the
                                // month and the block index advance together.
                                periodQuery.FreeQuery();
                                monthNumber++;
                                blockIndex++;
                            }
                        } else if (client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490503138) || client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490502583)) {
                            // This layout queries a range: fromMonth is month - 2 passed through
                            // PadNumber with width 2, and toMonth is month exactly as given. For
                            // month "09", fromMonth comes from 7 and toMonth stays "09".
                            fromMonth = numberFormatter.PadNumber(numberFormatter.ToInt(month) - 2, 2);
                            toMonth = month;
                            parameters.Clear();
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498611));
                            parameter.SetValue(item.Id);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498583));
                            parameter.SetValue(year);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498481));
                            parameter.SetValue(fromMonth);
                            parameters.Add(parameter);
                            parameter = new QueryParameter();
                            parameter.SetName(StringTable.GetString(-490498481));
                            parameter.SetValue(toMonth);
                            parameters.Add(parameter);
                            // A single period query covers the whole range. It uses the same
                            // parameter names as the single-month call, with different from and to
                            // values.
                            periodQuery = connection.AddQuery(periodQueryName, parameters, true);
                            if (periodQuery.Status) {
                                // The start date, code, label and number are taken from the first
                                // row. They are kept in locals because the loop below moves past
                                // that row.
                                periodStart = periodQuery.FieldGetDate(StringTable.GetString(-490474090));
                                periodEnd = periodQuery.FieldGetDate(StringTable.GetString(-490474076));
                                periodCode = periodQuery.FieldGet(StringTable.GetString(-490526168));
                                periodLabel = periodQuery.FieldGet(StringTable.GetString(-490526136));
                                intValue = numberFormatter.ToInt(periodQuery.FieldGet(StringTable.GetString(-490526104)));
                                periodNumber = intValue.ToString(StringTable.GetString(-490498231));
                                // The loop revisits every row, the first one included, so
                                // periodEnd ends as the last row's end date while periodStart
                                // keeps the first row's start. With rows for months 7, 8 and 9,
                                // the end comes from month 9's row.
                                while (periodQuery.Status) {
                                    periodEnd = periodQuery.FieldGetDate(StringTable.GetString(-490474076));
                                    periodQuery.Skip();
                                }
                                // All rows here use the captured range values. No further fields
                                // are read from periodQuery after the loop.
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525913), numberFormatter.FormatDate(periodStart), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525879), numberFormatter.FormatDate(periodEnd), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490525861), StringTable.GetString(-490475319), null));
                                // The key of this row depends on which of the two range type
                                // values the client has. Its value is the same table string either
                                // way.
                                if (client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490503138)) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532245), StringTable.GetString(-490525323), null));
                                } else {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532227), StringTable.GetString(-490525323), null));
                                }
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532209), senderNumber, null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532207), clientNumber, null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532189), StringTable.GetString(-490496323), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532171), numberFormatter.FormatDate(periodStart), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532153), numberFormatter.FormatDate(periodEnd), null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532119), periodCode, null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490532101), periodLabel, null));
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529523), periodNumber, null));
                                // The part accumulators are zeroed before the first
                                // QueryPeriodBalances call. Every later call in this layout shares
                                // them.
                                partOne = 0d;
                                partTwo = 0d;
                                partThree = 0d;
                                partFour = 0d;
                                // QueryPeriodBalances takes fromMonth and toMonth, so these flags
                                // and totals cover the whole range at once, not single months.
                                hasPrimary = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490526106), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                hasSecondary = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490526095), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                hasTertiary = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490526068), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d;
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529505), hasPrimary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                if (client.FieldGet(StringTable.GetString(-490526719)) != StringTable.GetString(-490526689)) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529503), client.FieldGet(StringTable.GetString(-490526021)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                }
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529485), hasSecondary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                if (client.FieldGet(StringTable.GetString(-490526719)) != StringTable.GetString(-490526689)) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529467), hasTertiary ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                }
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529449), client.FieldGet(StringTable.GetString(-490525953)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                                // This base total is written without any ratePercent scaling. No
                                // rate row is produced in this layout.
                                amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490496227), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529415), numberFormatter.FormatNumber(amount, 0), null));
                                // Same gating, summing and clamped remainder as the other layouts.
                                // Here the sum is kept in periodTotal across the whole range.
                                if (QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490526106), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour) > 0d) {
                                    periodTotal = amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490526095), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529395), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490526068), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    periodTotal += amount;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529391), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531360), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    periodTotal += amount;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529371), numberFormatter.FormatNumber(amount, 0), null));
                                    amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531825), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                    periodTotal += amount;
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529335), numberFormatter.FormatNumber(amount, 0), null));
                                    if (hasPrimary) {
                                        periodTotal += QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531794), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531783), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                        // The remainder is the comparison total minus periodTotal.
                                        // A negative result is written as 0.
                                        amount -= periodTotal;
                                        if (amount < 0d) {
                                            amount = 0d;
                                        }
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529315), numberFormatter.FormatNumber(QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531752), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529311), numberFormatter.FormatNumber(amount, 0), null));
                                    }
                                }
                                // Same closing pattern: one total row, then either two rows or
                                // one, depending on whether the next total is above zero.
                                writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529291), numberFormatter.FormatNumber(QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531701), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                amount = QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531706), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour);
                                if (amount > 0d) {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529767), numberFormatter.FormatNumber(QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531706), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529747), numberFormatter.FormatNumber(QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490531639), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                } else {
                                    writer.AddNode(dataNode, new ReportRow(groupName, rowName, StringTable.GetString(-490529767), numberFormatter.FormatNumber(QueryPeriodBalances(year, fromMonth, toMonth, StringTable.GetString(-490496111), client.FieldGet(StringTable.GetString(-490498431)), ref partOne, ref partTwo, ref partThree, ref partFour), 0), null));
                                }
                                // entryNumber starts at 1. It is used both as the padded index
                                // inside keys and as a plain number value in its own row.
                                entryNumber = 1;
                                // The range extra query gets the client id field, year, fromMonth
                                // and toMonth. The last two share one parameter name, as in the
                                // period query.
                                parameters.Clear();
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490479545));
                                parameter.SetValue(client.FieldGet(StringTable.GetString(-490498431)));
                                parameters.Add(parameter);
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490479531));
                                parameter.SetValue(year);
                                parameters.Add(parameter);
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490531062));
                                parameter.SetValue(fromMonth);
                                parameters.Add(parameter);
                                parameter = new QueryParameter();
                                parameter.SetName(StringTable.GetString(-490531062));
                                parameter.SetValue(toMonth);
                                parameters.Add(parameter);
                                extraQuery = connection.AddQuery(periodExtraQueryName, parameters, true);
                                // Rows where both checked fields are empty are skipped, but
                                // entryNumber still advances for them. If rows 1 and 3 qualify,
                                // the indexes written are built from 1 and 3.
                                while (extraQuery.Status) {
                                    if (extraQuery.FieldGet(StringTable.GetString(-490531048)) != string.Empty || extraQuery.FieldGet(StringTable.GetString(-490531050)) != string.Empty) {
                                        // index is PadNumber(entryNumber, 4). Each key comes from
                                        // a table format string whose placeholder receives this
                                        // index.
                                        index = numberFormatter.PadNumber(entryNumber, 4);
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529743), index), senderNumber, null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529726), index), clientNumber, null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529709), index), entryNumber.ToString(), null));
                                        // Each entry repeats the range start, end, code, label and
                                        // number captured before, so every numbered entry carries
                                        // its own copy of the range data.
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529692), index), numberFormatter.FormatDate(periodStart), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529675), index), numberFormatter.FormatDate(periodEnd), null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529658), index), periodCode, null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529641), index), periodLabel, null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529608), index), periodNumber, null));
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529591), index), extraQuery.FieldGet(StringTable.GetString(-490531048)), null));
                                        // Optional date rows follow the same rule as in the
                                        // single-month section: at least four characters, month
                                        // then day, combined with year. Fields shorter than four
                                        // characters produce no row, and an invalid pair throws.
                                        if (extraQuery.FieldGet(StringTable.GetString(-490530926)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530926)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530926)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529572), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        if (extraQuery.FieldGet(StringTable.GetString(-490530892)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530892)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490530892)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529553), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529550), index), extraQuery.FieldGet(StringTable.GetString(-490530822)), null));
                                        if (extraQuery.FieldGet(StringTable.GetString(-490531320)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531320)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531320)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529019), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        if (extraQuery.FieldGet(StringTable.GetString(-490531286)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531286)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531286)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528984), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528965), index), extraQuery.FieldGet(StringTable.GetString(-490531248))));
                                        if (extraQuery.FieldGet(StringTable.GetString(-490531218)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531218)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531218)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528946), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        if (extraQuery.FieldGet(StringTable.GetString(-490531200)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531200)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531200)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528943), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528924), index), extraQuery.FieldGet(StringTable.GetString(-490531146))));
                                        if (extraQuery.FieldGet(StringTable.GetString(-490531132)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531132)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531132)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528905), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        if (extraQuery.FieldGet(StringTable.GetString(-490531098)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531098)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490531098)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528870), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528851), index), extraQuery.FieldGet(StringTable.GetString(-490532564)), null));
                                        if (extraQuery.FieldGet(StringTable.GetString(-490532550)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532550)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532550)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528848), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        if (extraQuery.FieldGet(StringTable.GetString(-490532516)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532516)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532516)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528829), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528810), index), extraQuery.FieldGet(StringTable.GetString(-490532478)), null));
                                        if (extraQuery.FieldGet(StringTable.GetString(-490532464)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532464)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532464)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490528775), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        if (extraQuery.FieldGet(StringTable.GetString(-490532430)).Length >= 4) {
                                            date = new DateTime(numberFormatter.ToInt(year), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532430)).Substring(0, 2)), numberFormatter.ToInt(extraQuery.FieldGet(StringTable.GetString(-490532430)).Substring(2, 2)));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529268), index), date.Year != 1 ? numberFormatter.FormatDate(date) : string.Empty, null));
                                        }
                                        // When the flag field equals the on value, the entry also
                                        // gets the range start and end dates under two indexed
                                        // keys.
                                        if (extraQuery.FieldGet(StringTable.GetString(-490532396)) == StringTable.GetString(-490494205)) {
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529249), index), numberFormatter.FormatDate(periodStart), null));
                                            writer.AddNode(dataNode, new ReportRow(groupName, rowName, string.Format(StringTable.GetString(-490529246), index), numberFormatter.FormatDate(periodEnd), null));
                                        }
                                    }
                                    // The counter advances for every extra row, not only for rows
                                    // that were written.
                                    entryNumber++;
                                    extraQuery.Skip();
                                }
                                // extraQuery exists only when the period query had a row, so it is
                                // freed inside that branch.
                                extraQuery.FreeQuery();
                            }
                            // periodQuery is freed whether or not its range query returned a row.
                            periodQuery.FreeQuery();
                        }
                        // Header rows are filled after the branch, so the period dates reflect the
                        // branch taken. In the monthly branch they are still this client's
                        // calendar-month dates.
                        writer.AddNode(senderNode, new ReportRow(StringTable.GetString(-490521094), client.FieldGet(StringTable.GetString(-490494097)), null));
                        // The sender header receives the client field, senderNumber and
                        // clientNumber for each processed client. senderNode is shared, so these
                        // rows accumulate across clients.
                        writer.AddNode(senderNode, new ReportRow(StringTable.GetString(-490521100), senderNumber, null));
                        writer.AddNode(senderNode, new ReportRow(StringTable.GetString(-490529227), clientNumber, null));
                        // The period header gets periodStart and periodEnd as this client's branch
                        // left them. In the range layout, when the period query returns no row,
                        // they are still the calendar-month defaults.
                        writer.AddNode(periodNode, new ReportRow(StringTable.GetString(-490529192), numberFormatter.FormatDate(periodStart), null));
                        writer.AddNode(periodNode, new ReportRow(StringTable.GetString(-490529198), numberFormatter.FormatDate(periodEnd), null));
                        // The two three-month layouts use a name format that also takes month - 2.
                        // Every other layout uses the single-month format. Both pass the month
                        // numbers through FormatNumber and end with the stamp formatted as a date.
                        if (client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490493315) || client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490503138) || client.FieldGet(StringTable.GetString(-490525911)) == StringTable.GetString(-490502583)) {
                            // Replace swaps spaces for underscores in the formatted name only,
                            // before Path.Combine, so the folder path keeps its own spaces.
                            fileName = Path.Combine(folder, string.Format(StringTable.GetString(-490529173), reportType, year, numberFormatter.FormatNumber(numberFormatter.ToInt(month) - 2), numberFormatter.FormatNumber(numberFormatter.ToInt(month)), numberFormatter.FormatDate(fileStamp)).Replace(' ', '_'));
                        } else {
                            fileName = Path.Combine(folder, string.Format(StringTable.GetString(-490528740), reportType, year, numberFormatter.FormatNumber(numberFormatter.ToInt(month)), numberFormatter.FormatDate(fileStamp)).Replace(' ', '_'));
                        }
                        // PrepareFile must succeed before Save is tried. If it fails, an error
                        // naming the file is shown and the loop moves on to the next checked item
                        // without counting a save.
                        result = Directories.PrepareFile(fileName);
                        if (result) {
                            // A successful Save increments savedCount. A failed one shows its own
                            // error message with the file name, and the export carries on with the
                            // next item.
                            result = writer.Save(fileName, true);
                            if (result) {
                                savedCount++;
                            } else {
                                Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), string.Format(messages.Translate(StringTable.GetString(-490526808)), fileName), MessageKind.Error);
                            }
                        } else {
                            Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), string.Format(messages.Translate(StringTable.GetString(-490526800)), fileName), MessageKind.Error);
                        }
                    }
                    // Freed per checked item, whatever the query's status and whichever layout
                    // ran.
                    client.FreeQuery();
                }
            }
            // The final result depends only on whether any save succeeded. Failures for individual
            // clients do not make it false on their own.
            result = savedCount > 0;
            if (result) {
                // The question shows fileName, the last name built in the loop. Only that one file
                // is offered for opening, even when several were saved.
                if (Dialogs.Ask(owner, messages.Translate(StringTable.GetString(-490494374)), string.Format(messages.Translate(StringTable.GetString(-490529143)), fileName), MessageKind.Information)) {
                    // The current directory is captured before launching and restored afterwards.
                    // The inner catch handles a launch exception first, so the restore runs
                    // whether or not the launch succeeds.
                    string currentDirectory = Directory.GetCurrentDirectory();
                    // The launch command is a table format string filled with fileName. When the
                    // launch fails, the error dialog shows the command alongside the exception
                    // message.
                    command = string.Format(StringTable.GetString(-490529127), fileName);
                    try {
                        LaunchApplication(owner, command);
                    }
                    catch (Exception launchError) {
                        Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), launchError.Message + StringTable.GetString(-490496363) + command, MessageKind.Error);
                    }
                    Directory.SetCurrentDirectory(currentDirectory);
                }
            } else {
                // When no file was saved, this information message replaces the open-file
                // question. Earlier errors for individual clients have already been shown by then.
                Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494374)), messages.Translate(StringTable.GetString(-490528697)), MessageKind.Information);
            }
        }
        catch (Exception error) {
            // Any exception not handled in the loop ends the export here. Files saved before the
            // exception remain on disk, and the message shown is the exception's own text.
            Dialogs.Show(owner, messages.Translate(StringTable.GetString(-490494365)), error.Message, MessageKind.Error);
        }
        // result is true only if at least one client file was saved and no exception changed that.
        return result;
    }
}
