/*
 * Polls a data source on a timer for rows newer than the last processed ID and collects their
 * MessID values as pending sample IDs. Once enough IDs are pending, it loads the full data set and
 * notifies a subscriber through a delegate. StartMonitoring syncs the last processed ID to the
 * newest existing row and enables the timer. Each OnTimedEvent tick gathers IDs, optionally
 * filters them through a DataView, and then fetches through GetMonitorData once the requested
 * count is reached. Busy flags and mGetDataLock keep ticks and UI-triggered fetches from
 * overlapping on the shared SampleIDs list. Errors are counted and reported through the message
 * delegate only while the count stays below a limit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Timers;

using Topos.TPDBConnection;
using Topos.TPDataTier;
using Topos.ToposExceptions;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Sherpa.DataTierInterface;

namespace DrariLix.Data
{
    // -- BSTier
    public class BSTMonitor : BSTSample, IMonitor, IMonitorBrowser
    {
        /// <summary>
        /// These three are set only after a provider exists. EstablishProvider casts the base
        /// provider, and EstablishDataTiers pulls the two interfaces from it. Until then they are
        /// null, and StartMonitoring skips all of its work.
        /// </summary>
        private IGetDataMonitor mIGetMonitorDataSample; // This is a copy of a generic data sample interface
        private IGenPurpose mIGen; // This is a copy of a General Purpose interface
        private ProviderAccessJuwe mProviderJuwe; // This is a copy of JUWWES provider

        /// <summary>
        /// Holds the filter list, the element info and the SampleIDs list that collects pending
        /// MessID values between fetches. It is replaced by a new object whenever parameters are
        /// read from a stream.
        /// </summary>
        private MonitorBrowserParam mMonBrwParam;
        /// <summary>
        /// Snapshot of the parameters taken before the query dialog opens, so an unchanged dialog
        /// result can restore them. It is closed and set to null before SetupMonitorQuery returns.
        /// </summary>
        private Stream mSaveBrwParams;

        /// <summary>
        /// Polling timer whose Enabled flag decides whether monitoring runs. StartMonitoring,
        /// StopMonitoring and MonitorStatus copy that flag into mIsMonitorStarted. Elapsed runs on
        /// pool threads, so ticks can run alongside UI calls.
        /// </summary>
        private Timer mMonitorDB;
        /// <summary>
        /// Scratch table for GetLastRow on each tick; it is cleared before every use.
        /// </summary>
        private DataTable mLastTbl;
        /// <summary>
        /// Receives each tick's range of new rows and is also the table the filter DataView reads
        /// in ApplyFilters.
        /// </summary>
        private DataTable mMonTbl;
        private DataSet mDS;
        /// <summary>
        /// Non-null only when SetupMonitor found a non-empty filter list. A null view means every
        /// new ID is taken; otherwise ApplyFilters decides.
        /// </summary>
        private DataView mDataView;

        /// <summary>
        /// When true, each tick treats the newest ID as one past mLastProcID, and mLastProcID is
        /// reset to mTestLastId after delivery, so the same range is replayed every cycle.
        /// </summary>
        private bool mTest;
        private int mTestLastId = -1;
        /// <summary>
        /// Number of pending IDs needed before a tick fetches data; SetupMonitor forces it to 1 in
        /// real-time mode. It is also the threshold for backlog warnings.
        /// </summary>
        private int mRequestedSampleCnt;
        /// <summary>
        /// Highest row ID already gathered, or -1 before any sync. Each tick requests the rows
        /// between this value and the newest ID, then advances it.
        /// </summary>
        private int mLastProcID = -1;
        /// <summary>
        /// SampleIDs count at the end of the previous tick. Pending-count updates and backlog
        /// warnings fire only when the list has grown past it.
        /// </summary>
        private int mLastEvalSampleCnt;
        /// <summary>
        /// Error counter shared by every failure path. With a limit of 5, only counts 1 to 4 send a
        /// message, so reporting stops until a fetch attempt or StartMonitoring resets the counter
        /// to 0.
        /// </summary>
        private int mErrorOverrunCnt;
        private int mErrorOverrunMax = 5;
        /// <summary>
        /// mDataEvalInProgress marks a tick that is gathering new rows, and mGetDataInProgress
        /// marks a running data fetch. mProcessingData covers the fetch plus the subscriber
        /// callback.
        /// </summary>
        private bool mDataEvalInProgress;
        private bool mGetDataInProgress;
        private bool mProcessingData;

        /// <summary>
        /// mGetDataLock guards SampleIDs while IDs are added and while a fetch runs and then clears
        /// them. mMsgLock serializes calls into the message handler.
        /// </summary>
        private object mGetDataLock;
        private object mMsgLock;
        /// <summary>
        /// A single instance is reused for every new-data notification; Init resets its fields
        /// before each call.
        /// </summary>
        private MonitorDataEventArg mMonitorDataEventArg;

        /// <summary>
        /// Each handler can be set only once; the Set methods return false after that.
        /// </summary>
        private MonNewDataHandler mDelegateNewData;
        private MonMessageHandler mDelegateMessage;
        private MonPendingCntHandler mDelegatePendingCnt;

        #region " C'Tor "    

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inst"></param>
        public BSTMonitor(JuweUtils.Instrument inst)
            : base(inst)
        {
            // Monitor mode turns off the base delete, requery and append switches and starts
            // stopped and not in real-time mode.
            mDeleteEnabled = false;
            mRequeryEnable = false;
            mAppendEnable = false;
            mIsMonitorMode = true;
            mIsMonitorRT = false;
            mIsMonitorStarted = false;

            // Debugging switch to set Monitor as a local cyclical buffer
            mTest = false;

            mLastTbl = new DataTable();
            mMonTbl = new DataTable();
            mDS = new DataSet();
            mGetDataLock = new object();
            mMsgLock = new object();
            mMonitorDataEventArg = new MonitorDataEventArg();

            // These starting intervals are only defaults, because SetupMonitor overwrites the
            // interval with its own value in seconds.
            if(mTest)
                mMonitorDB = new Timer(6000);
            else
                mMonitorDB = new Timer(4000);

            // Elapsed is the only driver of polling; the timer stays disabled until
            // StartMonitoring enables it.
            mMonitorDB.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        #endregion  // C'Tor


        #region " Public Methods "

        /// <summary>
        /// 
        /// </summary>
        /// <param name="disposing"></param>
        protected void Dispose(bool disposing)
        {
            // The timer is disabled before it is released so that no further Elapsed events are
            // raised. When disposing is false, nothing happens.
            if(disposing && mMonitorDB != null)
            {
                mMonitorDB.Enabled = false;
                mMonitorDB.Close();
                mMonitorDB.Dispose();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tbl"></param>
        /// <param name="idColName"></param>
        /// <returns></returns>
        private string BuildManualWhereList(DataTable tbl, string idColName)
        {
            StringBuilder strBuild = null;
            int idColIndex = -1;

            if(tbl.Rows.Count > 0)
            {
                idColIndex = tbl.Columns.IndexOf(idColName);
                if(idColIndex != -1)
                {
                    foreach(DataRow tr in tbl.Rows)
                    {
                        string idValue = Convert.ToString(tr[idColIndex]).Replace("'", "''");
                        if(strBuild == null)
                        {
                            strBuild = new StringBuilder();
                            strBuild.AppendFormat(" ('{0}'", idValue);
                        }
                        else
                            strBuild.AppendFormat(",'{0}'", idValue);
                    }
                    strBuild.Append(") ");
                    return strBuild.ToString();
                }
            }

            return null;
        }

        #endregion // Public Methods


        #region " Overrides "

        /// <summary>
        /// 
        /// </summary>
        protected override void EstablishDataTiers()
        {
            // Without a provider, the data-tier interfaces stay null and the base setup is
            // skipped, so EstablishProvider has to succeed first.
            if(mProviderJuwe != null)
            {
                mIGetMonitorDataSample = mProviderJuwe.GetMonitorSample();
                mIGen = mProviderJuwe.GetGenPurpose();
                base.EstablishDataTiers();
            }
        }

        protected override IBSTierSetup InvokeBSTierSetup()
        {
            // -- Sample browser looks after itself for now
            return null;
        }

        protected override ISetupParams EstablishSetupParams()
        {
            // The same object becomes both mMonBrwParam and the base mISetupParams, so filter and
            // sample-ID changes made through one are seen through the other.
            mMonBrwParam = new MonitorBrowserParam();
            mMonBrwParam.InitializeElemInfo(mInstrument);
            mISetupParams = mMonBrwParam;
            return mISetupParams;
        }

        protected override ISetupParams EstablishSetupParams(Stream stream)
        {
            try
            {
                // Reads parameters written by MonitorBrowserParam.Save, with SessionParamsBinder
                // controlling how serialized type names resolve. Every listed exception is
                // rethrown as a BSTierException with the same message, so callers handle a single
                // type.
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new SessionParamsBinder();
                mMonBrwParam = (MonitorBrowserParam)formatter.Deserialize(stream);

                // A null root object is treated like any other read failure.
                if (mMonBrwParam == null)
                    throw new BSTierException("Failed reading Query Parameters");

                mMonBrwParam.InitializeElemInfo(mInstrument);
            }
            catch (System.Runtime.Serialization.SerializationException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }
            catch (System.SystemException ex)
            {
                throw new BSTierException("Failed reading Query Parameters", ex);
            }

            // Reached only after a successful read, so the base parameters follow the newly read
            // object.
            if (mMonBrwParam != null)
                mISetupParams = mMonBrwParam;
            
            return mISetupParams;
        }

        protected override void EstablishDepSessionObjects()
        {
            // -- Nothing for now
        }


        /// <summary>
        /// 
        /// </summary>
        public override void EstablishProvider(DBConnection dbCon)
        {
            // The base resolves ProviderRef from the connection. A provider of another type fails
            // the cast with InvalidCastException before the null check is reached.
            base.EstablishProvider(dbCon);

            mProviderJuwe = (ProviderAccessJuwe)ProviderRef;
            if (mProviderJuwe == null)
                throw new BSTierException("Failed to get a valid database provider");
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override DataSet GetData()
        {
            // Not a valid method for this BSTier, use GetMonitorDataUI instead
            return new DataSet();
        }     

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sampleIDs"></param>
        /// <param name="sampleIdIndex"></param>
        private void ApplyFilters(ArrayList sampleIDs, int sampleIdIndex)
        {
            // Adds to sampleIDs the sampleIdIndex value of each mMonTbl row that passes the filter
            // list's expression. If any filter column is missing from mMonTbl, the whole batch is
            // dropped rather than passed unfiltered, and a null column list also adds nothing.
            bool filtersValid = true;

            string[] filterColNames = mMonBrwParam.FilterList.FilterColNames();
            if (filterColNames != null)
            {
                foreach (string colName in filterColNames)
                {
                    if (!mMonTbl.Columns.Contains(colName))
                    {
                        // Table doesn't contain the Filter list column name, 
                        // a good indication the Filter list doesn't match the instrument 
                        // and isn't a valid filter list
                         filtersValid = false;
                         break;
                    }
                }

                if (filtersValid)
                {
                    // The view holds the table only while filtering, and the finally block
                    // detaches it and clears RowFilter so that no stale state carries into the
                    // next tick.
                    mDataView.Table = mMonTbl;
                    try
                    {
                        // String and Enum filters
                        string filter = mMonBrwParam.FilterList.BuildDataViewFilters();
                        // An invalid expression throws here or when Count evaluates the rows, and
                        // either case lands in the catches below.
                        mDataView.RowFilter = filter;

                        if (mDataView.Count > 0)
                        {
                            for (int rIdx = 0; rIdx < mDataView.Count; rIdx++)
                            {
                                sampleIDs.Add(mDataView[rIdx][sampleIdIndex]);
                            }
                        }
                    }
                    catch (EvaluateException ex)
                    {
                        // A filter error drops this batch's IDs, and mLastProcID has already
                        // advanced, so those rows are not read again.
                        mErrorOverrunCnt++;
                        if (mErrorOverrunCnt < mErrorOverrunMax)
                            SendMonitorMessage(new MonitorMsgEventArg("Monitor Filter - Invalid Expression " + ex.Message));
                    }
                    catch (DataException ex)
                    {
                        mErrorOverrunCnt++;
                        if (mErrorOverrunCnt < mErrorOverrunMax)
                            SendMonitorMessage(new MonitorMsgEventArg("Monitor Filter - " + ex.Message));
                    }
                    catch (SystemException ex)
                    {
                        mErrorOverrunCnt++;
                        if (mErrorOverrunCnt < mErrorOverrunMax)
                            SendMonitorMessage(new MonitorMsgEventArg("Monitor Filter - " + ex.Message));
                    }
                    finally
                    {
                        mDataView.RowFilter = null;
                        mDataView.Table = null;
                    }
                }
            }
        }       


        /// <summary>
        /// 
        /// </summary>
        /// <param name="o"></param>
        /// <param name="e"></param>
        private void OnTimedEvent(object o, ElapsedEventArgs e)
        {
            // Each tick has two phases. The first gathers the IDs of rows newer than mLastProcID.
            // The second fetches data and notifies the subscriber when enough IDs are pending and
            // nothing is busy, or otherwise may warn about a backlog.
            int rc = -1;

            // Gathering is skipped while an earlier gather or any fetch is still running, for
            // example when a tick overlaps a long GetMonitorDataUI call.
            if (!mDataEvalInProgress && !mGetDataInProgress)
            {
                try
                {
                    mDataEvalInProgress = true;
                    mLastTbl.Clear();
                    // GetLastRow returns the newest row's ID. When that ID is not above
                    // mLastProcID, there is nothing new to gather.
                    rc = mIGetMonitorDataSample.GetLastRow(mLastTbl, mISetupParams);
                    if (mTest)
                        rc = mLastProcID + 1;

                    if (rc > mLastProcID)
                    {
                        mMonTbl.Clear();
                        // For example, with mLastProcID at 120 and a newest ID of 125, the range
                        // bounded by 120 and 125 is read. mLastProcID moves to 125 only after the
                        // read succeeds, so a failed read is retried on the next tick.
                        int recCnt = mIGetMonitorDataSample.GetDataRowRange(mMonTbl, mISetupParams, mLastProcID, rc);
                        mLastProcID = rc;

                        if (recCnt > 0 && mMonBrwParam != null &&
                            mMonTbl != null && mMonTbl.Rows.Count > 0)
                        {
                            // Without a MessID column, the rows add nothing, even though
                            // mLastProcID has already advanced.
                            int idIndex = mMonTbl.Columns.IndexOf("MessID");  // MessId
                            if (idIndex != -1)
                            {
                                // The lock prevents a concurrent fetch, which clears SampleIDs
                                // under the same lock, from interleaving with these additions.
                                lock (mGetDataLock)
                                {
                                    if (mDataView == null)
                                    {
                                        foreach (DataRow rec in mMonTbl.Rows)
                                        {
                                            mMonBrwParam.SampleIDs.Add(rec[idIndex]);
                                        }
                                    }
                                    else
                                    {
                                        // Filter list defined
                                        ApplyFilters(mMonBrwParam.SampleIDs, idIndex);
                                    }
                                }

                                // A pending-count update is sent only when batching (requested
                                // count above 1) and the list grew since the last tick. For
                                // example, with 10 requested, 3 last time and 7 now, the update
                                // reports 7.
                                if (mDelegatePendingCnt != null && mRequestedSampleCnt > 1 &&
                                    mMonBrwParam.SampleIDs.Count > mLastEvalSampleCnt)
                                    mDelegatePendingCnt(new MonitorStatEventArg(mMonBrwParam.SampleIDs.Count));
                            }
                        }
                    }
                    // Each catch below also clears this flag, so the next tick can gather again.
                    mDataEvalInProgress = false;
                }
                catch (DataTierException ex)
                {
                    mErrorOverrunCnt++;
                    mDataEvalInProgress = false;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", ex)));
                }
                catch (BSTierException ex)
                {
                    mErrorOverrunCnt++;
                    mDataEvalInProgress = false;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", ex)));
                }
                catch (SystemException ex)
                {
                    mErrorOverrunCnt++;
                    mDataEvalInProgress = false;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", ex)));
                }
            }

            // Fetch when idle and the pending count has reached the request; for example, with 10
            // requested, a tick that sees 10 or more pending IDs fetches.
            if (!mDataEvalInProgress && !mGetDataInProgress && !mProcessingData && 
                mMonBrwParam.SampleIDs.Count >= mRequestedSampleCnt)
            {
                // Both flags go up before any work so that an overlapping tick or
                // GetMonitorDataPending sees the monitor as busy; the finally block lowers them on
                // every path.
                mGetDataInProgress = true;
                mProcessingData = true;
                try
                {
                    if (mDelegateNewData != null)
                    {
                        // An attempted fetch with a subscriber present resets the error budget so
                        // that later failures are reported again.
                        mErrorOverrunCnt = 0;
                        // Batch mode loads all pending samples in one fetch and announces them as
                        // a fresh data set.
                        if (!mIsMonitorRT)
                        {
                            bool gotData;
                            lock (mGetDataLock)
                            {
                                // mGetDataInProgress is lowered right after the fetch, so
                                // gathering can resume while the subscriber is still handling
                                // data; mProcessingData still blocks a second fetch.
                                gotData = GetMonitorData();
                                mGetDataInProgress = false;
                            }

                            if (gotData)
                            {
                                mMonitorDataEventArg.Init(MonitorAcqType.eMonitorGetData, false);
                                mDelegateNewData(mMonitorDataEventArg);
                            }
                            mProcessingData = false;
                        }
                        else if(mDataSet.Tables.Count == 0)
                        {
                            // No prior data, get the data 
                            // But don't increment Id
                            AppendId = 0;
                            // After this first load, mDataSet has tables, so later real-time ticks
                            // take the append branch.
                            bool gotData;
                            lock (mGetDataLock)
                            {
                                gotData = GetMonitorData();
                                mGetDataInProgress = false;
                            }

                            if (gotData)
                            {
                                mMonitorDataEventArg.Init(MonitorAcqType.eMonitorGetData, false);
                                mDelegateNewData(mMonitorDataEventArg);
                            }
                            mProcessingData = false;
                        }
                        else
                        {
                            // No fetch happens here, so SampleIDs stay pending until something
                            // that runs GetMonitorData, such as GetMonitorDataUI, loads and clears
                            // them.
                            mMonitorDataEventArg.Init(MonitorAcqType.eMonitorAppendData, true);
                            mDelegateNewData(mMonitorDataEventArg);
                            mProcessingData = false;
                        }

                        // Test replay: the last processed ID is rewound so the next tick reads the
                        // same range again.
                        if(mTest)
                            mLastProcID = mTestLastId;
                    }
                }
                catch (DataTierException ex)
                {
                    // Fetch failures share the error budget with the gathering phase.
                    mErrorOverrunCnt++;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", ex)));
                }
                catch (BSTierException ex)
                {
                    mErrorOverrunCnt++;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", ex)));
                }
                catch (SystemException ex)
                {
                    mErrorOverrunCnt++;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting Monitor Data", ex)));
                }
                finally
                {
                    mGetDataInProgress = false;
                    mProcessingData = false;
                }
            }
            else if(mMonBrwParam.SampleIDs.Count > mRequestedSampleCnt && 
                    mMonBrwParam.SampleIDs.Count > mLastEvalSampleCnt)
            {
                // Have samples pending that haven't been processed yet and have
                // been reported in the last overrun alarm
                mErrorOverrunCnt++;
                // The warning fires when no fetch ran, yet the backlog exceeds the request and
                // grew since the last tick. For example, with 5 requested, 6 last time and 8 now,
                // it warns with 8 pending. Format slot {0} is the pending count and {1} is the
                // requested count.
                if (mErrorOverrunCnt < mErrorOverrunMax)
                    SendMonitorMessage(new MonitorMsgEventArg(string.Format("Requested sample count of {1} has been exceeded and could result" +
                        " in a processing delay. Samples pending - {0}." +
                        "\nPossible causes - \n1. Something has interupted the processing of the last Monitor set of samples," +
                        " such as a request for user input, or" +
                        "\n2. Another long-running LabSpeed operation was started in a different Session, " +
                        "such as loading a large number of samples.",
                         mMonBrwParam.SampleIDs.Count, mRequestedSampleCnt)));
            }

            // This is recorded on every tick, whether or not a fetch ran, so growth is always
            // measured tick to tick.
            mLastEvalSampleCnt = mMonBrwParam.SampleIDs.Count;
        }
       

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private bool GetMonitorData()
        {
            // Calls the base GetData directly, because this class's GetData override returns an
            // empty set. On success, the result replaces mDataSet and the pending IDs are cleared.
            // On a caught failure, both are left as they were, so the same IDs are used on the
            // next fetch.
            bool status = false;

            try
            {
                mDataSet = base.GetData();                
                status = true;
            }
            catch (DataTierException ex)
            {
                mErrorOverrunCnt++;
                if (mErrorOverrunCnt < mErrorOverrunMax)
                    SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", ex)));
            }
            catch (BSTierException ex)
            {
                mErrorOverrunCnt++;
                if (mErrorOverrunCnt < mErrorOverrunMax)
                    SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", ex)));
            }
            finally
            {
                // Callers hold mGetDataLock, so this clearing cannot interleave with a tick adding
                // IDs.
                if (status && mMonBrwParam != null)
                    mMonBrwParam.SampleIDs.Clear();
            }            

            return status;
        }

        public bool GetMonitorDataUI()
        {
            // User-triggered fetch that first prepares the base for a new append (state, setup,
            // next AppendId, defaults) before loading. It does not check the busy flags on entry;
            // mGetDataLock is what orders it against a tick's fetch.
            bool status = false;

            // Update the Append Id and parameters and defaults
            // to be able to post data sample data
            base.AppendState();
            base.AppendSetup();       
            // For example, an AppendId of 2 becomes 3 before this fetch, whereas a real-time tick
            // with an empty data set sets it to 0.
            base.AppendId++;
            base.AppendDefault();

            lock (mGetDataLock)
            {                
                status = GetMonitorData();
                mGetDataInProgress = false;
            }
            return status;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool GetMonitorDataPending()
        {
            // On-demand load in batch mode only. It returns false without doing anything in
            // real-time mode, when no ID is pending, or while a fetch is running. Otherwise it
            // fetches, notifies the subscriber with a fresh data set and clears the pending IDs.
            bool status = false;

            if (!mGetDataInProgress)
            {
                if (mMonBrwParam.SampleIDs.Count > 0 && !mIsMonitorRT)
                {
                    mGetDataInProgress = true;
                    mProcessingData = true;
                    try
                    {
                        lock (mGetDataLock)
                        {    
                            // base.GetData is called directly here, and its errors are handled in
                            // this method rather than in GetMonitorData.
                            mDataSet = base.GetData();
                            mGetDataInProgress = false;
                        }

                        mMonitorDataEventArg.Init(MonitorAcqType.eMonitorGetData, false);
                        // status becomes true only after the subscriber returns, so an exception
                        // from the callback leaves the pending IDs in place for a later fetch.
                        mDelegateNewData(mMonitorDataEventArg);
                        mProcessingData = false;
                        status = true;
                    }
                    catch (DataTierException ex)
                    {
                        mErrorOverrunCnt++;
                        if (mErrorOverrunCnt < mErrorOverrunMax)
                            SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", ex)));
                    }
                    catch (BSTierException ex)
                    {
                        mErrorOverrunCnt++;
                        if (mErrorOverrunCnt < mErrorOverrunMax)
                            SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed getting instrument Data", ex)));
                    }
                    finally
                    {
                        if (status && mMonBrwParam != null)
                            mMonBrwParam.SampleIDs.Clear();
                        mGetDataInProgress = false;
                        mProcessingData = false;
                    }
                }
            }   

            return status;
        }

        #endregion // Overrides
      

        #region " IMonitor "

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override object GetDepSessionObject()
        {
            // This BSTier just gives back a copy of itself
            return this;    // Sherpa.BSTierInterface.IMonitor
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newdata"></param>
        /// <returns></returns>
        public bool SetNewDataDelegate(MonNewDataHandler newdata)
        {
            // Only the first registration takes effect. Passing null while no handler is set
            // returns true but leaves the handler unset.
            if (mDelegateNewData == null)
            {
                mDelegateNewData = newdata;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="messageHandle"></param>
        /// <returns></returns>
        public bool SetMessageDelegate(MonMessageHandler messageHandle)
        {
            // Same once-only rule as the new-data handler; SendMonitorMessage drops messages while
            // this is unset.
            if (mDelegateMessage == null)
            {
                mDelegateMessage = messageHandle;
                return true;
            }
            return false;
        }

        public bool SetPendingCntDelegate(MonPendingCntHandler cntHandler)
        {
            // Same once-only rule; without this handler, ticks send no pending-count updates.
            if (mDelegatePendingCnt == null)
            {
                mDelegatePendingCnt = cntHandler;
                return true;
            }
            return false;
        }

        public bool StartMonitoring()
        {
            // Tests the connection and resets flags and counters. It then syncs mLastProcID to the
            // newest existing row, so that only rows arriving after the start are gathered. It
            // also installs an empty data set, so the first real-time tick takes the initial-load
            // branch, and clears pending IDs. Finally it resolves element numbers and enables the
            // timer.
            try
            {
                if (mIGen != null)
                {
                    // Test the connection before we proceed
                    mIGen.TestConnection();

                    mMonTbl.Clear();
                    mGetDataInProgress = false;
                    mDataEvalInProgress = false;
                    mProcessingData = false;

                    mErrorOverrunCnt = 0;
                    mLastEvalSampleCnt = 0;

                    // Syncronize last process id. if you get a list of sample ids this is the same an past that.
                    mDataSet = new DataSet();

                    mIGetMonitorDataSample.ClearSQLStatments();

                    // Get the last ProcessId from the last row of the Monitored of field in the database
                    // If one already exists, Change the start sample.
                    int latestProcID = mIGetMonitorDataSample.GetLastRow(mMonTbl, mISetupParams);
                    // When GetLastRow returns -1, the previous mLastProcID is kept, which is -1 on
                    // a fresh instance.
                    if (latestProcID != -1)
                        mLastProcID = latestProcID;

                    if (mTest)
                        mLastProcID = mTestLastId;

                    // Look up Element info NRs
                    if (mMonBrwParam != null)
                    {
                        // IDs left pending from an earlier run are discarded.
                        mMonBrwParam.SampleIDs.Clear();

                        IGetData dit = mProviderJuwe.GetDetectorInfo();
                        // Each active element's number is looked up by its symbol through the
                        // detector-info tier, which is cast to AccessDetektorInfo for the call.
                        if (dit != null && mMonBrwParam.GetElemInfoActive != null && mMonBrwParam.GetElemInfoActive.Count > 0)
                        {
                            foreach (ElementInfo elemInfo in mMonBrwParam.GetElemInfoActive)
                            {
                                elemInfo.ElementNR = ((AccessDetektorInfo)dit).GetElementNrID(elemInfo.GetSymbol);
                            }
                        }
                    }

                    // The timer is enabled only after every step above has succeeded.
                    mMonitorDB.Enabled = true;
                }
            }
            catch (DataTierException ex)
            {
                // Only DataTierException is handled here; in that case the timer stays as it was
                // and the failure goes to the message handler.
                if(mDelegateMessage != null)
                    SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Database Test Connection failure, Make sure SQL Server is running and there are no network problems", ex)));
            }
            finally
            {
                // Keeps mIsMonitorStarted equal to the timer state, whether the start succeeded,
                // failed or was skipped.
                mIsMonitorStarted = mMonitorDB.Enabled;
            }
            
            return mMonitorDB.Enabled;
        }
       
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StopMonitoring()
        {
            // Disabling stops future ticks, but a tick already running on a pool thread still runs
            // to the end. The method returns false.
            mMonitorDB.Enabled = false;
            mIsMonitorStarted = false;
            return mMonitorDB.Enabled;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool MonitorStatus()
        {
            // Re-syncs the flag from the timer, which is the single source of truth.
            mIsMonitorStarted = mMonitorDB.Enabled;
            return mMonitorDB.Enabled;            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="isMonRT"></param>
        /// <param name="interval"></param>
        /// <param name="sampleCnt"></param>
        public void SetupMonitor(bool isMonRT, int interval, int sampleCnt)
        {
            // interval is given in seconds; for example, 5 gives 5000 ms.
            mMonitorDB.Interval = interval * 1000;
            mIsMonitorRT = isMonRT;
            mRequestedSampleCnt = sampleCnt;
            // Real-time mode fetches as soon as one ID is pending, whatever sampleCnt was.
            if (isMonRT)
                mRequestedSampleCnt = 1;

            mDataView = null;

            // Build a data view filter if there are filters to apply
            if (mMonBrwParam.FilterList != null &&
                mMonBrwParam.FilterList.Count > 0)
            {
                // The view gets its table only inside ApplyFilters; a null or empty filter list
                // leaves mDataView null, so every new ID is taken.
                mDataView = new DataView();
            }            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool SetupMonitorQuery()
        {
            // Opens the filter dialog modally. The parameters are saved to a memory stream
            // beforehand, so that when GetChangeStatus reports no change they are reloaded from
            // the stream and any edits the dialog made to the shared object are undone.
            MonitorBrowserDlg monitorSiftDlg = new MonitorBrowserDlg(this, mISetupParams, this);

                     
            mSaveBrwParams = new MemoryStream();
            mMonBrwParam.Save(mSaveBrwParams);

            // Send the current state to the dialog
            monitorSiftDlg.FilterList = mMonBrwParam.FilterList;
            
            monitorSiftDlg.ShowDialog();            
            bool status = monitorSiftDlg.GetChangeStatus();
            monitorSiftDlg.Dispose();

            // For example, if the user edits the filter list and then cancels, status is false and
            // the stream is non-empty, so the saved parameters replace the edited ones.
            if (status == false && mSaveBrwParams != null && mSaveBrwParams.Length > 0)
            {
                try
                {
                    // Reload Sample Browser with saved parameters since the user cancelled
                    mSaveBrwParams.Position = 0;
                    // Reloading creates a new MonitorBrowserParam, so the edited object is no
                    // longer used by the monitor.
                    BaseISetupParams = EstablishSetupParams(mSaveBrwParams);
                }
                catch (BSTierException ex)
                {
                    mErrorOverrunCnt++;
                    mDataEvalInProgress = false;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed restoring Monitor browser parameters", ex)));
                }
                catch (SystemException ex)
                {
                    mErrorOverrunCnt++;
                    mDataEvalInProgress = false;
                    if (mErrorOverrunCnt < mErrorOverrunMax)
                        SendMonitorMessage(new MonitorMsgEventArg(new BSTierException("Failed restoring Monitor browser parameters", ex)));
                }
                finally
                {
                    if (mSaveBrwParams != null)
                    {
                        mSaveBrwParams.Close();
                        mSaveBrwParams = null;
                    }
                }
            }

            // Covers the changed-status path, where the finally block above did not run; the
            // stream is closed on every path.
            if (mSaveBrwParams != null)
            {
                mSaveBrwParams.Close();
                mSaveBrwParams = null;
            }

            return status;
        }

        /// <summary>
        /// Messages are dropped when no handler is set. The lock keeps calls from timer threads and
        /// UI threads from reaching the handler at the same time.
        /// </summary>
        protected void SendMonitorMessage(MonitorMsgEventArg evArg)
        {
            if(mDelegateMessage != null)
            {
                lock(mMsgLock)
                {
                    mDelegateMessage(evArg);
                }
            }
        }

        #endregion

        #region " Element List Monitor Implementation "

        /// <summary>
        /// Routes base-class messages to the same handler as the monitor's own messages.
        /// </summary>
        public override void AddMonitorMessage(string msg)
        {
            SendMonitorMessage(new MonitorMsgEventArg(msg));
        }

        /// <summary>
        /// Same as AddMonitorMessage, but the message argument is built with its second flag set to
        /// true.
        /// </summary>
        public override void AddMonitorSampleStatus(string msg)
        {
            SendMonitorMessage(new MonitorMsgEventArg(msg, true));
        }

        #endregion // Element List Monitor Implementation

        /// <summary>
        /// Public entry to Dispose(true), which disables and releases the timer.
        /// </summary>
        public void MonitorDispose()
        {
            Dispose(true);
        }
        #region " IMonitorBrowser Implementation "

        public void MonitorBrowser(DataSet ds)
        {
        }

        public void MonitorSaveBrParams(DataSet ds)
        {
            // An existing but empty filter list is removed, while a null list is left as it is.
            if (mMonBrwParam.FilterList != null && mMonBrwParam.FilterList.Count == 0)
            {
                // An empty filter list is the same as no filter list
                mMonBrwParam.DeleteFilterList();
            }
        }
        #endregion // IMonitorBrowser Implementation

    }
}
