/*
 * Exercises the monitor tier of one instrument without an OLE DB connection: its setup dialog,
 * saving and loading a query with column filters, the message delegate, and start and stop without
 * a connection. Each test takes a fresh tier from a new AddInManager. It gets the monitor from
 * that tier's GetDepSessionObject, so the monitor works on the tier's own session. NewQuery builds
 * the common starting query: one user, Oxygen with low scope as the only active element, and two
 * filters, one on a text value with an apostrophe and one on a number.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Xunit;

namespace DrariLix.Data.Tests
{
    /// <summary>The monitor data types as far as they run without OLE DB.</summary>
    public class MonitorTests
    {
        private static BSTier Tier()
        {
            return new AddInManager().GetBSTier(new BSTierInfo("Monitor G8 Galileo Samples Database"));
        }

        private static MonitorBrowserParam NewQuery(BSTier tier)
        {
            // The tests expect this object to become the tier's SessionParams, which the monitor
            // then reads.
            MonitorBrowserParam param = (MonitorBrowserParam)tier.NewSession();
            param.UserPropAdd("anna");
            ((ElementInfo)param.GetElemInfoAll[0]).ElemLow = true;
            // Flags are set on the full element list first; InitializeActiveElem then rebuilds the
            // active list from them, so only Oxygen is active.
            param.InitializeActiveElem();
            param.FilterList.Add(new ColFilter("User", "=", "O'Neil"));
            // A double value, so the built filter writes it as an unquoted number, 10.5.
            param.FilterList.Add(new ColFilter("AnalysisTime", ">", 10.5));
            return param;
        }

        [Fact]
        public void SetupMonitorQuery_OK_SavesTheQueryWithItsFilters()
        {
            BSTier tier = Tier();
            MonitorBrowserParam param = NewQuery(tier);
            DialogResult result = DialogResult.None;
            bool sampleCodeShown = true, getAllShown = true;

            // SetupMonitorQuery blocks on its modal dialog; the actions run from the Dialogs
            // timer, and the bool it returns is the result of this call.
            bool changed = Dialogs.Run(() => ((IMonitor)tier.GetDepSessionObject()).SetupMonitorQuery(), dialog =>
            {
                // Visibility is read before OK is clicked. The monitor form is expected to hide
                // both the sample code box and the Get All button.
                sampleCodeShown = Dialogs.Find<TextBox>(dialog, "txtSampleCode").Visible;
                getAllShown = Dialogs.Find<Button>(dialog, "btnGetAll").Visible;
                Dialogs.Find<CheckBox>(dialog, "chkElem3High").Checked = true;
                // After OK the dialog result is read back. It is expected to be Cancel, while the
                // call's return value still reports a change.
                Dialogs.Find<Button>(dialog, "btnOK").PerformClick();
                result = dialog.DialogResult;
            });

            Assert.True(changed);
            Assert.Equal(DialogResult.Cancel, result);
            Assert.False(sampleCodeShown);
            Assert.False(getAllShown);
            Assert.Same(param, tier.SessionParams);
            // Two active elements: Oxygen low from NewQuery plus the third element's high box
            // ticked in the dialog.
            Assert.Equal(2, param.GetElemInfoActive.Count);
            Assert.Equal(2, param.FilterList.Count);
        }

        [Fact]
        public void SetupMonitorQuery_OK_DropsAnEmptyFilterList_AndCancelGivesBackTheQuery()
        {
            BSTier tier = Tier();
            MonitorBrowserParam param = NewQuery(tier);
            IMonitor monitor = (IMonitor)tier.GetDepSessionObject();

            // Cancel returns false and puts a restored copy of the query into SessionParams, so
            // the tier holds an equal query but no longer the same object.
            Assert.False(Dialogs.Run(() => monitor.SetupMonitorQuery(), dialog => Dialogs.Find<Button>(dialog, "btnCancel").PerformClick()));
            MonitorBrowserParam restored = (MonitorBrowserParam)tier.SessionParams;
            Assert.NotSame(param, restored);
            Assert.Equal(new[] { "anna" }, restored.UserPropList());
            Assert.Equal("Oxygen", ((ElementInfo)Assert.Single(restored.GetElemInfoActive)).GetElement);
            Assert.Equal(2, restored.FilterList.Count);

            // With the filter list cleared, OK is expected to store no filter column names at all,
            // so FilterColNames gives null rather than an empty array.
            restored.FilterList.Clear();
            Assert.True(Dialogs.Run(() => monitor.SetupMonitorQuery(), dialog => Dialogs.Find<Button>(dialog, "btnOK").PerformClick()));
            Assert.Null(restored.FilterList.FilterColNames());
        }

        [Fact]
        public void MonitorBrowserParam_KeepsItsFiltersThroughSaveAndLoad()
        {
            // Saving and reopening through the tier must keep both filters in their order.
            MonitorBrowserParam loaded = RoundTrip(NewQuery(Tier()));

            Assert.Equal(new[] { "User", "AnalysisTime" }, loaded.FilterList.FilterColNames());
            string filter = loaded.FilterList.BuildDataViewFilters();
            // The apostrophe is doubled and the number stays unquoted, as DataView filter syntax
            // needs.
            Assert.Equal("[User] = 'O''Neil' AND [AnalysisTime] > 10.5", filter);
            DataTable samples = new DataTable();
            samples.Columns.Add("User", typeof(string));
            samples.Columns.Add("AnalysisTime", typeof(double));
            samples.Rows.Add("O'Neil", 12.0);
            samples.Rows.Add("O'Neil", 9.0);
            samples.Rows.Add("anna", 12.0);
            // Only the first row passes: the second fails AnalysisTime > 10.5 with 9.0, and the
            // third fails on the user.
            Assert.Single(new DataView(samples, filter, null, DataViewRowState.CurrentRows));

            MonitorBrowserParam empty = (MonitorBrowserParam)Tier().NewSession();
            Assert.Empty(empty.FilterList);
            // A query saved with no filters reopens with null column names, the same as OK gives
            // for an empty list.
            Assert.Null(RoundTrip(empty).FilterList.FilterColNames());
        }

        private static MonitorBrowserParam RoundTrip(MonitorBrowserParam param)
        {
            MemoryStream stream = new MemoryStream();
            param.Save(stream);
            // Rewound so OpenSession reads from the start of what Save wrote.
            stream.Position = 0;
            return (MonitorBrowserParam)Tier().OpenSession(stream);
        }

        [Fact]
        public void MessagesAndSampleStatusReachTheMessageDelegate()
        {
            BSTier tier = Tier();
            IMonitor monitor = (IMonitor)tier.GetDepSessionObject();
            List<MonitorMsgEventArg> messages = new List<MonitorMsgEventArg>();

            // Only the first registration succeeds; the second returns false and keeps
            // messages.Add, as the count of two below shows.
            Assert.True(monitor.SetMessageDelegate(messages.Add));
            Assert.False(monitor.SetMessageDelegate(e => { }));
            tier.AddMonitorMessage("check the filter");
            tier.AddMonitorSampleStatus("sample 12 done");

            Assert.Equal(2, messages.Count);
            Assert.Equal("check the filter", messages[0].Message);
            // IsSampleStatus tells the two kinds apart: false for AddMonitorMessage and true for
            // AddMonitorSampleStatus.
            Assert.False(messages[0].IsSampleStatus);
            Assert.Equal("sample 12 done", messages[1].Message);
            Assert.True(messages[1].IsSampleStatus);
        }

        [Fact]
        public void StartMonitoring_WithoutAConnection_DoesNotStart()
        {
            BSTier tier = Tier();
            MonitorBrowserParam param = (MonitorBrowserParam)tier.NewSession();
            IMonitor monitor = (IMonitor)tier.GetDepSessionObject();
            List<MonitorMsgEventArg> messages = new List<MonitorMsgEventArg>();
            monitor.SetMessageDelegate(messages.Add);
            // No Connect call is made, so every step that needs the database must fail.
            monitor.SetupMonitor(false, 1, 1);

            // Without a connection both the start and the status report false.
            Assert.False(monitor.StartMonitoring());
            Assert.False(monitor.MonitorStatus());
            Assert.False(monitor.GetMonitorDataPending());
            // Cleared so that the single message checked below comes only from the pending check.
            messages.Clear();
            param.SampleIDs.Add(5);
            // A queued sample ID makes the pending check try to read instrument data. That read
            // fails, sends one error message and leaves the ID in the queue.
            Assert.False(monitor.GetMonitorDataPending());
            Assert.Equal("Failed getting instrument Data", Assert.Single(messages).Message);
            Assert.Equal(new object[] { 5 }, param.SampleIDs.ToArray());
            // Stop returns false because monitoring never started, and MonitorDispose must still
            // run without error.
            Assert.False(monitor.StopMonitoring());
            monitor.MonitorDispose();
        }
    }
}
