/*
 * Static helpers that turn integer codes stored in analysis tables into display text, and that
 * build parenthesised, comma-separated value lists for query WHERE parts. The translate methods
 * are plain lookups: unknown codes give an empty string, or -1 in the name-to-id case.
 * AssignElement fills in element text for the rows of an element table by looking up each row's
 * element number in the browser parameters. The Build*List methods return null rather than an
 * empty list when there is nothing to list, so callers must test for null before using the result.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using Infragistics.Win.UltraWinGrid;

namespace DrariLix.Data
{
	/// <summary>
	/// Summary description for JuweUtils.
	/// </summary>
	public class JuweUtils
	{
        public enum Instrument { Unknown = 0, Galileo = 1, Phoenix = 2, Icarus = 3 };

		public JuweUtils()
		{
		}

        /// <summary>
        /// Unknown, and any value not listed, gives "Unknown".
        /// </summary>
        static public string TranslateInstrumentName(Instrument inst)
        {
            if (inst == Instrument.Galileo)
                return "G8 GALILEO";
            else if (inst == Instrument.Phoenix)
                return "G4 PHOENIX";
            else if (inst == Instrument.Icarus)
                return "G4 ICARUS";
            else
                return "Unknown";
        }

        /// <summary>
        /// create full date-time using legacy date & time structure
        /// </summary>
        /// <param name="dtDate"></param>
        /// <param name="dtTime"></param>
        /// <returns></returns>
        static public DateTime TranslateDateTime(DateTime dtDate, DateTime dtTime)
        {
            // Only year, month and day are taken from dtDate, and only hour, minute and second
            // from dtTime. Milliseconds and the Kind of both inputs are dropped, so the result
            // always has Kind Unspecified.
            return new DateTime(dtDate.Year, dtDate.Month, dtDate.Day, dtTime.Hour, dtTime.Minute, dtTime.Second);
        }

        static public string TranslateScope(int scopeId)
        {
            string text = "";
            // 0 and 1 match the Low and High values of ElementInfo.ELowHighState; any other id
            // gives an empty string.
            if (scopeId == 0)
                text = "Low";
            else if (scopeId == 1)
                text = "High";

            return text;
        }

        static public string TranslateAnalysisType(int antypeId)
        {
            string text = "";
            if (antypeId == 0)
                text = "Gas Calibration";
            else if (antypeId == 1)
                text = "Sample Analysis";
            return text;
        }

        /// <summary>
        /// Inverse of the int overload. An unknown name gives -1, which BuildAnalysisTypeWhereList
        /// then writes into its list unchanged.
        /// </summary>
        static public int TranslateAnalysisType(string name)
        {
            int antypeId = -1;
            if (name == "Gas Calibration")
                antypeId = 0;
            else if (name == "Sample Analysis")
                antypeId = 1;
            return antypeId;
        }

        /// <summary>
        /// analysis result table's volume unit field is a union of mass unit & volume unit
        /// Use last hex digit to find mass.volume:  3 = DEC_Millilitre, 0 is gram
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        static public string TranslateVolumeUnits(int units)
        {
            string shortUnits = "";
            string hex         = "";
            // Only the last hex digit matters, which is units % 16 for non-negative values.
            // Example: 19 formats as "13", ends in '3' and gives "ml". 32 formats as "20" and
            // gives "g". A negative value formats as two's complement, so -16 becomes "fffffff0"
            // and gives "g".
            hex = units.ToString("x");
            if (hex.Length > 0)
            {
                switch (hex[hex.Length - 1])
                {
                    case '0' : shortUnits = "g"; break;
                    case '3' : shortUnits = "ml"; break;
                    default  : shortUnits = ""; break;
                }
            }
            return shortUnits;
        }

        /// <summary>
        /// translate analysis resulst eunits
        /// </summary>
        /// <param name="unitsId"></param>
        /// <returns></returns>
        static public string TranslateResultsUnits(int unitsId)
        {
            string text = "";
            // Id 3 and any unlisted id both yield an empty string.
            if (unitsId == 1)
                text = "ppm";
            else if (unitsId == 2)
                text = "%";
            else if (unitsId == 3)
                text = "";
            else if (unitsId == 4)
                text = "ml/100g";

            return text;
        }

        /// <summary>
        /// translate element and scope; update incoming element tbl
        /// existence of current column names is deemed sufficient to validate
        /// that we have the right fields
        /// </summary>
        /// <param name="eleTbl"></param>
        /// <param name="smplParam"></param>
        static public void AssignElement(SampleBrowserParam smplParam, DataTable eleTbl, int startingRow)
        {
            int eleNR, scopeId;
            int eleCol     = -1;
            int symbolCol  = -1;
            int eleNrCol   = -1;
            int scopeIdCol = -1;
            int scopeCol   = -1;

            eleCol      = eleTbl.Columns.IndexOf("Element");
            symbolCol   = eleTbl.Columns.IndexOf("Symbol");
            eleNrCol    = eleTbl.Columns.IndexOf("ElementNr"); 
            scopeIdCol  = eleTbl.Columns.IndexOf("ScopeID");
            scopeCol    = eleTbl.Columns.IndexOf("Scope");
            // All five columns must exist. If any one is missing, the table is left unchanged and
            // no error is raised.
            if (eleCol != -1 && symbolCol != -1 && eleNrCol != -1 && scopeIdCol != -1  && scopeCol != -1)
            {
                ElementInfo elemInfo;
                // iterate thru incoming element-scope table (may or may not have element/scopeid flds populated)
                // to update it with element text
                DataRow row;
                // Rows before startingRow are not read or changed, so only rows from startingRow
                // onward are filled.
                for (int i = startingRow; i < eleTbl.Rows.Count; i++)
                {
                    row = eleTbl.Rows[i];
                    // The ElementNr and ScopeID cells are unboxed straight to int, so a DBNull or
                    // non-int value in either throws InvalidCastException.
                    eleNR = (int)row[eleNrCol];
                    scopeId = (int)row[scopeIdCol];

                    elemInfo = smplParam.FindElemInfo(eleNR);
                    // A row whose element number is not found keeps its existing Element, Symbol
                    // and Scope values.
                    if (elemInfo != null)
                    {
                        row[eleCol]      = elemInfo.GetElement;
                        row[symbolCol]   = elemInfo.GetSymbol;
                        row[scopeCol]    = elemInfo.GetScopeText(scopeId);
                    }
                }
            }
        }

        /// <summary>
        /// build list of analysis type ids from analysis type names
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        static public string BuildAnalysisTypeWhereList(ArrayList list)
        {
            StringBuilder wherePart = new StringBuilder();

            if (list.Count > 0)
            {
                wherePart.Append("(");
                // Each name is converted to its id. Example: ["Sample Analysis", "Gas
                // Calibration"] gives "(1,0) " with a trailing space. A list item that is not a
                // string throws on the cast.
                wherePart.AppendFormat("{0}", TranslateAnalysisType((string)list[0]));
                for (int i = 1; i < list.Count; i++)
                {
                    wherePart.AppendFormat(",{0}", TranslateAnalysisType((string)list[i]));
                }
                wherePart.Append(") ");
                return wherePart.ToString();
            }
            return null;
        }

        static public string BuildWhereList(ArrayList list)
        {
            StringBuilder wherePart = new StringBuilder();

            if (list.Count > 0)
            {
                wherePart.Append("(");
                // Items are written in their ToString form without quotes.
                wherePart.AppendFormat("{0}", list[0]);
                for (int i = 1; i < list.Count; i++)
                {
                    wherePart.AppendFormat(",{0}", list[i]);
                }
                wherePart.Append(") ");
                return wherePart.ToString();
            }
            return null;
        }
        static public string BuildWhereListStr(ArrayList list)
        {
            StringBuilder wherePart = new StringBuilder();

            if (list.Count > 0)
            {
                wherePart.Append("(");
                // Each item is quoted and any single quote inside it is doubled, and a null item
                // becomes an empty string. Example: ["a'b", null] gives "('a''b','') ".
                wherePart.AppendFormat("'{0}'", Convert.ToString(list[0]).Replace("'", "''"));
                for (int i = 1; i < list.Count; i++)
                {
                    wherePart.AppendFormat(",'{0}'", Convert.ToString(list[i]).Replace("'", "''"));
                }
                wherePart.Append(") ");
                return wherePart.ToString();
            }
            return null;
        }

        static public string BuildWhereListTbl(DataTable tbl, string idColName)
        {
            StringBuilder wherePart = null;
            int colNr = -1;
            if (tbl.Rows.Count > 0)
            {
                colNr = tbl.Columns.IndexOf(idColName);
                if (colNr != -1)
                {
                    int id;
                    foreach (DataRow row in tbl.Rows)
                    {
                        // The id cell is unboxed to int, so DBNull or another type there throws.
                        id = (int)row[colNr];
                        // Zero ids are skipped. Example: ids 5, 0, 7 give " (5,7) ", with a space
                        // on both sides. If every id is zero, no builder is ever created and null
                        // is returned.
                        if (id != 0)
                        {
                            if (wherePart == null)
                            {
                                wherePart = new StringBuilder();
                                wherePart.AppendFormat(" ({0}", id);
                            }
                            else
                                wherePart.AppendFormat(",{0}", id);
                        }
                    }
                    if (wherePart != null)
                    {
                        wherePart.Append(") ");
                        return wherePart.ToString();
                    }
                }
            }
            return null;
        }

        // build list from string-type field
        static public ArrayList BuildSampleIDList(DataTable tbl, string idColName)
        {
            ArrayList retList = new ArrayList();

            int colNr = -1;
            if (tbl.Rows.Count > 0)
            {
                colNr = tbl.Columns.IndexOf(idColName);
                if (colNr != -1)
                {
                    foreach (DataRow row in tbl.Rows)
                        retList.Add(row[colNr]);
                }
            }
            // An empty table and a missing column both end here with an empty list, so both return
            // null.
            if (retList.Count > 0)
                return retList;
            else
                return null;
        }
	}
}
