/*
 * Writes per-record text export files and fills report lines from database query results.
 * ExportReport walks an outer result set and, for each row whose count query returns rows, writes
 * one file with a header, per-category counts from CountRows and one line per detail row. The
 * remaining helpers work on a list of ReportLine that must be sorted by key. FindIndex
 * binary-searches that list, and ApplyOperation and ApplyNumericOperation add, subtract or assign
 * values on it; FillDetails, LoadAmounts and FillReportTotals use them to fill lines from queries.
 * Each query opened through connection.AddQuery is released with FreeQuery once read, and missing
 * line keys and export failures are reported through Dialogs.Show.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;

public sealed partial class ReportBuilder
{
    /// <summary>
    /// Writes one text file for each outer-query row that has detail rows between dateFrom and
    /// dateTo, into folder, then reports how many files were written. An outer row whose count
    /// query yields zero is skipped and produces no file. A file that cannot be opened is reported
    /// by dialog, and the loop carries on with the next row.
    /// </summary>
    public void ExportReport(Window owner, string folder, string dateFrom, string dateTo, App.RecordEditor.ExportOptions options)
    {
        string line;
        int[] counts;
        string code;
        FileWriter writer;
        MyQuery query;
        int rowNumber;
        MyQuery detailQuery;
        string countFormat, fileName;
        int written, categories, index;
        string headerFormat;
        int rowCount;
        string queryFormat;
        string key = configReader.GetValue(options.GetKey());
        // An empty configured value ends the export silently, with no dialog shown and no query
        // run.
        if (key == String.Empty) return;
        // The three handles start null so the catch block can tell which ones were created before
        // a failure.
        writer = null;
        query = null;
        detailQuery = null;
        try
        {
            string sectionFormat;
            string archiveFolder = configReader.GetValue(StringTable.GetString(-490495574), null, null, null);
            headerFormat = StringTable.GetString(-490533103);
            // sectionFormat is read from the same table entry as headerFormat, so section and
            // header lines share one layout and differ only in their arguments.
            sectionFormat = StringTable.GetString(-490533103);
            countFormat = StringTable.GetString(-490533087);
            written = 0;
            code = StringTable.GetString(-490534986);
            string selectSql = StringTable.GetString(-490533048);
            queryFormat = StringTable.GetString(-490532956);
            string orderSuffix = StringTable.GetString(-490533289);
            // Nine slots, one per category. categoryKeys and suffixKeys run parallel to it, so
            // entry i of each array describes the same category, and all three must keep the same
            // length and order.
            counts = new int[9];
            int[] categoryKeys = new int[] { -490533143, -490533150, -490533125, -490533132, -490534643, -490534650, -490534625, -490534616, -490534623 };
            int[] suffixKeys = new int[] { -490534545, -490534535, -490534541, -490534515, -490534521, -490534508, -490534495, -490534469, -490534475 };
            // The outer query text is a table entry with the configured key spliced in by
            // String.Format, and it binds no parameters.
            query = connection.AddQuery(String.Format(selectSql, key), new System.Collections.Generic.List<QueryParameter>(), true);
            // Each pass handles the current outer row and ends with Skip, so the export ends when
            // Status turns false.
            while (query.Status)
            {
                // This first detail query only reads a row count. Both detail queries bind the
                // same four values, the outer row's identifier field, the two dates and code, and
                // differ only in the text placed into queryFormat.
                detailQuery = connection.AddQuery(String.Format(queryFormat, StringTable.GetString(-490533248)), new System.Collections.Generic.List<QueryParameter>() { new QueryParameter() { VarNam = StringTable.GetString(-490533739), VarVal = query.FieldGet(StringTable.GetString(-490498431)) }, new QueryParameter() { VarNam = StringTable.GetString(-490535226), VarVal = dateFrom }, new QueryParameter() { VarNam = StringTable.GetString(-490535212), VarVal = dateTo }, new QueryParameter() { VarNam = StringTable.GetString(-490533681), VarVal = code } }, true);
                // With no result row the count is taken as zero, which skips this outer row below.
                if (detailQuery.Status) rowCount = (int)detailQuery.FieldGetDouble(StringTable.GetString(-490533206));
                else rowCount = 0;
                detailQuery.FreeQuery();
                if (rowCount > 0)
                {
                    // The second detail query reads the actual rows, with orderSuffix appended to
                    // set the order they are written in. It reuses the detailQuery variable after
                    // the count query has been freed.
                    detailQuery = connection.AddQuery(String.Format(queryFormat, StringTable.GetString(-490488681)) + orderSuffix, new System.Collections.Generic.List<QueryParameter>() { new QueryParameter() { VarNam = StringTable.GetString(-490533739), VarVal = query.FieldGet(StringTable.GetString(-490498431)) }, new QueryParameter() { VarNam = StringTable.GetString(-490535226), VarVal = dateFrom }, new QueryParameter() { VarNam = StringTable.GetString(-490535212), VarVal = dateTo }, new QueryParameter() { VarNam = StringTable.GetString(-490533681), VarVal = code } }, true);
                    if (detailQuery.Status)
                    {
                        rowNumber = 1;
                        categories = 0;
                        // The file name combines code, both dates, the archive folder setting and
                        // a field of the outer row, passed through numberFormatter.ToText, before
                        // the extension entry is appended.
                        fileName = numberFormatter.ToText(String.Format(StringTable.GetString(-490533210), code, dateFrom, dateTo, archiveFolder, query.FieldGet(StringTable.GetString(-490494097)))) + StringTable.GetString(-490533169);
                        fileName = Path.Combine(folder, fileName);
                        // Creates any missing folders on the path, so a new subfolder does not
                        // stop the file from opening.
                        Directories.CreateFor(fileName);
                        writer = new FileWriter(fileName, 512);
                        // FileMode.Create replaces an existing file of the same name, so repeating
                        // an export over the same dates overwrites the earlier output.
                        if (writer.Open(FileMode.Create))
                        {
                            writer.SetEncoding(Encoding.Default);
                            // written counts opened files and drives the summary dialog after the
                            // loop.
                            written++;
                            line = String.Format(headerFormat, StringTable.GetString(-490533158), code);
                            writer.Write(line, 0, line.Length);
                            for (index = 0; index < counts.Length; index++)
                            {
                                // Runs one CountRows query per category for the current outer row.
                                // These counts feed both the category total and the per-category
                                // lines below.
                                counts[index] = CountRows(query.FieldGet(StringTable.GetString(-490498431)), dateFrom, dateTo, code, StringTable.GetString(categoryKeys[index]));
                            }
                            for (index = 0; index < counts.Length; index++)
                            {
                                if (counts[index] > 0)
                                {
                                    categories++;
                                }
                            }
                            // The first section value is the total line count: 4 fixed lines, plus
                            // one per detail row, plus one per non-empty category. With rowCount
                            // 10 and three categories above zero, it writes 17.
                            line = String.Format(sectionFormat, StringTable.GetString(-490534598), 4 + rowCount + categories);
                            writer.Write(line, 0, line.Length);
                            // The second section value is the number of categories with at least
                            // one row, which matches how many count lines follow.
                            line = String.Format(sectionFormat, StringTable.GetString(-490534579), categories);
                            writer.Write(line, 0, line.Length);
                            for (index = 0; index < counts.Length; index++)
                            {
                                if (counts[index] > 0)
                                {
                                    // rowNumber starts at 1 for each file and rises only for
                                    // categories that are written, so the numbers stay consecutive
                                    // even when some categories are zero. The label is code with
                                    // the category's suffix entry appended.
                                    line = String.Format(countFormat, StringTable.GetString(-490534574), rowNumber++, code + StringTable.GetString(suffixKeys[index]), counts[index]);
                                    writer.Write(line, 0, line.Length);
                                }
                            }
                            line = String.Format(headerFormat, StringTable.GetString(-490534449), query.FieldGet(StringTable.GetString(-490494097)));
                            writer.Write(line, 0, line.Length);
                            // Writes one line per detail row, built from two of its fields with
                            // the second trimmed. This loop consumes the detail result set.
                            while (detailQuery.Status)
                            {
                                line = String.Format(headerFormat, detailQuery.FieldGet(StringTable.GetString(-490534437)), detailQuery.FieldGet(StringTable.GetString(-490533711)).Trim());
                                writer.Write(line, 0, line.Length);
                                detailQuery.Skip();
                            }
                            // Closing inside the loop releases each file before the next outer row
                            // opens a new writer.
                            writer.Close();
                        }
                        else Dialogs.Show(owner, messages.GetText(StringTable.GetString(-490494365)), String.Format(messages.GetText(StringTable.GetString(-490526808)), fileName), MessageKind.Error);
                    }
                    // Frees the row query whether or not its file could be opened.
                    detailQuery.FreeQuery();
                }
                query.Skip();
            }
            query.FreeQuery();

            // A summary dialog shows the file count and folder when any file was written;
            // otherwise an error dialog is shown.
            if (written > 0) Dialogs.Show(owner, messages.GetText(StringTable.GetString(-490494374)), String.Format(messages.GetText(StringTable.GetString(-490534423)), written, folder), MessageKind.Information);
            else Dialogs.Show(owner, messages.GetText(StringTable.GetString(-490494365)), messages.GetText(StringTable.GetString(-490534405)), MessageKind.Error);
        }
        catch (Exception ex)
        {
            // On an exception the export stops at the failing row. Open handles are closed or
            // freed and the message is shown, and files already written stay on disk.
            writer?.Close();
            query?.FreeQuery();
            detailQuery?.FreeQuery();
            Dialogs.Show(owner, messages.GetText(StringTable.GetString(-490494365)), ex.Message, MessageKind.Error);
        }
    }
    /// <summary>
    /// Returns how many rows the count query yields for one outer row, date range, code and
    /// category. It counts by stepping through every row rather than reading a count field, and no
    /// rows gives 0.
    /// </summary>
    private int CountRows(string id, string dateFrom, string dateTo, string code, string category)
    {
        string sql = StringTable.GetString(-490534899);
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490533739), VarVal = id });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490535226), VarVal = dateFrom });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490535212), VarVal = dateTo });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490533681), VarVal = code });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490534437), VarVal = category });
        MyQuery countQuery = connection.AddQuery(sql, parameters, true);
        int count;
        // The outer check mirrors the loop condition, so both branches give 0 when there is no
        // row.
        if (countQuery.Status)
        {
            count = 0;
            while (countQuery.Status)
            {
                count++;
                countQuery.Skip();
            }
        }
        else count = 0;
        countQuery.FreeQuery();
        return count;
    }
    /// <summary>
    /// Reads one numeric field of the first result row into amount, running the query against
    /// section. With no row, amount is reset to 0, so the caller's earlier value never survives.
    /// </summary>
    private void QueryAmount(ConfigSection section, string dateFrom, string period, string code, string field, ref double amount)
    {
        string sql = StringTable.GetString(-490534706);
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490535226), VarVal = dateFrom });
        // The second value is the period one step back, padded to four places by PadNumber. For
        // period 12, the number passed to PadNumber is 11.
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490535212), VarVal = numberFormatter.PadNumber(numberFormatter.ToInt(period) - 1, 4) });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490533725), VarVal = code });
        MyQuery amountQuery = connection.AddQuery(sql, parameters, true, section);
        if (amountQuery.Status) amount = amountQuery.FieldGetDouble(field);
        else amount = 0d;
        amountQuery.FreeQuery();
    }

    /// <summary>
    /// Returns the value of the line with key. If the key is missing, it shows an error naming the
    /// key and returns a fallback table entry, so callers always get a string. lines must be sorted
    /// by key for FindIndex.
    /// </summary>
    private string ReadLineValue(List<ReportLine> lines, string key)
    {
        int index = FindIndex(lines, key);
        if (index >= 0) return lines[index].GetValue();
        Dialogs.Show(ownerWindow, messages.GetText(StringTable.GetString(-490494365)), String.Format(StringTable.GetString(-490534105), key), MessageKind.Error);
        return StringTable.GetString(-490493339);
    }

    /// <summary>
    /// Fills one group of lines whose keys are built by inserting prefix into format entries, using
    /// a single operation entry for every call. firstValue, although passed last, goes to the first
    /// key, followed by secondValue and thirdValue. Each key missing from lines raises its own
    /// error dialog, and the remaining keys are still filled.
    /// </summary>
    private void FillDetails(string prefix, List<ReportLine> lines, MyQuery query, string secondValue, string thirdValue, string firstValue)
    {
        string labelPrefix = String.Empty;
        string labelCode = String.Empty;
        string labelRest = String.Empty;
        string operation = StringTable.GetString(-490503023);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534038), prefix), operation, firstValue);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534023), prefix), operation, secondValue);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534008), prefix), operation, thirdValue);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534009), prefix), operation, query.FieldGet(StringTable.GetString(-490498554)));
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533994), prefix), operation, String.Empty);
        // The row's label field is split into prefix, code and remainder by SplitLabel, and those
        // three parts fill the next three lines in turn.
        SplitLabel(query.FieldGet(StringTable.GetString(-490494097)).Trim(), ref labelPrefix, ref labelCode, ref labelRest);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533979), prefix), operation, labelPrefix);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533964), prefix), operation, labelCode);
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533949), prefix), operation, labelRest);
        // Two date fields are converted to text through numberFormatter before assignment.
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533934), prefix), operation, numberFormatter.ToText(query.FieldGetDate(StringTable.GetString(-490474090))));
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533919), prefix), operation, numberFormatter.ToText(query.FieldGetDate(StringTable.GetString(-490474076))));
        ApplyOperation(lines, String.Format(StringTable.GetString(-490533904), prefix), operation, query.FieldGet(StringTable.GetString(-490526168)));
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534385), prefix), operation, query.FieldGet(StringTable.GetString(-490526136)));
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534370), prefix), operation, query.FieldGet(StringTable.GetString(-490534355)));
        ApplyOperation(lines, String.Format(StringTable.GetString(-490534341), prefix), operation, query.FieldGet(StringTable.GetString(-490526104)));
        // prefix needs at least two characters here. When its second character is 'G', one extra
        // line is filled with a fixed table entry.
        if (prefix[1] == 'G')
        {
            ApplyOperation(lines, String.Format(StringTable.GetString(-490534326), prefix), operation, StringTable.GetString(-490475319));
        }
    }

    /// <summary>
    /// Blanks a line whose value converts to integer zero. A missing key is ignored without a
    /// dialog, unlike in ApplyOperation.
    /// </summary>
    private void ClearIfZero(List<ReportLine> lines, string key)
    {
        int index = FindIndex(lines, key);
        if (index >= 0 && numberFormatter.ToInt(lines[index].GetValue()) == 0)
        {
            lines[index].SetValue(String.Empty);
        }
    }

    /// <summary>
    /// Binary search over lines by GetKey using string CompareTo, so lines must be sorted ascending
    /// under that same comparison. It returns the index of a matching line or -1, and an empty list
    /// skips the loop and gives -1. With keys A, B, C and key D, middle goes 1, then 2, then 3,
    /// which is out of range and ends the search.
    /// </summary>
    private int FindIndex(List<ReportLine> lines, string key)
    {
        int low = 0;
        int high = lines.Count;
        int count = lines.Count;
        int middle = (low + high) / 2;
        int previous = middle;
        while (middle >= 0 && middle < count)
        {
            if (lines[middle].GetKey().CompareTo(key) < 0)
            {
                low = middle + 1;
            }
            else if (lines[middle].GetKey().CompareTo(key) > 0)
            {
                high = middle - 1;
            }
            else
            {
                return middle;
            }
            middle = (low + high) / 2;
            // If the midpoint did not move, the range can no longer shrink, so the key is treated
            // as absent instead of looping forever.
            if (previous == middle)
            {
                return -1;
            }
            previous = middle;
        }
        return -1;
    }

    /// <summary>
    /// Same search as FindIndex, over ResultRow items; rows must be sorted by GetKey in ascending
    /// CompareTo order.
    /// </summary>
    private int FindKeyIndex(List<ResultRow> rows, string key)
    {
        int low = 0;
        int high = rows.Count;
        int count = rows.Count;
        int middle = (low + high) / 2;
        int previous = middle;
        while (middle >= 0 && middle < count)
        {
            if (rows[middle].GetKey().CompareTo(key) < 0)
            {
                low = middle + 1;
            }
            else if (rows[middle].GetKey().CompareTo(key) > 0)
            {
                high = middle - 1;
            }
            else
            {
                return middle;
            }
            middle = (low + high) / 2;
            if (previous == middle)
            {
                return -1;
            }
            previous = middle;
        }
        return -1;
    }

    /// <summary>
    /// Finds the line for key, changes its value according to operation and returns whether the key
    /// was found. An operation equal to the first table entry adds the numeric value, one starting
    /// with '-' subtracts it, and one starting with '=' assigns value as text. Any other operation
    /// leaves the line unchanged but still returns true. A missing key shows an error with key and
    /// value and returns false.
    /// </summary>
    private bool ApplyOperation(List<ReportLine> lines, string key, string operation, string value)
    {
        int index = FindIndex(lines, key);
        if (index >= 0)
        {
            // operation must be non-empty unless it equals this entry, since the later branches
            // read operation[0].
            if (operation == StringTable.GetString(-490477592))
            {
                lines[index].SetValue(numberFormatter.FormatNumber(numberFormatter.ToDouble(lines[index].GetValue()) + numberFormatter.ToDouble(value), 0));
                // A zero result is replaced by value itself only when value is this particular
                // table entry, so that entry is stored as given instead of a formatted zero.
                if (numberFormatter.ToDouble(lines[index].GetValue()) == 0d && value == StringTable.GetString(-490499280))
                {
                    lines[index].SetValue(value);
                }
            }
            else if (operation[0] == '-')
            {
                // Subtraction follows the same rules: 12 minus 5 leaves 7.
                lines[index].SetValue(numberFormatter.FormatNumber(numberFormatter.ToDouble(lines[index].GetValue()) - numberFormatter.ToDouble(value), 0));
                if (numberFormatter.ToDouble(lines[index].GetValue()) == 0d && value == StringTable.GetString(-490499280))
                {
                    lines[index].SetValue(value);
                }
            }
            else if (operation[0] == '=')
            {
                // Assignment stores value unchanged, with no numeric formatting.
                lines[index].SetValue(value);
            }
        }
        else Dialogs.Show(ownerWindow, messages.GetText(StringTable.GetString(-490494365)), String.Format(StringTable.GetString(-490534311), key, value), MessageKind.Error);
        return index >= 0;
    }

    /// <summary>
    /// Numeric counterpart of ApplyOperation, taking a double. When keepZero is set, a zero result
    /// after adding or subtracting is replaced by the same entry that ApplyOperation checks value
    /// against.
    /// </summary>
    private bool ApplyNumericOperation(List<ReportLine> lines, string key, string operation, double value, bool keepZero)
    {
        int index = FindIndex(lines, key);
        if (index >= 0)
        {
            if (operation == StringTable.GetString(-490477592))
            {
                lines[index].SetValue(numberFormatter.FormatNumber(numberFormatter.ToDouble(lines[index].GetValue()) + value, 0));
                if (numberFormatter.ToDouble(lines[index].GetValue()) == 0d & keepZero)
                {
                    lines[index].SetValue(StringTable.GetString(-490499280));
                }
            }
            else if (operation[0] == '-')
            {
                lines[index].SetValue(numberFormatter.FormatNumber(numberFormatter.ToDouble(lines[index].GetValue()) - value, 0));
                if (numberFormatter.ToDouble(lines[index].GetValue()) == 0d & keepZero)
                {
                    lines[index].SetValue(StringTable.GetString(-490499280));
                }
            }
            else if (operation[0] == '=')
            {
                // Zero is never formatted here. It becomes that entry when keepZero is true, and
                // otherwise the fallback entry that ReadLineValue also returns; any other value is
                // formatted with zero decimals.
                lines[index].SetValue(value != 0d ? numberFormatter.FormatNumber(value, 0) : keepZero ? StringTable.GetString(-490499280) : StringTable.GetString(-490493339));
            }
        }
        else Dialogs.Show(ownerWindow, messages.GetText(StringTable.GetString(-490494365)), String.Format(StringTable.GetString(-490534311), key, value), MessageKind.Error);
        return index >= 0;
    }

    /// <summary>
    /// Runs the count and amount query for one kind and date range against section. It then adds
    /// the count to countKey's line and the amount, in thousands, to amountKey's line. With no
    /// result row, neither line is touched.
    /// </summary>
    private void LoadAmounts(ConfigSection section, List<ReportLine> lines, string countKey, string amountKey, string dateFrom, string dateTo, string kind)
    {
        int count = 0;
        double amount = 0d;
        string sql = StringTable.GetString(-490534246);
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490534165), VarVal = dateFrom });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490534151), VarVal = dateTo });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490534153), VarVal = kind });
        MyQuery amountQuery = connection.AddQuery(sql, parameters, true, section);
        if (amountQuery.Status)
        {
            count = (int)amountQuery.FieldGetDouble(StringTable.GetString(-490507003));
            amount = amountQuery.FieldGetDouble(StringTable.GetString(-490506989));
            // Scales to thousands with rounding half up: the fraction is dropped, 500 is added,
            // and the result is integer-divided by 1000. 12499 becomes 12 and 12500 becomes 13,
            // while -1400 becomes 0 because integer division truncates toward zero.
            amount = ((int)amount + 500) / 1000;
            // Both values go through ApplyOperation's adding branch, so repeated calls with the
            // same keys accumulate.
            ApplyOperation(lines, countKey, StringTable.GetString(-490477592), numberFormatter.FormatNumber(count, 0));
            ApplyOperation(lines, amountKey, StringTable.GetString(-490477592), numberFormatter.FormatNumber(amount, 0));
        }
        amountQuery.FreeQuery();
    }

    /// <summary>
    /// Returns text with every '-', '.', '_' and '/' removed and all other characters kept in
    /// order, so "12-34.5/6" gives "123456". A null text throws on Length.
    /// </summary>
    private string StripSeparators(string text)
    {
        string result = String.Empty;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] != '-' && text[i] != '.' && text[i] != '_' && text[i] != '/')
            {
                result += text[i].ToString();
            }
        }
        return result;
    }

    /// <summary>
    /// Splits label into a leading prefix from a fixed list, a code up to the next space, and the
    /// trimmed rest. prefix and remainder start empty, and code is always assigned.
    /// </summary>
    private void SplitLabel(string label, ref string prefix, ref string code, ref string remainder)
    {
        int q;
        string[] prefixes;
        var upper = label.ToUpper();
        // Entries are compared against the upper-cased label exactly as stored, so an entry
        // containing lower-case letters never matches. The first match in this order wins, so a
        // shorter entry placed before a longer one with the same start shadows it.
        prefixes = new string[] { StringTable.GetString(-490506975), StringTable.GetString(-490506945), StringTable.GetString(-490506931), StringTable.GetString(-490506937), StringTable.GetString(-490506923), StringTable.GetString(-490506897), StringTable.GetString(-490506882), StringTable.GetString(-490506867), StringTable.GetString(-490506856), StringTable.GetString(-490506858) };
        int space;
        int start = 0;
        prefix = String.Empty;
        remainder = String.Empty;
        for (q = 0; q < prefixes.Length; q++)
        {
            if (upper.Substring(0, prefixes[q].Length <= upper.Length ? prefixes[q].Length : upper.Length).ToUpper() == prefixes[q])
            {
                prefix = label.Substring(0, prefixes[q].Length <= upper.Length ? prefixes[q].Length : upper.Length);
                // Skips the prefix plus one character after it. If a 3-character prefix matches,
                // start is 4, and the code runs from index 4 up to the next space. A label that is
                // only the prefix gives an empty code.
                start = Math.Min((prefixes[q].Length <= upper.Length ? prefixes[q].Length : upper.Length) + 1, label.Length);
                break;
            }
        }
        // The search for a space starts after the prefix and its following character, or at 0 if
        // no prefix matched. For "AB 123 rest" with prefix "AB", start is 3 and the space is at 6,
        // giving code "123" and remainder "rest".
        space = label.IndexOf(' ', start);
        // A space at index 0, possible only when start is 0, counts as no space, so the whole
        // label becomes code. With no space, code runs to the end and remainder stays empty.
        if (space > 0)
        {
            code = label.Substring(start, space - start).Trim();
            space++;
            remainder = label.Substring(space).Trim();
        }
        else code = label.Substring(start);
    }
    /// <summary>
    /// Returns the total field of the first row and fills the four ref amounts from further fields,
    /// or returns 0 and zeroes all four when there is no row. When kind equals the table entry, a
    /// different query is used and kind is not bound; otherwise kind is bound between account and
    /// period.
    /// </summary>
    private double QueryTotals(string account, string kind, string period, string code, ref double firstAmount, ref double secondAmount, ref double thirdAmount, ref double fourthAmount)
    {
        double total = 0d;
        string sql = StringTable.GetString(-490506846);
        string alternativeSql = StringTable.GetString(-490507133);
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        firstAmount = 0d;
        string selectedSql;
        if (kind == StringTable.GetString(-490506399))
        {
            parameters.Clear();
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490498597), VarVal = code });
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494534), VarVal = account });
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494816), VarVal = period });
            selectedSql = alternativeSql;
        }
        else
        {
            selectedSql = sql;
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490498597), VarVal = code });
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494534), VarVal = account });
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494520), VarVal = kind });
            parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494816), VarVal = period });
        }
        MyQuery totalsQuery = connection.AddQuery(selectedSql, parameters, true);
        if (totalsQuery.Status)
        {
            total = totalsQuery.FieldGetDouble(StringTable.GetString(-490472626));
            firstAmount = totalsQuery.FieldGetDouble(StringTable.GetString(-490472614));
            secondAmount = totalsQuery.FieldGetDouble(StringTable.GetString(-490506374));
            thirdAmount = totalsQuery.FieldGetDouble(StringTable.GetString(-490475043));
            fourthAmount = totalsQuery.FieldGetDouble(StringTable.GetString(-490473877));
        }
        else
        {
            firstAmount = 0d;
            secondAmount = 0d;
            thirdAmount = 0d;
            fourthAmount = 0d;
        }
        totalsQuery.FreeQuery();
        return total;
    }
    /// <summary>
    /// Works like QueryTotals without the alternative query, always binding kind and an extra
    /// filter value. The return value and ref amounts follow the same no-row rule.
    /// </summary>
    private double QueryBalances(string account, string kind, string period, string code, string filter, ref double firstAmount, ref double secondAmount, ref double thirdAmount, ref double fourthAmount)
    {
        double total = 0d;
        string sql = StringTable.GetString(-490506379);
        string selectedSql;
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        firstAmount = 0d;
        selectedSql = sql;
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490498597), VarVal = code });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494534), VarVal = account });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494520), VarVal = kind });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494816), VarVal = period });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490493353), VarVal = filter });
        MyQuery balancesQuery = connection.AddQuery(selectedSql, parameters, true);
        if (balancesQuery.Status)
        {
            total = balancesQuery.FieldGetDouble(StringTable.GetString(-490472626));
            firstAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490472614));
            secondAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490506374));
            thirdAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490475043));
            fourthAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490473877));
        }
        else
        {
            firstAmount = 0d;
            secondAmount = 0d;
            thirdAmount = 0d;
            fourthAmount = 0d;
        }
        balancesQuery.FreeQuery();
        return total;
    }
    /// <summary>
    /// Has the same result shape as QueryBalances, but binds two kinds, kind then secondKind,
    /// between account and period.
    /// </summary>
    private double QueryPeriodBalances(string account, string kind, string secondKind, string period, string code, ref double firstAmount, ref double secondAmount, ref double thirdAmount, ref double fourthAmount)
    {
        double total = 0d;
        string sql = StringTable.GetString(-490506674);
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        firstAmount = 0d;
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490498597), VarVal = code });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494534), VarVal = account });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494520), VarVal = kind });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494520), VarVal = secondKind });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490494816), VarVal = period });
        MyQuery balancesQuery = connection.AddQuery(sql, parameters, true);
        if (balancesQuery.Status)
        {
            total = balancesQuery.FieldGetDouble(StringTable.GetString(-490472626));
            firstAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490472614));
            secondAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490506374));
            thirdAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490475043));
            fourthAmount = balancesQuery.FieldGetDouble(StringTable.GetString(-490473877));
        }
        else
        {
            firstAmount = 0d;
            secondAmount = 0d;
            thirdAmount = 0d;
            fourthAmount = 0d;
        }
        balancesQuery.FreeQuery();
        return total;
    }
    /// <summary>
    /// Starts an executable from the folder held in configuration, using that folder as the working
    /// directory and opening its window maximized. Any start failure, such as a missing file, is
    /// shown as an error dialog instead of being thrown. The method does not wait for the process
    /// to finish.
    /// </summary>
    public void LaunchApplication(Window owner, string arguments)
    {
        try
        {
            string path = configReader.GetValue(StringTable.GetString(-490507976), null, null, null);
            // With UseShellExecute false, FileName must point to an executable file. arguments
            // is passed as given.
            new Process() { StartInfo = { UseShellExecute = false, WorkingDirectory = path, FileName = Path.Combine(path, StringTable.GetString(-490507977)), Arguments = arguments, CreateNoWindow = false, WindowStyle = ProcessWindowStyle.Maximized } }.Start();
        }
        catch (Exception ex)
        {
            Dialogs.Show(owner, messages.GetText(StringTable.GetString(-490494365)), ex.Message, MessageKind.Error);
        }
    }
    /// <summary>
    /// Fills the report's total lines. Two fixed lines take firstValue and secondValue, then the
    /// caller's sql runs against section with the two dates. Each positive field of its first row
    /// is applied with operation to its paired line, while zero or negative fields leave their
    /// lines untouched.
    /// </summary>
    private void FillReportTotals(ConfigSection section, List<ReportLine> lines, string dateFrom, string dateTo, string operation, string firstValue, string secondValue, string sql, bool skipAmounts)
    {
        ApplyOperation(lines, StringTable.GetString(-490507952), operation, firstValue);
        ApplyOperation(lines, StringTable.GetString(-490507934), operation, secondValue);
        List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490507916), VarVal = dateFrom });
        parameters.Add(new QueryParameter() { VarNam = StringTable.GetString(-490507902), VarVal = dateTo });
        MyQuery totalsQuery = connection.AddQuery(sql, parameters, true, section);
        if (totalsQuery.Status)
        {
            // Each row pairs a result field entry in column 0 with the line key it feeds in column
            // 1; the 17 pairs are walked in order.
            int[,] totalKeys = new int[,]
            {
                { -490507888, -490507858 },
                { -490507854, -490507840 },
                { -490507820, -490507806 },
                { -490507786, -490508284 },
                { -490508248, -490508250 },
                { -490508214, -490508200 },
                { -490508180, -490508166 },
                { -490508146, -490508132 },
                { -490508128, -490508098 },
                { -490508094, -490508080 },
                { -490508060, -490508046 },
                { -490507514, -490507500 },
                { -490507464, -490507466 },
                { -490507430, -490507416 },
                { -490507396, -490507382 },
                { -490507362, -490507348 },
                { -490507344, -490507314 }
            };
            for (int i = 0; i < totalKeys.GetLength(0); i++)
            {
                string field = StringTable.GetString(totalKeys[i, 0]);
                if (totalsQuery.FieldGetDouble(field) > 0d)
                {
                    ApplyOperation(lines, StringTable.GetString(totalKeys[i, 1]), operation, numberFormatter.FormatNumber(totalsQuery.FieldGetDouble(field), 0));
                }
            }
        }
        totalsQuery.FreeQuery();
        // These calls always add, whatever operation was passed, because LoadAmounts uses its own
        // add entry. The first two share one count and amount pair, so both kinds sum into the
        // same lines.
        if (!skipAmounts)
        {
            LoadAmounts(section, lines, StringTable.GetString(-490507310), StringTable.GetString(-490507290), dateFrom, dateTo, StringTable.GetString(-490496323));
            LoadAmounts(section, lines, StringTable.GetString(-490507310), StringTable.GetString(-490507290), dateFrom, dateTo, StringTable.GetString(-490493315));
            // The third and fourth kinds go into their own line pairs.
            LoadAmounts(section, lines, StringTable.GetString(-490507766), StringTable.GetString(-490507746), dateFrom, dateTo, StringTable.GetString(-490493323));
            LoadAmounts(section, lines, StringTable.GetString(-490507742), StringTable.GetString(-490507722), dateFrom, dateTo, StringTable.GetString(-490507686));
        }
    }
}
