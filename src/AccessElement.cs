/*
 * Loads per-signal result rows for a caller-supplied set of measurement IDs into a DataSet,
 * keeping only the low and/or high scopes flagged on each active element and ordering the rows by
 * the per-signal index. The query is built as one SQL string and handed to the base class loader,
 * whose failures are rethrown with a sample-data message and the original as inner exception.
 */
using System.Data;
using System.Data.OleDb;
using System.Text;

using Topos.TPDataTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;


namespace DrariLix.Data
{
	public class AccessElement : MSAccessOLE, IGetData
	{
		#region Constructors

        public AccessElement(OleDbConnection connection)
            : base(connection)
		{
            TableName = "Elements";
            PrimaryKey = "IndexResultsPerSignal";
		}
  		#endregion

		#region IGetData Members

        /// <summary>
        /// Does nothing when ManualWhereList is null or empty, leaving the DataSet untouched.
        /// ManualWhereList is appended straight after IN, so it must already hold a parenthesized
        /// ID list such as (3,7).
        /// </summary>
        public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{
            SampleBrowserParam sbParam = (SampleBrowserParam)brParam;

            if (sbParam.ManualWhereList != null && sbParam.ManualWhereList.Length > 0)
            {
                StringBuilder query = new StringBuilder("SELECT ");
                query.Append("`Result` AS [Results], `Unit` AS [ResultsUnitsId], `Integral_150` AS [Integral], `Sollgehalt` AS [Target], `Valid`, `Scope` AS ScopeId, `DetektorID`, `ElementNr`, `MessID`, IndexResultsPerSignal AS ElemId ");
                query.Append(" FROM ResultsPerSignal RPS");

                query.Append(" WHERE RPS.MessID IN " + sbParam.ManualWhereList);

                query.Append(" and Result <> -1 ");

                // first records whether any scope condition has been written: the first one opens
                // the group with "and (" and later ones join with "or ". With element 5 flagged
                // low and high this yields "and ((RPS.ElementNr = 5 and RPS.Scope = <low value> )
                // or (RPS.ElementNr = 5 and RPS.Scope = <high value> ) )". If no flag is set, no
                // group is added and rows are filtered only by measurement ID.
                bool first = true;

                foreach (ElementInfo eInfoActive in sbParam.GetElemInfoActive)
                {
                    if (eInfoActive.ElemLow == true)
                    {
                        query.AppendFormat(" {0}(RPS.ElementNr = {1} and RPS.Scope = {2} )", first ? "and (" : "or ", eInfoActive.ElementNR, eInfoActive.GetLowDBValue);
                        if (first) first = false;
                    }
                    if (eInfoActive.ElemHigh == true)
                    {
                        query.AppendFormat(" {0}(RPS.ElementNr = {1} and RPS.Scope = {2} )", first ? "and (" : "or ", eInfoActive.ElementNR, eInfoActive.GetHighDBValue);
                        if (first) first = false;
                    }
                }

                if (!first)
                    query.Append(" ) ");

                query.Append(" ORDER BY RPS.IndexResultsPerSignal");

                OleDbCommand command = new OleDbCommand(query.ToString(), Connection);

                try
                {
                    LoadDataSet(dataSet, command);
                }
                catch (DataTierException de)
                {
                    throw new DataTierException("Failed Loading Sample Data", de);
                }
            }

		}


        public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
		{
            
		}

        public bool ValidateData(int RecordId)
        {
            return false;
        }

		#endregion
	}
}
