/*
 * Builds one report file per checked item in _anos and saves each into pasta. Each item first runs
 * _queryEntidade and then _queryMovimentos, and a report is built only when both report Status.
 * The report is a ReportWriter tree: a document node holds a root, and the root holds a header
 * node and a data node. Nearly all amounts come from QueryValueWithTotals, the per-line
 * comparison, WriteSummaryRows and _queryTotais. A field of the entity query picks between a long
 * set of amount rows and a short one. The shared counters _nImpressos and _lancamentosEmLista
 * decide which closing message is shown.
 */
using App.RecordEditor;
using Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

public sealed partial class ReportBuilder
{
    /// <summary>
    /// The method shows its own dialogs and returns true on every path that reaches its end, so the
    /// result says nothing about success. For each checked item, _ano.Id is the item's key in the
    /// queries. _anoSel goes into almost every query, and in the _IVA part it is also turned into
    /// the dates 1 January and 31 December. It must therefore give a year that DateTime accepts,
    /// from 1 to 9999. pasta is the folder for every output file.
    /// </summary>
    public bool GenerateReports(Window myWindow, ObservableCollection<SelectableItem> _anos, string _anoSel, string pasta)
    {
        // _grupo and _tipo are the first two values of every data row written under _dados, in
        // both branches.
        string _grupo = StringTable.GetString(-490524094);
        string _tipo = StringTable.GetString(-490524067);
        // _jornal is used twice: once as a header value and once as the first part of the output
        // file name.
        string _jornal = StringTable.GetString(-490516313);
        // _tabela is passed to every QueryValueWithTotals call in the method, so all computed
        // amounts are read against the same table argument.
        string _tabela = StringTable.GetString(-490506399);
        // _nImpressos counts reports that were built. It goes up before the file is saved, so a
        // report whose save fails still counts.
        int _nImpressos = 0;
        // Once any save fails, _lancamentosEmLista becomes true and stays true for the rest of the
        // run. The final information message is then not shown.
        bool _lancamentosEmLista = false;
        // _IVA is kept exactly as the setting parses, with no division by 100, unlike the two
        // rates below. It is used only as a multiplier on the rows that are multiplied by _IVA.
        double _IVA = numberFormatter.ParseDouble(configReader.ReadSetting(StringTable.GetString(-490535420), null));
        // _queryMovimentos and _queryTotais are used further down: the second as a format string
        // with one placeholder.
        string _queryEntidade = StringTable.GetString(-490516301);
        string _queryMovimentos = StringTable.GetString(-490515643);
        string _queryExistencia = StringTable.GetString(-490523998);
        string _queryTotais = StringTable.GetString(-490515947);
        // These three buffers are passed by ref to SplitLabel twice per report and are reused from
        // one item to the next.
        string nome = string.Empty, morada = string.Empty, localidade = string.Empty;
        // _adPercent turns a percentage setting into a fraction, so a setting of 25 becomes 0.25.
        // It is used only as an argument to WriteSummaryRows.
        double _adPercent = numberFormatter.ParseDouble(configReader.ReadSetting(StringTable.GetString(-490513045), null)) / 100d;
        // _IRSSobreTributo is the sum of two percentage settings, each divided by 100 first. For
        // example, 20 and 5 give 0.20 + 0.05 = 0.25. This sum is passed to every WriteSummaryRows
        // call.
        double _IRSSobreTributo = numberFormatter.ParseDouble(configReader.ReadSetting(StringTable.GetString(-490513028), null)) / 100d;
        _IRSSobreTributo += numberFormatter.ParseDouble(configReader.ReadSetting(StringTable.GetString(-490513011), null)) / 100d;
        string _contabilidade = configReader.ReadSetting(StringTable.GetString(-490495574), null, null, null);
        string _CIAdjunto = configReader.ReadSetting(StringTable.GetString(-490501578), null, null, null);
        string _orderName = configReader.ReadSetting(StringTable.GetString(-490502469), null, null, null);
        // _CIAdjuntoOrder joins _orderName, a separator string and a third setting. Both branches
        // write it as a data row.
        string _CIAdjuntoOrder = _orderName + StringTable.GetString(-490490327) + configReader.ReadSetting(StringTable.GetString(-490501563), null, null, null);
        // _lcmp is a single list that is cleared and refilled for the entity query and the
        // movements query. For the _IVA part it is refilled with exactly five entries, so _lcmp[4]
        // always refers to the fifth one added.
        List<QueryParameter> _lcmp = new List<QueryParameter>();
        // _mesesName goes through StripSeparators once, and that result is written both in the
        // header configuration node and as a data row.
        string _mesesName = StripSeparators(configReader.ReadSetting(StringTable.GetString(-490502808), null, null, null));
        // The wait cursor stays on for the whole loop and is cleared only after it ends.
        Mouse.OverrideCursor = Cursors.Wait;
        foreach (SelectableItem _ano in _anos)
        {
            // Items whose Checked is false get no queries and no file, and they do not change
            // either counter.
            if (_ano.Checked)
            {
                _lcmp.Clear();
                QueryParameter _pEntidade = new QueryParameter();
                _pEntidade.SetName(StringTable.GetString(-490498431));
                // The entity query gets two parameters: the item's Id and _anoSel. _qMov is read
                // for many fields for the rest of this item, so it is freed only at the very end
                // of the item.
                _pEntidade.SetValue(_ano.Id);
                _lcmp.Add(_pEntidade);
                QueryParameter _pAno = new QueryParameter();
                _pAno.SetName(StringTable.GetString(-490498401));
                _pAno.SetValue(_anoSel);
                _lcmp.Add(_pAno);
                MyQuery _qMov = connection.AddQuery(_queryEntidade, _lcmp, true);
                // If the entity query reports no Status, the item is skipped without a report, but
                // _qMov is still freed below.
                if (_qMov.Status)
                {
                    _lcmp.Clear();
                    QueryParameter _pMov = new QueryParameter();
                    // The movements query gets only the item's Id. Its result serves only as a
                    // gate here: when Status is false, no report or file is made for this item.
                    _pMov.SetName(StringTable.GetString(-490498611));
                    _pMov.SetValue(_ano.Id);
                    _lcmp.Add(_pMov);
                    MyQuery _qMov2 = connection.AddQuery(_queryMovimentos, _lcmp, true);
                    if (_qMov2.Status)
                    {
                        // These rows stay null unless their amount is positive. The null checks
                        // further down use them to choose between changing an existing row and
                        // writing a new one, and to choose a fallback in the total.
                        ReportRow _resto = null, r1 = null, r2 = null, r3 = null, r4 = null, r5 = null;
                        ReportRow jurosBruto = null, jurosIR = null, jurosPago = null;
                        ReportRow outrosBruto = null, outrosIR = null, outrosPago = null;
                        // The count goes up here, before any rows or the file exist. This is what
                        // makes the final message count attempts rather than saved files.
                        _nImpressos++;

                        #region Estado do documento
                        // Begin and Write are called before any node is added, so the writer's
                        // preamble comes before the tree.
                        ReportWriter writer = new ReportWriter();
                        writer.Begin(StringTable.GetString(-490523914));
                        writer.Write(StringTable.GetString(-490521309));
                        // AddNode returns a list that is then used as the parent of the next
                        // nodes; passing null makes the top-level node. The nesting is document,
                        // then root, then the header and data nodes as children of root.
                        List<ReportRow> _documento = writer.AddNode(null, new ReportRow(StringTable.GetString(-490521233), null));
                        List<ReportRow> _raiz = writer.AddNode(_documento, new ReportRow(StringTable.GetString(-490521229), null));
                        List<ReportRow> _cabecalho = writer.AddNode(_raiz, new ReportRow(StringTable.GetString(-490521211), null));
                        writer.AddNode(_cabecalho, new ReportRow(StringTable.GetString(-490521183), _jornal, null));
                        writer.AddNode(_cabecalho, new ReportRow(StringTable.GetString(-490521140), StringTable.GetString(-490521132), null));
                        // The configuration node sits inside the header and holds _contabilidade
                        // and _mesesName. Both values are written again as data rows below.
                        List<ReportRow> _config = writer.AddNode(_cabecalho, new ReportRow(StringTable.GetString(-490521106), null));
                        writer.AddNode(_config, new ReportRow(StringTable.GetString(-490521094), _contabilidade, null));
                        writer.AddNode(_config, new ReportRow(StringTable.GetString(-490521100), _mesesName, null));
                        writer.AddNode(_cabecalho, new ReportRow(StringTable.GetString(-490512994), _qMov.FieldGet(StringTable.GetString(-490494097)).Trim(), null));
                        // _dados is created as the last child of root, so the header part is
                        // complete before any data row is added.
                        List<ReportRow> _dados = writer.AddNode(_raiz, new ReportRow(StringTable.GetString(-490521598), null));
                        #endregion

                        #region Dados
                        // Data rows use the five-argument ReportRow: group, type, label key, value
                        // and null. The header rows above use the shorter form without group and
                        // type.
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521570), _contabilidade, null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521568), _mesesName, null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521550), _CIAdjunto, null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521532), _CIAdjuntoOrder, null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521514), StripSeparators(_qMov.FieldGet(StringTable.GetString(-490498554))), null));
                        // SplitLabel splits the trimmed field into nome, morada and localidade.
                        // The nome row is written only when nome is not empty, but the morada and
                        // localidade rows are always written, even when empty.
                        SplitLabel(_qMov.FieldGet(StringTable.GetString(-490494097)).Trim(), ref nome, ref morada, ref localidade);
                        if (nome != string.Empty) { writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521480), nome, null)); }
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521462), morada, null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521444), localidade, null));
                        // The second split uses another field, or falls back to the first one when
                        // the other field is blank after trimming. For example, a value of three
                        // spaces takes the fallback. Only morada and localidade from this split
                        // are written, so nome from the first split is not reused here.
                        SplitLabel(_qMov.FieldGet(StringTable.GetString(-490528089)).Trim() == string.Empty ? _qMov.FieldGet(StringTable.GetString(-490494097)) : _qMov.FieldGet(StringTable.GetString(-490528089)), ref nome, ref morada, ref localidade);
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521426), morada, null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521424), localidade, null));
                        // The date field is read with FieldGetDate and written through
                        // FormatValue. The other fields in this group are trimmed text.
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521406), numberFormatter.FormatValue(_qMov.FieldGetDate(StringTable.GetString(-490498979))), null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521388), _qMov.FieldGet(StringTable.GetString(-490498965)).Trim(), null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490507547), _qMov.FieldGet(StringTable.GetString(-490498883)).Trim(), null));
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526245), _qMov.FieldGet(StringTable.GetString(-490498851)).Trim(), null));
                        // Two fields are joined with a format string into a single value, so they
                        // appear as one row.
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526227), string.Format(StringTable.GetString(-490472443), _qMov.FieldGet(StringTable.GetString(-490498837)), _qMov.FieldGet(StringTable.GetString(-490498823))), null));

                        List<QueryParameter> _param = new List<QueryParameter>();
                        QueryParameter _pExisteId = new QueryParameter();
                        _pExisteId.SetName(StringTable.GetString(-490498611));
                        _pExisteId.SetValue(_ano.Id);
                        _param.Add(_pExisteId);
                        QueryParameter _pExisteAno = new QueryParameter();
                        _pExisteAno.SetName(StringTable.GetString(-490498583));
                        _pExisteAno.SetValue(_anoSel);
                        _param.Add(_pExisteAno);
                        // The existence query takes the Id and _anoSel. Its Status alone picks one
                        // of two fixed strings for the row, and the query is freed right away
                        // because no field is read from it.
                        MyQuery _qExiste = connection.AddQuery(_queryExistencia, _param, true);
                        writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526209), _qExiste.Status ? StringTable.GetString(-490494205) : StringTable.GetString(-490475319), null));
                        _qExiste.FreeQuery();
                        #endregion

                        // The three accumulators are passed by ref to every QueryValueWithTotals
                        // call. The IR rows read dImportanciaIR right after the call that comes
                        // before them, so each group of rows uses whatever value that call left.
                        double dImportanciaIR, dImportanciaAD, dImportanciaCampo;
                        double _valor;
                        // The entity field picks the branch: when it differs from the fixed
                        // string, the long calculation branch runs; otherwise the short summary
                        // branch in the else block runs.
                        if (_qMov.FieldGet(StringTable.GetString(-490509223)) != StringTable.GetString(-490496018))
                        {
                            #region Importâncias de cálculo
                            // The accumulators are reset once at the start of this branch and not
                            // between the calls that follow.
                            dImportanciaIR = dImportanciaAD = dImportanciaCampo = 0;
                            // Both paths run the same query for _resto and differ only in the
                            // label key. The else path uses the same label key as the r4 row.
                            if (_qMov.FieldGet(StringTable.GetString(-490504785)) == StringTable.GetString(-490504771))
                            {
                                writer.AddNode(_dados, _resto = new ReportRow(_grupo, _tipo, StringTable.GetString(-490521370), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490531783), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                            }
                            else
                            {
                                writer.AddNode(_dados, _resto = new ReportRow(_grupo, _tipo, StringTable.GetString(-490520594), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490531783), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                            }
                            // Each positive amount is written as gross-plus-IR, IR and net, then
                            // taken off _resto. For example, net 700 with IR 300 writes 1000, 300
                            // and 700, and _resto drops by 700. A zero or negative amount writes
                            // nothing and leaves _resto unchanged.
                            double dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490505209), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520796), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520765), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                writer.AddNode(_dados, r1 = new ReportRow(_grupo, _tipo, StringTable.GetString(-490512977), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                // _resto is kept only as formatted text, so each subtraction
                                // parses the current text, subtracts and formats again with 0. The
                                // total below therefore builds on those rounded steps.
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490512973), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520703), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520672), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                writer.AddNode(_dados, r2 = new ReportRow(_grupo, _tipo, StringTable.GetString(-490512946), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490504962), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            // The amounts for r3 and r4 each write one net row, with no gross or
                            // IR row, but they still reduce _resto.
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, r3 = new ReportRow(_grupo, _tipo, StringTable.GetString(-490520625), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490504359), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, r4 = new ReportRow(_grupo, _tipo, StringTable.GetString(-490520594), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490504364), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521044), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490521013), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                writer.AddNode(_dados, r5 = new ReportRow(_grupo, _tipo, StringTable.GetString(-490512942), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490498440), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            // The juros rows are kept in references so that the two later amounts
                            // can be added into them instead of writing the label a second time.
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, jurosBruto = new ReportRow(_grupo, _tipo, StringTable.GetString(-490520951), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                writer.AddNode(_dados, jurosIR = new ReportRow(_grupo, _tipo, StringTable.GetString(-490520920), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                writer.AddNode(_dados, jurosPago = new ReportRow(_grupo, _tipo, StringTable.GetString(-490512922), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496188), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            // The outros amount writes its own three rows. It is then added into
                            // the juros rows if they exist; otherwise it writes new rows with the
                            // juros labels. Those new rows are not stored in jurosPago, so they do
                            // not reach the total through that reference.
                            if (dImportanciaBruta > 0)
                            {
                                writer.AddNode(_dados, outrosBruto = new ReportRow(_grupo, _tipo, StringTable.GetString(-490520874), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                writer.AddNode(_dados, outrosIR = new ReportRow(_grupo, _tipo, StringTable.GetString(-490513398), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                writer.AddNode(_dados, outrosPago = new ReportRow(_grupo, _tipo, StringTable.GetString(-490513378), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                if (jurosBruto != null)
                                {
                                    // Gross takes both the net and the IR parts. For example,
                                    // jurosBruto 1000 with outros net 200 and IR 50 becomes 1250,
                                    // jurosIR grows by 50 and jurosPago grows by 200.
                                    jurosBruto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(jurosBruto.GetValue()) + dImportanciaBruta + dImportanciaIR, 0));
                                    jurosIR.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(jurosIR.GetValue()) + dImportanciaIR, 0));
                                    jurosPago.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(jurosPago.GetValue()) + dImportanciaBruta, 0));
                                }
                                else
                                {
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520951), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520920), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512922), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                }
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            dImportanciaBruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496161), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            // The last amount of this group goes to both places at once: it is
                            // added into outros and into juros. In each place it either changes
                            // the existing rows or writes new ones under the same labels. It also
                            // reduces _resto once.
                            if (dImportanciaBruta > 0)
                            {
                                if (outrosBruto != null)
                                {
                                    outrosBruto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(outrosBruto.GetValue()) + dImportanciaBruta + dImportanciaIR, 0));
                                    outrosIR.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(outrosIR.GetValue()) + dImportanciaIR, 0));
                                    outrosPago.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(outrosPago.GetValue()) + dImportanciaBruta, 0));
                                }
                                else
                                {
                                    // These rows are not stored in outrosBruto, outrosIR or
                                    // outrosPago, so no later step changes them.
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520874), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513398), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513378), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                }
                                if (jurosBruto != null)
                                {
                                    jurosBruto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(jurosBruto.GetValue()) + dImportanciaBruta + dImportanciaIR, 0));
                                    jurosIR.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(jurosIR.GetValue()) + dImportanciaIR, 0));
                                    jurosPago.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(jurosPago.GetValue()) + dImportanciaBruta, 0));
                                }
                                else
                                {
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520951), numberFormatter.FormatNumber(dImportanciaBruta + dImportanciaIR, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490520920), numberFormatter.FormatNumber(dImportanciaIR, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512922), numberFormatter.FormatNumber(dImportanciaBruta, 0), null));
                                }
                                _resto.SetValue(numberFormatter.FormatNumber(numberFormatter.ParseDouble(_resto.GetValue()) - dImportanciaBruta, 0));
                            }
                            // The remainder in _resto plus the net amounts kept in r1 to r5 and
                            // jurosPago. With _resto first at 1000 and only r1 at 300, _resto holds
                            // 700 and the total is 700 + 300 = 1000. Amounts reach the total only through
                            // these references, and a row that was never written counts through
                            // the fallback string.
                            double _total = numberFormatter.ParseDouble(_resto.GetValue());
                            // The fallback key gives the text that is parsed when a reference is
                            // null. outrosPago is not among the references added here.
                            _total += numberFormatter.ParseDouble(r1 != null ? r1.GetValue() : StringTable.GetString(-490493339));
                            _total += numberFormatter.ParseDouble(r2 != null ? r2.GetValue() : StringTable.GetString(-490493339));
                            _total += numberFormatter.ParseDouble(r3 != null ? r3.GetValue() : StringTable.GetString(-490493339));
                            _total += numberFormatter.ParseDouble(r4 != null ? r4.GetValue() : StringTable.GetString(-490493339));
                            _total += numberFormatter.ParseDouble(r5 != null ? r5.GetValue() : StringTable.GetString(-490493339));
                            _total += numberFormatter.ParseDouble(jurosPago != null ? jurosPago.GetValue() : StringTable.GetString(-490493339));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513374), numberFormatter.FormatNumber(_total, 0), null));
                            // _soma adds two separate amounts and is written even when it is zero,
                            // unlike the optional rows around it.
                            double _soma = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496150), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            _soma += QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496144), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513354), numberFormatter.FormatNumber(_soma, 0), null));
                            // A positive amount writes four rows with the same value and two rows
                            // multiplied by _IVA. For example, 100 with an _IVA of 0.23 writes 100
                            // four times and 23 twice, each formatted with 0.
                            double dImportanciaABruta = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496221), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (dImportanciaABruta > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513318), numberFormatter.FormatNumber(dImportanciaABruta, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513298), numberFormatter.FormatNumber(dImportanciaABruta, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513294), numberFormatter.FormatNumber(dImportanciaABruta, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513274), numberFormatter.FormatNumber(dImportanciaABruta, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513238), numberFormatter.FormatNumber(dImportanciaABruta * _IVA, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513218), numberFormatter.FormatNumber(dImportanciaABruta * _IVA, 0), null));
                                // This amount is queried only when dImportanciaABruta is positive,
                                // and it writes two identical rows only when it is positive
                                // itself.
                                double dImportanciaCampoA = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496155), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                                if (dImportanciaCampoA > 0)
                                {
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513214), numberFormatter.FormatNumber(dImportanciaCampoA, 0), null));
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513194), numberFormatter.FormatNumber(dImportanciaCampoA, 0), null));
                                }
                            }
                            // Each of the next five amounts writes its row only when it is greater
                            // than zero. A zero or negative result leaves no trace in the report.
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490513158), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valor > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513163), numberFormatter.FormatNumber(_valor, 0), null));
                            }
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490526095), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valor > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512615), numberFormatter.FormatNumber(_valor, 0), null));
                            }
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490526068), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valor > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512595), numberFormatter.FormatNumber(_valor, 0), null));
                            }
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490531360), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valor > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512591), numberFormatter.FormatNumber(_valor, 0), null));
                            }
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490531825), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valor > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512571), numberFormatter.FormatNumber(_valor, 0), null));
                            }

                            // _importanciaT adds, for each line of the first query, the smaller of
                            // that line's amount and the amount from a matching second query.
                            double _importanciaT = 0;
                            string _queryLinhas = StringTable.GetString(-490512535);
                            List<QueryParameter> _paramLinhas = new List<QueryParameter>();
                            QueryParameter _pLinhasId = new QueryParameter();
                            _pLinhasId.SetName(StringTable.GetString(-490498611));
                            _pLinhasId.SetValue(_qMov.FieldGet(StringTable.GetString(-490498431)));
                            _paramLinhas.Add(_pLinhasId);
                            QueryParameter _pLinhasAno = new QueryParameter();
                            _pLinhasAno.SetName(StringTable.GetString(-490498583));
                            _pLinhasAno.SetValue(_anoSel);
                            _paramLinhas.Add(_pLinhasAno);
                            QueryParameter _pLinhasTipo = new QueryParameter();
                            // The third parameter reuses the same name key as the first, with a
                            // fixed value as the one that varies. The per-line query below follows
                            // the same pattern.
                            _pLinhasTipo.SetName(StringTable.GetString(-490498611));
                            _pLinhasTipo.SetValue(StringTable.GetString(-490531752));
                            _paramLinhas.Add(_pLinhasTipo);
                            // The line query text is made by putting one fixed string into the {0}
                            // of _queryLinhas. The per-line query inside the loop puts a value
                            // from the current row into the same placeholder instead.
                            MyQuery _rs = connection.AddQuery(string.Format(_queryLinhas, StringTable.GetString(-490512781)), _paramLinhas, true);
                            if (_rs.Status)
                            {
                                // The loop depends on Skip moving to the next row and Status
                                // turning false after the last one.
                                while (_rs.Status)
                                {
                                    List<QueryParameter> _paramLinha = new List<QueryParameter>();
                                    QueryParameter _pLinhaId = new QueryParameter();
                                    _pLinhaId.SetName(StringTable.GetString(-490498611));
                                    _pLinhaId.SetValue(_qMov.FieldGet(StringTable.GetString(-490498431)));
                                    _paramLinha.Add(_pLinhaId);
                                    QueryParameter _pLinhaAno = new QueryParameter();
                                    _pLinhaAno.SetName(StringTable.GetString(-490498583));
                                    _pLinhaAno.SetValue(_anoSel);
                                    _paramLinha.Add(_pLinhaAno);
                                    QueryParameter _pLinhaTipo = new QueryParameter();
                                    _pLinhaTipo.SetName(StringTable.GetString(-490498611));
                                    _pLinhaTipo.SetValue(StringTable.GetString(-490531783));
                                    _paramLinha.Add(_pLinhaTipo);
                                    // The second query is built with a field of the current _rs
                                    // row, so it runs once per line.
                                    MyQuery _rs2 = connection.AddQuery(string.Format(_queryLinhas, string.Format(StringTable.GetString(-490512767), _rs.FieldGet(StringTable.GetString(-490494520)))), _paramLinha, true);
                                    if (_rs2.Status)
                                    {
                                        // When both queries have a row, the smaller amount is
                                        // added. For example, 500 against 300 adds 300, and 200
                                        // against 300 adds 200; equal values add that value. If
                                        // the second query has no row, the first query's amount is
                                        // added.
                                        if (_rs.FieldGetDouble(StringTable.GetString(-490512737)) > _rs2.FieldGetDouble(StringTable.GetString(-490512737)))
                                        {
                                            _importanciaT += _rs2.FieldGetDouble(StringTable.GetString(-490512737));
                                        }
                                        else
                                        {
                                            _importanciaT += _rs.FieldGetDouble(StringTable.GetString(-490512737));
                                        }
                                    }
                                    else
                                    {
                                        _importanciaT += _rs.FieldGetDouble(StringTable.GetString(-490512737));
                                    }
                                    // _rs2 is freed on every pass through connection.FreeQuery,
                                    // whatever its Status was, and before Skip moves _rs on.
                                    connection.FreeQuery(_rs2);
                                    _rs.Skip();
                                }
                                // The total row appears only when the first query had rows and the
                                // sum is positive.
                                if (_importanciaT > 0)
                                {
                                    writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512727), numberFormatter.FormatNumber(_importanciaT, 0), null));
                                }
                            }
                            // _rs is freed here whether or not it returned rows.
                            connection.FreeQuery(_rs);
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490512707), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valor > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512696), numberFormatter.FormatNumber(_valor, 0), null));
                            }
                            // A positive _valorTaxa writes itself and its product with _IVA. For
                            // example, 200 with 0.23 writes 200 and 46.
                            double _valorTaxa = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496216), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            if (_valorTaxa > 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512676), numberFormatter.FormatNumber(_valorTaxa, 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490512672), numberFormatter.FormatNumber(_valorTaxa * _IVA, 0), null));
                            }
                            // _nMes runs from 1 to 12, with one WriteSummaryRows call per month in
                            // that order. The field names come from _nMes through PadNumber with 4, and _mes
                            // comes from PadNumber with 2.
                            for (int _nMes = 1; _nMes <= 12; _nMes++)
                            {
                                string _campo1 = string.Format(StringTable.GetString(-490512652), numberFormatter.PadNumber(_nMes, 4));
                                string _campo2 = string.Format(StringTable.GetString(-490514169), numberFormatter.PadNumber(_nMes, 4));
                                string _campo3 = string.Format(StringTable.GetString(-490514134), numberFormatter.PadNumber(_nMes, 4));
                                string _campo4 = string.Format(StringTable.GetString(-490514115), numberFormatter.PadNumber(_nMes, 4));
                                string _mes = numberFormatter.PadNumber(_nMes, 2);
                                // Every month passes the same writer and _dados, so the monthly
                                // rows follow the rows above in month order. Each call gets the
                                // two rates built before the loop.
                                WriteSummaryRows(writer, _dados, _grupo, _tipo, _qMov.FieldGet(StringTable.GetString(-490498431)), _anoSel, _mes, _campo1, _campo2, _campo3, _campo4, _IRSSobreTributo, _adPercent);
                            }
                            #endregion

                            #region IVA
                            // The _IVA part refills _lcmp in a fixed order: start date, end date,
                            // Id, _anoSel and a fifth value. Only that fifth value is changed
                            // between the six queries.
                            _lcmp.Clear();
                            QueryParameter _pInicio = new QueryParameter();
                            _pInicio.SetName(StringTable.GetString(-490474090));
                            // FormatSqlDate gets 1 January of _anoSel here and 31 December below.
                            // Both parameters use the same name key.
                            _pInicio.SetValue(numberFormatter.FormatSqlDate(new DateTime(numberFormatter.ParseInt(_anoSel), 1, 1)));
                            _lcmp.Add(_pInicio);
                            QueryParameter _pFim = new QueryParameter();
                            _pFim.SetName(StringTable.GetString(-490474090));
                            _pFim.SetValue(numberFormatter.FormatSqlDate(new DateTime(numberFormatter.ParseInt(_anoSel), 12, 31)));
                            _lcmp.Add(_pFim);
                            QueryParameter _pIvaId = new QueryParameter();
                            _pIvaId.SetName(StringTable.GetString(-490498597));
                            _pIvaId.SetValue(_ano.Id);
                            _lcmp.Add(_pIvaId);
                            QueryParameter _pIvaAno = new QueryParameter();
                            _pIvaAno.SetName(StringTable.GetString(-490494534));
                            _pIvaAno.SetValue(_anoSel);
                            _lcmp.Add(_pIvaAno);
                            QueryParameter _pIvaConta = new QueryParameter();
                            _pIvaConta.SetName(StringTable.GetString(-490494816));
                            _pIvaConta.SetValue(StringTable.GetString(-490531571));
                            _lcmp.Add(_pIvaConta);
                            // Each _queryTotais run fills its placeholder with the same string
                            // used for the line query. A row is written only when Status is true;
                            // otherwise nothing is written for that value.
                            MyQuery _qMov3 = connection.AddQuery(string.Format(_queryTotais, StringTable.GetString(-490512781)), _lcmp, true);
                            if (_qMov3.Status)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514112), numberFormatter.FormatNumber(_qMov3.FieldGetDouble(StringTable.GetString(-490512737)), 0), null));
                            }
                            _qMov3.FreeQuery();
                            // Only the value of the fifth parameter object changes. The same list
                            // and parameter objects go to the next query.
                            _lcmp[4].SetValue(StringTable.GetString(-490514092));
                            _qMov3 = connection.AddQuery(string.Format(_queryTotais, StringTable.GetString(-490512781)), _lcmp, true);
                            if (_qMov3.Status)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514065), numberFormatter.FormatNumber(_qMov3.FieldGetDouble(StringTable.GetString(-490512737)), 0), null));
                            }
                            _qMov3.FreeQuery();
                            // _valorIVA and _IVAExigivelDF each add up two queries, and a query
                            // with no Status adds nothing.
                            double _valorIVA, _IVAExigivelDF;
                            _valorIVA = _IVAExigivelDF = 0;
                            _lcmp[4].SetValue(StringTable.GetString(-490514061));
                            _qMov3 = connection.AddQuery(string.Format(_queryTotais, StringTable.GetString(-490512781)), _lcmp, true);
                            if (_qMov3.Status)
                            {
                                _valorIVA = _qMov3.FieldGetDouble(StringTable.GetString(-490512737));
                            }
                            _qMov3.FreeQuery();
                            _lcmp[4].SetValue(StringTable.GetString(-490514034));
                            _qMov3 = connection.AddQuery(string.Format(_queryTotais, StringTable.GetString(-490512781)), _lcmp, true);
                            if (_qMov3.Status)
                            {
                                _valorIVA += _qMov3.FieldGetDouble(StringTable.GetString(-490512737));
                            }
                            // The row is skipped only when the sum is exactly zero, so a negative
                            // sum is still written. For example, 120 and -20 write 100, while 50
                            // and -50 write nothing.
                            if (_valorIVA != 0)
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514023), numberFormatter.FormatNumber(_valorIVA, 0), null));
                            }
                            _qMov3.FreeQuery();

                            _lcmp[4].SetValue(StringTable.GetString(-490514003));
                            _qMov3 = connection.AddQuery(string.Format(_queryTotais, StringTable.GetString(-490512781)), _lcmp, true);
                            if (_qMov3.Status)
                            {
                                _IVAExigivelDF = _qMov3.FieldGetDouble(StringTable.GetString(-490512737));
                            }
                            _qMov3.FreeQuery();
                            _lcmp[4].SetValue(StringTable.GetString(-490513992));
                            _qMov3 = connection.AddQuery(string.Format(_queryTotais, StringTable.GetString(-490512781)), _lcmp, true);
                            if (_qMov3.Status)
                            {
                                _IVAExigivelDF += _qMov3.FieldGetDouble(StringTable.GetString(-490512737));
                            }
                            // The same rule applies here: the row is written for any sum other
                            // than zero, including a negative one.
                            if (_IVAExigivelDF != 0) { writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513997), numberFormatter.FormatNumber(_IVAExigivelDF, 0), null)); }
                            _qMov3.FreeQuery();
                            // The long branch ends with _orderName and the current time from
                            // DateTime.Now, formatted with FormatValue.
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513977), _orderName, null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513943), numberFormatter.FormatValue(DateTime.Now), null));
                            #endregion
                        }
                        else
                        {
                            // The short branch writes the same closing values first, but the
                            // fields here are written without trimming, unlike the first data
                            // rows.
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513977), _orderName, null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513943), numberFormatter.FormatValue(DateTime.Now), null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526073), _contabilidade, null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526039), _CIAdjuntoOrder, null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526007), _mesesName, null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490513925), _qMov.FieldGet(StringTable.GetString(-490494097)), null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514419), _qMov.FieldGet(StringTable.GetString(-490498554)), null));
                            // This joins the same two fields used in the earlier combined row, but
                            // with the separator string used for _CIAdjuntoOrder instead of the
                            // format string.
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514401), _qMov.FieldGet(StringTable.GetString(-490498837)) + StringTable.GetString(-490490327) + _qMov.FieldGet(StringTable.GetString(-490498823)), null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514399), _qMov.FieldGet(StringTable.GetString(-490498993)), null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490526911), StringTable.GetString(-490496323), null));
                            // The accumulators are reset here because the other branch, which also
                            // resets them, did not run.
                            dImportanciaIR = dImportanciaAD = dImportanciaCampo = 0;

                            // Two flag fields are checked in order against the same fixed string
                            // used for the positive result of the existence query. The first match
                            // picks one pair of rows; if neither matches, the third pair is
                            // written. When both flags match, only the first pair is written.
                            if (_qMov.FieldGet(StringTable.GetString(-490514381)) == StringTable.GetString(-490494205))
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514367), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496227), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514347), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496117), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                            }
                            else if (_qMov.FieldGet(StringTable.GetString(-490509061)) == StringTable.GetString(-490494205))
                            {
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514311), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496227), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514291), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490514287), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                            }
                            else
                            {
                                // In the last case the second row is the sum of two queries, and
                                // _valor is overwritten just after it for the final sum.
                                _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496117), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                                _valor += QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490508439), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514260), numberFormatter.FormatNumber(QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496227), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo), 0), null));
                                writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514256), numberFormatter.FormatNumber(_valor, 0), null));
                            }
                            // This sum is written in every case of the branch, even when it is
                            // zero.
                            _valor = QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490496117), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            _valor += QueryValueWithTotals(_anoSel, _tabela, StringTable.GetString(-490514287), _qMov.FieldGet(StringTable.GetString(-490498431)), ref dImportanciaIR, ref dImportanciaAD, ref dImportanciaCampo);
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514236), numberFormatter.FormatNumber(_valor, 0), null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514218), _orderName, null));
                            writer.AddNode(_dados, new ReportRow(_grupo, _tipo, StringTable.GetString(-490514184), numberFormatter.FormatValue(DateTime.Now), null));
                        }

                        #region Saida do ficheiro de dados
                        // The file name is made from the journal, the company value and two client
                        // fields, all passed through FormatValue, with the extension added after.
                        string _fileName = Path.Combine(pasta, numberFormatter.FormatValue(string.Format(StringTable.GetString(-490513654), _jornal, _contabilidade, _qMov.FieldGet(StringTable.GetString(-490494097)), _qMov.FieldGet(StringTable.GetString(-490498554)))) + StringTable.GetString(-490513648));
                        // EnsureDirectory gets the full file path rather than just pasta, and it
                        // runs before every save.
                        Directories.EnsureDirectory(_fileName);
                        // A failed save sets _lancamentosEmLista and shows a warning that names
                        // the file. The loop then goes on to the next item.
                        if (!writer.SaveToFile(_fileName, true))
                        {
                            _lancamentosEmLista = true;
                            Dialogs.ShowMessage(myWindow, Localizer.Get(StringTable.GetString(-490494365)), string.Format(Localizer.Get(StringTable.GetString(-490526808)), _fileName), MessageKind.Aviso);
                        }
                        #endregion
                    }
                    // _qMov2 is freed only on the path where it was created, after the file step.
                    _qMov2.FreeQuery();
                }
                // _qMov is freed for every checked item, whether or not a report was built.
                _qMov.FreeQuery();
            }
        }
        // The cursor is reset after the loop, before any final dialog appears.
        Mouse.OverrideCursor = null;
        // Three cases are possible. If reports were built and every save worked, an information
        // message shows the count and pasta. If some save failed, no final message appears,
        // because each failure already showed its own warning. If no report was built, a warning
        // is shown.
        if (_nImpressos > 0) { if (!_lancamentosEmLista) Dialogs.ShowMessage(myWindow, Localizer.Get(StringTable.GetString(-490494374)), string.Format(Localizer.Get(StringTable.GetString(-490534423)), _nImpressos, pasta), MessageKind.Informacao); }
        else Dialogs.ShowMessage(myWindow, Localizer.Get(StringTable.GetString(-490494365)), string.Format(Localizer.Get(StringTable.GetString(-490534405))), MessageKind.Aviso);
        // true is returned even when no file was written or a save failed.
        return true;
    }
}
