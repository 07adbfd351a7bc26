// Stand-in for the host program's framework (Sherpa.SherpaBSTier): the base of an add-in's business
// tiers, the add-in factory interface and the browser's query parameters. The host is not to be
// had, so this plain replacement lets the add-in run; the public calls at the end of BSTier are
// the ones through which a host (here the example) drives a tier.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Sherpa.BSTierInterface;
using Topos.DatabaseTypes;
using Topos.TPDataTier;
using Topos.TPDBConnection;

namespace Sherpa.SherpaBSTier
{
    public interface IAddInMgr
    {
        BSTier GetBSTier(BSTierInfo bsTierInfo);
        ArrayList GetDataTypeList();
    }

    public class BSTierInfo
    {
        public BSTierInfo(string dataTypeName)
        {
            DataTypeName = dataTypeName;
        }

        public string DataTypeName { get; private set; }
    }

    public interface IBSTierSetup
    {
        void Execute();
        bool GetStatus();
    }

    /// <summary>What a load asks for; the older names are aliases of the newer.</summary>
    public enum AcquisitionType
    {
        LoadSession, RefreshBrowser, AppendBrowserSelection, ReplaceBrowserSelection, Monitor,
        SESSION = LoadSession, SESSION_TRYAGAIN = RefreshBrowser,
        REFRESH_MERGE = AppendBrowserSelection, REFRESH_SINGLERECORD = ReplaceBrowserSelection
    }

    public abstract class BSTier
    {
        protected bool mDeleteEnabled;
        protected bool mRequeryEnable;
        protected bool mAppendEnable;
        protected bool mRefreshEnable;
        protected bool mIsMonitorMode;
        protected bool mIsMonitorRT;
        protected bool mIsMonitorStarted;
        protected DataSet mDataSet;
        protected AcquisitionType mAcquisitionType;

        protected abstract Provider ProviderRef { get; }
        public abstract void EstablishProvider(DBConnection dbCon);
        protected abstract void EstablishDataTiers();
        protected abstract void EstablishDepSessionObjects();
        protected abstract ISetupParams EstablishSetupParams();
        protected abstract ISetupParams EstablishSetupParams(Stream stream);
        protected abstract IBSTierSetup InvokeBSTierSetup();
        protected abstract DataSet GetData();
        public abstract DataSet GetBrowserData();
        public abstract ProviderType[] GetProviderList();
        public abstract void TestConnection();

        /// <summary>A tier that cannot refresh gives nothing.</summary>
        protected virtual DataSet GetRefreshData() { return null; }
        public virtual bool HasAddinConnectionHandler() { return false; }
        /// <summary>A session object that depends on the tier, such as a monitor; none by default.</summary>
        public virtual object GetDepSessionObject() { return null; }
        /// <summary>Messages for a monitor; a tier that is none has no use for them.</summary>
        public virtual void AddMonitorMessage(string msg) { }
        public virtual void AddMonitorSampleStatus(string msg) { }

        /// <summary>The session's query parameters as the host holds them.</summary>
        protected ISetupParams BaseISetupParams { get; set; }
        /// <summary>The number of the current append; rows appended get it in their AppendId column.</summary>
        protected int AppendId { get; set; }

        /// <summary>Switches the loads to appending to mDataSet.</summary>
        protected void AppendState()
        {
            mAcquisitionType = AcquisitionType.AppendBrowserSelection;
            if (mDataSet == null)
                mDataSet = new DataSet();
        }

        /// <summary>Gives every table of mDataSet an AppendId column.</summary>
        protected void AppendSetup()
        {
            foreach (DataTable table in mDataSet.Tables)
            {
                if (!table.Columns.Contains("AppendId"))
                    table.Columns.Add("AppendId", typeof(int));
            }
        }

        /// <summary>Rows added from now on carry the current AppendId.</summary>
        protected void AppendDefault()
        {
            foreach (DataTable table in mDataSet.Tables)
            {
                if (table.Columns.Contains("AppendId"))
                    table.Columns["AppendId"].DefaultValue = AppendId;
            }
        }

        /// <summary>Adds the relation when both tables exist and it is not there yet.</summary>
        protected void AddRelation(DataSet ds, string parentTable, string parentCol, string childTable, string childCol, string name, bool nested)
        {
            if (ds.Tables.Contains(parentTable) && ds.Tables.Contains(childTable) && !ds.Relations.Contains(name))
            {
                ds.Relations.Add(name, ds.Tables[parentTable].Columns[parentCol], ds.Tables[childTable].Columns[childCol]).Nested = nested;
            }
        }

        #region calls of the host

        public void Connect(DBConnection dbCon)
        {
            EstablishProvider(dbCon);
            ProviderRef.Open(dbCon);
            EstablishDataTiers();
            EstablishDepSessionObjects();
        }

        public ISetupParams NewSession()
        {
            return BaseISetupParams = EstablishSetupParams();
        }

        public ISetupParams OpenSession(Stream stream)
        {
            return BaseISetupParams = EstablishSetupParams(stream);
        }

        /// <summary>Runs the tier's setup; true when it ended with OK or the tier has none.</summary>
        public bool Setup()
        {
            IBSTierSetup setup = InvokeBSTierSetup();
            if (setup == null)
                return true;
            setup.Execute();
            return setup.GetStatus();
        }

        public DataSet Load(AcquisitionType acquisitionType)
        {
            mAcquisitionType = acquisitionType;
            return mDataSet = GetData();
        }

