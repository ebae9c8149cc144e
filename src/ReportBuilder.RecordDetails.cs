/*
 * Turns database results into report lines by calling ApplyOperation and ApplyNumericOperation on
 * the caller's list. Each call pairs a key taken from StringTable with a section name and a value.
 * WriteQuerySection runs its own parameterized query and lays out up to twelve rows as numbered
 * pages of three slots. WriteRecordDetails copies the fields of one record the caller passes in.
 * WriteSummaryRows looks up precomputed ResultRow entries by composite keys for up to four kinds
 * and keeps running totals through ref parameters. All three share the connection and
 * numberFormatter fields and the helpers StripSeparators and SplitLabel.
 */
using Shared;
using System;
using System.Collections.Generic;

public sealed partial class ReportBuilder
{
    #region Methods

    /// <summary>
    /// Runs sql with three parameters built from code and amount. Only when a row comes back does
    /// it write firstValue, secondValue and then one block of keyed values per row. Rows are
    /// grouped into pages of three slots, at most four pages, so at most 12 rows are written and
    /// any further rows are left unread.
    /// </summary>
    private void WriteQuerySection(ConfigSection config, List<ReportLine> lines, string code, string amount, string sql,
                                   string section, string firstValue, string secondValue)
    {
        int needColumns;
        MyQuery s;
        int i;
        string line;
        // The parameter list is built in a fixed order: code, code again, then the amount. The
        // column variable is given a fresh QueryParameter each time, so entries already added are
        // not changed.
        var columns = new List<QueryParameter>();
        var column = new QueryParameter();
        column.SetName(StringTable.GetString(-490498401));
        column.SetValue(code);
        columns.Add(column);
        column = new QueryParameter();
        column.SetName(StringTable.GetString(-490507694));
        column.SetValue(code);
        columns.Add(column);
        column = new QueryParameter();
        column.SetName(StringTable.GetString(-490507694));
        // The amount is not bound as given. It goes through ParseNumber and then FormatNumber with
        // 0, so the bound text comes from numberFormatter's formatting, not from the caller's raw
        // string.
        column.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseNumber(amount), 0));
        columns.Add(column);
        // The loops below treat Status as meaning that a current row exists, and Skip as the step
        // to the next row. config is forwarded unchanged.
        s = this.connection.AddQuery(sql, columns, true, config);
        // With no rows, nothing at all is written for this section, not even firstValue and
        // secondValue, but the query is still freed below.
        if (s.Status)
        {
            ApplyOperation(lines, StringTable.GetString(-490525746), section, firstValue);
            ApplyOperation(lines, StringTable.GetString(-490525744), section, secondValue);

            string part1;
            string part2;
            string part3;
            int iMaxi;
            part1 = string.Empty;
            part2 = string.Empty;
            part3 = string.Empty;
            // line is the key template for every per-row value. It takes the padded page number,
            // the padded slot number and a field suffix as its three format arguments.
            line = StringTable.GetString(-490507680);
            // needColumns counts pages, not columns. It starts at 0 and is incremented before use,
            // so pages are numbered 1 to iMaxi, and an iMaxi of 4 caps the output at four pages.
            needColumns = 0;
            iMaxi = 4;
            // A page is started only while a row is still available. Trace with 5 rows: page 1
            // fills slots 50, 51 and 52, and page 2 gets slots 50 and 51. Status then turns false
            // and both loops end without a page 3 entry. With 15 rows the loop stops after page 4,
            // and rows 13 to 15 are never read.
            while (s.Status && needColumns < iMaxi)
            {
                needColumns += 1;
                // Each started page writes one entry whose key carries the padded page number and
                // whose value is the plain page number.
                var def = string.Format(StringTable.GetString(-490507660), numberFormatter.PadNumber(needColumns, 4));
                ApplyOperation(lines, def, section, numberFormatter.FormatNumber(needColumns, 0));
                // needColumns is at most iMaxi here, because the outer condition checked that it
                // was below iMaxi before the increment.
                if (s.Status && needColumns <= iMaxi)
                {
                    // i picks the slot on the page. Slot numbers are i + 50, so i = 0, 1, 2 gives
                    // 50, 51, 52. i goes back to 0 on each new page.
                    i = 0;
                    // At most three rows go on one page. When Status turns false partway through a
                    // page, the remaining slots of that page are simply not written.
                    while (s.Status && (needColumns <= iMaxi && i < 3))
                    {
                        // reference and message have separators removed by StripSeparators. The
                        // other text fields of the row are written as read, trimmed or split.
                        var reference = StripSeparators(s.FieldGet(StringTable.GetString(-490498554)));
                        var message = StripSeparators(s.FieldGet(StringTable.GetString(-490498116)));

                        // SplitLabel fills part1, part2 and part3 from one field. All three parts
                        // are written for this first label, while only part2 and part3 are written
                        // for the two labels that follow.
                        SplitLabel(s.FieldGet(StringTable.GetString(-490494097)), ref part1, ref part2, ref part3);
                        // The keys of one row differ only in their suffix. For example, the third
                        // row on page 2 is formatted with PadNumber(2, 4) and PadNumber(52, 4), so
                        // rows in the same slot on different pages still get distinct keys.
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490507643)), section, reference);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490507619)), section, message);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490488987)), section, part1);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490495342)), section, part2);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490507627)), section, part3);

                        // The second label is split only when IsEmpty reports its field as
                        // non-empty. Otherwise part2 and part3 still hold the first label's parts
                        // from this same row, and those are written under the next two keys.
                        if (!numberFormatter.IsEmpty(s.FieldGet(StringTable.GetString(-490528089))))
                        {
                            SplitLabel(s.FieldGet(StringTable.GetString(-490528089)), ref part1, ref part2, ref part3);
                        }

                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490526689)), section, part2);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490507603)), section, part3);

                        // The third label is split unconditionally, so its parts never carry over
                        // from the labels before it.
                        SplitLabel(s.FieldGet(StringTable.GetString(-490498883)), ref part1, ref part2, ref part3);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490525843)), section, part2);
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490494205)), section, part3);


                        // This field is written exactly as read, without trimming or stripping
                        // separators.
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490507611)), section,
                            s.FieldGet(StringTable.GetString(-490498965)));
                        // The two date fields are read with FieldGetDate and turned into text by
                        // FormatDate, unlike the text fields around them.
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490496018)), section,
                            numberFormatter.FormatDate(s.FieldGetDate(StringTable.GetString(-490498979))));
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490494147)), section,
                            numberFormatter.FormatDate(s.FieldGetDate(StringTable.GetString(-490507694))));

                        // This field is trimmed before writing, unlike the field written just
                        // above.
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490473698)), section,
                            s.FieldGet(StringTable.GetString(-490507587)).Trim());
                        // The flag value is one fixed entry only when the field equals the
                        // comparison entry exactly. Any other content, including an empty field,
                        // writes an empty string.
                        ApplyOperation(lines, string.Format(line, numberFormatter.PadNumber(needColumns, 4), numberFormatter.PadNumber(i + 50, 4), StringTable.GetString(-490475319)), section,
                            s.FieldGet(StringTable.GetString(-490507573)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490525323) : string.Empty);
                        // Both steps must happen on every pass: i moves to the next slot and Skip
                        // advances the query. Without Skip, the same row would be written again
                        // into the next slot.
                        i += 1;
                        s.Skip();
                    }
                }
            }
        }
        // FreeQuery sits outside the Status check, so the handle is released whether or not any
        // row was found.
        s.FreeQuery();
    }

    /// <summary>
    /// Writes the fields of the current row of record under fixed keys in section, together with
    /// firstValue, secondValue, label, startDate and endDate. It neither moves nor frees record, so
    /// positioning and releasing it stay with the caller.
    /// </summary>
    private void WriteRecordDetails(ConfigSection config, List<ReportLine> lines, string code, string amount, MyQuery record,
                                    string section, string firstValue, string secondValue, string label, DateTime startDate, DateTime endDate)
    {
        string part1 = string.Empty;
        string part2 = string.Empty;
        string part3 = string.Empty;

        // firstValue and secondValue are always written first, even when they are empty.
        ApplyOperation(lines, StringTable.GetString(-490521570), section, firstValue);
        ApplyOperation(lines, StringTable.GetString(-490521568), section, secondValue);

        // secondValue decides the label layout. When it is empty, label is written whole under one
        // key; otherwise it is split into three parts under three other keys. A call therefore
        // produces one layout or the other, never both.
        if (secondValue == string.Empty)
        {
            ApplyOperation(lines, StringTable.GetString(-490521550), section, label);
        }
        else
        {
            SplitLabel(label, ref part1, ref part2, ref part3);
            ApplyOperation(lines, StringTable.GetString(-490521532), section, part1);
            ApplyOperation(lines, StringTable.GetString(-490521514), section, part2);
            ApplyOperation(lines, StringTable.GetString(-490521480), section, part3);
        }

        // From here on, the keys written are the same whichever label layout was chosen above.
        ApplyOperation(lines, StringTable.GetString(-490521462), section, record.FieldGet(StringTable.GetString(-490498554)));
        // This is a two-way choice. If the field equals the comparison entry exactly, the first
        // entry is written; any other value, including empty, writes the second entry. The flag a
        // few lines below instead writes an empty string in its negative case.
        ApplyOperation(lines, StringTable.GetString(-490521444), section, record.FieldGet(StringTable.GetString(-490526719)) == StringTable.GetString(-490526689) ? StringTable.GetString(-490496323) : StringTable.GetString(-490493315));
        ApplyOperation(lines, StringTable.GetString(-490521426), section, record.FieldGet(StringTable.GetString(-490525405)));
        // Separators are removed from this field before it is written.
        ApplyOperation(lines, StringTable.GetString(-490521424), section,
            StripSeparators(record.FieldGet(StringTable.GetString(-490507559))));
        // This key always receives an empty value, whatever the record holds.
        ApplyOperation(lines, StringTable.GetString(-490521406), section, string.Empty);
        ApplyOperation(lines, StringTable.GetString(-490521388), section,
            record.FieldGet(StringTable.GetString(-490507561)) == StringTable.GetString(-490494205) ? StringTable.GetString(-490525323) : string.Empty);

        // An empty field does not start with 'I'.
        if (record.FieldGet(StringTable.GetString(-490507561)).StartsWith('I'))
        {
            // This repeats, under a second key, the same field value that was written a few lines
            // above.
            ApplyOperation(lines, StringTable.GetString(-490526245), section, record.FieldGet(StringTable.GetString(-490525405)));
        }

        // Separators are stripped from these two fields, as for the earlier field.
        ApplyOperation(lines, StringTable.GetString(-490507547), section,
            StripSeparators(record.FieldGet(StringTable.GetString(-490526259))));
        ApplyOperation(lines, StringTable.GetString(-490526227), section,
            StripSeparators(record.FieldGet(StringTable.GetString(-490526303))));
        ApplyOperation(lines, StringTable.GetString(-490526209), section, record.FieldGet(StringTable.GetString(-490507529)));

        // Label fields are trimmed before splitting here. WriteQuerySection and WriteSummaryRows
        // pass their label fields to SplitLabel untrimmed.
        SplitLabel(record.FieldGet(StringTable.GetString(-490494097)).Trim(), ref part1, ref part2, ref part3);
        ApplyOperation(lines, StringTable.GetString(-490526697), section, part1);
        ApplyOperation(lines, StringTable.GetString(-490526663), section, part2);
        ApplyOperation(lines, StringTable.GetString(-490526645), section, part3);

        // When the second label field is blank after trimming, the first label field is split
        // again in its place. In that case part2 and part3 repeat the first label's values, so the
        // same two parts appear under both key pairs.
        SplitLabel(record.FieldGet(StringTable.GetString(-490528089)).Trim() == string.Empty
                ? record.FieldGet(StringTable.GetString(-490494097)).Trim()
                : record.FieldGet(StringTable.GetString(-490528089)).Trim(), ref part1, ref part2, ref part3);
        ApplyOperation(lines, StringTable.GetString(-490526589), section, part2);
        ApplyOperation(lines, StringTable.GetString(-490526557), section, part3);

        // Only part2 and part3 of the second and third labels are written; their part1 is
        // discarded.
        SplitLabel(record.FieldGet(StringTable.GetString(-490498883)).Trim(), ref part1, ref part2, ref part3);
        ApplyOperation(lines, StringTable.GetString(-490526525), section, part2);
        ApplyOperation(lines, StringTable.GetString(-490535198), section, part3);

        ApplyOperation(lines, StringTable.GetString(-490535180), section, record.FieldGet(StringTable.GetString(-490498965)).Trim());
        // The date comes from FieldGetDate and goes through the same FormatDate used for startDate
        // and endDate below.
        ApplyOperation(lines, StringTable.GetString(-490536698), section, numberFormatter.FormatDate(record.FieldGetDate(StringTable.GetString(-490498979))));

        ApplyOperation(lines, StringTable.GetString(-490525913), section, record.FieldGet(StringTable.GetString(-490498116)).Trim());

        // startDate and endDate come from the caller, not from record.
        ApplyOperation(lines, StringTable.GetString(-490528409), section, numberFormatter.FormatDate(startDate));

        ApplyOperation(lines, StringTable.GetString(-490528375), section, numberFormatter.FormatDate(endDate));

        // These two keys always receive empty values.
        ApplyOperation(lines, StringTable.GetString(-490532245), section, string.Empty);
        ApplyOperation(lines, StringTable.GetString(-490532227), section, string.Empty);
        // The last two fields are copied as read, without trimming.
        ApplyOperation(lines, StringTable.GetString(-490504955), section, record.FieldGet(StringTable.GetString(-490504937)));
        ApplyOperation(lines, StringTable.GetString(-490504923), section, record.FieldGet(StringTable.GetString(-490504905)));
    }

    /// <summary>
    /// Writes header fields of record and, for each of up to four kinds, looks up ResultRow entries
    /// by a composite key. It writes their quantities and amounts into headerSection, detailSection
    /// and totalSection. The ref totals only ever receive additions and the ref flags are only ever
    /// set to true, so the caller initializes them and can carry them across calls. kinds is read
    /// at every index from 0 to 3. kindKeys and kindQueries are read at an index only when that
    /// kind is non-empty.
    /// </summary>
    private void WriteSummaryRows(ConfigSection config, List<ReportLine> lines, List<ResultRow> results, string code, string period,
                                  MyQuery record, string account, string headerSection, string detailSection, string totalSection,
                                  string firstValue, string secondValue, string reference, DateTime startDate, DateTime endDate,
                                  string[] kinds, string[] kindKeys, string keyFormat, ref double totalAmount, ref double totalTax,
                                  ref double totalGross, ref bool hasSpecialKind, ref bool hasData, string sql, MyQuery[] kindQueries)
    {
        // i and index are reused by every loop below. Each loop resets i to 0, and index holds the
        // FindKeyIndex result, which is negative when no entry matches.
        int i;
        int index;
        string part1 = string.Empty;
        string part2 = string.Empty;
        string part3 = string.Empty;

        // The header block is written before any branch, so it appears even when no result is
        // found for any kind.
        ApplyOperation(lines, StringTable.GetString(-490507952), headerSection, firstValue);
        ApplyOperation(lines, StringTable.GetString(-490507934), headerSection, secondValue);

        // Separators are removed from these two header fields before writing.
        ApplyOperation(lines, StringTable.GetString(-490504891), headerSection,
            StripSeparators(record.FieldGet(StringTable.GetString(-490498554))));
        ApplyOperation(lines, StringTable.GetString(-490504873), headerSection,
            StripSeparators(record.FieldGet(StringTable.GetString(-490507559))));

        // The first label is split untrimmed, and all three parts go to headerSection.
        SplitLabel(record.FieldGet(StringTable.GetString(-490494097)), ref part1, ref part2, ref part3);
        ApplyOperation(lines, StringTable.GetString(-490504839), headerSection, part1);
        ApplyOperation(lines, StringTable.GetString(-490504821), headerSection, part2);
        ApplyOperation(lines, StringTable.GetString(-490504803), headerSection, part3);

        // kinds[0] alone chooses the branch. Unless it equals one of two entries, this branch
        // runs. The else-if below tests exactly the opposite condition, so one of the two always
        // runs, and the final loop after them runs in every case.
        if (kinds[0] != StringTable.GetString(-490473698) && kinds[0] != StringTable.GetString(-490496018))
        {
            // Within this branch, a record field picks the layout for the first group of results.
            // When it equals the comparison entry, two loops write one set of detail keys and feed
            // the totals. Otherwise a single loop writes another set of keys and only sets
            // hasData.
            if (record.FieldGet(StringTable.GetString(-490504785)) == StringTable.GetString(-490504771))
            {
                i = 0;
                // Every non-empty kind is tried here, including the entry that later loops
                // exclude.
                for (; i < 4; i++)
                {
                    if (kinds[i] != string.Empty)
                    {
                        // The lookup key is keyFormat filled with account, code, period, the
                        // kind's key and a fixed suffix. The loops below differ mainly in that
                        // suffix, so each suffix selects a different group of results for the same
                        // kind. For example, with kinds[1] empty, only kinds 0, 2 and 3 are looked
                        // up.
                        index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i], StringTable.GetString(-490531783)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(lines, StringTable.GetString(-490504777), detailSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504741), detailSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504721), detailSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504717), detailSection, results[index].GetGrossAmount(), false);

                            // Only the amount is added to totalAmount here; tax and gross are
                            // written but not accumulated.
                            totalAmount = totalAmount + results[index].GetAmount();
                            hasData = true;
                        }
                    }
                }

                i = 0;
                for (; i < 4; i++)
                {
                    // Besides empty kinds, this loop skips the kind equal to the entry that also
                    // took part in the branch test, as most loops below do.
                    if (kinds[i] != string.Empty && kinds[i] != StringTable.GetString(-490496018))
                    {
                        index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i], StringTable.GetString(-490505209)));
                        if (index >= 0)
                        {
                            // An empty label is replaced by a default entry, so the label key is
                            // written whenever a result is found.
                            if (results[index].GetLabel() != string.Empty)
                            {
                                ApplyOperation(lines, StringTable.GetString(-490505198), headerSection, results[index].GetLabel());
                            }
                            else
                            {
                                ApplyOperation(lines, StringTable.GetString(-490505198), headerSection, StringTable.GetString(-490493339));
                            }

                            // The first value is the sum of quantity and extra quantity. For
                            // example, quantity 5 and extra 2 write 7, 2 and 5 under the three
                            // keys.
                            ApplyNumericOperation(lines, StringTable.GetString(-490505178), detailSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), true);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505142), detailSection, results[index].GetExtraQuantity(), true);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505122), detailSection, results[index].GetQuantity(), true);

                            ApplyNumericOperation(lines, StringTable.GetString(-490505118), detailSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505098), detailSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505062), detailSection, results[index].GetGrossAmount(), false);

                            // The same four total keys are passed again by most loops below, each
                            // time with that loop's matched result.
                            ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);

                            // This is the only loop that also adds to totalTax and totalGross;
                            // every other loop adds to totalAmount alone.
                            totalAmount = totalAmount + results[index].GetAmount();
                            totalTax = totalTax + results[index].GetTaxAmount();
                            totalGross = totalGross + results[index].GetGrossAmount();
                            hasData = true;
                            // hasSpecialKind becomes true once any matched result belongs to the
                            // kind equal to this entry. It is never set back to false.
                            if (kinds[i] == StringTable.GetString(-490494147))
                            {
                                hasSpecialKind = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // In this layout nothing is added to any of the ref totals.
                i = 0;
                for (; i < 4; i++)
                {
                    if (kinds[i] != string.Empty && kinds[i] != StringTable.GetString(-490496018))
                    {
                        index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i], StringTable.GetString(-490531783)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(lines, StringTable.GetString(-490505042), detailSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505038), detailSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505018), detailSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504982), detailSection, results[index].GetGrossAmount(), false);

                            hasData = true;
                        }
                    }
                }
            }

            // The following loops run on both record-field outcomes, each with its own key suffix.
            i = 0;
            for (; i < 4; i++)
            {
                if (kinds[i] != string.Empty && kinds[i] != StringTable.GetString(-490496018))
                {
                    // This group writes its four values to headerSection instead of detailSection,
                    // and it also feeds the total keys.
                    index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i], StringTable.GetString(-490504962)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, StringTable.GetString(-490504439), headerSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504419), headerSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504415), headerSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504395), headerSection, results[index].GetGrossAmount(), false);

                        ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);

                        totalAmount = totalAmount + results[index].GetAmount();
                        hasData = true;

                        if (kinds[i] == StringTable.GetString(-490494147))
                        {
                            hasSpecialKind = true;
                        }
                    }
                }
            }

            // Like the first loop above, this one tries every non-empty kind without excluding the
            // special entry.
            i = 0;
            for (; i < 4; i++)
            {
                if (kinds[i] != string.Empty)
                {
                    index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i], StringTable.GetString(-490504359)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, StringTable.GetString(-490505042), detailSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490505038), detailSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490505018), detailSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504982), detailSection, results[index].GetGrossAmount(), false);

                        ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);

                        totalAmount = totalAmount + results[index].GetAmount();
                        hasData = true;

                        if (kinds[i] == StringTable.GetString(-490494147))
                        {
                            hasSpecialKind = true;
                        }
                    }
                }
            }

            // A missing label falls back to the same default entry as above. Amounts and
            // quantities go to headerSection.
            i = 0;
            for (; i < 4; i++)
            {
                if (kinds[i] != string.Empty && kinds[i] != StringTable.GetString(-490496018))
                {
                    index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i], StringTable.GetString(-490504364)));
                    if (index >= 0)
                    {
                        if (results[index].GetLabel() != string.Empty)
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504337), headerSection, results[index].GetLabel());
                        }
                        else
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504337), headerSection, StringTable.GetString(-490493339));
                        }

                        // The combined quantity is written here with a different final flag from
                        // the two parts that follow it.
                        ApplyNumericOperation(lines, StringTable.GetString(-490504333), headerSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504313), headerSection, results[index].GetExtraQuantity(), true);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504277), headerSection, results[index].GetQuantity(), true);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504257), headerSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504253), headerSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504233), headerSection, results[index].GetGrossAmount(), false);


                        ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);

                        hasData = true;
                        totalAmount = totalAmount + results[index].GetAmount();

                        if (kinds[i] == StringTable.GetString(-490494147))
                        {
                            hasSpecialKind = true;
                        }
                    }
                }
            }

            // For each eligible kind, sql is run again with an empty parameter list. Each returned
            // row supplies the key suffix from one of its fields, so one kind can match several
            // results. The query is reopened per kind: with three eligible kinds it runs three
            // times.
            i = 0;
            for (; i < 4; i++)
            {
                if (kinds[i] != string.Empty && kinds[i] != StringTable.GetString(-490496018))
                {
                    var s1 = this.connection.AddQuery(sql, new List<QueryParameter>(), true, config);
                    while (s1.Status)
                    {
                        index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i],
                                                                    s1.FieldGet(StringTable.GetString(-490471669))));

                        if (index >= 0)
                        {
                            // There is no default here. When the label is empty, the header label
                            // key is not written for this match.
                            if (results[index].GetLabel() != string.Empty)
                            {
                                ApplyOperation(lines, StringTable.GetString(-490504197), headerSection, results[index].GetLabel());
                            }

                            ApplyNumericOperation(lines, StringTable.GetString(-490504689), detailSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), true);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504685), detailSection, results[index].GetExtraQuantity(), true);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504665), detailSection, results[index].GetQuantity(), true);

                            ApplyNumericOperation(lines, StringTable.GetString(-490504629), detailSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504609), detailSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504605), detailSection, results[index].GetGrossAmount(), false);

                            ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);

                            hasData = true;
                            totalAmount = totalAmount + results[index].GetAmount();

                            if (kinds[i] == StringTable.GetString(-490494147))
                            {
                                hasSpecialKind = true;
                            }
                        }

                        // Skip runs whether or not a result matched; without it the while loop
                        // would keep testing the same row.
                        s1.Skip();
                    }

                    // Each per-kind query is freed before the next kind opens its own.
                    s1.FreeQuery();
                }
            }

            // This loop tries every non-empty kind and writes the same detail and total keys as
            // the loop with the earlier suffix.
            i = 0;
            for (; i < 4; i++)
            {
                if (kinds[i] != string.Empty)
                {
                    index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i],
                                                                StringTable.GetString(-490504585)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, StringTable.GetString(-490505042), detailSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490505038), detailSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490505018), detailSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504982), detailSection, results[index].GetGrossAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);
                        hasData = true;
                        totalAmount = totalAmount + results[index].GetAmount();
                    }
                }
            }

            // This group writes preformatted text through ApplyOperation, using FormatNumber with
            // 0, instead of passing numbers to ApplyNumericOperation.
            i = 0;
            for (; i < 4; i++)
            {
                if (kinds[i] != string.Empty)
                {
                    index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i],
                                                                StringTable.GetString(-490498440)));
                    if (index >= 0)
                    {
                        if (results[index].GetLabel() != string.Empty)
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, results[index].GetLabel());
                        }
                        else
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, StringTable.GetString(-490499280));
                        }

                        // The five values are read once here and reused for every write below.
                        var quantity = results[index].GetQuantity();
                        var extraQuantity = results[index].GetExtraQuantity();
                        var amount = results[index].GetAmount();
                        var taxAmount = results[index].GetTaxAmount();
                        var grossAmount = results[index].GetGrossAmount();

                        // The combined quantity is written only when it is positive; a zero or
                        // negative sum leaves that key unwritten.
                        if (quantity + extraQuantity > 0)
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504554), detailSection, numberFormatter.FormatNumber(quantity + extraQuantity, 0));
                        }

                        // An extra quantity of exactly 0 writes the default entry, a positive
                        // value writes the number, and a negative value writes nothing for this
                        // key. For example, quantity 4 and extra 0 give 4 under the combined key,
                        // the default entry under the extra key and 4 under the quantity key.
                        if (results[index].GetExtraQuantity() == 0)
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504518), detailSection, StringTable.GetString(-490499280));
                        }
                        else if (extraQuantity > 0)
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504518), detailSection, numberFormatter.FormatNumber(extraQuantity, 0));
                        }

                        ApplyOperation(lines, StringTable.GetString(-490504498), detailSection, numberFormatter.FormatNumber(quantity, 0));
                        ApplyOperation(lines, StringTable.GetString(-490504494), detailSection, numberFormatter.FormatNumber(amount, 0));
                        ApplyOperation(lines, StringTable.GetString(-490504474), detailSection, numberFormatter.FormatNumber(taxAmount, 0));
                        ApplyOperation(lines, StringTable.GetString(-490505974), detailSection, numberFormatter.FormatNumber(grossAmount, 0));

                        // The totals are passed as formatted text here, with the same four total
                        // keys used elsewhere.
                        ApplyOperation(lines, StringTable.GetString(-490504777), totalSection, numberFormatter.FormatNumber(quantity, 0));
                        ApplyOperation(lines, StringTable.GetString(-490504741), totalSection, numberFormatter.FormatNumber(amount, 0));
                        ApplyOperation(lines, StringTable.GetString(-490504721), totalSection, numberFormatter.FormatNumber(taxAmount, 0));
                        ApplyOperation(lines, StringTable.GetString(-490504717), totalSection, numberFormatter.FormatNumber(grossAmount, 0));

                        hasData = true;
                        totalAmount = totalAmount + amount;
                    }
                }
            }
        }
        else if (kinds[0] == StringTable.GetString(-490473698) || kinds[0] == StringTable.GetString(-490496018))
        {
            // This loop skips the entry that kinds[0] may equal. So when kinds[0] is that entry,
            // only kinds 1 to 3 are looked up.
            i = 0;
            while (i < 4)
            {
                if (kinds[i] != string.Empty && kinds[i] != StringTable.GetString(-490496018))
                {
                    index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i],
                                                                StringTable.GetString(-490505954)));
                    if (index >= 0)
                    {
                        // A positive extra quantity triggers the full write. Otherwise fallback
                        // keys are written and totalAmount still grows, but hasData is left
                        // unchanged. For example, extra 0 with amount 100 raises totalAmount by
                        // 100 without setting hasData.
                        if (results[index].GetExtraQuantity() > 0)
                        {
                            if (results[index].GetLabel() == string.Empty)
                            {
                                ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, StringTable.GetString(-490499280));
                            }
                            else
                            {
                                ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, results[index].GetLabel());
                            }

                            // The combined quantity goes to headerSection, while the remaining
                            // values go to detailSection.
                            ApplyNumericOperation(lines, StringTable.GetString(-490504554), headerSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), false);

                            ApplyNumericOperation(lines, StringTable.GetString(-490504518), detailSection, results[index].GetExtraQuantity(), false);

                            ApplyNumericOperation(lines, StringTable.GetString(-490504498), detailSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504494), detailSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504474), detailSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505974), detailSection, results[index].GetGrossAmount(), false);

                            ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504741), totalSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504721), totalSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504717), totalSection, results[index].GetGrossAmount(), false);
                            hasData = true;
                            totalAmount = totalAmount + results[index].GetAmount();
                        }
                        else
                        {
                            // These are the same detail keys used by the loops of the first branch
                            // that take no label.
                            ApplyNumericOperation(lines, StringTable.GetString(-490505042), detailSection, results[index].GetQuantity(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505038), detailSection, results[index].GetAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490505018), detailSection, results[index].GetTaxAmount(), false);
                            ApplyNumericOperation(lines, StringTable.GetString(-490504982), detailSection, results[index].GetGrossAmount(), false);
                            totalAmount = totalAmount + results[index].GetAmount();
                        }
                    }
                }

                i += 1;
            }
        }

        // This loop runs after either branch for every non-empty kind, including the entry skipped
        // elsewhere. It adds nothing to the ref totals.
        i = 0;
        for (; i < 4; i++)
        {
            if (kinds[i] != string.Empty)
            {
                // The first suffix is tried first. The second suffix, in the else, is looked up
                // only when the first finds nothing, so at most one of the two groups is written
                // per kind.
                index = FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i],
                                                            StringTable.GetString(-490496188)));

                if (index >= 0)
                {
                    if (results[index].GetLabel() != string.Empty)
                    {
                        ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, results[index].GetLabel());
                    }
                    else
                    {
                        ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, StringTable.GetString(-490499280));
                    }

                    ApplyNumericOperation(lines, StringTable.GetString(-490504554), detailSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), true);
                    ApplyNumericOperation(lines, StringTable.GetString(-490504518), detailSection, results[index].GetExtraQuantity(), true);
                    ApplyNumericOperation(lines, StringTable.GetString(-490504498), detailSection, results[index].GetQuantity(), true);

                    // The same three quantities are written a second time under another set of
                    // keys.
                    ApplyNumericOperation(lines, StringTable.GetString(-490505943), detailSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), true);
                    ApplyNumericOperation(lines, StringTable.GetString(-490505923), detailSection, results[index].GetExtraQuantity(), true);
                    ApplyNumericOperation(lines, StringTable.GetString(-490505919), detailSection, results[index].GetQuantity(), true);

                    // kindQueries[i] is only read, not moved, so the caller must have it on the
                    // row whose field decides which total key is checked.
                    if (kindQueries[i].FieldGet(StringTable.GetString(-490504785)) == StringTable.GetString(-490504771))
                    {
                        // The existing line for the total key is found in lines and its value is
                        // parsed. The quantity is applied to totalSection only when that line
                        // exists and holds at least the quantity. For example, an existing 10 with
                        // quantity 4 applies, while an existing 3 with quantity 4 leaves the total
                        // unchanged.
                        var lineIndex = FindIndex(lines, StringTable.GetString(-490504777));
                        if (lineIndex >= 0 && numberFormatter.ParseAmount(lines[lineIndex].GetValue()) >= results[index].GetQuantity())
                        {
                            ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                        }
                    }
                    else
                    {
                        var lineIndex = FindIndex(lines, StringTable.GetString(-490505042));
                        if (lineIndex >= 0 && numberFormatter.ParseAmount(lines[lineIndex].GetValue()) >= results[index].GetQuantity())
                        {
                            ApplyNumericOperation(lines, StringTable.GetString(-490505042), totalSection, results[index].GetQuantity(), false);
                        }
                    }

                    // hasData is set even when the comparison above stopped the total update.
                    hasData = true;
                }
                else
                {
                    // This is the fallback lookup with the second suffix. It writes the same keys
                    // under the same rules as the first lookup.
                    index =
                        FindKeyIndex(results, string.Format(keyFormat, account, code, period, kindKeys[i],
                                                            StringTable.GetString(-490496161)));
                    if (index >= 0)
                    {
                        if (results[index].GetLabel() != string.Empty)
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, results[index].GetLabel());
                        }
                        else
                        {
                            ApplyOperation(lines, StringTable.GetString(-490504574), headerSection, StringTable.GetString(-490499280));
                        }

                        ApplyNumericOperation(lines, StringTable.GetString(-490504554), detailSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), true);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504518), detailSection, results[index].GetExtraQuantity(), true);
                        ApplyNumericOperation(lines, StringTable.GetString(-490504498), detailSection, results[index].GetQuantity(), true);

                        ApplyNumericOperation(lines, StringTable.GetString(-490505943), detailSection, results[index].GetQuantity() + results[index].GetExtraQuantity(), true);
                        ApplyNumericOperation(lines, StringTable.GetString(-490505923), detailSection, results[index].GetExtraQuantity(), true);
                        ApplyNumericOperation(lines, StringTable.GetString(-490505919), detailSection, results[index].GetQuantity(), true);

                        // The same rule applies: kindQueries[i] selects the total key, and the
                        // quantity is applied only if the existing line is found and is not
                        // smaller.
                        if (kindQueries[i].FieldGet(StringTable.GetString(-490504785)) == StringTable.GetString(-490504771))
                        {
                            var lineIndex = FindIndex(lines, StringTable.GetString(-490504777));
                            if (lineIndex >= 0 &&
                                numberFormatter.ParseAmount(lines[lineIndex].GetValue()) >= results[index].GetQuantity())
                            {
                                ApplyNumericOperation(lines, StringTable.GetString(-490504777), totalSection, results[index].GetQuantity(), false);
                            }
                        }
                        else
                        {
                            var lineIndex = FindIndex(lines, StringTable.GetString(-490505042));
                            if (lineIndex >= 0 &&
                                numberFormatter.ParseAmount(lines[lineIndex].GetValue()) >= results[index].GetQuantity())
                            {
                                ApplyNumericOperation(lines, StringTable.GetString(-490505042), totalSection, results[index].GetQuantity(), false);
                            }
                        }

                        // As in the first lookup, a match sets hasData whether or not the total
                        // line was updated.
                        hasData = true;
                    }
                }
            }
        }
    }

    #endregion
}
