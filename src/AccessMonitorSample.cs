/*
 * Reads sample header rows for monitoring from Results joined with ResultsPerSignal. GetLastRow
 * finds the newest MessID, and GetDataRowRange loads the samples in an ID window, filtered by
 * active element scopes, sample name, analysis type and user. The window query is built once from
 * the SampleBrowserParam and cached in fields together with its name value. Later calls vary only
 * the bounds until ClearSQLStatments discards the cache.
 */
using System;
using Topos.TPDataTier;
using System.Data;
using System.Data.OleDb;
using System.Text;

using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DrariLix.Data
{
    public class AccessMonitorSample : MSAccessOLE, IGetDataMonitor
    {
        /// <summary>
        /// Query text built on the first GetDataRowRange call that has active elements, then
        /// reused; only the range bounds change between calls. Null means it will be rebuilt.
        /// </summary>
        string mGetDataRowRangeQuery = null;
        /// <summary>
        /// Sample-name parameter value paired with the cached query; null when the query has no
        /// name filter.
        /// </summary>
        string mSampleNameValue = null;

        public AccessMonitorSample(OleDbConnection connection)
            : base(connection)
        {
            TableName = "Samples";
            PrimaryKey = "MessID";
        }

        /// <summary>
        /// Call this after changing the filter settings, because otherwise the cached query is
        /// reused and the new settings are ignored.
        /// </summary>
        public void ClearSQLStatments()
        {
            mGetDataRowRangeQuery = null;
            mSampleNameValue = null;
        }

        /// <summary>
        /// Returns the highest MessID in Results. The table is given the Samples name first, and
        /// exactly one loaded row with a MessID column is required, so an empty Results table ends
        /// in the count-reporting exception rather than a return value.
        /// </summary>
        public int GetLastRow(DataTable tbl, ISetupParams brParam)
        {
            int result = -1;

            string query = "SELECT TOP 1 MessID FROM Results R ORDER BY MessID DESC";

            OleDbCommand command = new OleDbCommand(query, Connection);

            try
            {
                tbl.TableName = TableName;
                result = LoadDataTable(tbl, command);
            }
            catch (DataTierException de)
            {
                throw new DataTierException("Failed Loading Sample Data", de);
            }

            if (result == 1 && tbl.Rows.Count == 1 && tbl.Columns.Contains("MessID"))
            {
                // The query selects only MessID, so column 0 holds that value.
                return (int)tbl.Rows[0][0];
            }

            throw new DataTierException("Get Last Sample Row resulted in counts read - " + result);        
        }

        public int GetRowCount(DataTable tbl, ISetupParams brParam, int fromID)
        {
            return -1; 
        }

        /// <summary>
        /// Loads samples whose MessID is above fromID and at most toID, so fromID 10 and toID 20
        /// reads 11 through 20. Returns the loader's count, or -1 without touching tbl when no
        /// element is active; in that case the query is tried again on the next call.
        /// </summary>
        public int GetDataRowRange(DataTable tbl, ISetupParams brParam, int fromID, int toID)
        {
            int result = -1;

            if (mGetDataRowRangeQuery == null)
            {
                SampleBrowserParam sbParam = (SampleBrowserParam)brParam;

                if (sbParam.GetElemInfoActive != null && sbParam.GetElemInfoActive.Count > 0)
                {
                    // DISTINCT collapses the identical rows that the join repeats for each
                    // matching signal of a sample.
                    StringBuilder query = new StringBuilder("SELECT DISTINCT");
                    query.Append("`DateOfUse`, `TimeOfUse`, `Probencode` AS [SampleCode1], `User`, `Einwaage` AS [Volume], ");
                    query.Append(" `Kommentar` AS [Comment], `Analysenzeit` AS [AnalysisTime], `Pfad` AS [Filename], R.MessID,`Analysentyp` AS [AnalysisTypeId], `UnitEinwaage` AS [VolumeUnitsId] ");

                    query.Append(" FROM (Results R");
                    query.Append(" INNER JOIN ResultsPerSignal RPS ON R.MessID = RPS.MessID) ");
                    query.Append(" WHERE R.MessID > @FromID AND R.MessID <= @ToID ");

                    if (sbParam.SampleName != null && sbParam.SampleName.Length > 0)
                    {
                        // A name without '*' is matched exactly; otherwise each '*' becomes the
                        // LIKE wildcard '%', so "AB*" matches every code starting with AB.
                        if (sbParam.SampleName.IndexOf('*') == -1)
                        {
                            query.Append(" and R.Probencode = @SampleName ");
                            mSampleNameValue = sbParam.SampleName;
                        }
                        else
                        {
                            string sampleName = sbParam.SampleName.Replace('*', '%');
                            query.Append(" and R.Probencode Like @SampleName ");
                            mSampleNameValue = sampleName;
                        }

                    }



                    query.Append(" and RPS.Result <> -1 ");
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

                    if (sbParam.SmplTypePropCount() > 0)
                    {
                        string analysisTypeWhereList = JuweUtils.BuildAnalysisTypeWhereList(sbParam.SampleTypeList);
                        if (analysisTypeWhereList != null)
                        {
                            query.AppendFormat(" AND R.Analysentyp IN {0} ", analysisTypeWhereList);
                        }
                    }

                    if (sbParam.UserPropCount() > 0)
                    {
                        string userListStr = JuweUtils.BuildWhereListStr(sbParam.UserList);
                        if (userListStr != null)
                        {
                            query.AppendFormat(" AND R.User IN {0} ", userListStr);
                        }
                    }

                    query.Append(" ORDER BY R.MessID");

                    mGetDataRowRangeQuery = query.ToString();
                }
            }

            if (mGetDataRowRangeQuery != null)
            {
                OleDbCommand command = new OleDbCommand(mGetDataRowRangeQuery, Connection);
                // OLE DB binds parameters by position, so they are added in the order their
                // placeholders appear in the query: the two bounds first, then the optional name.
                command.Parameters.Add("@FromID", System.Data.SqlDbType.Int).Value = fromID;
                command.Parameters.Add("@ToID", System.Data.SqlDbType.Int).Value = toID;
                if (mSampleNameValue != null)
                    command.Parameters.AddWithValue("@SampleName", mSampleNameValue);

                try
                {
                    tbl.TableName = TableName;
                    result = LoadDataTable(tbl, command);
                }
                catch (DataTierException de)
                {
                    throw new DataTierException("Failed Loading Sample Data", de);
                }
            }

            return result;
        }
    }
}
