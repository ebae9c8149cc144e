/*
 * Turns per-period amounts into keyed report lines and totals, then writes them out as rows
 * through a target query. BuildPeriodReport and BuildQueryRows each walk four parallel slots from
 * flags, codes and queries. They take amounts from rows or from a detail query and write them into
 * lines and totals through ApplyOperation and ApplyNumericOperation, under keys built from a
 * format, a sequence number padded to four places and a field suffix. InsertDetailRows folds named
 * totals into four combined totals and inserts every line that has a value, then frees the four
 * slot queries. InsertAdjustedRows copies further totals and inserts them, rounding active ones to
 * thousands.
 */
using System.Collections.Generic;

public sealed partial class ReportBuilder
{
    /// <summary>
    /// For each of the four slots that passes the gate, writes one numbered block of lines. Every
    /// key is lineFormat filled with count, padded to four places, and a field suffix, so all lines
    /// of one block share a prefix. rows is only searched, never written, so each lookup below sees
    /// the same rows as the gate did. Amounts are derived from rate as a percentage, and some
    /// values also go into totals that InsertDetailRows later sums.
    /// </summary>
    private void BuildPeriodReport(ConfigSection section, List<ReportLine> totals, List<ReportLine> lines, List<ResultRow> rows, string company, string period, Shared.MyQuery query, string reference, string lineOperation, string totalOperation, string description, string name, string title, System.DateTime fromDate, System.DateTime toDate, string[] flags, string[] codes, string keyFormat, Shared.MyQuery[] queries, string querySql, double rate)
    {
        int index, count = 0;
        // The loop reads indexes 0 to 3 of flags, codes and queries, so each array needs at least
        // four entries.
        for (int i = 0; i < 4; i++)
        {
            // Row keys always combine reference, company, period, the slot's code and a suffix.
            // The code treats a negative index as no matching row, and the gate below then skips
            // the slot.
            index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490531502)));
            // A slot is processed only if its flag is non-empty, its row exists, one query field
            // does not parse to 46 and the field later cut into typeCode does not parse to zero.
            // Flag, row and both checks must hold together.
            if (flags[i] != string.Empty && index >= 0 && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46 && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490531536))) != 0)
            {
                // typeCode is the first two characters of that field. It picks between the two
                // branches below, and in the second branch it also picks the total that receives
                // the amount.
                string typeCode = queries[i].FieldGet(StringTable.GetString(-490531536)).Substring(0, 2);
                // count rises only for slots that pass, so the block numbers stay contiguous. If
                // slots 0 and 2 pass and slot 1 fails, slot 2 becomes block 2, not 3.
                count++;
                string lineFormat = StringTable.GetString(-490508410);
                // The key with an empty suffix goes to FillDetails together with the slot's query,
                // name, title and the block number as text. Every later key in this block reuses
                // lineFormat with the same padded count.
                string lineKey = string.Format(lineFormat, numberFormatter.PadNumber(count, 4), string.Empty);
                FillDetails(lineKey, lines, queries[i], name, title, numberFormatter.FormatNumber(count, 0));
                ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490511131)), lineOperation, typeCode);
                // One typeCode value takes a branch built only from row amounts and rate. Every
                // other code takes the else branch, which also reads a limit through querySql.
                if (typeCode == StringTable.GetString(-490473834))
                {
                    // A date whose year is 1 has the year of DateTime.MinValue and is treated as
                    // unset. It writes an empty value instead of a formatted date. The same test
                    // is repeated for the second date.
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508395)), lineOperation, queries[i].FieldGetDate(StringTable.GetString(-490474090)).Year != 1 ? numberFormatter.FormatValue(queries[i].FieldGetDate(StringTable.GetString(-490474090))) : string.Empty);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508381)), lineOperation, queries[i].FieldGetDate(StringTable.GetString(-490474076)).Year != 1 ? numberFormatter.FormatValue(queries[i].FieldGetDate(StringTable.GetString(-490474076))) : string.Empty);
                    // When the first amount row exists, its value is written as it is and as a
                    // rate share. For example, 1000 at rate 20 gives 1000 / 100 * 20 = 200.
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490531571)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508367)), lineOperation, rows[index].GetDouble(), false);
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508337)), lineOperation, rows[index].GetDouble() / 100d * rate, false);
                    }
                    // The second amount row gates the half-rate lines. When it is missing, neither
                    // the half-rate lines nor the total below are written.
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490508323)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508312)), lineOperation, rows[index].GetDouble(), false);
                        // This repeats the gate's lookup. Its value is written to two keys, and
                        // half its rate share goes both to a line and to a total. For example, 500
                        // at rate 20 gives 500 / 100 / 2 * 20 = 50.
                        index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490531502)));
                        if (index >= 0)
                        {
                            ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508314)), lineOperation, rows[index].GetDouble(), false);
                            ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508300)), lineOperation, rows[index].GetDouble(), false);
                            ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508798)), lineOperation, rows[index].GetDouble() / 100d / 2d * rate, false);
                            // This total is one of the eight that InsertDetailRows adds into its
                            // first combined total.
                            ApplyNumericOperation(totals, StringTable.GetString(-490508784), totalOperation, rows[index].GetDouble() / 100d / 2d * rate, false);
                        }
                        else
                        {
                            // When that row is missing, the first amount row's value fills the
                            // same key instead, so the key still gets a value when only that row
                            // exists.
                            index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490531571)));
                            if (index >= 0)
                            {
                                ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508314)), lineOperation, rows[index].GetDouble(), false);
                            }
                        }
                    }
                    // The balance reads back lines just written: the full rate share, minus the
                    // second row's amount, minus the half-rate share. With the numbers above and
                    // 50 for the second row, 200 - 50 - 50 = 100. Values pass through
                    // ReadLineValue and ParseDouble, so what a line never written contributes
                    // depends on those helpers.
                    double balance = numberFormatter.ParseDouble(ReadLineValue(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508337))));
                    balance -= numberFormatter.ParseDouble(ReadLineValue(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508312))));
                    balance -= numberFormatter.ParseDouble(ReadLineValue(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508798))));
                    ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508764)), lineOperation, balance, true);
                }
                else
                {
                    // limit caps the amounts derived in this branch. amount holds each capped
                    // result in turn.
                    double limit, amount;
                    List<QueryParameter> parameters = new List<QueryParameter>();
                    parameters.Clear();
                    // The single parameter carries the full field value, whose first two
                    // characters are typeCode.
                    QueryParameter parameter = new QueryParameter();
                    parameter.SetName(StringTable.GetString(-490508750));
                    parameter.SetValue(queries[i].FieldGet(StringTable.GetString(-490531536)));
                    parameters.Add(parameter);
                    // querySql runs once per slot in this branch. When Status is false, limit
                    // stays zero. With non-negative row values, that makes both capped amounts
                    // below zero, because each cap takes the smaller value.
                    Shared.MyQuery limitQuery = connection.AddQuery(querySql, parameters, true, section);
                    if (limitQuery.Status)
                    {
                        limit = limitQuery.FieldGetDouble(StringTable.GetString(-490508736));
                    }
                    else
                    {
                        limit = 0;
                    }
                    // Only limit is needed from this query, so it is freed right after that field
                    // is read and before any line is written.
                    limitQuery.FreeQuery();
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508706)), lineOperation, queries[i].FieldGetDate(StringTable.GetString(-490474090)).Year != 1 ? numberFormatter.FormatValue(queries[i].FieldGetDate(StringTable.GetString(-490474090))) : string.Empty);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508692)), lineOperation, queries[i].FieldGetDate(StringTable.GetString(-490474076)).Year != 1 ? numberFormatter.FormatValue(queries[i].FieldGetDate(StringTable.GetString(-490474076))) : string.Empty);
                    // When the first amount row exists, limit drops to that row's value if the
                    // value is smaller. This step must stay ahead of the two caps below, which
                    // then use the smaller of the queried limit and this amount.
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490531571)));
                    if (index >= 0)
                    {
                        if (limit > rows[index].GetDouble())
                        {
                            limit = rows[index].GetDouble();
                        }
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508678)), lineOperation, rows[index].GetDouble(), false);
                        // The rate share here uses the same formula as the other branch: value /
                        // 100 * rate.
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508664)), lineOperation, rows[index].GetDouble() / 100d * rate, false);
                    }
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490531471)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508666)), lineOperation, rows[index].GetDouble(), false);
                        // amount is the smaller of limit and the base implied by the row value at
                        // the full rate. At rate 20, a value of 100 gives 100 * 100 / 20 = 500, so
                        // a limit of 800 yields 500 and a limit of 300 yields 300. These are
                        // doubles, so a rate of zero yields infinity or NaN instead of an
                        // exception.
                        amount = limit < rows[index].GetDouble() * 100d / rate ? limit : rows[index].GetDouble() * 100d / rate;
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508652)), lineOperation, amount, false);
                    }
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490508323)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508638)), lineOperation, rows[index].GetDouble(), false);
                        // This is the same cap at half the rate. At rate 20, a value of 100 gives
                        // 100 * 100 / 10 = 1000, so a limit of 800 yields 800.
                        amount = limit < rows[index].GetDouble() * 100d / (rate / 2d) ? limit : rows[index].GetDouble() * 100d / (rate / 2d);
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508624)), lineOperation, amount, false);
                    }
                    // This lookup uses the same suffix as the previous one. It writes the value to
                    // a further key and adds it to one of six totals chosen by typeCode. A
                    // typeCode that matches none of the six still gets the line but adds nothing
                    // to totals.
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490508323)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490508594)), lineOperation, rows[index].GetDouble(), false);
                        // Each of these six totals is summed by InsertDetailRows into its first
                        // combined total, along with the half-rate total of the other branch.
                        if (typeCode == StringTable.GetString(-490508580))
                        {
                            ApplyNumericOperation(totals, StringTable.GetString(-490508587), totalOperation, rows[index].GetDouble(), false);
                        }
                        else if (typeCode == StringTable.GetString(-490508551))
                        {
                            ApplyNumericOperation(totals, StringTable.GetString(-490508558), totalOperation, rows[index].GetDouble(), false);
                        }
                        else if (typeCode == StringTable.GetString(-490510074))
                        {
                            ApplyNumericOperation(totals, StringTable.GetString(-490510049), totalOperation, rows[index].GetDouble(), false);
                        }
                        else if (typeCode == StringTable.GetString(-490510045))
                        {
                            ApplyNumericOperation(totals, StringTable.GetString(-490510020), totalOperation, rows[index].GetDouble(), false);
                        }
                        else if (typeCode == StringTable.GetString(-490473804))
                        {
                            ApplyNumericOperation(totals, StringTable.GetString(-490510016), totalOperation, rows[index].GetDouble(), false);
                        }
                        else if (typeCode == StringTable.GetString(-490475043))
                        {
                            ApplyNumericOperation(totals, StringTable.GetString(-490509996), totalOperation, rows[index].GetDouble(), false);
                        }
                    }
                    // Either path writes the rate line, so every block from this branch carries
                    // it, with zero when the row is missing.
                    index = FindKeyIndex(rows, string.Format(keyFormat, reference, company, period, codes[i], StringTable.GetString(-490509960)));
                    if (index >= 0)
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509965)), lineOperation, rows[index].GetDouble(), true);
                        // Here the share is computed as value * rate / 100. For example, 250 at
                        // rate 20 gives 50.
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509951)), lineOperation, rows[index].GetDouble() * rate / 100d, true);
                    }
                    else
                    {
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(count, 4), StringTable.GetString(-490509951)), lineOperation, 0, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each slot whose flag equals one particular value, runs querySql over the reference, the
    /// date range and the slot's code. It writes the results as numbered pages of at most sixteen
    /// detail rows. Each page gets a header, per-row fields and page totals, and each page's second
    /// total is also added into one shared total.
    /// </summary>
    private void BuildQueryRows(ConfigSection section, List<ReportLine> totals, List<ReportLine> lines, List<ResultRow> rows, string company, string period, Shared.MyQuery query, string reference, string lineOperation, string totalOperation, string description, string name, string title, System.DateTime fromDate, System.DateTime toDate, string[] flags, string[] codes, string keyFormat, Shared.MyQuery[] queries, string querySql)
    {
        // number is the page number used in every key. It rises once when a slot qualifies and
        // once more after each page.
        int number = 0;
        // This lineFormat is filled the same way as in BuildPeriodReport, with the padded page
        // number and a field suffix.
        string lineFormat = StringTable.GetString(-490509921);
        List<QueryParameter> parameters = new List<QueryParameter>();
        // The three label parts are passed by ref to SplitLabel on every page.
        string labelFirst = string.Empty;
        string labelSecond = string.Empty;
        string labelThird = string.Empty;
        // Each of these six arrays holds sixteen suffixes, one per detail row on a page. The inner
        // loop indexes them by row, so their length must match the limit of 16 there.
        string[] codeKeys = { StringTable.GetString(-490509906), StringTable.GetString(-490509892), StringTable.GetString(-490509878), StringTable.GetString(-490509864), StringTable.GetString(-490509866), StringTable.GetString(-490509852), StringTable.GetString(-490509838), StringTable.GetString(-490510336), StringTable.GetString(-490510306), StringTable.GetString(-490510292), StringTable.GetString(-490510278), StringTable.GetString(-490510264), StringTable.GetString(-490510266), StringTable.GetString(-490510252), StringTable.GetString(-490510238), StringTable.GetString(-490510224) };
        string[] startKeys = { StringTable.GetString(-490510194), StringTable.GetString(-490510180), StringTable.GetString(-490510166), StringTable.GetString(-490510152), StringTable.GetString(-490510154), StringTable.GetString(-490510140), StringTable.GetString(-490510126), StringTable.GetString(-490510112), StringTable.GetString(-490510082), StringTable.GetString(-490509556), StringTable.GetString(-490509542), StringTable.GetString(-490509528), StringTable.GetString(-490509530), StringTable.GetString(-490509516), StringTable.GetString(-490509502), StringTable.GetString(-490509488) };
        string[] endKeys = { StringTable.GetString(-490509458), StringTable.GetString(-490509444), StringTable.GetString(-490509430), StringTable.GetString(-490509416), StringTable.GetString(-490509418), StringTable.GetString(-490509404), StringTable.GetString(-490509390), StringTable.GetString(-490509376), StringTable.GetString(-490509346), StringTable.GetString(-490509332), StringTable.GetString(-490509318), StringTable.GetString(-490509816), StringTable.GetString(-490509818), StringTable.GetString(-490509804), StringTable.GetString(-490509790), StringTable.GetString(-490509776) };
        string[] typeKeys = { StringTable.GetString(-490509746), StringTable.GetString(-490509732), StringTable.GetString(-490509718), StringTable.GetString(-490509704), StringTable.GetString(-490509706), StringTable.GetString(-490509692), StringTable.GetString(-490509678), StringTable.GetString(-490509664), StringTable.GetString(-490509634), StringTable.GetString(-490509620), StringTable.GetString(-490509606), StringTable.GetString(-490509592), StringTable.GetString(-490509594), StringTable.GetString(-490509580), StringTable.GetString(-490515198), StringTable.GetString(-490515184) };
        string[] firstAmountKeys = { StringTable.GetString(-490515154), StringTable.GetString(-490515140), StringTable.GetString(-490515126), StringTable.GetString(-490515112), StringTable.GetString(-490515114), StringTable.GetString(-490515100), StringTable.GetString(-490515086), StringTable.GetString(-490515072), StringTable.GetString(-490515042), StringTable.GetString(-490515028), StringTable.GetString(-490515014), StringTable.GetString(-490515000), StringTable.GetString(-490515002), StringTable.GetString(-490514988), StringTable.GetString(-490514974), StringTable.GetString(-490514960) };
        string[] secondAmountKeys = { StringTable.GetString(-490515442), StringTable.GetString(-490515428), StringTable.GetString(-490515414), StringTable.GetString(-490515400), StringTable.GetString(-490515402), StringTable.GetString(-490515388), StringTable.GetString(-490515374), StringTable.GetString(-490515360), StringTable.GetString(-490515330), StringTable.GetString(-490515316), StringTable.GetString(-490515302), StringTable.GetString(-490515288), StringTable.GetString(-490515290), StringTable.GetString(-490515276), StringTable.GetString(-490515262), StringTable.GetString(-490515248) };
        string[] noteKeys = { StringTable.GetString(-490515218), StringTable.GetString(-490515204), StringTable.GetString(-490514678), StringTable.GetString(-490514664), StringTable.GetString(-490514666), StringTable.GetString(-490514652), StringTable.GetString(-490514638), StringTable.GetString(-490514624), StringTable.GetString(-490514594), StringTable.GetString(-490514580), StringTable.GetString(-490514566), StringTable.GetString(-490514552), StringTable.GetString(-490514554), StringTable.GetString(-490514540), StringTable.GetString(-490514526), StringTable.GetString(-490514512) };
        for (int i = 0; i < 4; i++)
        {
            // The query field tested against 46 is the same one the gate in BuildPeriodReport
            // tests. No row lookup is needed here.
            if (flags[i] == StringTable.GetString(-490494147) && numberFormatter.ParseInt(queries[i].FieldGet(StringTable.GetString(-490526136))) != 46)
            {
                number++;
                QueryParameter parameter;
                // parameters is shared across slots, so it is cleared first. Each slot's query
                // then receives only the five parameters added below.
                parameters.Clear();
                parameter = new QueryParameter();
                parameter.SetName(StringTable.GetString(-490496450));
                parameter.SetValue(reference);
                parameters.Add(parameter);
                parameter = new QueryParameter();
                parameter.SetName(StringTable.GetString(-490496436));
                // Both range bounds go through FormatSqlDate before binding.
                parameter.SetValue(numberFormatter.FormatSqlDate(fromDate));
                parameters.Add(parameter);
                parameter = new QueryParameter();
                parameter.SetName(StringTable.GetString(-490496436));
                parameter.SetValue(numberFormatter.FormatSqlDate(toDate));
                parameters.Add(parameter);
                parameter = new QueryParameter();
                parameter.SetName(StringTable.GetString(-490484215));
                parameter.SetValue(codes[i]);
                parameters.Add(parameter);
                parameter = new QueryParameter();
                parameter.SetName(StringTable.GetString(-490501244));
                parameter.SetValue(reference);
                parameters.Add(parameter);
                // The loops use Status as "a current record is available" and call Skip to move
                // on. When Status is false on the first record, no page is written, but number has
                // already risen for this slot.
                Shared.MyQuery detailQuery = connection.AddQuery(querySql, parameters, true, section);
                // Each pass of this outer loop writes one page: a header, then up to sixteen rows,
                // then the page totals.
                while (detailQuery.Status)
                {
                    // These totals are declared inside the loop, so they start again from zero on
                    // every page.
                    double secondTotal = 0, firstTotal = 0, secondAmount = 0, firstAmount = 0;
                    int row = 0;
                    // The header repeats on every page and carries the page number as text, name,
                    // title, a field from the slot's query, an empty line and the three label
                    // parts.
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532655)), lineOperation, numberFormatter.FormatNumber(number, 0));
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532627)), lineOperation, name);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532615)), lineOperation, title);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532619)), lineOperation, queries[i].FieldGet(StringTable.GetString(-490498554)));
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532095)), lineOperation, string.Empty);
                    // SplitLabel divides one field of the slot's query into three parts, which
                    // fill three header lines.
                    SplitLabel(queries[i].FieldGet(StringTable.GetString(-490494097)), ref labelFirst, ref labelSecond, ref labelThird);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532067)), lineOperation, labelFirst);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532055)), lineOperation, labelSecond);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532059)), lineOperation, labelThird);
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532047)), lineOperation, queries[i].FieldGet(StringTable.GetString(-490526168)));
                    // Three fixed values complete each page header.
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532019)), lineOperation, StringTable.GetString(-490514482));
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532007)), lineOperation, StringTable.GetString(-490514489));
                    ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490532011)), lineOperation, StringTable.GetString(-490497818));
                    // row < 16 keeps row inside the sixteen-entry key arrays. When a page fills,
                    // the seventeenth record stays current without a Skip and opens the next page.
                    // With 20 records, the first page gets 16 rows and the second gets 4.
                    while (detailQuery.Status && row < 16)
                    {
                        // Each amount is read once for its own row and once more into the page
                        // total.
                        firstAmount = detailQuery.FieldGetDouble(StringTable.GetString(-490503976));
                        firstTotal += detailQuery.FieldGetDouble(StringTable.GetString(-490503976));
                        secondAmount = detailQuery.FieldGetDouble(StringTable.GetString(-490503978));
                        secondTotal += detailQuery.FieldGetDouble(StringTable.GetString(-490503978));
                        string code;
                        // A detail code that parses to zero is replaced by the slot's own code
                        // field from queries[i].
                        if (numberFormatter.ParseInt(detailQuery.FieldGet(StringTable.GetString(-490528357))) == 0)
                        {
                            code = queries[i].FieldGet(StringTable.GetString(-490501935));
                        }
                        else
                        {
                            code = detailQuery.FieldGet(StringTable.GetString(-490528357));
                        }
                        ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), codeKeys[row]), lineOperation, code);
                        // Start and end both come from the same date field. Each is the month
                        // padded to two places followed by the day padded to two places.
                        ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), startKeys[row]), lineOperation, numberFormatter.PadNumber(detailQuery.FieldGetDate(StringTable.GetString(-490496436)).Month, 2) + numberFormatter.PadNumber(detailQuery.FieldGetDate(StringTable.GetString(-490496436)).Day, 2));
                        ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), endKeys[row]), lineOperation, numberFormatter.PadNumber(detailQuery.FieldGetDate(StringTable.GetString(-490496436)).Month, 2) + numberFormatter.PadNumber(detailQuery.FieldGetDate(StringTable.GetString(-490496436)).Day, 2));
                        // The type field gets one fixed value for every detail row.
                        ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), typeKeys[row]), lineOperation, StringTable.GetString(-490496323));
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), firstAmountKeys[row]), lineOperation, firstAmount, true);
                        ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), secondAmountKeys[row]), lineOperation, secondAmount, true);
                        ApplyOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), noteKeys[row]), lineOperation, detailQuery.FieldGet(StringTable.GetString(-490514476)));
                        row++;
                        detailQuery.Skip();
                    }
                    // These page totals cover only the rows on this page.
                    ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490514462)), lineOperation, firstTotal, false);
                    ApplyNumericOperation(lines, string.Format(lineFormat, numberFormatter.PadNumber(number, 4), StringTable.GetString(-490514448)), lineOperation, secondTotal, false);
                    // Every page's second total is added into one shared total. InsertAdjustedRows
                    // later passes that total to ClearIfZero.
                    ApplyNumericOperation(totals, StringTable.GetString(-490514930), totalOperation, secondTotal, false);
                    // The next page takes the next number. Because a new slot also raises number
                    // at its start, a slot with two pages numbered 1 and 2 is followed by a slot
                    // whose first page is 4.
                    number++;
                }
                // The detail query is freed once per slot, after its last page.
                detailQuery.FreeQuery();
            }
        }
    }

    /// <summary>
    /// Builds four combined totals from named totals, then inserts a row for each line that has a
    /// value, stopping at the first failed insert. It returns false if an insert failed and frees
    /// all four slot queries either way.
    /// </summary>
    private bool InsertDetailRows(ConfigSection section, List<ReportLine> totals, List<ReportLine> lines, List<ResultRow> rows, string ownerCode, string company, string period, string setOperation, string addOperation, string totalOperation, Shared.MyQuery[] queries, Shared.MyQuery target)
    {
        int queryIndex;
        // The first combined total sums eight totals: this one, the half-rate total and the six
        // typeCode totals that BuildPeriodReport writes.
        int index = FindIndex(totals, StringTable.GetString(-490514926));
        // This combined total is first set, which replaces any value left by an earlier shift,
        // and then added to. A missing source gives an empty value.
        ApplyOperation(totals, StringTable.GetString(-490514906), setOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490508784));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490508587));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490508558));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490510049));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490510020));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490510016));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490509996));
        ApplyOperation(totals, StringTable.GetString(-490514906), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        // The second combined total uses the same set-then-add pattern over three totals. The
        // third also uses three and the fourth uses four. Each set must come first so that the
        // adds build on it.
        index = FindIndex(totals, StringTable.GetString(-490511430));
        ApplyOperation(totals, StringTable.GetString(-490514870), setOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514850));
        ApplyOperation(totals, StringTable.GetString(-490514870), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514846));
        ApplyOperation(totals, StringTable.GetString(-490514870), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490512165));
        ApplyOperation(totals, StringTable.GetString(-490514826), setOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490511593));
        ApplyOperation(totals, StringTable.GetString(-490514826), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514790));
        ApplyOperation(totals, StringTable.GetString(-490514826), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514770));
        ApplyOperation(totals, StringTable.GetString(-490514766), setOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514746));
        ApplyOperation(totals, StringTable.GetString(-490514766), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490511666));
        ApplyOperation(totals, StringTable.GetString(-490514766), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514710));
        ApplyOperation(totals, StringTable.GetString(-490514766), addOperation, index >= 0 ? totals[index].GetValue() : string.Empty);
        bool success = true;
        // The loop condition joins the count test and success with the bool &, so the loop stops
        // after the first insert that fails.
        for (int i = 0; i < lines.Count & success; i++)
        {
            // Field info is cleared for every line, including skipped ones, so no field from the
            // previous insert carries over.
            target.ClearFieldsInfo();
            if (lines[i].GetValue() != string.Empty)
            {
                // A line is skipped only when its value equals one constant and its key is exactly
                // 13 characters long. The same constant under a key of any other length is still
                // written.
                if (lines[i].GetValue() != StringTable.GetString(-490493339) || lines[i].GetKey().Length != 13)
                {
                    target.FieldPut(StringTable.GetString(-490533739), ownerCode);
                    target.FieldPut(StringTable.GetString(-490535226), company);
                    target.FieldPut(StringTable.GetString(-490535212), period);
                    target.FieldPut(StringTable.GetString(-490533681), lines[i].Section);
                    target.FieldPut(StringTable.GetString(-490533725), lines[i].GetKey());
                    // A second constant value is stored as the constant tested above instead of as
                    // itself.
                    if (lines[i].GetValue() == StringTable.GetString(-490499280))
                    {
                        target.FieldPut(StringTable.GetString(-490533711), StringTable.GetString(-490493339));
                    }
                    else
                    {
                        target.FieldPut(StringTable.GetString(-490533711), lines[i].GetValue());
                    }
                    // Insert counts as successful when it returns zero or more. A negative result
                    // sets success to false and ends the loop.
                    success = target.Insert(StringTable.GetString(-490516212), section) >= 0;
                }
            }
        }
        // The four slot queries are freed whatever the outcome, so callers must not read queries
        // after this call.
        for (queryIndex = 0; queryIndex < 4; queryIndex++)
        {
            queries[queryIndex].FreeQuery();
        }
        return success;
    }

    /// <summary>
    /// Prepares totals and inserts every non-empty one as a row. Active totals also get a value
    /// rounded to thousands, the rounding difference and an adjustment, which is read through
    /// QueryAmount when adjust is true and is otherwise zero.
    /// </summary>
    private bool InsertAdjustedRows(ConfigSection section, List<ReportLine> totals, List<ReportLine> lines, string company, string period, string operation, Shared.MyQuery target, bool adjust)
    {
        int index;
        bool success = true;
        // ClearIfZero runs over all the totals named here, including the four combined totals from
        // InsertDetailRows, before any copy. The copies below therefore read the values it leaves.
        ClearIfZero(totals, StringTable.GetString(-490505732));
        ClearIfZero(totals, StringTable.GetString(-490516217));
        ClearIfZero(totals, StringTable.GetString(-490510917));
        ClearIfZero(totals, StringTable.GetString(-490516181));
        ClearIfZero(totals, StringTable.GetString(-490516161));
        ClearIfZero(totals, StringTable.GetString(-490514926));
        ClearIfZero(totals, StringTable.GetString(-490508784));
        ClearIfZero(totals, StringTable.GetString(-490508587));
        ClearIfZero(totals, StringTable.GetString(-490508558));
        ClearIfZero(totals, StringTable.GetString(-490510049));
        ClearIfZero(totals, StringTable.GetString(-490510020));
        ClearIfZero(totals, StringTable.GetString(-490510016));
        ClearIfZero(totals, StringTable.GetString(-490509996));
        ClearIfZero(totals, StringTable.GetString(-490514906));
        ClearIfZero(totals, StringTable.GetString(-490511430));
        ClearIfZero(totals, StringTable.GetString(-490514850));
        ClearIfZero(totals, StringTable.GetString(-490514846));
        ClearIfZero(totals, StringTable.GetString(-490514870));
        ClearIfZero(totals, StringTable.GetString(-490511862));
        ClearIfZero(totals, StringTable.GetString(-490512165));
        ClearIfZero(totals, StringTable.GetString(-490511593));
        ClearIfZero(totals, StringTable.GetString(-490514790));
        ClearIfZero(totals, StringTable.GetString(-490514826));
        ClearIfZero(totals, StringTable.GetString(-490509140));
        ClearIfZero(totals, StringTable.GetString(-490509095));
        ClearIfZero(totals, StringTable.GetString(-490508523));
        ClearIfZero(totals, StringTable.GetString(-490508475));
        ClearIfZero(totals, StringTable.GetString(-490508430));
        ClearIfZero(totals, StringTable.GetString(-490514930));
        ClearIfZero(totals, StringTable.GetString(-490516157));
        ClearIfZero(totals, StringTable.GetString(-490516137));
        ClearIfZero(totals, StringTable.GetString(-490514770));
        ClearIfZero(totals, StringTable.GetString(-490514746));
        ClearIfZero(totals, StringTable.GetString(-490511666));
        ClearIfZero(totals, StringTable.GetString(-490514710));
        ClearIfZero(totals, StringTable.GetString(-490514766));
        // Twelve totals are copied under new keys with operation. Three of the sources are
        // combined totals from InsertDetailRows, which hold their sums only if that method has
        // already run on this same list.
        index = FindIndex(totals, StringTable.GetString(-490516161));
        ApplyOperation(totals, StringTable.GetString(-490516101), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514906));
        ApplyOperation(totals, StringTable.GetString(-490516081), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514870));
        ApplyOperation(totals, StringTable.GetString(-490516077), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490511862));
        ApplyOperation(totals, StringTable.GetString(-490516057), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490514826));
        ApplyOperation(totals, StringTable.GetString(-490516021), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490509140));
        ApplyOperation(totals, StringTable.GetString(-490516001), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490509095));
        ApplyOperation(totals, StringTable.GetString(-490515997), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490508523));
        ApplyOperation(totals, StringTable.GetString(-490515977), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490508475));
        ApplyOperation(totals, StringTable.GetString(-490516453), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490516157));
        ApplyOperation(totals, StringTable.GetString(-490516433), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490516137));
        ApplyOperation(totals, StringTable.GetString(-490516429), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        index = FindIndex(totals, StringTable.GetString(-490516409));
        ApplyOperation(totals, StringTable.GetString(-490516373), operation, index >= 0 ? totals[index].GetValue() : string.Empty);
        // As in InsertDetailRows, the & condition stops the loop after the first failed insert.
        for (int i = 0; i < totals.Count & success; i++)
        {
            target.ClearFieldsInfo();
            if (totals[i].GetValue() != string.Empty)
            {
                // Total rows get an empty owner field, unlike the line rows InsertDetailRows
                // writes with ownerCode.
                target.FieldPut(StringTable.GetString(-490533739), string.Empty);
                target.FieldPut(StringTable.GetString(-490535226), company);
                target.FieldPut(StringTable.GetString(-490535212), period);
                target.FieldPut(StringTable.GetString(-490533681), totals[i].Section);
                target.FieldPut(StringTable.GetString(-490533725), totals[i].GetKey());
                target.FieldPut(StringTable.GetString(-490533711), totals[i].GetValue());
                // Only totals for which IsActive is true get the rounded, adjustment and difference
                // fields. The others keep only the raw value.
                if (totals[i].IsActive)
                {
                    double adjustment;
                    // QueryAmount fills adjustment by ref for this total's key. It is given the
                    // same field name that receives the rounding difference below.
                    if (adjust)
                    {
                        adjustment = 0;
                        QueryAmount(section, company, period, totals[i].GetKey(), StringTable.GetString(-490516353), ref adjustment);
                    }
                    else
                    {
                        adjustment = 0;
                    }
                    // amount is the total's stored value parsed back into a number. It is written
                    // with two decimals before any rounding.
                    double amount = numberFormatter.ParseDouble(totals[i].GetValue());
                    target.FieldPut(StringTable.GetString(-490516339), amount, 2, false);
                    // Both operands are cast to long, which drops fractions, and 500 is added
                    // before the long division by 1000. This rounds to whole thousands, half up
                    // for non-negative values. For example, 12,345.67 with adjustment 0 gives
                    // (12345 + 500) / 1000 = 12. Division truncates toward zero, so -1,600 gives
                    // -1100 / 1000 = -1.
                    double rounded = ((long)amount - (long)adjustment + 500) / 1000;
                    target.FieldPut(StringTable.GetString(-490516325), rounded, 2, false);
                    // For active totals, the value field set above to the raw value is replaced by
                    // the rounded thousands.
                    target.FieldPut(StringTable.GetString(-490533711), rounded, 0, false);
                    target.FieldPut(StringTable.GetString(-490516311), adjustment, 2, false);
                    // The difference is the rounded value scaled back up, minus the truncated
                    // amount, plus the truncated adjustment. For example, 12 * 1000 - 12345 + 0 =
                    // -345; with an adjustment of 345 it becomes 0.
                    rounded = rounded * 1000 - (long)amount + (long)adjustment;
                    target.FieldPut(StringTable.GetString(-490516353), rounded, 2, false);
                }
                // Inactive totals reach this insert with only the raw value.
                success = target.Insert(StringTable.GetString(-490516212), section) >= 0;
            }
        }
        return success;
    }
}
