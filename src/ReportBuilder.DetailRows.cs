/*
 * Fills a report's line list for one record in three passes: summary rows, per-item detail rows,
 * and total and evaluation rows. Each pass walks four item slots, which are paired entries of
 * itemCodes and itemIds, and skips any slot whose code is empty. For each slot it finds a stored
 * value in results by building a key from keyFormat with evaluationId, iacjId, iippId, the slot's
 * item id and a field code, looked up through FindKeyIndex. Values are written to keys in lines,
 * and sometimes totals, through ApplyOperation and ApplyNumericOperation. Some steps run extra
 * queries on the shared connection and free each query once its fields are read.
 */
using System;
using System.Collections.Generic;
using Shared;

public sealed partial class ReportBuilder {
	/// <summary>
	/// Writes the summary block: the two headers, the record's entity and its city split into three
	/// parts, then values summed or copied from the P63xx and P61xx results of each slot. Both
	/// itemCodes and itemIds must hold at least four entries, because every loop indexes 0 to 3
	/// with no length check. Of the ref arguments, openingBalance and skipTotals steer what gets
	/// written. The method can end early inside its last loop after one domain lookup.
	/// </summary>
	private void WriteSummaryRows( ConfigSection config, List<ReportLine> totals, List<ReportLine> lines,
		List<ResultRow> results, string iacjId, string iippId, MyQuery record, string evaluationId,
		string operation, string amountOperation, string reportCode, string firstHeader, string secondHeader,
		string periodText, DateTime startDate, DateTime endDate, string[] itemCodes, string[] itemIds,
		string keyFormat, ref double openingBalance, ref double previousBalance, ref double closingBalance,
		ref bool skipTotals, string domainSql, MyQuery[] itemQueries ) {
		int index;
		int position;
		double sum;
		MyQuery domainQuery;
		bool hasEntries;
		// These start empty because they are passed by ref to SplitLabel, and C# requires ref
		// arguments to be definitely assigned.
		string firstPart = string.Empty;
		string secondPart = string.Empty;
		string thirdPart = string.Empty;

		ApplyOperation(lines, "·P-6-17", operation, firstHeader);
		ApplyOperation(lines, "·P-6-16", operation, secondHeader);
		ApplyOperation(lines, "·P-6-2", operation, StripSeparators(record.FieldGet("entidad")));
		ApplyOperation(lines, "·P-6-1", operation, string.Empty);
		// The city is trimmed before splitting, and each of the three parts goes to its own key
		// even when SplitLabel leaves it empty.
		SplitLabel(record.FieldGet("ciudad").Trim(), ref firstPart, ref secondPart, ref thirdPart);
		ApplyOperation(lines, "·P-6-3", operation, firstPart);
		ApplyOperation(lines, "·P-6-4", operation, secondPart);
		ApplyOperation(lines, "·P-6-5", operation, thirdPart);
		// Sums P6303 over every non-empty slot, and a slot with no stored result adds nothing. For
		// example, values of 120 and 30 give 150, written once; a total of zero or less writes
		// nothing.
		sum = 0;
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6303"));
				if ( position >= 0 ) {
					sum += results[position].GetDouble();
				}
			}
		}
		if ( sum > 0 ) {
			ApplyNumericOperation(lines, "·P-5-574", operation, sum, false);
		}
		// Unlike the P6303 sum, each positive P6304 value is applied on its own. Two slots holding
		// 10 and 5 call ApplyNumericOperation twice on the same key, and how the calls combine
		// depends on the operation string.
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6304"));
				if ( position >= 0 && results[position].GetDouble() > 0 ) {
					ApplyNumericOperation(lines, "·P-5-575", operation, results[position].GetDouble(), false);
				}
			}
		}
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6305"));
				if ( position >= 0 && results[position].GetDouble() > 0 ) {
					ApplyNumericOperation(lines, "·P-5-576", operation, results[position].GetDouble(), false);
				}
			}
		}
		// hasEntries records whether any slot has a P6302 result, so the next loop can tell
		// whether to write a placeholder. Every P6302 value found is written, including zero or
		// negative values.
		hasEntries = false;
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6302"));
				if ( position >= 0 ) {
					hasEntries = true;
					ApplyNumericOperation(lines, "·P-5-577", operation, results[position].GetDouble(), false);
				}
			}
		}
		// A found P6301 value is written as is. A slot with none gets a zero with the last flag
		// set, but only if openingBalance is positive or some slot had P6302. The
		// non-short-circuit | gives the same result as || here, because both operands are plain
		// reads. For example, an openingBalance of 0, no P6302 and no P6301 writes nothing for
		// that slot.
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6301"));
				if ( position >= 0 ) {
					ApplyNumericOperation(lines, "·P-5-581", operation, results[position].GetDouble(), false);
				} else if ( openingBalance > 0 | hasEntries ) {
					ApplyNumericOperation(lines, "·P-5-581", operation, 0, true);
				}
			}
		}
		// One running sum covers both P6103 and P6106 across all slots. For example, P6103 of 200
		// in slot 0 and P6106 of 50 in slot 1 give 250.
		sum = 0;
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6103"));
				if ( position >= 0 ) {
					sum += results[position].GetDouble();
				}
			}
		}
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6106"));
				if ( position >= 0 ) {
					sum += results[position].GetDouble();
				}
			}
		}
		// When skipTotals is false, the sum goes to two line keys and is also applied to totals
		// with amountOperation. When it is true, both line keys get zero and totals is not
		// touched.
		if ( !skipTotals ) {
			ApplyNumericOperation(lines, "·P-5-583", operation, sum, true);
			ApplyNumericOperation(lines, "·P-5-582", operation, sum, true);
			ApplyNumericOperation(totals, "P-5-341", amountOperation, sum, false);
		} else {
			ApplyNumericOperation(lines, "·P-5-583", operation, 0, true);
			ApplyNumericOperation(lines, "·P-5-582", operation, 0, true);
		}
		// Only the first slot with a positive P6304 value triggers the domain lookup. The return
		// after freeing the query means at most one lookup runs, and if no slot qualifies the
		// method ends without running one.
		for ( index = 0; index < 4; index++ ) {
			if ( itemCodes[index] != string.Empty ) {
				position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6304"));
				if ( position >= 0 && results[position].GetDouble() > 0 ) {
					QueryParameter domainParameter = new QueryParameter();
					domainParameter.SetName("id_pd_dominio_tb");
					domainParameter.SetValue(evaluationId);
					domainQuery = connection.AddQuery(domainSql, new List<QueryParameter> { domainParameter }, true, config);
					// A failed lookup writes no domain fields, but the query is still freed before
					// returning.
					if ( domainQuery.Status ) {
						ApplyOperation(lines, "·P-5-573", operation, StripSeparators(domainQuery.FieldGet("L_DOMINIO").Trim()));
						ApplyOperation(lines, "·P-5-572", operation, domainQuery.FieldGet("R_DOMINIO").Trim());
						// A year of 1, which is the year of default(DateTime), is treated as no
						// date and leaves the date key unwritten.
						if ( record.FieldGetDate("fecha").Year != 1 ) {
							ApplyOperation(lines, "·P-6-18", operation, numberFormatter.FormatValue(record.FieldGetDate("fecha")));
						}
					}
					domainQuery.FreeQuery();
					return;
				}
			}
		}
	}
	/// <summary>
	/// Writes a numbered header block and the detail rows for the first slot that qualifies, then
	/// returns. A slot qualifies if its code is non-empty and it either has a P6302 result, or the
	/// record's solucion is "A" and cutoffDate is on or after the record's fecha. Later slots are
	/// never reached once one qualifies.
	/// </summary>
	private void WriteDetailRows( ConfigSection config, List<ReportLine> totals, List<ReportLine> lines,
		List<ResultRow> results, string iacjId, string iippId, MyQuery record, string evaluationId,
		string operation, string amountOperation, string reportCode, string firstHeader, string secondHeader,
		DateTime cutoffDate, DateTime endDate, string[] itemCodes, string[] itemIds, string keyFormat,
		string domainSql, string detailSql, MyQuery[] itemQueries ) {
		int itemNumber;
		string keyPattern;
		int row;
		MyQuery detailQuery;
		MyQuery domainQuery;
		int index;
		int position;
		List<QueryParameter> parameters = new List<QueryParameter>();

		// Header keys take the item number padded to four digits by PadNumber, followed by a field
		// code. The pattern switches to a three-part form for detail rows.
		keyPattern = "·{0}-{1}";
		itemNumber = 0;
		for ( index = 0; index < 4; index++ ) {
			// Because && binds tighter than ||, the test reads as (code set and P6302 found) or
			// (code set and solucion "A" and cutoff on or after fecha).
			position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6302"));
			if ( itemCodes[index] != string.Empty && position >= 0
				|| itemCodes[index] != string.Empty && record.FieldGet("solucion") == "A"
				&& cutoffDate >= record.FieldGetDate("fecha") ) {

				// itemNumber is 1 for the qualifying slot's header, and it grows again for each
				// group of detail rows.
				itemNumber++;
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-20"), operation, numberFormatter.FormatNumber(itemNumber, 0));
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-19"), operation, firstHeader);
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-18"), operation, secondHeader);
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-17"), operation, record.FieldGet("entidad"));
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-16"), operation, string.Empty);
				string firstPart = string.Empty;
				string secondPart = string.Empty;
				string thirdPart = string.Empty;
				SplitLabel(record.FieldGet("ciudad").Trim(), ref firstPart, ref secondPart, ref thirdPart);
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-14"), operation, firstPart);
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-13"), operation, secondPart);
				ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-15"), operation, thirdPart);
				// The comparison uses exact double equality. A value of exactly 100 writes "C",
				// exactly 0 writes an empty value, and anything else, such as 99.9, writes "S" and
				// runs a domain lookup for two more keys. itemQueries[index] must exist for the
				// slot that qualifies.
				if ( itemQueries[index].FieldGetDouble("c_ip_culminado_pd") == 100 ) {
					ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-12"), operation, "C");
				} else if ( itemQueries[index].FieldGetDouble("c_ip_culminado_pd") == 0 ) {
					ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-12"), operation, string.Empty);
				} else {
					ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-12"), operation, "S");
					QueryParameter domainParameter = new QueryParameter();
					domainParameter.SetName("id_pd_dominio_tb");
					domainParameter.SetValue(evaluationId);
					domainQuery = connection.AddQuery(domainSql, new List<QueryParameter> { domainParameter }, true, config);
					if ( domainQuery.Status ) {
						ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-11"), operation,
							domainQuery.FieldGet("L_DOMINIO").Trim());
						ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), "P-6-10"), operation,
							domainQuery.FieldGet("R_DOMINIO").Trim());
					}
					domainQuery.FreeQuery();
				}
				// The shared list is cleared so the detail query receives exactly the four named
				// parameters of this slot.
				parameters.Clear();
				QueryParameter evaluationParameter = new QueryParameter();
				evaluationParameter.SetName("id_pd_evaluacion_tb");
				evaluationParameter.SetValue(evaluationId);
				parameters.Add(evaluationParameter);
				QueryParameter iacjParameter = new QueryParameter();
				iacjParameter.SetName("id_pd_iacj_tb");
				iacjParameter.SetValue(iacjId);
				parameters.Add(iacjParameter);
				QueryParameter iippParameter = new QueryParameter();
				iippParameter.SetName("id_pd_iipp_tb");
				iippParameter.SetValue(iippId);
				parameters.Add(iippParameter);
				QueryParameter itemParameter = new QueryParameter();
				itemParameter.SetName("id_pd_iacj_item_tb");
				itemParameter.SetValue(itemIds[index]);
				parameters.Add(itemParameter);
				detailQuery = connection.AddQuery(detailSql, parameters, true, config);
				if ( detailQuery.Status ) {
					// Detail keys carry three parts: the item number, the row number, and a field
					// code.
					keyPattern = "·{0}-{1}-{2}";
					// Rows are taken in groups of up to four, numbered 350 to 353. After each
					// group itemNumber rises and numbering restarts at 350. For example, six rows
					// starting at item 1 go to item 1 as rows 350 to 353 and to item 2 as rows 350
					// to 351, and itemNumber ends at 3. The loop ends when Skip leaves Status
					// false.
					while ( detailQuery.Status ) {
						row = 350;
						while ( detailQuery.Status && row <= 353 ) {
							// The key is the same on every row of this slot, so each row gets the
							// same position.
							position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6302"));
							// When the record has a real fecha and P6302 exists, "A1" gives "S".
							// Otherwise, when cutoffDate is on or after fecha, solucion "A" gives
							// "O" and any other solucion gives "C". If cutoffDate is earlier,
							// nothing is written. Without P6302, only solucion "A" with cutoff on
							// or after fecha writes "S". The "A1" test is exact and untrimmed.
							if ( record.FieldGetDate("fecha").Year != 1 ) {
								if ( position >= 0 ) {
									if ( detailQuery.FieldGet("c_ip_evalua") == "A1" ) {
										ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"),
											operation, "S");
									} else if ( record.FieldGet("solucion") == "A"
										&& cutoffDate >= record.FieldGetDate("fecha") ) {
										ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"),
											operation, "O");
									} else if ( record.FieldGet("solucion") != "A"
										&& cutoffDate >= record.FieldGetDate("fecha") ) {
										ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"),
											operation, "C");
									}
								} else if ( record.FieldGet("solucion") == "A"
									&& cutoffDate >= record.FieldGetDate("fecha") ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"),
										operation, "S");
								}
							} else if ( position >= 0 ) {
								if ( detailQuery.FieldGet("c_ip_evalua") == "A1" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"), operation,
										"S");
								} else if ( record.FieldGet("solucion") == "A" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"), operation,
										"O");
								} else if ( record.FieldGet("solucion") != "A" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"), operation,
										"C");
								}
							} else {
								ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-1"), operation, "S");
							}
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-2"), operation,
								detailQuery.FieldGet("objeto_proyecto").Trim());
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-3"), operation,
								detailQuery.FieldGet("objetivo_actividad").Trim());
							// Codes by the first character of c_ip_evalua: K gives S, E gives C, F
							// gives O, 4 gives P and 5 gives G. Any other character except N, or
							// none, writes an empty value, and N writes nothing.
							if ( detailQuery.FieldGet("c_ip_evalua").StartsWith('K') ) {
								ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-4"), operation, "S");
							} else if ( detailQuery.FieldGet("c_ip_evalua").StartsWith('E') ) {
								ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-4"), operation, "C");
							} else if ( detailQuery.FieldGet("c_ip_evalua").StartsWith('F') ) {
								ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-4"), operation, "O");
							} else if ( !detailQuery.FieldGet("c_ip_evalua").StartsWith('N') ) {
								if ( detailQuery.FieldGet("c_ip_evalua").StartsWith('4') ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-4"), operation,
										"P");
								} else if ( detailQuery.FieldGet("c_ip_evalua").StartsWith('5') ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-4"), operation,
										"G");
								} else {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-4"), operation,
										string.Empty);
								}
							}
							// Rows evaluated "A1" get no status code. Other rows map the trimmed
							// status P, G, E and R to "01" through "04", and any other status
							// writes nothing.
							if ( detailQuery.FieldGet("c_ip_evalua") != "A1" ) {
								if ( detailQuery.FieldGet("c_ip_estatus").Trim() == "P" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-7"), operation,
										"01");
								} else if ( detailQuery.FieldGet("c_ip_estatus").Trim() == "G" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-7"), operation,
										"02");
								} else if ( detailQuery.FieldGet("c_ip_estatus").Trim() == "E" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-7"), operation,
										"03");
								} else if ( detailQuery.FieldGet("c_ip_estatus").Trim() == "R" ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-7"), operation,
										"04");
								}
							}
							// Only "A1" rows get the trimmed evaluation description, plus the
							// evaluation date when its year is not 1.
							if ( detailQuery.FieldGet("c_ip_evalua") == "A1" ) {
								ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-12"), operation,
									detailQuery.FieldGet("c_ip_evalua_des").Trim());
								if ( detailQuery.FieldGetDate("fe_ip_evalua").Year != 1 ) {
									ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(itemNumber, 4), numberFormatter.PadNumber(row, 4), "P-6-8"), operation,
										numberFormatter.FormatValue(detailQuery.FieldGetDate("fe_ip_evalua")));
								}
							}
							// row and the query cursor advance together, so each key's row number
							// matches the query row it came from.
							row++;
							detailQuery.Skip();
						}
						itemNumber++;
					}
				}
				// The detail query is freed whether or not it returned rows. The return then stops
				// processing after the first qualifying slot.
				detailQuery.FreeQuery();
				return;
			}
		}
	}
	/// <summary>
	/// Writes the totals block: headers, entity and city parts, P6202 and P6201 amounts both raw
	/// and scaled by factor, optional percentages of total, and the fields of a per-slot evaluation
	/// query. Nothing is written when all four item codes are "SLD".
	/// </summary>
	private void WriteTotalRows( ConfigSection config, List<ReportLine> totals, List<ReportLine> lines,
		List<ResultRow> results, string iacjId, string iippId, MyQuery record, string evaluationId,
		string operation, string amountOperation, string reportCode, string firstHeader, string secondHeader,
		DateTime cutoffDate, DateTime endDate, string[] itemCodes, string[] itemIds, string keyFormat,
		string evaluationSql, string reviewSql, MyQuery[] itemQueries, double factor, double total, bool skipPercentages ) {
		int index;
		MyQuery evaluationQuery;
		int position;
		string keyPattern;
		List<QueryParameter> parameters;

		// The block runs if any slot's code differs from "SLD", and an empty code counts as
		// different.
		if ( itemCodes[0] != "SLD" || itemCodes[1] != "SLD" || itemCodes[2] != "SLD" || itemCodes[3] != "SLD" ) {
			parameters = new List<QueryParameter>();
			ApplyOperation(lines, "P-9-2", operation, firstHeader);
			ApplyOperation(lines, "P-9-1", operation, secondHeader);
			ApplyOperation(lines, "·P-8-1", operation, record.FieldGet("entidad"));
			ApplyOperation(lines, "P-8-4", operation, string.Empty);
			string firstPart = string.Empty;
			string secondPart = string.Empty;
			string thirdPart = string.Empty;
			SplitLabel(record.FieldGet("ciudad").Trim(), ref firstPart, ref secondPart, ref thirdPart);
			ApplyOperation(lines, "P-8-3", operation, firstPart);
			ApplyOperation(lines, "P-8-2", operation, secondPart);
			ApplyOperation(lines, "P-8-1", operation, thirdPart);
			// Each P6202 value found goes raw to two keys and multiplied by factor to four keys.
			// For example, 1000 with a factor of 0.5 writes 1000 to P-8-5 and P-8-6 and 500 to
			// P-8-14, P-7-1, P-7-5 and ·P-7-3. Several of these keys also receive P6201 values in
			// the next loop.
			for ( index = 0; index < 4; index++ ) {
				if ( itemCodes[index] != string.Empty ) {
					position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6202"));
					if ( position >= 0 ) {
						ApplyNumericOperation(lines, "P-8-5", amountOperation, results[position].GetDouble(), false);
						ApplyNumericOperation(lines, "P-8-6", amountOperation, results[position].GetDouble(), false);
						ApplyNumericOperation(lines, "P-8-14", amountOperation, results[position].GetDouble() * factor, false);
						ApplyNumericOperation(lines, "P-7-1", amountOperation, results[position].GetDouble() * factor, false);
						ApplyNumericOperation(lines, "P-7-5", amountOperation, results[position].GetDouble() * factor, false);
						ApplyNumericOperation(lines, "·P-7-3", amountOperation, results[position].GetDouble() * factor, false);
					}
				}
			}
			for ( index = 0; index < 4; index++ ) {
				if ( itemCodes[index] != string.Empty ) {
					position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6201"));
					if ( position >= 0 ) {
						ApplyNumericOperation(lines, "·P-7-2", amountOperation, results[position].GetDouble(), false);
						ApplyNumericOperation(lines, "P-8-6", amountOperation, results[position].GetDouble(), false);
						ApplyNumericOperation(lines, "·P-7-5", amountOperation, results[position].GetDouble() * factor, false);
						ApplyNumericOperation(lines, "P-7-1", amountOperation, results[position].GetDouble() * factor, false);
						ApplyNumericOperation(lines, "·P-7-4", amountOperation, results[position].GetDouble() * factor, false);
						ApplyNumericOperation(lines, "·P-7-3", amountOperation, results[position].GetDouble() * factor, false);
					}
				}
			}
			// ClearIfZero runs only after both loops, so it sees the values those loops combined
			// into these four keys.
			ClearIfZero(lines, "P-8-6");
			ClearIfZero(lines, "·P-7-4");
			ClearIfZero(lines, "P-7-1");
			ClearIfZero(lines, "·P-7-3");
			// Percentages cover only slots whose code is not empty, "SLD" or "009" and whose
			// c_ip_comparable parses to 0. For example, 250 against a total of 1000 writes 25. A
			// total of 0 gives a double result of Infinity, or NaN when the value is also 0, with
			// no exception. A cant_pi of 46 also fills a second pair of keys.
			if ( !skipPercentages ) {
				for ( index = 0; index < 4; index++ ) {
					if ( itemCodes[index] != string.Empty && itemCodes[index] != "SLD" && itemCodes[index] != "009"
						&& numberFormatter.ParseInt(itemQueries[index].FieldGet("c_ip_comparable")) == 0 ) {

						position = FindKeyIndex(results, string.Format(keyFormat, evaluationId, iacjId, iippId, itemIds[index], "P6203"));
						if ( position >= 0 ) {
							ApplyNumericOperation(lines, "·P-5-298", amountOperation, results[position].GetDouble() * 100 / total, true);
							ApplyNumericOperation(lines, "·P-5-293", amountOperation, results[position].GetDouble(), true);
							if ( numberFormatter.ParseInt(itemQueries[index].FieldGet("cant_pi")) == 46 ) {
								ApplyNumericOperation(lines, "·P-5-297", amountOperation, results[position].GetDouble() * 100 / total, true);
								ApplyNumericOperation(lines, "·P-5-294", amountOperation, results[position].GetDouble(), true);
							}
						}
					}
				}
			}
			// This loop allows "009" slots but skips empty and "SLD" ones. The keys use a fixed
			// item number of 1, so every qualifying slot writes to the same keys and its ·P-0-3
			// date.
			for ( index = 0; index < 4; index++ ) {
				if ( itemCodes[index] != string.Empty && itemCodes[index] != "SLD" ) {
					keyPattern = "·{0}-{1}";
					parameters.Clear();
					QueryParameter evaluationParameter = new QueryParameter();
					evaluationParameter.SetName("id_pd_evaluacion_tb");
					evaluationParameter.SetValue(evaluationId);
					parameters.Add(evaluationParameter);
					QueryParameter iacjParameter = new QueryParameter();
					iacjParameter.SetName("id_pd_iacj_tb");
					iacjParameter.SetValue(iacjId);
					parameters.Add(iacjParameter);
					QueryParameter iippParameter = new QueryParameter();
					iippParameter.SetName("id_pd_iipp_tb");
					iippParameter.SetValue(iippId);
					parameters.Add(iippParameter);
					QueryParameter itemParameter = new QueryParameter();
					itemParameter.SetName("id_pd_iacj_item_tb");
					itemParameter.SetValue(itemIds[index]);
					parameters.Add(itemParameter);
					// Runs with the same four parameters, the slot's evaluation, iacj, iipp and
					// item id, that the detail query in WriteDetailRows uses.
					evaluationQuery = connection.AddQuery(evaluationSql, parameters, true, config);
					if ( evaluationQuery.Status ) {
						if ( evaluationQuery.FieldGetDate("fecha_revision").Year != 1 ) {
							ApplyOperation(lines, "·P-0-3", operation, numberFormatter.FormatValue(evaluationQuery.FieldGetDate("fecha_revision")));
						}
						ApplyNumericOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-1"), amountOperation,
							evaluationQuery.FieldGetDouble("resultado_economico"), false);
						ApplyNumericOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-2"), amountOperation,
							evaluationQuery.FieldGetDouble("resultado_fisico"), false);
						ApplyNumericOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-44"), amountOperation,
							evaluationQuery.FieldGetDouble("avance_fisico_global"), false);
						// The global physical progress value also goes to totals, once for each
						// qualifying slot.
						ApplyNumericOperation(totals, "·P-2-45", amountOperation, evaluationQuery.FieldGetDouble("avance_fisico_global"), false);
						// The review query reuses the same parameters and is checked only for
						// Status. The two values written under it come from evaluationQuery's
						// fields.
						Shared.MyQuery reviewQuery = connection.AddQuery(reviewSql, parameters, true, config);
						if ( reviewQuery.Status ) {
							ApplyNumericOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-3"), amountOperation,
								evaluationQuery.FieldGetDouble("resultado_fisico"), false);
							ApplyNumericOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-4"), amountOperation,
								evaluationQuery.FieldGetDouble("avance_fisico_global"), false);
						}
						reviewQuery.FreeQuery();
						// Each test is made before trimming, so a whitespace-only field passes and
						// writes an empty trimmed value.
						if ( evaluationQuery.FieldGet("c_problemacion") != string.Empty ) {
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-5"), operation,
								evaluationQuery.FieldGet("c_problemacion").Trim());
						}
						if ( evaluationQuery.FieldGet("c_asp_cualitativo1") != string.Empty ) {
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-5-3"), operation,
								evaluationQuery.FieldGet("c_asp_cualitativo1").Trim());
						}
						if ( evaluationQuery.FieldGet("c_medidas_preventivas") != string.Empty ) {
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-5-4"), operation,
								evaluationQuery.FieldGet("c_medidas_preventivas").Trim());
						}
						if ( evaluationQuery.FieldGet("c_analisis_aspecto_humano") != string.Empty ) {
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-5-6"), operation,
								evaluationQuery.FieldGet("c_analisis_aspecto_humano").Trim());
						}
						if ( evaluationQuery.FieldGet("c_observa_sup_fiscaliza") != string.Empty ) {
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-7"), operation,
								evaluationQuery.FieldGet("c_observa_sup_fiscaliza").Trim());
						}
						if ( evaluationQuery.FieldGet("c_asp_cualitativo") != string.Empty ) {
							ApplyOperation(lines, string.Format(keyPattern, numberFormatter.PadNumber(1, 4), "P-2-6"), operation,
								evaluationQuery.FieldGet("c_asp_cualitativo").Trim());
						}
					}
					// The evaluation query is freed whether or not it returned a row, before the
					// next slot runs its own query.
					evaluationQuery.FreeQuery();
				}
			}
		}
	}
}
