/*
 * Builds numbered detail lines and running totals for a report from a flat list of keyed result
 * rows, handling at most four slots per call. Each of the three methods walks slots 0 to 3 and
 * skips a slot whose code is empty. A slot's values are found by formatting keyFormat with prefix,
 * account, branch, keys[i] and a per-value suffix, then asking FindKeyIndex, where a negative
 * index means no row. Text goes through ApplyOperation and numbers through ApplyNumericOperation,
 * mostly into detailLines under section, and some figures also into totalLines under totalSection.
 * Each method keeps its own row counter, so numbering restarts at 1 in every method.
 */
using Shared;
using System;
using System.Collections.Generic;

public sealed partial class ReportBuilder
{
    /// <summary>
    /// Emits one detail row per qualifying slot and feeds several of its figures into the totals.
    /// Slots in codes, keys and queries are read by the same index, so all three arrays need at
    /// least four entries. A slot is either fully detailed from its result rows or, when the
    /// row-level conditions fail, written as a placeholder row of zeros. rate scales only the
    /// capped limit worked out in the nested branch further down.
    /// </summary>
    private void AppendDetailRows(ConfigSection config, List<ReportLine> totalLines,
        List<ReportLine> detailLines, List<ResultRow> results, string account,
        string branch, MyQuery query, string prefix,
        string section, string totalSection, string altSection,
        string labelFormat, string labelSection, DateTime startDate,
        DateTime endDate, string[] codes, string[] keys,
        string keyFormat, MyQuery[] queries, double rate)
    {
        int index, i;
        // Counts emitted rows only, so a skipped slot leaves no gap in the row numbers.
        int count = 0;
        // The bound is fixed at four, whatever the array lengths are.
        for (i = 0; i < 4; i++)
        {
            // A slot takes part only when its code is non-empty, its query field does not parse to
            // 46, and the same field is not equal to one further string. A slot that fails this
            // check produces nothing, not even a placeholder.
            if (codes[i] != string.Empty && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46 && queries[i].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511229))
            {
                // The row format takes the padded row number and a suffix. An empty suffix gives
                // the row's base key, and each named suffix gives one cell of that row.
                string lineFormat = StringTable.GetString(-490511396);
                int otherIndex;
                int extraIndex;
                int balanceIndex;
                string key;
                // Set later only when the flag row exists, and read in the nested branch to decide
                // whether the limit and extra cells are written.
                bool hasExchange = false;
                // Full detail needs a code outside two excluded values, a positive count field and
                // a second field other than 8. Otherwise the else-if at the bottom of the loop
                // writes a zero placeholder row, unless the code is the second excluded value.
                if (codes[i] != StringTable.GetString(-490494147) && codes[i] != StringTable.GetString(-490496018) && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490534355))) > 0 && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526168))) != 8)
                {
                    // These three probes decide whether the slot has any data at all. Their
                    // results are only a gate here, and the variables are reused for other lookups
                    // further down.
                    otherIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490479459)));
                    extraIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490512244)));
                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531701)));
                    // With none of the three rows present, the slot is skipped and count does not
                    // advance.
                    if (index >= 0 || otherIndex >= 0 || extraIndex >= 0)
                    {
                        count++;
                        // The padded number builds every key of this row. The unpadded number from
                        // FormatNumber is what FillDetails receives as the visible label.
                        var row = numberFormatter.PadNumber(count, 4);
                        key = string.Format(lineFormat, row, string.Empty);
                        // Writes the row's descriptive cells from the slot's query before any
                        // figures are added.
                        FillDetails(key, detailLines, queries[i], labelFormat, labelSection, numberFormatter.FormatNumber(count, 0));
                        if (codes[i] != StringTable.GetString(-490496018))
                        {
                            // The presence of this row, not its value, selects one of two fixed
                            // texts for the flag cell. The same presence is kept in hasExchange.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490526106)));
                            hasExchange = index >= 0;
                            // The flag cell's key comes from its own format string with only the
                            // row number, not from lineFormat.
                            ApplyOperation(detailLines, string.Format(StringTable.GetString(-490511381), row), section, index >= 0 ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319));
                            // The same row used in the gate at 31 is looked up again here. Its
                            // value goes to the detail cell and also to a fixed total line.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490512244)));
                            if (index >= 0)
                            {
                                ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511364)), section, results[index].GetDouble(), false);
                                // The total line key takes no row number, so every qualifying slot
                                // contributes to the same total entry.
                                ApplyNumericOperation(totalLines, StringTable.GetString(-490511862), totalSection, results[index].GetDouble(), false);
                            }
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490479459)));
                            if (index >= 0)
                            {
                                // The sum of up to three part rows. Any part that is missing adds
                                // nothing, so with parts of 120, absent and 30, paid is 150.
                                double paid = 0d;
                                // The query field is wrapped in the same separator on both sides
                                // before the Contains test, so it is matched as a delimited entry
                                // of the list string. The alternative trigger is a direct equality
                                // on another field.
                                if (StringTable.GetString(-490511543).Contains(string.Concat(StringTable.GetString(-490510571), queries[i].FieldGet(StringTable.GetString(-490526168)), StringTable.GetString(-490510571))) || queries[i].FieldGet(StringTable.GetString(-490526136)) == StringTable.GetString(-490511842))
                                {
                                    // The full value goes to this cell under section. The paid sum
                                    // is then written to a separate cell, and also to this same
                                    // cell under altSection.
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511849)), section, results[index].GetDouble(), false);
                                    int firstPart = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490479448)));
                                    if (firstPart >= 0) { paid += results[firstPart].GetDouble(); }
                                    int secondPart = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490504585)));
                                    if (secondPart >= 0) { paid += results[secondPart].GetDouble(); }
                                    int thirdPart = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511835)));
                                    if (thirdPart >= 0) { paid += results[thirdPart].GetDouble(); }
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511824)), section, paid, false);
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511849)), altSection, paid, false);
                                }
                                else
                                {
                                    // When the list test fails, the value goes to a different cell
                                    // and no part sum is built.
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511794)), section, results[index].GetDouble(), false);
                                }
                            }
                            // This lookup's index is read by the condition below and again by the
                            // else-if further down. Through that else-if, a balance row whose
                            // value is zero or negative is still written.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496122)));
                            if (index >= 0 && results[index].GetDouble() > 0d)
                            {
                                // The cell key at 56 is written again here with the same row
                                // value. This happens only when the balance is positive.
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490479459)));
                                if (index >= 0)
                                {
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511849)), section, results[index].GetDouble(), false);
                                }
                                otherIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511780)));
                                // The limit block needs both this row and the flag row found at
                                // 41. Without both, none of the limit, extra, balance or reference
                                // cells below are written for a positive balance.
                                if (otherIndex >= 0 && hasExchange)
                                {
                                    otherIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511785)));
                                    if (otherIndex >= 0)
                                    {
                                        ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511774)), section, results[otherIndex].GetDouble(), false);
                                    }
                                    // index is reused here. From this point to 129 it refers to
                                    // this row's lookup, and the repeat at 100 leaves it the same.
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511760)));
                                    if (index >= 0)
                                    {
                                        ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511733)), section, results[index].GetDouble(), false);
                                        // The extra cell at 96 is written only when the query
                                        // field equals the same text used as the positive flag
                                        // value at 43.
                                        if (queries[i].FieldGet(StringTable.GetString(-490511719)) == StringTable.GetString(-490494205))
                                        {
                                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531783)));
                                            if (index >= 0)
                                            {
                                                ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511721)), section, results[index].GetDouble(), false);
                                            }
                                        }
                                    }
                                    // The cell at 96 is written again here. Under the same flag it
                                    // becomes the capped value, otherwise the raw available
                                    // amount.
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511760)));
                                    if (index >= 0)
                                    {
                                        if (queries[i].FieldGet(StringTable.GetString(-490511719)) == StringTable.GetString(-490494205))
                                        {
                                            otherIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531783)));
                                            // A missing limit row counts as zero, so the capped
                                            // result is then zero for any non-negative available
                                            // amount.
                                            double limit = otherIndex >= 0 ? results[otherIndex].GetDouble() : 0d;
                                            double available = results[index].GetDouble();
                                            // The limit is scaled before the comparison. With a
                                            // limit of 200, a rate of 0.5 and 80 available, the
                                            // limit becomes 100 and capped becomes 80.
                                            limit *= rate;
                                            // Takes the smaller of the scaled limit and the
                                            // available amount.
                                            double capped = limit > available ? available : limit;
                                            ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511721)), section, capped, false);
                                        }
                                        else
                                        {
                                            ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511721)), section, results[index].GetDouble(), false);
                                        }
                                    }
                                    extraIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511707)));
                                    // Only a positive value is written as a figure. A missing row
                                    // or a value of zero or below writes zero with the final flag
                                    // set instead.
                                    if (extraIndex >= 0 && results[extraIndex].GetDouble() > 0d)
                                    {
                                        ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511696)), section, results[extraIndex].GetDouble(), false);
                                    }
                                    else
                                    {
                                        ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511696)), section, 0d, true);
                                    }
                                    // The total still receives the raw value when the row exists,
                                    // even a non-positive one, and zero when it is missing.
                                    ApplyNumericOperation(totalLines, StringTable.GetString(-490511666), totalSection, extraIndex >= 0 ? results[extraIndex].GetDouble() : 0d, false);
                                    // A missing balance row gives zero for both the detail cell
                                    // and the total below.
                                    balanceIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496122)));
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511662)), section, balanceIndex >= 0 ? results[balanceIndex].GetDouble() : 0d, false);
                                    // The text comes from the row found at 100, not from the
                                    // balance row. When that row is missing the cell gets an empty
                                    // string.
                                    ApplyOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511648)), section, index >= 0 ? results[index].GetText() : string.Empty);
                                    // A balance is added to the total only for slots whose field
                                    // neither parses to 46 nor appears in the delimited list
                                    // string. The same test guards the else-if path.
                                    if (numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46 && !StringTable.GetString(-490511618).Contains(string.Concat(StringTable.GetString(-490510571), queries[i].FieldGet(StringTable.GetString(-490526136)), StringTable.GetString(-490510571))))
                                    {
                                        ApplyNumericOperation(totalLines, StringTable.GetString(-490511430), totalSection, balanceIndex >= 0 ? results[balanceIndex].GetDouble() : 0d, false);
                                    }
                                }
                                else if (index >= 0)
                                {
                                    // This is the non-positive balance case from 71. The value is
                                    // written with the final flag set, and the text comes from the
                                    // balance row itself.
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511662)), section, results[index].GetDouble(), true);
                                    ApplyOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511648)), section, results[index].GetText());
                                    if (numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46 && !StringTable.GetString(-490511618).Contains(string.Concat(StringTable.GetString(-490510571), queries[i].FieldGet(StringTable.GetString(-490526136)), StringTable.GetString(-490510571))))
                                    {
                                        ApplyNumericOperation(totalLines, StringTable.GetString(-490511430), totalSection, results[index].GetDouble(), false);
                                    }
                                }
                            }
                            // A second, independent section driven by this row. It runs whether or
                            // not the balance block above wrote anything.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531701)));
                            if (index >= 0)
                            {
                                // Built from the same three part rows as paid at 53, but only when
                                // the field is absent from a different list.
                                double settled = 0d;
                                if (!StringTable.GetString(-490509028).Contains(string.Concat(StringTable.GetString(-490510571), queries[i].FieldGet(StringTable.GetString(-490526168)), StringTable.GetString(-490510571))))
                                {
                                    int firstPart = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490479448)));
                                    if (firstPart >= 0) { settled += results[firstPart].GetDouble(); }
                                    int secondPart = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490504585)));
                                    if (secondPart >= 0) { settled += results[secondPart].GetDouble(); }
                                    int thirdPart = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511835)));
                                    if (thirdPart >= 0) { settled += results[thirdPart].GetDouble(); }
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490509022)), section, settled, false);
                                    // The remainder is the whole value minus the settled parts.
                                    // For example, 1000 with parts of 300, 200 and none gives a
                                    // settled figure of 500 and a remainder of 500.
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490509008)), section, results[index].GetDouble() - settled, false);
                                }
                                else
                                {
                                    // For listed fields the whole value goes to one cell, with no
                                    // split.
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508978)), section, results[index].GetDouble(), false);
                                }
                                // The row under this suffix is preferred. The row at 172 is tried
                                // only when it is missing, and whichever is found fills the same
                                // text and number cells.
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531706)));
                                if (index >= 0)
                                {
                                    ApplyOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508964)), section, results[index].GetText());
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508950)), section, results[index].GetDouble(), false);
                                }
                                else
                                {
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496111)));
                                    if (index >= 0)
                                    {
                                        ApplyOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508964)), section, results[index].GetText());
                                        ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508950)), section, results[index].GetDouble(), false);
                                    }
                                }
                                // Reuses the cell key from 85, now filled without the flag-row
                                // condition.
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511785)));
                                if (index >= 0)
                                {
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511774)), section, results[index].GetDouble(), false);
                                }
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531639)));
                                if (index >= 0)
                                {
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508936)), section, results[index].GetDouble(), false);
                                }
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511760)));
                                if (index >= 0)
                                {
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511733)), section, results[index].GetDouble(), false);
                                    // The same value fills two cells here. The second cell may be
                                    // cleared at 223.
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511696)), section, results[index].GetDouble(), false);
                                    // Under this flag the raw limit row fills the cell, with no
                                    // rate scaling and no cap, unlike at 109.
                                    if (queries[i].FieldGet(StringTable.GetString(-490511719)) == StringTable.GetString(-490494205))
                                    {
                                        otherIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531783)));
                                        if (otherIndex >= 0)
                                        {
                                            ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511721)), section, results[otherIndex].GetDouble(), false);
                                        }
                                    }
                                }
                                // This row is looked up again, independently of the fallback at
                                // 172, and its value goes to another cell.
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496111)));
                                if (index >= 0)
                                {
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508938)), section, results[index].GetDouble(), false);
                                }
                            }
                            // The cells at 213 to 217 are written only when this row is present.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490508924)));
                            if (index >= 0)
                            {
                                ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508897)), section, results[index].GetDouble(), false);
                                index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490508883)));
                                if (index >= 0)
                                {
                                    ApplyOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508872)), section, results[index].GetText());
                                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508874)), section, results[index].GetDouble(), false);
                                }
                            }
                            // The row from 145 is checked again, so the clearing happens only for
                            // slots that ran that section.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490531701)));
                            if (index >= 0)
                            {
                                // Applies to the cell key written at 120, 124 and 193.
                                ClearIfZero(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490511696)));
                            }
                        }
                    }
                }
                else if (codes[i] != StringTable.GetString(-490496018))
                {
                    // These placeholder rows share the counter with detailed rows, so the row
                    // numbers stay continuous across both kinds.
                    count++;
                    var row = numberFormatter.PadNumber(count, 4);
                    key = string.Format(lineFormat, row, string.Empty);
                    FillDetails(key, detailLines, queries[i], labelFormat, labelSection, numberFormatter.FormatNumber(count, 0));
                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490526106)));
                    ApplyOperation(detailLines, string.Format(StringTable.GetString(-490511381), row), section, index >= 0 ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319));
                    // Only the flag cell is filled from data. These four cells are written as zero
                    // with the final flag set, and the totals are not touched.
                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490509008)), section, 0d, true);
                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508950)), section, 0d, true);
                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508897)), section, 0d, true);
                    ApplyNumericOperation(detailLines, string.Format(lineFormat, row, StringTable.GetString(-490508874)), section, 0d, true);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless enabled is set. Otherwise it writes a row per qualifying slot using its
    /// own row format, a fixed text cell, the flag cell and up to six figures, each only when its
    /// row exists. It never writes to totalLines.
    /// </summary>
    private void AppendTotalRows(ConfigSection config, List<ReportLine> totalLines,
        List<ReportLine> detailLines, List<ResultRow> results, string account,
        string branch, MyQuery query, string prefix,
        string section, string totalSection, string altSection,
        string labelFormat, string labelSection, DateTime startDate,
        DateTime endDate, string[] codes, string[] keys,
        string keyFormat, MyQuery[] queries, bool enabled)
    {
        if (enabled)
        {
            // Uses a different row format from the detail method, so its keys cannot collide with
            // rows written there as long as the two formats differ.
            string lineFormat = StringTable.GetString(-490508860);
            int count = 0;
            int i = 0;
            int index, firstIndex, secondIndex;
            // Both probes run once before the loop using keys[0], since i is still 0. Every pass
            // therefore sees the same gate at 265.
            int valueIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490536959)));
            int idIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490536937)));
            for (i = 0; i < 4; i++)
            {
                if (codes[i] != string.Empty)
                {
                    // If neither probe row exists for slot 0, no slot produces a row.
                    if (valueIndex >= 0 || idIndex >= 0)
                    {
                        if (numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46 && codes[i] != StringTable.GetString(-490494147) && codes[i] != StringTable.GetString(-490496018) && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490534355))) > 0)
                        {
                            firstIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490479459)));
                            secondIndex = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490512244)));
                            // The third probe uses a different suffix from the matching one at 32
                            // in the detail method.
                            index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490512249)));
                            if (index >= 0 || firstIndex >= 0 || secondIndex >= 0)
                            {
                                // The counter only increases for slots that pass all three tests,
                                // so rows are numbered 1, 2 and so on without gaps.
                                count++;
                                string key = string.Format(lineFormat, numberFormatter.PadNumber(count, 4), string.Empty);
                                FillDetails(key, detailLines, queries[i], labelFormat, labelSection, numberFormatter.FormatNumber(count, 0));
                                if (codes[i] != StringTable.GetString(-490496018))
                                {
                                    // These two cells use their own format strings with just the
                                    // padded number. The first receives a fixed text.
                                    key = string.Format(StringTable.GetString(-490508845), numberFormatter.PadNumber(count, 4));
                                    ApplyOperation(detailLines, key, section, StringTable.GetString(-490496323));
                                    // Chosen the same way as the flag cell at 43.
                                    key = string.Format(StringTable.GetString(-490508828), numberFormatter.PadNumber(count, 4));
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490526106)));
                                    ApplyOperation(detailLines, key, section, index >= 0 ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319));
                                    // Each figure is written only if its row exists, and an absent
                                    // row leaves its cell unwritten rather than zero.
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511785)));
                                    if (index >= 0) { ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508811)), section, results[index].GetDouble(), false); }
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511760)));
                                    if (index >= 0) { ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509309)), section, results[index].GetDouble(), false); }
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490536959)));
                                    if (index >= 0) { ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509295)), section, results[index].GetDouble(), false); }
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490536937)));
                                    if (index >= 0) { ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509265)), section, results[index].GetDouble(), false); }
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490511707)));
                                    if (index >= 0) { ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509251)), section, results[index].GetDouble(), false); }
                                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496122)));
                                    if (index >= 0) { ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509237)), section, results[index].GetDouble(), false); }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes a row per slot whose query field equals the code value excluded elsewhere. No result
    /// row has to exist for a row to be written. Which figures are filled depends on up to two
    /// nested flag fields, and the main value of each branch is also added to a total line of its
    /// own.
    /// </summary>
    private void AppendSummaryRows(ConfigSection config, List<ReportLine> totalLines,
        List<ReportLine> detailLines, List<ResultRow> results, string account,
        string branch, MyQuery query, string prefix,
        string section, string totalSection, string altSection,
        string labelFormat, string labelSection, DateTime startDate,
        DateTime endDate, string[] codes, string[] keys,
        string keyFormat, MyQuery[] queries)
    {
        int index, i;
        int count = 0;
        for (i = 0; i < 4; i++)
        {
            // This selection uses only the slot's own fields and never probes the results.
            if (codes[i] != string.Empty && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46 && queries[i].FieldGet(StringTable.GetString(-490509223)) == StringTable.GetString(-490496018))
            {
                // Incremented before any lookup, so every selected slot gets a row even if none of
                // its values exist.
                count++;
                // A third row format, distinct from those of the other two methods.
                string lineFormat = StringTable.GetString(-490509225);
                string key = string.Format(lineFormat, numberFormatter.PadNumber(count, 4), string.Empty);
                FillDetails(key, detailLines, queries[i], labelFormat, labelSection, numberFormatter.FormatNumber(count, 0));
                ApplyOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490511131)), section, StringTable.GetString(-490496323));

                // The outer flag picks between two disjoint groups of cells and totals. The
                // comparison uses the same text as the positive flag value used across this file.
                if (queries[i].FieldGet(StringTable.GetString(-490509210)) == StringTable.GetString(-490494205))
                {
                    // A nested flag that only adds a fixed text cell. It does not change which
                    // figures follow.
                    if (queries[i].FieldGet(StringTable.GetString(-490496497)) == StringTable.GetString(-490494205))
                    {
                        ApplyOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509196)), section, StringTable.GetString(-490525323));
                    }
                    // This suffix and the one at 336 appear in every branch. Each branch writes
                    // them to different cell keys.
                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496227)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509184)), section, results[index].GetDouble(), false);
                    }
                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496117)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509154)), section, results[index].GetDouble(), false);
                        // In this branch the value also goes to one total line, which is shared by
                        // all selected slots.
                        ApplyNumericOperation(totalLines, StringTable.GetString(-490509140), totalSection, results[index].GetDouble(), false);
                    }
                }
                else
                {
                    // Every slot in the else branch gets this fixed text cell before any lookup.
                    ApplyOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490511127)), section, StringTable.GetString(-490525323));
                    // The row at 351 is written only when this row exists, so its cell depends on
                    // both rows.
                    index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490509136)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509109)), section, results[index].GetDouble(), false);
                        ApplyNumericOperation(totalLines, StringTable.GetString(-490509095), totalSection, results[index].GetDouble(), false);
                        index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496227)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509075)), section, results[index].GetDouble(), false);
                        }
                    }
                    // Picks between two key sets for the same two suffixes, and each set has its
                    // own total line.
                    if (queries[i].FieldGet(StringTable.GetString(-490509061)) == StringTable.GetString(-490494205))
                    {
                        index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496227)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508535)), section, results[index].GetDouble(), false);
                        }
                        index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496117)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508537)), section, results[index].GetDouble(), false);
                            ApplyNumericOperation(totalLines, StringTable.GetString(-490508523), totalSection, results[index].GetDouble(), false);
                        }
                    }
                    else
                    {
                        index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496227)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508487)), section, results[index].GetDouble(), false);
                        }
                        index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490496117)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508489)), section, results[index].GetDouble(), false);
                            ApplyNumericOperation(totalLines, StringTable.GetString(-490508475), totalSection, results[index].GetDouble(), false);
                        }
                        // This extra figure and its total appear only when the flag at 357 is not
                        // set.
                        index = FindKeyIndex(results, string.Format(keyFormat, prefix, account, branch, keys[i], StringTable.GetString(-490508439)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(detailLines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508444)), section, results[index].GetDouble(), false);
                            ApplyNumericOperation(totalLines, StringTable.GetString(-490508430), totalSection, results[index].GetDouble(), false);
                        }
                    }
                }
            }
        }
    }
}
