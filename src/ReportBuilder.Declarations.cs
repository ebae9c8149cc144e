/*
 * Builds one report file per checked item in the list, using the given period, and saves each file
 * in the given folder. For each checked item a header query runs first, and only when it returns a
 * row is a ReportWriter tree built. Most content goes into one field list through the local
 * AddField helper. The values come from many category queries through QueryValueWithBreakdown and
 * QueryValueWithTotals, which return a total and also update the sum variables passed by ref. Some
 * rows are kept after they are added, so that later categories can rewrite their values. A wait
 * cursor covers the whole loop, and one summary dialog at the end reports how many reports were
 * built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Shared;
using App.RecordEditor;

public sealed partial class ReportBuilder
{
    /// <summary>
    /// Walks the items in order and handles only those whose Checked flag is set. The owner window
    /// is used only as the parent of the dialogs, and period is passed to every query that takes a
    /// period parameter. Errors while preparing a folder or saving a file are shown per item, and
    /// the loop then goes on to the next item.
    /// </summary>
    public void ExportReports(Window owner, ObservableCollection<SelectableItem> items, string period, string folder)
    {
        // These two start as null and are replaced for each item whose header query succeeds.
        // AddField captures them, so it may only be called after lp has been set for the current
        // item.
        ReportWriter writer = null;
        List<ReportRow> lp = null;
        // The tag and group strings are read once and given to every field row that AddField
        // creates.
        string fieldTag = StringTable.Get(-490524094);
        string fieldGroup = StringTable.Get(-490524067);
        // formCode is used twice: as a value in the report header and as the first argument of the
        // file-name format.
        string formCode = StringTable.Get(-490518737);
        // valueKind is passed unchanged to every QueryValueWithBreakdown and QueryValueWithTotals
        // call, so all category totals for an item share this setting.
        string valueKind = StringTable.Get(-490506399);
        // Counts the items whose header query returned a row. It is increased before the file is
        // saved, so failed saves are still counted in the final message.
        int i = 0;
        // rate is read and parsed once for the whole run. It multiplies the totals that are
        // written next to a scaled copy of themselves.
        double rate = numberFormatter.ParseDouble(configReader.GetValue(StringTable.Get(-490535420), (ConfigSection)null));
        // The SQL texts are loaded once here and reused for every item. The records query text is
        // used twice per item, with the same id parameter each time.
        string headerSql = StringTable.Get(-490518726);
        string addressSql = StringTable.Get(-490529962);
        string recordsSql = StringTable.Get(-490518563);
        string monthsSql = StringTable.Get(-490519011);
        string sharesSql = StringTable.Get(-490518839);
        string flagsSql = StringTable.Get(-490520293);
        // issuer and fileStamp come from settings and are the same for every report in this run.
        // issuer is written as a field, and fileStamp goes into each file name.
        string issuer = configReader.ReadSetting(StringTable.Get(-490502469), null, null, null);
        double sum1, sum2, sum3, sum4, sum;
        string fileStamp = configReader.ReadSetting(StringTable.Get(-490495574), null, null, null);
        string line, data, fileName;
        // One parameter list is shared by all header queries and is cleared at the start of each
        // checked item.
        var lro = new List<QueryParameter>();

        // Creates a field row with the shared tag and group, the given name and the given value,
        // and appends it under the current lp node. The row is returned so that a caller can keep
        // it and later rewrite its value with SetValue, as is done for the running total and the
        // grouped rows below.
        ReportRow AddField(string name, string value)
        {
            var row = new ReportRow(fieldTag, fieldGroup, name, value, null);
            writer.Add(lp, row);
            return row;
        }

        // The wait cursor is set before any query runs and is cleared only after the loop, just
        // before the summary dialog.
        Mouse.OverrideCursor = Cursors.Wait;
        foreach (var j in items)
        {
            if (j.Checked)
            {
                // The list is cleared before the two parameters are added again, so each header
                // query carries only this item's id and the period.
                lro.Clear();
                var idParam = new QueryParameter();
                idParam.SetName(StringTable.Get(-490498431));
                idParam.SetValue(j.Id);
                lro.Add(idParam);
                var periodParam = new QueryParameter();
                periodParam.SetName(StringTable.Get(-490498401));
                periodParam.SetValue(period);
                lro.Add(periodParam);
                // The header query is keyed by the item's id and the period. Its row supplies the
                // name, the identifiers and the flags that choose the branches below.
                MyQuery q = connection.AddQuery(headerSql, lro, true);
                // Status is true while the query has a current row, as the Skip loops further down
                // show. An item without a header row gets no report and is not counted in i.
                if (q.Status)
                {
                    // it2/it2b/it2c and it3/it3b/it3c are two groups of three rows. Each group is
                    // created by the first category that needs it, and later categories add their
                    // amounts to it, so every group appears at most once in the report.
                    ReportRow it2 = null, it2b = null, it2c = null, it3 = null, it3b = null, it3c = null;
                    // gid is read from the header row and not from the item. It is the key for all
                    // later queries for this item.
                    string gid = q.FieldGet(StringTable.Get(-490498431));
                    i++;
                    // A new writer is made for each item, so no rows carry over from one report to
                    // the next. The root and the declaration are set before any row is added.
                    writer = new ReportWriter();
                    writer.SetRoot(StringTable.Get(-490523914));
                    writer.AddDeclaration(StringTable.Get(-490521309));
                    // The tree is root > body > header. The header holds the form code, a fixed
                    // value, a name node with the trimmed name and the id with separators
                    // stripped, and the name once more. lp is a second child of body and receives
                    // every field added after this point.
                    var root = writer.Add(null, new ReportRow(StringTable.Get(-490521233), null));
                    var body = writer.Add(root, new ReportRow(StringTable.Get(-490521229), null));
                    var header = writer.Add(body, new ReportRow(StringTable.Get(-490521211), null));
                    writer.Add(header, new ReportRow(StringTable.Get(-490521183), formCode, null));
                    writer.Add(header, new ReportRow(StringTable.Get(-490521140), StringTable.Get(-490521132), null));
                    var nameNode = writer.Add(header, new ReportRow(StringTable.Get(-490521106), null));
                    writer.Add(nameNode, new ReportRow(StringTable.Get(-490521094), q.FieldGet(StringTable.Get(-490494097)).Trim(), null));
                    writer.Add(nameNode, new ReportRow(StringTable.Get(-490529227), StripSeparators(q.FieldGet(StringTable.Get(-490498554))), null));
                    writer.Add(header, new ReportRow(StringTable.Get(-490512994), q.FieldGet(StringTable.Get(-490494097)).Trim(), null));
                    lp = writer.Add(body, new ReportRow(StringTable.Get(-490521598), null));

                    // Exactly one of three branches runs here. The first is taken when a header
                    // column equals a constant: it adds an optional value and then a marker. The
                    // second is taken when another column is non-empty: it adds up to three values
                    // and then a different marker. Otherwise only a third marker is written.
                    if (q.FieldGet(StringTable.Get(-490520193)) == StringTable.Get(-490494205))
                    {
                        if (q.FieldGet(StringTable.Get(-490507559)).Trim() != string.Empty)
                            AddField(StringTable.Get(-490520179), q.FieldGet(StringTable.Get(-490507559)).Trim());
                        AddField(StringTable.Get(-490520161), StringTable.Get(-490525323));
                    }
                    else if (q.FieldGet(StringTable.Get(-490526259)).Trim() != string.Empty)
                    {
                        // Both of these values are written under the same field name, so when the
                        // second column is non-empty that name appears twice in a row.
                        AddField(StringTable.Get(-490520159), q.FieldGet(StringTable.Get(-490526259)).Trim());
                        if (q.FieldGet(StringTable.Get(-490526303)).Trim() != string.Empty)
                            AddField(StringTable.Get(-490520159), q.FieldGet(StringTable.Get(-490526303)).Trim());
                        if (q.FieldGet(StringTable.Get(-490526273)).Trim() != string.Empty)
                            AddField(StringTable.Get(-490520141), q.FieldGet(StringTable.Get(-490526273)).Trim());
                        AddField(StringTable.Get(-490520123), StringTable.Get(-490525323));
                    }
                    else
                        AddField(StringTable.Get(-490520105), StringTable.Get(-490525323));
                    // The identifier is written with separators removed by StripSeparators, in the
                    // same form used in the header node.
                    AddField(StringTable.Get(-490528409), StripSeparators(q.FieldGet(StringTable.Get(-490498554))));

                    // SplitLabel fills the three parts through ref parameters. Any part that comes
                    // back empty is skipped, so a short name produces fewer fields.
                    string namePart1 = string.Empty, namePart2 = string.Empty, namePart3 = string.Empty;
                    SplitLabel(q.FieldGet(StringTable.Get(-490494097)).Trim(), ref namePart1, ref namePart2, ref namePart3);
                    if (namePart1 != string.Empty)
                        AddField(StringTable.Get(-490532245), namePart1);
                    if (namePart2 != string.Empty)
                        AddField(StringTable.Get(-490532227), namePart2);
                    if (namePart3 != string.Empty)
                        AddField(StringTable.Get(-490525945), namePart3);
                    // This field always gets one of two fixed values, depending on whether a
                    // header column equals a constant.
                    AddField(StringTable.Get(-490520071), q.FieldGet(StringTable.Get(-490526719)) == StringTable.Get(-490526689) ? StringTable.Get(-490496323) : StringTable.Get(-490493315));
                    // The second split uses the alternate label column when it is non-empty and
                    // falls back to the trimmed name otherwise. It reuses the same three
                    // variables, and only parts two and three are written from it.
                    SplitLabel(q.FieldGet(StringTable.Get(-490528089)).Trim() == string.Empty ? q.FieldGet(StringTable.Get(-490494097)).Trim() : q.FieldGet(StringTable.Get(-490528089)).Trim(), ref namePart1, ref namePart2, ref namePart3);
                    if (namePart2 != string.Empty)
                        AddField(StringTable.Get(-490520565), namePart2);
                    if (namePart3 != string.Empty)
                        AddField(StringTable.Get(-490527849), namePart3);
                    // The date column is formatted by numberFormatter.FormatValue. The next seven
                    // fields copy header columns as they are, with no trimming.
                    AddField(StringTable.Get(-490527815), numberFormatter.FormatValue(q.FieldGetDate(StringTable.Get(-490498979))));
                    AddField(StringTable.Get(-490527805), q.FieldGet(StringTable.Get(-490498965)));
                    AddField(StringTable.Get(-490527769), q.FieldGet(StringTable.Get(-490498883)));
                    AddField(StringTable.Get(-490520547), q.FieldGet(StringTable.Get(-490498851)));
                    AddField(StringTable.Get(-490520529), q.FieldGet(StringTable.Get(-490498837)));
                    AddField(StringTable.Get(-490520527), q.FieldGet(StringTable.Get(-490526571)));
                    AddField(StringTable.Get(-490520509), q.FieldGet(StringTable.Get(-490526539)));
                    AddField(StringTable.Get(-490520491), q.FieldGet(StringTable.Get(-490526507)));

                    // The code is split at 8 characters. For example, a stripped code of 11
                    // characters keeps its first 8 in code and puts the last 3 in suffix. A code
                    // of 8 characters or fewer leaves suffix empty, and then no suffix field is
                    // written.
                    var code = StripSeparators(q.FieldGet(StringTable.Get(-490501415)));
                    string suffix;
                    if (code.Length > 8)
                        suffix = code.Substring(8);
                    else
                        suffix = string.Empty;
                    // The truncation has to come after the suffix is taken. If it came first, the
                    // characters past 8 would be lost before the suffix could be read.
                    if (code.Length > 8)
                        code = code.Substring(0, 8);
                    if (code != string.Empty)
                        AddField(StringTable.Get(-490520473), code);
                    if (suffix != string.Empty)
                        AddField(StringTable.Get(-490520439), suffix);
                    // The truncated code is compared with three constants, and each match adds the
                    // same field name with its own fixed value. A code that matches none of them
                    // adds no field.
                    if (code == StringTable.Get(-490520421))
                        AddField(StringTable.Get(-490520406), StringTable.Get(-490520388));
                    else if (code == StringTable.Get(-490520383))
                        AddField(StringTable.Get(-490520406), StringTable.Get(-490520368));
                    else if (code == StringTable.Get(-490520347))
                        AddField(StringTable.Get(-490520406), StringTable.Get(-490520332));
                    // The issuer and the current time are written for each report, so two runs
                    // over the same data still give different timestamp fields.
                    AddField(StringTable.Get(-490519805), issuer);
                    AddField(StringTable.Get(-490519787), numberFormatter.FormatValue(DateTime.Now));

                    // A header column compared with a constant picks the long breakdown branch
                    // below or the short summary branch in the else part.
                    if (q.FieldGet(StringTable.Get(-490509223)) != StringTable.Get(-490496018))
                    {
                        // The sums are reset before the first category query because they are
                        // passed by ref, and the fields below read sum1 and sum2 as they stand
                        // after each call.
                        sum1 = 0;
                        sum2 = 0;
                        sum3 = 0;
                        sum4 = 0;
                        // it1 is kept as a row because each later positive category subtracts its
                        // own total from it. The figure shown at the end is the first total minus
                        // every category written below.
                        var it1 = AddField(StringTable.Get(-490519769), numberFormatter.FormatNumber(QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531783), gid, ref sum1, ref sum2, ref sum3, ref sum4), 0));
                        // val starts from sum2 as it stands after the first query. Each positive
                        // category below adds that category's sum2, and the result is written once
                        // at the end if it is non-zero.
                        double val = sum2;
                        // Each category follows the same pattern: query its total, and if the
                        // total is positive, write it and subtract it from it1. For example, if
                        // it1 reads 1000 and this total is 300, it1 becomes 700. The subtraction
                        // parses the row's current text again, so it works on the figure as
                        // formatted with 0 decimals.
                        double tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490505209), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            // Three fields are written: the category total, sum1 from the same
                            // call, and their sum. For example, a total of 300 with sum1 of 50
                            // gives 300, 50 and 350.
                            AddField(StringTable.Get(-490519733), numberFormatter.FormatNumber(tl, 0));
                            AddField(StringTable.Get(-490519713), numberFormatter.FormatNumber(sum1, 0));
                            AddField(StringTable.Get(-490519709), numberFormatter.FormatNumber(tl + sum1, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // This has the same structure as the category above but writes to its own
                        // three field names.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490512973), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            AddField(StringTable.Get(-490519689), numberFormatter.FormatNumber(tl, 0));
                            AddField(StringTable.Get(-490519653), numberFormatter.FormatNumber(sum1, 0));
                            AddField(StringTable.Get(-490519633), numberFormatter.FormatNumber(tl + sum1, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // For this category and the next one, only the total itself is written.
                        // sum1 is not reported, although sum2 still goes into val.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490504962), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            AddField(StringTable.Get(-490519629), numberFormatter.FormatNumber(tl, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490504359), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            AddField(StringTable.Get(-490519609), numberFormatter.FormatNumber(tl, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // This category writes its three fields in the same way as the first two
                        // categories, with its own field names.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490504364), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            AddField(StringTable.Get(-490519573), numberFormatter.FormatNumber(tl, 0));
                            AddField(StringTable.Get(-490519553), numberFormatter.FormatNumber(sum1, 0));
                            AddField(StringTable.Get(-490520061), numberFormatter.FormatNumber(tl + sum1, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // This category creates the it2 group: the combined amount, sum1 and the
                        // total, in that order. The later categories either add to this group or
                        // create it if this category was not positive.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490498440), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            it2 = AddField(StringTable.Get(-490520041), numberFormatter.FormatNumber(tl + sum1, 0));
                            it2b = AddField(StringTable.Get(-490520005), numberFormatter.FormatNumber(sum1, 0));
                            it2c = AddField(StringTable.Get(-490519985), numberFormatter.FormatNumber(tl, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // When it2 already exists, the amounts are added to its rows in place
                        // instead of adding new rows. For example, it2 showing 350, 50 and 300
                        // with tl 100 and sum1 20 becomes 470, 70 and 400. This category also
                        // starts the it3 group with its own amounts.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496188), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            if (it2 != null)
                            {
                                it2.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2.GetValue()) + tl + sum1, 0));
                                it2b.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2b.GetValue()) + sum1, 0));
                                it2c.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2c.GetValue()) + tl, 0));
                            }
                            else
                            {
                                it2 = AddField(StringTable.Get(-490520041), numberFormatter.FormatNumber(tl + sum1, 0));
                                it2b = AddField(StringTable.Get(-490520005), numberFormatter.FormatNumber(sum1, 0));
                                it2c = AddField(StringTable.Get(-490519985), numberFormatter.FormatNumber(tl, 0));
                            }
                            it3 = AddField(StringTable.Get(-490519981), numberFormatter.FormatNumber(tl + sum1, 0));
                            it3b = AddField(StringTable.Get(-490519961), numberFormatter.FormatNumber(sum1, 0));
                            it3c = AddField(StringTable.Get(-490519925), numberFormatter.FormatNumber(tl, 0));
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // This category adds to both groups, or creates whichever group does not
                        // exist yet. Its amounts therefore show up in it2 as well as in it3.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496161), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            if (it2 != null)
                            {
                                it2.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2.GetValue()) + tl + sum1, 0));
                                it2b.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2b.GetValue()) + sum1, 0));
                                it2c.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2c.GetValue()) + tl, 0));
                            }
                            else
                            {
                                it2 = AddField(StringTable.Get(-490520041), numberFormatter.FormatNumber(tl + sum1, 0));
                                it2b = AddField(StringTable.Get(-490520005), numberFormatter.FormatNumber(sum1, 0));
                                it2c = AddField(StringTable.Get(-490519985), numberFormatter.FormatNumber(tl, 0));
                            }
                            if (it3 != null)
                            {
                                it3.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it3.GetValue()) + tl + sum1, 0));
                                it3b.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it3b.GetValue()) + sum1, 0));
                                it3c.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it3c.GetValue()) + tl, 0));
                            }
                            else
                            {
                                it3 = AddField(StringTable.Get(-490519981), numberFormatter.FormatNumber(tl + sum1, 0));
                                it3b = AddField(StringTable.Get(-490519961), numberFormatter.FormatNumber(sum1, 0));
                                it3c = AddField(StringTable.Get(-490519925), numberFormatter.FormatNumber(tl, 0));
                            }
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // This follows the same pattern again, folding the amounts into it2 and
                        // it3 when they exist and adding new rows otherwise.
                        tl = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490519905), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl > 0)
                        {
                            if (it2 != null)
                            {
                                it2.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2.GetValue()) + tl + sum1, 0));
                                it2b.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2b.GetValue()) + sum1, 0));
                                it2c.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it2c.GetValue()) + tl, 0));
                            }
                            else
                            {
                                it2 = AddField(StringTable.Get(-490520041), numberFormatter.FormatNumber(tl + sum1, 0));
                                it2b = AddField(StringTable.Get(-490520005), numberFormatter.FormatNumber(sum1, 0));
                                it2c = AddField(StringTable.Get(-490519985), numberFormatter.FormatNumber(tl, 0));
                            }
                            if (it3 != null)
                            {
                                it3.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it3.GetValue()) + tl + sum1, 0));
                                it3b.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it3b.GetValue()) + sum1, 0));
                                it3c.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it3c.GetValue()) + tl, 0));
                            }
                            else
                            {
                                AddField(StringTable.Get(-490519981), numberFormatter.FormatNumber(tl + sum1, 0));
                                AddField(StringTable.Get(-490519961), numberFormatter.FormatNumber(sum1, 0));
                                AddField(StringTable.Get(-490519925), numberFormatter.FormatNumber(tl, 0));
                            }
                            it1.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(it1.GetValue()) - tl, 0));
                            val = val + sum2;
                        }
                        // The accumulated sum2 total is written only when it is non-zero. A zero
                        // total leaves out the field entirely.
                        if (val != 0)
                            AddField(StringTable.Get(-490519894), numberFormatter.FormatNumber(val, 0));
                        // When this category is positive, 15 percent of its total is written,
                        // rounded to 0 decimals. For example, 2000 gives 300.
                        double tl2 = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490526095), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl2 > 0)
                            AddField(StringTable.Get(-490519874), numberFormatter.FormatNumber(tl2 * 0.15, 0));
                        // These two are written whenever they are non-zero, so negative values
                        // also appear. The second uses QueryValueWithTotals, which takes three
                        // sums instead of four.
                        double tl3 = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531360), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl3 != 0)
                            AddField(StringTable.Get(-490519870), numberFormatter.FormatNumber(tl3, 0));
                        double tl4 = QueryValueWithTotals(period, valueKind, StringTable.Get(-490531825), gid, ref sum1, ref sum2, ref sum3);
                        if (tl4 != 0)
                            AddField(StringTable.Get(-490519850), numberFormatter.FormatNumber(tl4, 0));
                        QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531783), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        // This block runs only when the category total is positive. The extra
                        // value is written even when it is zero. The next total reuses tl1 and is
                        // written only if it is positive.
                        double tl1 = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531752), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (tl1 > 0)
                        {
                            AddField(StringTable.Get(-490519814), numberFormatter.FormatNumber(tl1, 0));
                            double extra = QueryValueWithTotals(period, valueKind, StringTable.Get(-490531639), gid, ref sum1, ref sum2, ref sum3);
                            AddField(StringTable.Get(-490517234), numberFormatter.FormatNumber(extra, 0));
                            tl1 = QueryValueWithTotals(period, valueKind, StringTable.Get(-490531794), gid, ref sum1, ref sum2, ref sum3);
                            if (tl1 > 0)
                                AddField(StringTable.Get(-490517230), numberFormatter.FormatNumber(tl1, 0));
                            // partB is queried only when partA is non-zero and is otherwise 0, so
                            // neither field appears when partA is zero.
                            double partA = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531706), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                            double partB;
                            if (partA != 0)
                                partB = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496111), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                            else
                                partB = 0;
                            if (partA != 0)
                                AddField(StringTable.Get(-490517210), numberFormatter.FormatNumber(partA, 0));
                            if (partB != 0)
                                AddField(StringTable.Get(-490517174), numberFormatter.FormatNumber(partB, 0));
                        }
                        // Each of these three results is written only when it is non-zero. The
                        // second result is also written multiplied by rate: with rate 0.2, a total
                        // of 500 also gives 100.
                        sum = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490512707), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (sum != 0)
                            AddField(StringTable.Get(-490517154), numberFormatter.FormatNumber(sum, 0));
                        sum = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496216), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (sum != 0)
                        {
                            AddField(StringTable.Get(-490517150), numberFormatter.FormatNumber(sum, 0));
                            AddField(StringTable.Get(-490517130), numberFormatter.FormatNumber(sum * rate, 0));
                        }
                        // Two categories are added together and written as a single field.
                        sum = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496144), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        sum += QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496150), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (sum != 0)
                            AddField(StringTable.Get(-490517094), numberFormatter.FormatNumber(sum, 0));

                        // i1 is the group number in each cell name. It starts at 1 and increases
                        // once per pass of the outer records loop.
                        var i1 = 1;
                        var recordParams = new List<QueryParameter>();
                        var recordParam = new QueryParameter();
                        recordParam.SetName(StringTable.Get(-490525333));
                        recordParam.SetValue(gid);
                        recordParams.Add(recordParam);
                        // The records query takes only gid. Its rows become the table cells below,
                        // one cell set per record.
                        MyQuery q2 = connection.AddQuery(recordsSql, recordParams, true);
                        if (q2.Status)
                        {
                            // wp decides two things: which value goes into the first cell of each
                            // record, and whether the flags query runs for each record.
                            bool wp = q.FieldGet(StringTable.Get(-490526021)) == StringTable.Get(-490494205);
                            string cellFormat = StringTable.Get(-490517074);
                            // The outer loop starts a new group each time it resets data. The
                            // inner loop takes records until the first character of data passes
                            // 'E' or the records run out. Each record adds one to that character,
                            // so the group number stays the same while the letter code moves on.
                            while (q2.Status)
                            {
                                data = StringTable.Get(-490488987);
                                while (q2.Status && data[0] <= 'E')
                                {
                                    // Column 1 of the cell gets one of three fixed values. Which
                                    // one depends on whether this total is positive and on the wp
                                    // flag.
                                    double a1 = QueryValueWithTotals(period, valueKind, StringTable.Get(-490531752), gid, ref sum1, ref sum2, ref sum3);
                                    // The cell name is formed from four parts: i1 through
                                    // PadNumber with width 4, the letter code data, the column
                                    // number through PadNumber with width 3, and a fixed string.
                                    // Columns 1 and 3 to 6 come from the record itself.
                                    line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(1, 3), StringTable.Get(-490507643));
                                    if (a1 > 0 && wp)
                                        AddField(line, StringTable.Get(-490503138));
                                    else if (a1 > 0 && !wp)
                                        AddField(line, StringTable.Get(-490496323));
                                    else
                                        AddField(line, StringTable.Get(-490493315));
                                    line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(3, 3), StringTable.Get(-490507643));
                                    AddField(line, q2.FieldGet(StringTable.Get(-490505451)).Trim());
                                    line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(4, 3), StringTable.Get(-490507643));
                                    AddField(line, q2.FieldGet(StringTable.Get(-490505437)).Trim());
                                    line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(5, 3), StringTable.Get(-490507643));
                                    AddField(line, q2.FieldGet(StringTable.Get(-490505369)).Trim());
                                    line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(6, 3), StringTable.Get(-490507643));
                                    // The date cell in column 6 is written only when IsValidDate
                                    // accepts the date. Otherwise column 6 is left out for this
                                    // record.
                                    if (numberFormatter.IsValidDate(q2.FieldGetDate(StringTable.Get(-490505355))))
                                        AddField(line, numberFormatter.FormatValue(q2.FieldGetDate(StringTable.Get(-490505355))));
                                    // This block runs only when wp is false. It queries flag rows
                                    // for this record using the record's number, the period and
                                    // one of the record's fields.
                                    if (!wp)
                                    {
                                        var flagParams = new List<QueryParameter>();
                                        var recordNumberParam = new QueryParameter();
                                        recordNumberParam.SetName(StringTable.Get(-490517069));
                                        recordNumberParam.SetValue(q2.FieldGet(StringTable.Get(-490525333)));
                                        flagParams.Add(recordNumberParam);
                                        var flagPeriodParam = new QueryParameter();
                                        flagPeriodParam.SetName(StringTable.Get(-490506023));
                                        flagPeriodParam.SetValue(period);
                                        flagParams.Add(flagPeriodParam);
                                        var flagValueParam = new QueryParameter();
                                        flagValueParam.SetName(StringTable.Get(-490517055));
                                        flagValueParam.SetValue(q2.FieldGet(StringTable.Get(-490505437)));
                                        flagParams.Add(flagValueParam);
                                        MyQuery q3 = connection.AddQuery(flagsSql, flagParams, true);
                                        if (q3.Status)
                                        {
                                            // Each flag value has its own counter, and any
                                            // unrecognised value is counted with the last one.
                                            // Every flag row is written at its numeric field value
                                            // plus 7. For example, a value of 3 becomes column 10.
                                            int b1 = 0, b2 = 0, b3 = 0, b4 = 0;
                                            while (q3.Status)
                                            {
                                                line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(numberFormatter.ParseInt(q3.FieldGet(StringTable.Get(-490506025))) + 7, 3), StringTable.Get(-490507643));
                                                var flag = q3.FieldGet(StringTable.Get(-490505465));
                                                if (flag == StringTable.Get(-490496018))
                                                {
                                                    b1++;
                                                    AddField(line, StringTable.Get(-490493315));
                                                }
                                                else if (flag == StringTable.Get(-490507627))
                                                {
                                                    b2++;
                                                    AddField(line, StringTable.Get(-490496323));
                                                }
                                                else if (flag == StringTable.Get(-490526689))
                                                {
                                                    b3++;
                                                    AddField(line, StringTable.Get(-490503138));
                                                }
                                                else if (flag == StringTable.Get(-490475319))
                                                {
                                                    b4++;
                                                    AddField(line, StringTable.Get(-490493339));
                                                }
                                                else
                                                {
                                                    b4++;
                                                    AddField(line, StringTable.Get(-490493339));
                                                }
                                                q3.Skip();
                                            }
                                            // Column 7 is a summary cell. It is written only when
                                            // one counter reaches exactly 12, checked in the order
                                            // b1, b2, b3, b4. Eleven rows of one value and one row
                                            // of another write nothing.
                                            line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, numberFormatter.PadNumber(7, 3), StringTable.Get(-490507643));
                                            if (b1 == 12)
                                                AddField(line, StringTable.Get(-490493315));
                                            else if (b2 == 12)
                                                AddField(line, StringTable.Get(-490496323));
                                            else if (b3 == 12)
                                                AddField(line, StringTable.Get(-490503138));
                                            else if (b4 == 12)
                                                AddField(line, StringTable.Get(-490493339));
                                            // A record field chooses at most one of these fixed
                                            // columns. The second case also writes two optional
                                            // dates, each only when IsValidDate accepts it.
                                            var custom = q2.FieldGet(StringTable.Get(-490517025));
                                            if (custom == StringTable.Get(-490502583))
                                            {
                                                line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, StringTable.Get(-490517011), StringTable.Get(-490507643));
                                                AddField(line, StringTable.Get(-490525323));
                                            }
                                            else if (custom == StringTable.Get(-490493323))
                                            {
                                                line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, StringTable.Get(-490517017), StringTable.Get(-490507643));
                                                AddField(line, StringTable.Get(-490525323));
                                                if (numberFormatter.IsValidDate(q2.FieldGetDate(StringTable.Get(-490517007))))
                                                    AddField(string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, StringTable.Get(-490517489), StringTable.Get(-490507643)), numberFormatter.FormatValue(q2.FieldGetDate(StringTable.Get(-490517007))));
                                                if (numberFormatter.IsValidDate(q2.FieldGetDate(StringTable.Get(-490517479))))
                                                    AddField(string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, StringTable.Get(-490517481), StringTable.Get(-490507643)), numberFormatter.FormatValue(q2.FieldGetDate(StringTable.Get(-490517479))));
                                            }
                                            else if (custom == StringTable.Get(-490502717))
                                            {
                                                line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, StringTable.Get(-490517471), StringTable.Get(-490507643));
                                                AddField(line, StringTable.Get(-490525323));
                                            }
                                            else if (custom == StringTable.Get(-490505377))
                                            {
                                                line = string.Format(cellFormat, numberFormatter.PadNumber(i1, 4), data, StringTable.Get(-490517489), StringTable.Get(-490507643));
                                                AddField(line, StringTable.Get(-490525323));
                                            }
                                        }
                                        // q3 is freed after every record, whether or not it
                                        // returned any rows, because a new flags query is opened
                                        // on each pass.
                                        q3.FreeQuery();
                                    }
                                    // The letter code moves forward by adding one to the ASCII
                                    // code of its first byte. For example, 'C' becomes 'D'.
                                    // Encoding.ASCII turns any character outside ASCII into '?'.
                                    var ii = Encoding.ASCII.GetBytes(data);
                                    ii[0]++;
                                    data = Encoding.ASCII.GetString(ii);
                                    // Skip moves to the next record. When Status turns false, the
                                    // inner loop ends first and then the outer loop.
                                    q2.Skip();
                                }
                                i1++;
                            }
                        }
                        // The records query is released through the connection before q2 is reused
                        // for the section below.
                        connection.FreeQuery(q2);

                        // The ownership section runs only when this category is positive. Its
                        // limit comes from config, and share comes from the header row.
                        sum = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531752), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (sum > 0)
                        {
                            double limit = numberFormatter.ParseDouble(configReader.GetValue(StringTable.Get(-490517445), (ConfigSection)null));
                            double share = q.FieldGetDouble(StringTable.Get(-490517430));
                            var ownerParams = new List<QueryParameter>();
                            var ownerParam = new QueryParameter();
                            ownerParam.SetName(StringTable.Get(-490525333));
                            ownerParam.SetValue(gid);
                            ownerParams.Add(ownerParam);
                            // The records query runs again with the same id. It only acts as a
                            // gate here, since the block continues only when it returns a row and
                            // its rows are not read.
                            q2 = connection.AddQuery(recordsSql, ownerParams, true);
                            if (q2.Status)
                            {
                                AddField(StringTable.Get(-490536520), StringTable.Get(-490496323));
                                AddField(StringTable.Get(-490536502), q.FieldGet(StringTable.Get(-490494097)).Trim());
                                AddField(StringTable.Get(-490517416), StripSeparators(q.FieldGet(StringTable.Get(-490498554))));
                                var addressParams = new List<QueryParameter>();
                                var addressParam = new QueryParameter();
                                addressParam.SetName(StringTable.Get(-490506240));
                                addressParam.SetValue(gid);
                                addressParams.Add(addressParam);
                                // The address query decides which path lists the months. With an
                                // address row, the shares query is checked for percentage. Without
                                // one, every share row is listed in the full-month form.
                                MyQuery address = connection.AddQuery(addressSql, addressParams, true);
                                if (address.Status)
                                {
                                    ReportRow partHeader = null;
                                    var shareParams = new List<QueryParameter>();
                                    var shareIdParam = new QueryParameter();
                                    shareIdParam.SetName(StringTable.Get(-490517398));
                                    shareIdParam.SetValue(gid);
                                    shareParams.Add(shareIdParam);
                                    var sharePeriodParam = new QueryParameter();
                                    sharePeriodParam.SetName(StringTable.Get(-490517384));
                                    sharePeriodParam.SetValue(period);
                                    shareParams.Add(sharePeriodParam);
                                    MyQuery shares = connection.AddQuery(sharesSql, shareParams, true);
                                    if (shares.Status)
                                    {
                                        // Only the first share row's percentage is compared with
                                        // 100, and that choice sets the layout for all rows. The
                                        // partial layout also writes address fields, each only
                                        // when its column is non-empty.
                                        if (shares.FieldGetDouble(StringTable.Get(-490517386)) != 100)
                                        {
                                            int months = 0;
                                            int partialMonths = 0;
                                            AddField(StringTable.Get(-490517372), StringTable.Get(-490525323));
                                            AddField(StringTable.Get(-490517354), StripSeparators(q.FieldGet(StringTable.Get(-490498554))));
                                            AddField(StringTable.Get(-490517320), q.FieldGet(StringTable.Get(-490494097)).Trim());
                                            if (address.FieldGet(StringTable.Get(-490506206)).Trim() != string.Empty)
                                                AddField(StringTable.Get(-490517302), StripSeparators(address.FieldGet(StringTable.Get(-490506206))));
                                            if (address.FieldGet(StringTable.Get(-490506172)).Trim() != string.Empty)
                                                AddField(StringTable.Get(-490517284), address.FieldGet(StringTable.Get(-490506172)).Trim());
                                            AddField(StringTable.Get(-490517266), StringTable.Get(-490525323));
                                            // Every row adds its month cell at the field value
                                            // plus 19. A row below 100 also adds a cell at the
                                            // value plus 36, and the first such row adds the two
                                            // partial header fields once. For example, a value of
                                            // 4 gives cells 023 and 040.
                                            while (shares.Status)
                                            {
                                                if (shares.FieldGetDouble(StringTable.Get(-490517386)) == 100)
                                                {
                                                    months++;
                                                    AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(numberFormatter.ParseInt(shares.FieldGet(StringTable.Get(-490516734))) + 19, 3)), StringTable.Get(-490525323));
                                                }
                                                else
                                                {
                                                    months++;
                                                    partialMonths++;
                                                    if (partHeader == null)
                                                    {
                                                        partHeader = AddField(StringTable.Get(-490516720), StringTable.Get(-490525323));
                                                        AddField(StringTable.Get(-490516702), StringTable.Get(-490525323));
                                                    }
                                                    AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(numberFormatter.ParseInt(shares.FieldGet(StringTable.Get(-490516734))) + 19, 3)), StringTable.Get(-490525323));
                                                    AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(numberFormatter.ParseInt(shares.FieldGet(StringTable.Get(-490516734))) + 36, 3)), StringTable.Get(-490525323));
                                                }
                                                shares.Skip();
                                            }
                                            // The summary cells at 19 and 36 are added only when
                                            // exactly 12 rows, or exactly 12 partial rows, were
                                            // seen.
                                            if (months == 12)
                                                AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(19, 3)), StringTable.Get(-490525323));
                                            if (partialMonths == 12)
                                                AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(36, 3)), StringTable.Get(-490525323));
                                        }
                                        else
                                        {
                                            // In the full-share layout, each row writes a single
                                            // cell at the field value plus 2, so a value of 5
                                            // gives 007. Exactly 12 rows also add cell 002.
                                            int fullMonths = 0;
                                            AddField(StringTable.Get(-490516684), StringTable.Get(-490525323));
                                            while (shares.Status)
                                            {
                                                fullMonths++;
                                                AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(numberFormatter.ParseInt(shares.FieldGet(StringTable.Get(-490516734))) + 2, 3)), StringTable.Get(-490525323));
                                                shares.Skip();
                                            }
                                            if (fullMonths == 12)
                                                AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(2, 3)), StringTable.Get(-490525323));
                                        }
                                    }
                                    shares.FreeQuery();
                                }
                                else
                                {
                                    // This is the path taken when the address query returns no
                                    // row. It writes the same full-share marker and cells, but
                                    // without checking any row's percentage.
                                    int fullMonths = 0;
                                    AddField(StringTable.Get(-490516684), StringTable.Get(-490525323));
                                    var shareParams = new List<QueryParameter>();
                                    var shareIdParam = new QueryParameter();
                                    shareIdParam.SetName(StringTable.Get(-490517398));
                                    shareIdParam.SetValue(gid);
                                    shareParams.Add(shareIdParam);
                                    var sharePeriodParam = new QueryParameter();
                                    sharePeriodParam.SetName(StringTable.Get(-490517384));
                                    sharePeriodParam.SetValue(period);
                                    shareParams.Add(sharePeriodParam);
                                    MyQuery shares = connection.AddQuery(sharesSql, shareParams, true);
                                    while (shares.Status)
                                    {
                                        fullMonths++;
                                        AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(numberFormatter.ParseInt(shares.FieldGet(StringTable.Get(-490516734))) + 2, 3)), StringTable.Get(-490525323));
                                        shares.Skip();
                                    }
                                    shares.FreeQuery();
                                    if (fullMonths == 12)
                                        AddField(string.Format(StringTable.Get(-490517264), numberFormatter.PadNumber(2, 3)), StringTable.Get(-490525323));
                                }
                                // The first address query is freed before the optional second
                                // address block. That block reuses the address variable for a new
                                // query.
                                address.FreeQuery();
                                if (q.FieldGet(StringTable.Get(-490516666)) == StringTable.Get(-490494205))
                                {
                                    var secondAddressParams = new List<QueryParameter>();
                                    var secondAddressParam = new QueryParameter();
                                    secondAddressParam.SetName(StringTable.Get(-490506240));
                                    secondAddressParam.SetValue(gid);
                                    secondAddressParams.Add(secondAddressParam);
                                    address = connection.AddQuery(addressSql, secondAddressParams, true);
                                    if (address.Status)
                                    {
                                        string monthFormat = StringTable.Get(-490516652);
                                        // The stripped address code and the trimmed address text
                                        // are written before the month rows are queried.
                                        string addressCode = StripSeparators(address.FieldGet(StringTable.Get(-490506206)));
                                        AddField(StringTable.Get(-490516634), addressCode);
                                        AddField(StringTable.Get(-490516600), address.FieldGet(StringTable.Get(-490506172)).Trim());
                                        var monthParams = new List<QueryParameter>();
                                        var monthIdParam = new QueryParameter();
                                        monthIdParam.SetName(StringTable.Get(-490498597));
                                        monthIdParam.SetValue(gid);
                                        monthParams.Add(monthIdParam);
                                        var monthPeriodParam = new QueryParameter();
                                        monthPeriodParam.SetName(StringTable.Get(-490494534));
                                        monthPeriodParam.SetValue(period);
                                        monthParams.Add(monthPeriodParam);
                                        MyQuery monthsQuery = connection.AddQuery(monthsSql, monthParams, true);
                                        if (monthsQuery.Status)
                                        {
                                            while (monthsQuery.Status)
                                            {
                                                // Each month cell is named from the field value plus
                                                // 2. It gets one value when share equals limit,
                                                // another when share lies strictly between 0 and
                                                // limit, and no field otherwise. For example, with
                                                // limit 100, a share of 50 takes the second value
                                                // and a share of 0 writes nothing.
                                                line = string.Format(monthFormat, numberFormatter.PadNumber(numberFormatter.ParseInt(monthsQuery.FieldGet(StringTable.Get(-490494520))) + 2, 3));
                                                if (share == limit)
                                                    AddField(line, StringTable.Get(-490496323));
                                                else if (share > 0 && share < limit)
                                                    AddField(line, StringTable.Get(-490503138));
                                                monthsQuery.Skip();
                                            }
                                        }
                                        monthsQuery.FreeQuery();
                                    }
                                    address.FreeQuery();
                                }
                            }
                            // The second records query is freed here, inside the positive-total
                            // branch that opened it.
                            q2.FreeQuery();
                        }
                        // A positive total is written twice and then multiplied by rate. The
                        // scaled value uses the same field name as the combined two-category sum
                        // above, so that name can appear twice.
                        sum = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490496221), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (sum > 0)
                        {
                            AddField(StringTable.Get(-490516582), numberFormatter.FormatNumber(sum, 0));
                            AddField(StringTable.Get(-490516562), numberFormatter.FormatNumber(sum, 0));
                            AddField(StringTable.Get(-490517094), numberFormatter.FormatNumber(sum * rate, 0));
                        }
                    }
                    else
                    {
                        // This is the short summary branch. wp is checked before sp, so when both
                        // are set, the first pair of field names is used. The same total is
                        // written twice under names that depend on those flags.
                        var wp = q.FieldGet(StringTable.Get(-490514381)) == StringTable.Get(-490494205);
                        var sp = q.FieldGet(StringTable.Get(-490509061)) == StringTable.Get(-490494205);
                        sum1 = 0;
                        sum2 = 0;
                        sum3 = 0;
                        sum4 = 0;
                        AddField(StringTable.Get(-490516558), StringTable.Get(-490496323));
                        sum = QueryValueWithBreakdown(period, valueKind, StringTable.Get(-490531783), gid, ref sum1, ref sum2, ref sum3, ref sum4);
                        if (wp)
                        {
                            AddField(StringTable.Get(-490516540), numberFormatter.FormatNumber(sum, 0));
                            AddField(StringTable.Get(-490516504), numberFormatter.FormatNumber(sum, 0));
                        }
                        else if (sp)
                        {
                            AddField(StringTable.Get(-490516484), numberFormatter.FormatNumber(sum, 0));
                            AddField(StringTable.Get(-490516992), numberFormatter.FormatNumber(sum, 0));
                        }
                        else
                        {
                            AddField(StringTable.Get(-490516972), numberFormatter.FormatNumber(sum, 0));
                            AddField(StringTable.Get(-490516936), numberFormatter.FormatNumber(sum, 0));
                        }
                    }
                    // The file name is built from a format that takes the form code, the formatted
                    // file stamp, the formatted name and the raw identifier, and it is placed
                    // inside the chosen folder.
                    fileName = Path.Combine(folder, string.Format(StringTable.Get(-490528740), formCode, numberFormatter.FormatValue(fileStamp), numberFormatter.FormatValue(q.FieldGet(StringTable.Get(-490494097))), q.FieldGet(StringTable.Get(-490498554))));
                    // PrepareFolder must succeed before Save is tried. Either failure shows an
                    // error naming the file, and then the loop goes on with the next item.
                    if (Directories.PrepareFolder(fileName))
                    {
                        if (!writer.Save(fileName, true))
                            Dialogs.ShowMessage(owner, Localizer.Get(StringTable.Get(-490494365)), string.Format(Localizer.Get(StringTable.Get(-490526808)), fileName), MessageKind.Error);
                    }
                    else
                        Dialogs.ShowMessage(owner, Localizer.Get(StringTable.Get(-490494365)), string.Format(Localizer.Get(StringTable.Get(-490526800)), fileName), MessageKind.Error);
                }
                // The header query is freed for every checked item, including items whose header
                // returned no row.
                q.FreeQuery();
            }
        }
        // The cursor is reset before the final dialog. The dialog reports success with the count
        // and the folder when at least one report was built, and an error otherwise.
        Mouse.OverrideCursor = null;
        if (i > 0)
            Dialogs.ShowMessage(owner, Localizer.Get(StringTable.Get(-490494374)), string.Format(Localizer.Get(StringTable.Get(-490534423)), i.ToString(), folder), MessageKind.Information);
        else
            Dialogs.ShowMessage(owner, Localizer.Get(StringTable.Get(-490494365)), Localizer.Get(StringTable.Get(-490534405)), MessageKind.Error);
    }
}
