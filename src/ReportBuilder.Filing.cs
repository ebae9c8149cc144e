/*
 * Builds a nested report tree from configuration values and from database queries run for each
 * checked item, then saves it to a file and tells the user the outcome in a dialog. Fixed header
 * and data nodes are added first. Each checked item whose first query succeeds then adds a
 * numbered group of nodes under the same data node. Optional values are skipped when they are
 * empty, zero or have year 1. The item counter `num` both numbers these groups and decides whether
 * anything is written to disk.
 */
using App.RecordEditor;
using Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;


public sealed partial class ReportBuilder
{

    /// <summary>
    /// Returns true only when at least one item group was added and both the directory step and the
    /// save succeeded. An exception raised before the save stage is shown in an error dialog and
    /// makes the method return false. `wind` owns every dialog shown here. `DatumOd` and `DatumDo`
    /// are used both as query parameters and in the output file name.
    /// </summary>
    public bool ExportPeriodReport(Window wind, System.Collections.ObjectModel.ObservableCollection<SelectableItem> items,
        string DatumOd, string DatumDo, string Path)
    {
        // Starts false so that any early exit or caught exception returns false unless a later
        // step has already set it.
        bool Rez = false;

        try
        {

            // These two values are passed as the first two arguments of every data row below. They
            // are read once here and reused for each row.
            string DevelDBName = StringTable.GetString(-490524094);
            string DevelDBServ = StringTable.GetString(-490524067);

            string RootName = StringTable.GetString(-490528664);
            // Each `GetValue` call here passes only a key from the string table with three null
            // arguments, so the value comes straight from configuration. Nothing is checked before
            // the value is used.
            string XMLVerzija = configReader.GetValue(StringTable.GetString(-490495574), null, null, null);

            string XMLDatIzv = configReader.GetValue(StringTable.GetString(-490501578), null, null, null);
            string XMLRedBroj = configReader.GetValue(StringTable.GetString(-490502469), null, null, null);
            string XMLVrstMas = configReader.GetValue(StringTable.GetString(-490528666), null, null, null);

            // Separators are stripped from these three identifiers before they are written or
            // compared with the empty string. The other configuration values are used as read.
            string XMLMaticniBroj = StripSeparators(configReader.GetValue(StringTable.GetString(-490528450), null, null, null));
            string XMLPoreskiIdBroj = StripSeparators(configReader.GetValue(StringTable.GetString(-490502808), null, null, null));
            string XMLPibBroj = StripSeparators(configReader.GetValue(StringTable.GetString(-490528650), null, null, null));
            string XMLFilen = configReader.GetValue(StringTable.GetString(-490528484), null, null, null);

            string XMLFilePath = configReader.GetValue(StringTable.GetString(-490528634), null, null, null);

            // These three strings are query texts, not parameter names. Each is later passed to
            // `connection.AddQuery` together with the shared parameter list.
            string QueryXMLmbij = StringTable.GetString(-490528618);
            string QueryXMLmbr = StringTable.GetString(-490528558);
            string QueryXMLrfond = StringTable.GetString(-490527953);

            string XmlPoresKU = configReader.GetValue(StringTable.GetString(-490527888), null, null, null);
            string XmlPoresKD = configReader.GetValue(StringTable.GetString(-490527859), null, null, null);
            string XmlPoresK = configReader.GetValue(StringTable.GetString(-490527846), null, null, null);


            // The time is taken once, so the timestamp row written below is the same however long
            // the item loop takes.
            DateTime dt = DateTime.Now;

            // These three are filled only through the `ref` arguments of `SplitLabel`. Each call
            // overwrites them, so they are reused for every label and every item.
            string QueryAdresa = string.Empty;
            string FieldDjelatnost = string.Empty;
            string FieldNaziv = string.Empty;

            // The DateTime constructor reads `DatumOd` as the year and `DatumDo` as the month. If
            // the parsed values are not a valid year and month (month 1 to 12), it throws, and the
            // catch block reports the error before any query runs.
            DateTime D1 = new DateTime(numberFormatter.ParseInt(DatumOd), numberFormatter.ParseInt(DatumDo), 1);
            // This is the last day of the same month. For example, a month with 30 days gives day
            // 30.
            DateTime D2 = new DateTime(D1.Year, D1.Month, DateTime.DaysInMonth(D1.Year, D1.Month));

            // Starts at 1 and is incremented once for each item whose first query succeeds. After
            // the loop, `num - 1` is the number of item groups written.
            int num = 1;

            // One parameter list is shared by all queries. Each query clears it first, so
            // parameters from an earlier query never reach a later one.
            System.Collections.Generic.List<QueryParameter> mysQueryParams = new System.Collections.Generic.List<QueryParameter>();
            ReportWriter xmlH = new ReportWriter();
            xmlH.AddDeclaration(StringTable.GetString(-490523914));
            xmlH.AddNode(StringTable.GetString(-490521309));

            Shared.MyQuery mQuery = null;
            // `AddNode` with a parent list returns the child list of the new node. Each returned
            // list is used as the parent for the next level: root, then its child, then the head
            // and property nodes.
            List<ReportRow> XNodeRoot = xmlH.AddNode(null, new ReportRow(StringTable.GetString(-490521233), null));
            List<ReportRow> XNodePet = xmlH.AddNode(XNodeRoot, new ReportRow(StringTable.GetString(-490521229), null));
            List<ReportRow> XNodeHead = xmlH.AddNode(XNodePet, new ReportRow(StringTable.GetString(-490521211), null));

            // The head node gets a fixed root name and a constant value. The property node gets
            // the configured version and the identifier with separators stripped.
            xmlH.AddNode(XNodeHead, new ReportRow(StringTable.GetString(-490521183), RootName, null));

            xmlH.AddNode(XNodeHead, new ReportRow(StringTable.GetString(-490521140), StringTable.GetString(-490521132), null));
            List<ReportRow> XNodeProp = xmlH.AddNode(XNodeHead, new ReportRow(StringTable.GetString(-490521106), null));

            xmlH.AddNode(XNodeProp, new ReportRow(StringTable.GetString(-490521094), XMLVerzija, null));

            xmlH.AddNode(XNodeProp, new ReportRow(StringTable.GetString(-490521100), XMLPoreskiIdBroj, null));

            // `XNodeData` collects every data row, both the fixed header rows below and the
            // per-item rows added in the loop. Row order therefore follows the order of these
            // calls.
            List<ReportRow> XNodeData = xmlH.AddNode(XNodePet, new ReportRow(StringTable.GetString(-490521598), null));

            // These identifier rows are added only when the stripped value is not empty. The
            // version and the later rows are always added, even when their configured value is
            // empty.
            if (XMLPoreskiIdBroj != string.Empty)
            {
                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528409), XMLPoreskiIdBroj, null));
            }

            if (XMLMaticniBroj != string.Empty)
            {
                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528375), XMLMaticniBroj, null));
            }

            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490527849), XMLVerzija, null));
            // The written value is one of two fixed strings. It depends only on whether
            // `XMLVrstMas` equals one particular string from the table, so any other configured
            // value gives the second string.
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490527815), XMLVrstMas == StringTable.GetString(-490527797) ? StringTable.GetString(-490496323) : StringTable.GetString(-490493315), null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490527805), XMLDatIzv, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490527787), XMLRedBroj, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490527769), XmlPoresKU, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528247), XmlPoresKD, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528229), XmlPoresK, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528211), XMLFilePath, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528193), XMLPibBroj, null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528191), XMLRedBroj, null));
            // The timestamp captured in `dt` is converted to text with the same formatter used for
            // every other date in this report.
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528173), numberFormatter.ToText(dt), null));
            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528155), XMLFilen, null));

            // Unchecked items are skipped entirely: they run no query and do not advance `num`.
            foreach (SelectableItem item in items)
            {
                if (item.Checked)
                {
                    // The first query takes a single parameter, the item's Id, and a new `MyQuery`
                    // is created for each item.
                    mysQueryParams.Clear();
                    QueryParameter itemParam = new QueryParameter();
                    itemParam.SetName(StringTable.GetString(-490498431));
                    itemParam.SetValue(item.Id);
                    mysQueryParams.Add(itemParam);
                    mQuery = connection.AddQuery(QueryXMLmbr, mysQueryParams, true);

                    // When this query fails, nothing is written for the item and `num` stays the
                    // same. The numbering of later items therefore stays contiguous.
                    if (mQuery.Status)
                    {

                        // Each per-item row name is built as a fixed prefix, then `num` formatted
                        // with width 4, then a field-specific suffix. This keeps the names of
                        // different items distinct, since each item has its own `num`.
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528137), StripSeparators(mQuery.FieldGet(StringTable.GetString(-490498554))), null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528125), StripSeparators(mQuery.FieldGet(StringTable.GetString(-490498116))), null));

                        #region Za Adresu                                                                      
                        // Each call splits one trimmed field into the three `ref` outputs. Only
                        // the name and activity parts are written, and they must be written before
                        // the next `SplitLabel` call overwrites them.
                        SplitLabel(mQuery.FieldGet(StringTable.GetString(-490494097)).Trim(), ref QueryAdresa, ref FieldNaziv, ref FieldDjelatnost);
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528097), FieldNaziv, null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528085), FieldDjelatnost, null));
                        SplitLabel(mQuery.FieldGet(StringTable.GetString(-490528089)).Trim(), ref QueryAdresa, ref FieldNaziv, ref FieldDjelatnost);
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528075), FieldNaziv, null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528063), FieldDjelatnost, null));
                        SplitLabel(mQuery.FieldGet(StringTable.GetString(-490498883)).Trim(), ref QueryAdresa, ref FieldNaziv, ref FieldDjelatnost);
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528035), FieldNaziv, null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528023), FieldDjelatnost, null));

                        // These four fields are copied as read. Only the date at 132 goes through
                        // the formatter, and unlike the later dates it is written without a year
                        // check.
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528027), mQuery.FieldGet(StringTable.GetString(-490498965)), null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490528015), mQuery.FieldGet(StringTable.GetString(-490525427)), null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525413), numberFormatter.ToText(mQuery.FieldGetDate(StringTable.GetString(-490498979))), null));
                        xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525417), mQuery.FieldGet(StringTable.GetString(-490525405)), null));
                        #endregion

                        // The second query takes three parameters: the item Id and the two period
                        // strings as passed in by the caller. `DatumOd` and `DatumDo` are not
                        // reformatted before they are sent.
                        mysQueryParams.Clear();
                        QueryParameter periodItemParam = new QueryParameter();
                        periodItemParam.SetName(StringTable.GetString(-490525391));
                        periodItemParam.SetValue(item.Id);
                        mysQueryParams.Add(periodItemParam);
                        QueryParameter fromParam = new QueryParameter();
                        fromParam.SetName(StringTable.GetString(-490525361));
                        fromParam.SetValue(DatumOd);
                        mysQueryParams.Add(fromParam);
                        QueryParameter toParam = new QueryParameter();
                        toParam.SetName(StringTable.GetString(-490525347));
                        toParam.SetValue(DatumDo);
                        mysQueryParams.Add(toParam);
                        // This query is created whenever the first one succeeded, and it is freed
                        // after `num++` whether or not its status is true. When the status is
                        // false, only the rows from 116 to 133 are written for this item.
                        Shared.MyQuery mQuery2 = connection.AddQuery(QueryXMLrfond, mysQueryParams, true);
                        if (mQuery2.Status)
                        {
                            // The third query again takes only the item Id. The parameter list is
                            // cleared and refilled here, after `mQuery2` has already run, so its
                            // parameters are no longer needed.
                            mysQueryParams.Clear();
                            QueryParameter countParam = new QueryParameter();
                            countParam.SetName(StringTable.GetString(-490525333));
                            countParam.SetValue(item.Id);
                            mysQueryParams.Add(countParam);
                            Shared.MyQuery mQuery22 = connection.AddQuery(QueryXMLmbij, mysQueryParams, true);
                            // The flag row is written only when this query succeeds and its
                            // numeric field is at least 3. A value of 2 adds nothing, while 3 or
                            // more adds the fixed flag value.
                            if (mQuery22.Status && mQuery22.FieldGetDouble(StringTable.GetString(-490494522)) >= 3)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525319), StringTable.GetString(-490525323), null));
                            }
                            // `mQuery22` is freed right after its one use, before the rows from
                            // `mQuery2` are written.
                            mQuery22.FreeQuery();

                            // This field is written even when it is empty. The text fields below
                            // are written only when not empty.
                            xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525299), mQuery2.FieldGet(StringTable.GetString(-490525287)), null));

                            // A date is written only when its year is above 1, so a value in year
                            // 1, such as `DateTime.MinValue`, leaves the row out. The same check
                            // is repeated for each date below.
                            if (mQuery2.FieldGetDate(StringTable.GetString(-490525289)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525275), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490525289))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490525261)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525247), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490525261))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490525217)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525203), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490525217))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490525189)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525687), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490525189))), null));
                            }

                            // Each of these four text fields adds a row only when its value is not
                            // the empty string.
                            if (mQuery2.FieldGet(StringTable.GetString(-490525689)) != string.Empty)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525675), mQuery2.FieldGet(StringTable.GetString(-490525689)), null));
                            }

                            if (mQuery2.FieldGet(StringTable.GetString(-490525661)) != string.Empty)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525647), mQuery2.FieldGet(StringTable.GetString(-490525661)), null));
                            }

                            if (mQuery2.FieldGet(StringTable.GetString(-490525617)) != string.Empty)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525603), mQuery2.FieldGet(StringTable.GetString(-490525617)), null));
                            }

                            if (mQuery2.FieldGet(StringTable.GetString(-490525589)) != string.Empty)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525575), mQuery2.FieldGet(StringTable.GetString(-490525589)), null));
                            }

                            // A numeric field is written only when it is not exactly zero, and it
                            // is formatted with 0 as the second argument to `FormatNumber`.
                            if (mQuery2.FieldGetDouble(StringTable.GetString(-490525577)) != 0d)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525563), numberFormatter.FormatNumber(mQuery2.FieldGetDouble(StringTable.GetString(-490525577)), 0), null));
                            }

                            if (mQuery2.FieldGetDouble(StringTable.GetString(-490525549)) != 0d)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525535), numberFormatter.FormatNumber(mQuery2.FieldGetDouble(StringTable.GetString(-490525549)), 0), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490525505)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525491), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490525505))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490525477)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525463), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490525477))), null));
                            }

                            // These two rows are written with the same fixed flag value used at
                            // 160. They are added only when the field equals one particular string
                            // from the table, so any other value leaves the row out.
                            if (mQuery2.FieldGet(StringTable.GetString(-490525465)) == StringTable.GetString(-490494205))
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490525451), StringTable.GetString(-490525323), null));
                            }
                            if (mQuery2.FieldGet(StringTable.GetString(-490524925)) == StringTable.GetString(-490494205))
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490524911), StringTable.GetString(-490525323), null));
                            }

                            // The last four dates follow the same rule as the earlier ones: a row
                            // is added only when the year is above 1.
                            if (mQuery2.FieldGetDate(StringTable.GetString(-490524881)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490524867), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490524881))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490524853)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490524839), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490524853))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490524841)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490524827), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490524841))), null));
                            }

                            if (mQuery2.FieldGetDate(StringTable.GetString(-490524813)).Year > 1)
                            {
                                xmlH.AddNode(XNodeData, new ReportRow(DevelDBName, DevelDBServ, StringTable.GetString(-490528343) + numberFormatter.PadNumber(num, 4) + StringTable.GetString(-490524799), numberFormatter.ToText(mQuery2.FieldGetDate(StringTable.GetString(-490524813))), null));
                            }
                        }
                        // The counter advances once for each item whose first query succeeded,
                        // whatever the second or third query returned. With three such items,
                        // `num` ends at 4.
                        num++;
                        mQuery2.FreeQuery();
                    }
                    // `mQuery` is freed only inside the checked branch, right after the item's own
                    // rows, so each item's query is released before the next item runs.
                    mQuery.FreeQuery();

                }
            }

            // The result becomes true only if at least one item group was built. When no item is
            // checked, or no first query succeeds, a warning is shown and the file is not written.
            Rez = num > 1;

            if (Rez)
            {
                // `System.IO.Path` is written in full because the parameter named `Path` would
                // otherwise bind to the simple name. The file name comes from a table format
                // string filled with the root name, both period strings and the formatted version.
                string ExportFilen = System.IO.Path.Combine(Path, string.Format(StringTable.GetString(-490528740), RootName, DatumOd, DatumDo, numberFormatter.ToText(XMLVerzija)));
                // The directory step receives the full file path. Its boolean result replaces
                // `Rez`, and a false result skips the save and shows the error at 283.
                Rez = Directories.EnsureDirectory(ExportFilen);
                if (Rez)
                {
                    // The boolean returned by the save becomes the method's result. Both outcomes
                    // are reported in a dialog before returning.
                    Rez = xmlH.SaveToFile(ExportFilen, true);
                    if (Rez)
                    {
                        // The message is filled with `num - 1`, the count of item groups written,
                        // and the full export path. For example, three exported items give 3.
                        Dialogs.Show(wind, messages.GetText(StringTable.GetString(-490494374)), string.Format(messages.GetText(StringTable.GetString(-490528730)), (num - 1), ExportFilen), MessageKind.Information);
                    }
                    else
                    {
                        // This save-failure dialog and the one at 283 share a title but use
                        // different message texts, and both include the file path.
                        Dialogs.Show(wind, messages.GetText(StringTable.GetString(-490494365)), string.Format(messages.GetText(StringTable.GetString(-490526808)), ExportFilen), MessageKind.Error);
                    }
                }
                else
                {
                    Dialogs.Show(wind, messages.GetText(StringTable.GetString(-490494365)), string.Format(messages.GetText(StringTable.GetString(-490526800)), ExportFilen), MessageKind.Error);
                }
            }
            else {
                // This branch is reached only when `num` is still 1, that is, when no item
                // produced any rows.
                Dialogs.Show(wind, messages.GetText(StringTable.GetString(-490528695)), messages.GetText(StringTable.GetString(-490528697)), MessageKind.Warning);
            }
        }
        catch (System.Exception ex)
        {
            // Any exception from parsing, a query, building the tree or saving ends up here. Only
            // its message is shown to the user, and `Rez` keeps whatever value it had when the
            // exception occurred.
            Dialogs.Show(wind, messages.GetText(StringTable.GetString(-490494365)), ex.Message, MessageKind.Error);
        }
        // The caller receives false whenever no item was exported, the directory step failed, the
        // save failed, or an exception was thrown before the save stage.
        return Rez;
    }

}
