/*
 * Contract for monitoring readers that find the newest sample ID, load sample rows by ID window
 * into a DataTable, and discard cached query text.
 */
using System.Data;

using Sherpa.DataTierInterface;
using Sherpa.BSTierInterface;
using Topos.TPDataTier;

namespace DrariLix.Data
{
    public interface IGetDataMonitor
    {
        int GetLastRow(DataTable tbl, ISetupParams brParam);
        int GetRowCount(DataTable tbl, ISetupParams brParam, int fromID);
        int GetDataRowRange(DataTable tbl, ISetupParams brParam, int fromID, int toID);
        void ClearSQLStatments();
        bool RestrictConnectionErrorMsg { get; set;}
    }
}