        public DataSet Refresh()
        {
            DataSet ds = GetRefreshData();
            if (ds != null)
                mDataSet = ds;
            return ds;
        }

        /// <summary>The session's query parameters, to save the session.</summary>
        public ISetupParams SessionParams { get { return BaseISetupParams; } }

        /// <summary>The session's data.</summary>
        public DataSet Data { get { return mDataSet; } }

        #endregion
    }

    /// <summary>The browser's query: the date range and the chosen samples.</summary>
    [Serializable]
    public class BrowserParam : ISetupParams, ISerializable
    {
        /// <summary>The steps the browser dialog's wizard line shows.</summary>
        public enum WizIns { DateSelection, SampleCodeSelection, Apply, Select }

        private ArrayList mSampleIDs = new ArrayList();

        public BrowserParam()
        {
        }

        protected BrowserParam(SerializationInfo info, StreamingContext ctxt)
        {
            StartDate = info.GetDateTime("StartDate");
            EndDate = info.GetDateTime("EndDate");
            SampleIDs = (ArrayList)info.GetValue("SampleIDs", typeof(ArrayList));
            IsRefreshNewSamplesState = info.GetBoolean("IsRefreshNewSamplesState");
            RefDateTimeRefreshParams = (DateTimeParams)info.GetValue("RefDateTimeRefreshParams", typeof(DateTimeParams));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("StartDate", StartDate);
            info.AddValue("EndDate", EndDate);
            info.AddValue("SampleIDs", mSampleIDs);
            info.AddValue("IsRefreshNewSamplesState", IsRefreshNewSamplesState);
            info.AddValue("RefDateTimeRefreshParams", RefDateTimeRefreshParams);
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>The keys of the chosen samples; never null.</summary>
        public ArrayList SampleIDs
        {
            get { return mSampleIDs; }
            set { mSampleIDs = value ?? new ArrayList(); }
        }

        /// <summary>The date search of a refresh; null when none is set.</summary>
        public DateTimeParams RefDateTimeRefreshParams { get; set; }
        /// <summary>A refresh loads the samples added since the last load instead of a date search.</summary>
        public bool IsRefreshNewSamplesState { get; set; }

        public bool ParamsSave { get { return true; } }

        public virtual void Save(Stream stream)
        {
            new BinaryFormatter().Serialize(stream, this);
        }
    }

    /// <summary>A date search: the last number of days, the last number of weeks, or a from-to range.</summary>
    [Serializable]
    public class DateTimeParams
    {
        public enum DateSelect { Days, Weeks, Range }

        public DateSelect SelectType { get; set; }
        public int Days { get; set; } = 1;
        public int Weeks { get; set; } = 1;
        public DateTime From { get; set; } = DateTime.Today;
        public DateTime To { get; set; } = DateTime.Today.AddDays(1);
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }

        /// <summary>Computes StartDate and EndDate; false when the search gives no range.</summary>
        public bool InitStartEndDate()
        {
            DateTime now = DateTime.Now;
            if (SelectType == DateSelect.Range)
            {
                if (From > To)
                    return false;
                StartDate = From;
                EndDate = To;
                return true;
            }
            int days = SelectType == DateSelect.Weeks ? Weeks * 7 : Days;
            if (days < 1)
                return false;
            StartDate = now.AddDays(-days);
            EndDate = now;
            return true;
        }

        /// <summary>Takes the date search of a version-1 session.</summary>
        public void BackwardCompInit(string dateSelectType, int days, int weeks, DateTime start, DateTime end)
        {
            DateSelect select;
            SelectType = Enum.TryParse(dateSelectType, true, out select) ? select : DateSelect.Days;
            Days = days;
            Weeks = weeks;
            From = start;
            To = end;
        }

        public void SaveItems(SerializationInfo info)
        {
            info.AddValue("DateSelectType", SelectType.ToString());
            info.AddValue("DaysSelected", Days);
            info.AddValue("WeeksSelected", Weeks);
            info.AddValue("DateFrom", From);
            info.AddValue("DateTo", To);
        }

        public void LoadItems(SerializationInfo info)
        {
            BackwardCompInit(info.GetString("DateSelectType"), info.GetInt32("DaysSelected"), info.GetInt32("WeeksSelected"),
                info.GetDateTime("DateFrom"), info.GetDateTime("DateTo"));
        }
    }

    /// <summary>One column filter: the column, a comparison operator and the value.</summary>
    [Serializable]
    public class ColFilter
    {
        public ColFilter(string colName, string op, object value)
        {
            ColName = colName;
            Operator = op;
            Value = value;
        }

        public string ColName { get; private set; }
        public string Operator { get; private set; }
        public object Value { get; private set; }
    }

    [Serializable]
    public class ColFilterList : List<ColFilter>
    {
        /// <summary>The filtered columns; null when there is no filter.</summary>
        public string[] FilterColNames()
        {
            return Count == 0 ? null : ConvertAll(f => f.ColName).ToArray();
        }

        /// <summary>One DataView RowFilter expression for all filters, joined with AND.</summary>
        public string BuildDataViewFilters()
        {
            return string.Join(" AND ", ConvertAll(f => string.Format("[{0}] {1} {2}", f.ColName, f.Operator,
                f.Value is string ? "'" + ((string)f.Value).Replace("'", "''") + "'" : Convert.ToString(f.Value, CultureInfo.InvariantCulture))));
        }
    }
}
