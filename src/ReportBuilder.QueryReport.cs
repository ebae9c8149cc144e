/*
 * Builds numbered report entries for up to four parallel item slots and appends them to the
 * caller's line list through ApplyOperation and ApplyNumericOperation. AppendQueryReport runs a
 * named query per qualifying slot and copies the query's fields and item dates into entries.
 * AppendAmountRows instead finds precomputed ResultRow values by key and adds some of them to
 * totalLines as well. Both methods share the same slot arrays (codes, ids, items) indexed 0 to 3,
 * number entries with a local counter, and use the class's numberFormatter, with configReader and
 * connection also used by the query path.
 */
using Shared;

public sealed partial class ReportBuilder
{

    /// <summary>
    /// For each of the four slots that passes two filters, runs queryName with entity, prefix,
    /// group and slot id as parameters and writes one numbered entry. The entry holds details from
    /// FillDetails, flag lines, groups of three lines copied from non-blank query fields, and a
    /// status line chosen from a looked-up amount and limit. It also holds period and item dates.
    /// codes, ids and items must each have at least four elements, or indexing throws
    /// IndexOutOfRangeException.
    /// </summary>
    private void AppendQueryReport(ConfigSection section, System.Collections.Generic.List<ReportLine> totalLines, System.Collections.Generic.List<ReportLine> lines, System.Collections.Generic.List<ResultRow> rows, string prefix, string groupCode, Shared.MyQuery header, string entityCode, string mode, string totalMode, string altMode, string firstColumn, string secondColumn, System.DateTime fromDate, System.DateTime toDate, string[] codes, string[] ids, string keyFormat, string queryName, Shared.MyQuery[] items, double limit, bool includeAll)
    {
        // Numbers only the slots that pass the inner filter, not the slot index, so entries stay
        // consecutive: if slots 0 and 2 qualify they become entries 1 and 2. It is incremented
        // before the query's Status is checked, so a slot whose query fails still uses up a
        // number.
        int counter = 0;
        int index;
        Shared.MyQuery query;
        string format;
        // One list is reused for every slot and cleared before each query is built, so parameters
        // from an earlier slot never reach a later query.
        System.Collections.Generic.List<QueryParameter> parameters = new System.Collections.Generic.List<QueryParameter>();
        // The bound is fixed at 4 rather than taken from the arrays, so shorter arrays fail with
        // an index exception.
        for (index = 0; index < 4; index = index + 1)
        {
            // Reduces to: the slot's code is non-empty, and either the item's type field differs
            // from one excluded value or includeAll is set. An empty code always skips the slot,
            // whatever includeAll is.
            if (codes[index] != string.Empty && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511229) || (codes[index] != string.Empty && items[index].FieldGet(StringTable.GetString(-490526136)) == StringTable.GetString(-490511229) && includeAll))
            {
                int rowIndex; double amount;
                // itemType selects the configuration entry. The two lookups below differ only in
                // the fourth key, one giving the flag tested against the limit and one giving the
                // flag that enables the mark lines.
                string itemType = items[index].FieldGet(StringTable.GetString(-490536475));
                string limitFlag = configReader.Lookup(StringTable.GetString(-490536484), StringTable.GetString(-490536489), itemType, StringTable.GetString(-490511203), section);
                string markFlag = configReader.Lookup(StringTable.GetString(-490536484), StringTable.GetString(-490536489), itemType, StringTable.GetString(-490511189), section);
                // Second filter: the code must not be one of two excluded values, a numeric item
                // field must parse above zero, and the type must not equal two further values. A
                // type that parses to 53 passes only when another field parses to 8. includeAll
                // sits inside that last bracket, so it overrides only the 53 check and none of the
                // earlier conditions.
                if (codes[index] != StringTable.GetString(-490494147) && codes[index] != StringTable.GetString(-490494808) && numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490534355))) > 0 && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511175) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511182) && ((numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490526136))) != 53) || (numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490526136))) == 53 && numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490526168))) == 8) || includeAll))
                {
                    counter++;
                    // The format takes two arguments: the counter after PadNumber(counter, 4) and
                    // a suffix naming the individual line. The entry title uses an empty suffix,
                    // and every other line of this entry reuses the same counter.
                    format = StringTable.GetString(-490511156);
                    parameters.Clear();
                    // The four parameters are always added in the order entity, prefix, group,
                    // slot id. Only the id differs between slots.
                    QueryParameter entityParameter = new QueryParameter();
                    entityParameter.SetName(StringTable.GetString(-490479545));
                    entityParameter.SetValue(entityCode);
                    parameters.Add(entityParameter);
                    QueryParameter prefixParameter = new QueryParameter();
                    prefixParameter.SetName(StringTable.GetString(-490479531));
                    prefixParameter.SetValue(prefix);
                    parameters.Add(prefixParameter);
                    QueryParameter groupParameter = new QueryParameter();
                    groupParameter.SetName(StringTable.GetString(-490531062));
                    groupParameter.SetValue(groupCode);
                    parameters.Add(groupParameter);
                    QueryParameter idParameter = new QueryParameter();
                    idParameter.SetName(StringTable.GetString(-490479517));
                    idParameter.SetValue(ids[index]);
                    parameters.Add(idParameter);
                    // The result's Status gates all the writing below. The query is still freed
                    // after this block whether or not Status is true.
                    query = connection.AddQuery(queryName, parameters, true, section);
                    if (query.Status)
                    {
                        string title = string.Format(format, numberFormatter.PadNumber(counter, 4), string.Empty);
                        // Passes the unpadded counter, formatted with zero decimals, alongside the
                        // padded title, so the entry carries both forms of its number.
                        FillDetails(title, lines, items[index], firstColumn, secondColumn, numberFormatter.FormatNumber(counter, 0));
                        // An empty field does not start with 'I'.
                        if (items[index].FieldGet(StringTable.GetString(-490511141)).StartsWith('I') || items[index].FieldGet(StringTable.GetString(-490526168)) == StringTable.GetString(-490503138) || items[index].FieldGet(StringTable.GetString(-490526168)) == StringTable.GetString(-490493323) || items[index].FieldGet(StringTable.GetString(-490526168)) == StringTable.GetString(-490493299))
                        {
                            // Writes a fixed value when the first character of one field is 'I' or
                            // a second field equals any of three listed values.
                            ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511127)), mode, StringTable.GetString(-490525323));
                        }
                        // The mark lines appear only when the configuration flag equals the value
                        // compared here. A date-kind item gets one value, and an item with one of
                        // three kinds in another field gets a different value. Both write the same
                        // line suffix.
                        if (markFlag == StringTable.GetString(-490475319))
                        {
                            if (items[index].FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490495342) || items[index].FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490527797))
                            {
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511131)), mode, StringTable.GetString(-490496323));
                            }
                            else if (items[index].FieldGet(StringTable.GetString(-490511141)) == StringTable.GetString(-490511175) || items[index].FieldGet(StringTable.GetString(-490511141)) == StringTable.GetString(-490511119) || items[index].FieldGet(StringTable.GetString(-490511141)) == StringTable.GetString(-490510582))
                            {
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511131)), mode, StringTable.GetString(-490493315));
                            }
                        }
                        // Membership test: the type value is wrapped in the same separator on both
                        // sides and searched for in a list string. The value therefore matches
                        // only a whole list entry, not part of a longer one. Types found in the
                        // list skip all the copied field groups below.
                        if (!StringTable.GetString(-490510588).Contains(StringTable.GetString(-490510571) + items[index].FieldGet(StringTable.GetString(-490526136)) + StringTable.GetString(-490510571)))
                        {
                            // Each block below follows one pattern. When a query key field is
                            // non-blank after Trim, three lines are written: a descriptive field
                            // copied as is, and two code fields with prefix prepended. A blank key
                            // field writes none of the three.
                            if (query.FieldGet(StringTable.GetString(-490479503)).Trim() != string.Empty)
                            {
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510547)), mode, query.FieldGet(StringTable.GetString(-490510533)));
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510519)), mode, prefix + query.FieldGet(StringTable.GetString(-490479503)));
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510521)), mode, prefix + query.FieldGet(StringTable.GetString(-490479473)));
                            }
                            if (query.FieldGet(StringTable.GetString(-490510507)).Trim() != string.Empty)
                            {
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510493)), mode, query.FieldGet(StringTable.GetString(-490510479)));
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510449)), mode, prefix + query.FieldGet(StringTable.GetString(-490510507)));
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510435)), mode, prefix + query.FieldGet(StringTable.GetString(-490510421)));
                            }
                            // A second list narrows further. Types in it keep the first two groups
                            // above but skip every group from here on.
                            if (!StringTable.GetString(-490510407).Contains(StringTable.GetString(-490510571) + items[index].FieldGet(StringTable.GetString(-490526136)) + StringTable.GetString(-490510571)))
                            {
                                // One more type value skips only the two numbered blocks that
                                // follow. The later groups still apply to it.
                                if (items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490510397))
                                {
                                    // These groups also require the header's type field to differ
                                    // from a value that is already excluded for items in the inner
                                    // filter. The header decides for every slot at once.
                                    if (query.FieldGet(StringTable.GetString(-490510372)).Trim() != string.Empty && header.FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511182))
                                    {
                                        // Unlike the plain text lines, this group begins with a
                                        // numeric value read through FieldGetDouble and passed
                                        // with the flag false.
                                        ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510358)), mode, query.FieldGetDouble(StringTable.GetString(-490510344)), false);
                                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510346)), mode, prefix + query.FieldGet(StringTable.GetString(-490510372)));
                                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510844)), mode, prefix + query.FieldGet(StringTable.GetString(-490510830)));
                                    }
                                    if (query.FieldGet(StringTable.GetString(-490510816)).Trim() != string.Empty && header.FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511182))
                                    {
                                        ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510786)), mode, query.FieldGetDouble(StringTable.GetString(-490510772)), false);
                                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510758)), mode, prefix + query.FieldGet(StringTable.GetString(-490510816)));
                                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510744)), mode, prefix + query.FieldGet(StringTable.GetString(-490510746)));
                                    }
                                }
                                if (query.FieldGet(StringTable.GetString(-490530926)).Trim() != string.Empty)
                                {
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510732)), mode, query.FieldGet(StringTable.GetString(-490531048)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510718)), mode, prefix + query.FieldGet(StringTable.GetString(-490530926)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510704)), mode, prefix + query.FieldGet(StringTable.GetString(-490530892)));
                                }
                                if (query.FieldGet(StringTable.GetString(-490531320)).Trim() != string.Empty)
                                {
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510674)), mode, query.FieldGet(StringTable.GetString(-490530822)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510660)), mode, prefix + query.FieldGet(StringTable.GetString(-490531320)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510646)), mode, prefix + query.FieldGet(StringTable.GetString(-490531286)));
                                }
                                if (query.FieldGet(StringTable.GetString(-490531218)).Trim() != string.Empty)
                                {
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510632)), mode, query.FieldGet(StringTable.GetString(-490531248)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510634)), mode, prefix + query.FieldGet(StringTable.GetString(-490531218)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510620)), mode, prefix + query.FieldGet(StringTable.GetString(-490531200)));
                                }
                                if (query.FieldGet(StringTable.GetString(-490531132)).Trim() != string.Empty)
                                {
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490510606)), mode, query.FieldGet(StringTable.GetString(-490531146)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512128)), mode, prefix + query.FieldGet(StringTable.GetString(-490531132)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512098)), mode, prefix + query.FieldGet(StringTable.GetString(-490531098)));
                                }
                                if (query.FieldGet(StringTable.GetString(-490532550)).Trim() != string.Empty)
                                {
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512084)), mode, query.FieldGet(StringTable.GetString(-490532564)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512070)), mode, prefix + query.FieldGet(StringTable.GetString(-490532550)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512056)), mode, prefix + query.FieldGet(StringTable.GetString(-490532516)));
                                }
                                if (query.FieldGet(StringTable.GetString(-490532464)).Trim() != string.Empty)
                                {
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512058)), mode, query.FieldGet(StringTable.GetString(-490532478)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512044)), mode, prefix + query.FieldGet(StringTable.GetString(-490532464)));
                                    ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512030)), mode, prefix + query.FieldGet(StringTable.GetString(-490532430)));
                                }
                            }
                        }
                        // Written for every successful query, whatever the membership tests above
                        // decided.
                        ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512016)), mode, query.FieldGetDouble(StringTable.GetString(-490511986)), false);
                        // This membership test closes the wrapped value with a different table
                        // string than it opens with. Any change to the list or separators must
                        // keep the two consistent with each other.
                        if (!StringTable.GetString(-490511972).Contains(StringTable.GetString(-490510571) + items[index].FieldGet(StringTable.GetString(-490526136)) + StringTable.GetString(-490511913)))
                        {
                            // Amount lookup with fallback: the key built with the first suffix is
                            // tried, then a key with a second suffix, and otherwise amount is 0.
                            // The key fills keyFormat with entity, prefix, group, slot id and
                            // suffix, in that order.
                            rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490479459)));
                            if (rowIndex >= 0)
                            {
                                amount = rows[rowIndex].GetDouble();
                            }
                            else
                            {
                                rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490531701)));
                                if (rowIndex >= 0) { amount = rows[rowIndex].GetDouble(); } else { amount = 0; }
                            }
                            // If the query supplies its own value for this line, that value is
                            // copied as is. Otherwise the value is derived from the type, the
                            // limit flag and the amount.
                            if (query.FieldGet(StringTable.GetString(-490511889)) == string.Empty)
                            {
                                // Seven type values get no derived value at all, so the line is
                                // left unwritten for them.
                                if (items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490473877) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511875) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511882) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490512369) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490512360) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490512367) && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490484831))
                                {
                                    // The comparison is strict. With limit 100 and the flag set,
                                    // an amount of 50 writes the first value, while 100 or 150
                                    // writes the second. A missing row gives amount 0, which takes
                                    // the first value whenever limit is above 0. Without the flag,
                                    // the second value is always written.
                                    if (limitFlag == StringTable.GetString(-490475319) && amount < limit)
                                    {
                                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512342)), mode, StringTable.GetString(-490494205));
                                    }
                                    else
                                    {
                                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512342)), mode, StringTable.GetString(-490475319));
                                    }
                                }
                            }
                            else
                            {
                                ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512342)), mode, query.FieldGet(StringTable.GetString(-490511889)));
                            }
                        }
                        // The report period is written only when this query field equals the
                        // compared value. fromDate and toDate pass through FormatValue.
                        if (query.FieldGet(StringTable.GetString(-490532396)) == StringTable.GetString(-490494205))
                        {
                            ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512328)), mode, numberFormatter.FormatValue(fromDate));
                            ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512330)), mode, numberFormatter.FormatValue(toDate));
                        }
                    }
                    // Every read of query fields happens before this call. The item date lines
                    // after it read only items[index].
                    query.FreeQuery();
                    // The two item kinds write the same two date fields under different line
                    // suffixes. Any other kind writes no dates.
                    if (items[index].FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490495342))
                    {
                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512316)), mode, numberFormatter.FormatValue(items[index].FieldGetDate(StringTable.GetString(-490474090))));
                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512302)), mode, numberFormatter.FormatValue(items[index].FieldGetDate(StringTable.GetString(-490474076))));
                    }
                    else if (items[index].FieldGet(StringTable.GetString(-490532838)) == StringTable.GetString(-490527797))
                    {
                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512288)), mode, numberFormatter.FormatValue(items[index].FieldGetDate(StringTable.GetString(-490474090))));
                        ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512258)), mode, numberFormatter.FormatValue(items[index].FieldGetDate(StringTable.GetString(-490474076))));
                    }
                }
            }
        }
    }
    /// <summary>
    /// For each of the four slots, writes an amount entry built only from ResultRow lookups. Each
    /// key is formed with keyFormat from entity, prefix, group, slot id and a suffix. Some amounts
    /// are also added to totalLines under fixed names using totalMode. No query is run, and the
    /// codes, ids and items arrays need at least four elements each.
    /// </summary>
    private void AppendAmountRows(ConfigSection section, System.Collections.Generic.List<ReportLine> totalLines, System.Collections.Generic.List<ReportLine> lines, System.Collections.Generic.List<ResultRow> rows, string prefix, string groupCode, Shared.MyQuery header, string entityCode, string mode, string totalMode, string altMode, string firstColumn, string secondColumn, System.DateTime fromDate, System.DateTime toDate, string[] codes, string[] ids, string keyFormat, Shared.MyQuery[] items)
    {
        int rowIndex, index;
        // Numbered independently of AppendQueryReport and restarted at 0 on every call. Only slots
        // that produce an entry advance it.
        int counter = 0;
        for (index = 0; index < 4; index = index + 1)
        {
            // A slot qualifies only when its code is non-empty and not one of two excluded values,
            // its type parses to 46 and differs from one excluded value, and a numeric field
            // parses above zero.
            if (codes[index] != string.Empty && numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490526136))) == 46 && items[index].FieldGet(StringTable.GetString(-490526136)) != StringTable.GetString(-490511229) && codes[index] != StringTable.GetString(-490494147) && codes[index] != StringTable.GetString(-490496018) && numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490534355))) > 0)
            {
                string format;
                // An entry is created only if at least one of these three keyed rows exists. With
                // none of them present, the slot writes nothing and does not use a number.
                int firstIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490479459)));
                int secondIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490512244)));
                rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490512249)));
                if (rowIndex >= 0 || firstIndex >= 0 || secondIndex >= 0)
                {
                    counter++;
                    // Uses its own format string. Like the query path, it takes the padded counter
                    // and a line suffix.
                    format = StringTable.GetString(-490512238);
                    string title = string.Format(format, numberFormatter.PadNumber(counter, 4), string.Empty);
                    FillDetails(title, lines, items[index], firstColumn, secondColumn, numberFormatter.FormatNumber(counter, 0));
                    if (codes[index] != StringTable.GetString(-490496018))
                    {
                        // When this row exists, its amount is written twice under two suffixes
                        // with its label in between. The same amount is also added to a named
                        // total.
                        rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490496084)));
                        if (rowIndex >= 0)
                        {
                            ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512223)), mode, rows[rowIndex].GetDouble(), false);
                            ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512193)), mode, rows[rowIndex].GetLabel());
                            ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512179)), mode, rows[rowIndex].GetDouble(), false);
                            if (numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490526136))) == 46)
                            {
                                ApplyNumericOperation(totalLines, StringTable.GetString(-490512165), totalMode, rows[rowIndex].GetDouble(), false);
                            }
                        }
                        // rowIndex still holds the result of the lookup just above. The following
                        // lookup therefore runs only when that row was found, and it overwrites
                        // rowIndex.
                        if (rowIndex >= 0)
                        {
                            // This is the same key as one of the three entry-gating lookups, now
                            // written as its own line.
                            rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490512249)));
                            if (rowIndex >= 0)
                            {
                                ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512145)), mode, rows[rowIndex].GetDouble(), false);
                            }
                        }
                        // Repeats the earlier pattern for a second row suffix, with its own line
                        // suffixes and its own named total.
                        rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490496089)));
                        if (rowIndex >= 0)
                        {
                            ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490512131)), mode, rows[rowIndex].GetDouble(), false);
                            ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511605)), mode, rows[rowIndex].GetLabel());
                            ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511591)), mode, rows[rowIndex].GetDouble(), false);
                            if (numberFormatter.ParseInt(items[index].FieldGet(StringTable.GetString(-490526136))) == 46)
                            {
                                ApplyNumericOperation(totalLines, StringTable.GetString(-490511593), totalMode, rows[rowIndex].GetDouble(), false);
                            }
                        }
                        // As above, this depends on whether the row from the preceding lookup was
                        // found.
                        if (rowIndex >= 0)
                        {
                            rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490512249)));
                            if (rowIndex >= 0)
                            {
                                ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511557)), mode, rows[rowIndex].GetDouble(), false);
                            }
                        }
                        // Membership is tested on a different item field than the type field. The
                        // value is wrapped in the separator on both sides, so only whole list
                        // entries match.
                        if (StringTable.GetString(-490511543).Contains(StringTable.GetString(-490510571) + items[index].FieldGet(StringTable.GetString(-490526168)) + StringTable.GetString(-490510571)))
                        {
                            // When the base row exists, its amount is written. A second row then
                            // supplies a value that is written under its own suffix and again
                            // under the base row's suffix using altMode. This gives that one line
                            // two operations with different modes.
                            rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490479459)));
                            if (rowIndex >= 0)
                            {
                                ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511526)), mode, rows[rowIndex].GetDouble(), false);
                                rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490479448)));
                                if (rowIndex >= 0)
                                {
                                    ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511512)), mode, rows[rowIndex].GetDouble(), false);
                                    ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511526)), altMode, rows[rowIndex].GetDouble(), false);
                                }
                            }
                            else
                            {
                                // Without the base row, zeros are written with the flag true under
                                // two suffixes. The second suffix is the same one used later for
                                // the row found at the next lookup.
                                ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511526)), mode, 0, true);
                                ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511514)), mode, 0, true);
                            }
                        }
                        else
                        {
                            // Items outside the list get the base row's amount under a separate
                            // line suffix instead.
                            rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490479459)));
                            if (rowIndex >= 0)
                            {
                                ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511500)), mode, rows[rowIndex].GetDouble(), false);
                            }
                        }
                        // This row's amount is written with the flag true and followed by its
                        // label. It is added to a named total unless the type appears in the list
                        // tested here.
                        rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490496122)));
                        if (rowIndex >= 0)
                        {
                            ApplyNumericOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511514)), mode, rows[rowIndex].GetDouble(), true);
                            ApplyOperation(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511486)), mode, rows[rowIndex].GetLabel());
                            if (!StringTable.GetString(-490511472).Contains(StringTable.GetString(-490510571) + items[index].FieldGet(StringTable.GetString(-490526136)) + StringTable.GetString(-490510571)))
                            {
                                ApplyNumericOperation(totalLines, StringTable.GetString(-490511430), totalMode, rows[rowIndex].GetDouble(), false);
                            }
                        }
                        // Only when the base row exists is the line with this suffix passed to
                        // ClearIfZero. This call comes last, after all other lines of the entry
                        // are written.
                        rowIndex = FindKeyIndex(rows, string.Format(keyFormat, entityCode, prefix, groupCode, ids[index], StringTable.GetString(-490479459)));
                        if (rowIndex >= 0)
                        {
                            ClearIfZero(lines, string.Format(format, numberFormatter.PadNumber(counter, 4), StringTable.GetString(-490511410)));
                        }
                    }
                }
            }
        }
    }
}
