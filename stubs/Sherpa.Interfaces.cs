// Stand-in for the host program's framework (Sherpa.DataTierInterface, Sherpa.BSTierInterface):
// the interfaces and event arguments between the host and an add-in's tiers. The host is not to
// be had, so this plain replacement lets the add-in run.
using System;
using System.Data;
using System.IO;

namespace Sherpa.DataTierInterface
{
    public interface IGetData
    {
        void GetSessionData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam);
        void GetBrowserData(DataSet dataSet, Sherpa.BSTierInterface.ISetupParams brParam);
        bool ValidateData(int RecordId);
        bool RestrictConnectionErrorMsg { get; set; }
    }

    public interface IGenPurpose
    {
        void TestConnection();
        bool RestrictConnectionErrorMsg { get; set; }
    }

    public interface ITopos
    {
        IGenPurpose GetGenPurpose();
    }

    public interface ICFR21 { }
    public interface IJournal { }
    public interface IUser { }
}

namespace Sherpa.BSTierInterface
{
    /// <summary>A tier's query settings, saved with the host's session.</summary>
    public interface ISetupParams
    {
        bool ParamsSave { get; }
        void Save(Stream stream);
    }

    public delegate void MonNewDataHandler(MonitorDataEventArg e);
    public delegate void MonMessageHandler(MonitorMsgEventArg e);
    public delegate void MonPendingCntHandler(MonitorStatEventArg e);

    /// <summary>The calls through which the host drives a monitor tier.</summary>
    public interface IMonitor
    {
        bool SetNewDataDelegate(MonNewDataHandler newdata);
        bool SetMessageDelegate(MonMessageHandler messageHandle);
        bool SetPendingCntDelegate(MonPendingCntHandler cntHandler);
        bool SetupMonitorQuery();
        void SetupMonitor(bool isMonRT, int interval, int sampleCnt);
        bool StartMonitoring();
        bool StopMonitoring();
        bool MonitorStatus();
        bool GetMonitorDataUI();
        bool GetMonitorDataPending();
        void MonitorDispose();
    }

    public interface IMonitorBrowser
    {
        void MonitorSaveBrParams(DataSet ds);
    }

    /// <summary>eMonitorGetData: the tier's DataSet holds the new samples;
    /// eMonitorAppendData: the host is to call GetMonitorDataUI to append them.</summary>
    public enum MonitorAcqType { eMonitorGetData, eMonitorAppendData }

    public class MonitorDataEventArg : EventArgs
    {
        public MonitorAcqType AcqType { get; private set; }
        public bool DataPending { get; private set; }

        public void Init(MonitorAcqType acqType, bool dataPending)
        {
            AcqType = acqType;
            DataPending = dataPending;
        }
    }

    public class MonitorMsgEventArg : EventArgs
    {
        public MonitorMsgEventArg(string msg) : this(msg, false) { }

        public MonitorMsgEventArg(string msg, bool isSampleStatus)
        {
            Message = msg;
            IsSampleStatus = isSampleStatus;
        }

        public MonitorMsgEventArg(Exception ex) : this(ex.Message, false)
        {
            Exception = ex;
        }

        public string Message { get; private set; }
        public bool IsSampleStatus { get; private set; }
        public Exception Exception { get; private set; }
    }

    public class MonitorStatEventArg : EventArgs
    {
        public MonitorStatEventArg(int pendingCount)
        {
            PendingCount = pendingCount;
        }

        public int PendingCount { get; private set; }
    }
}
