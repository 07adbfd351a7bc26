// Stand-in for the host program's framework (Sherpa.SherpaBSTier): the browser dialog and the date
// search control that an add-in's query dialogs build on. The host is not to be had, so this plain
// replacement lets the add-in's dialogs run.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using Sherpa.BSTierInterface;

namespace Sherpa.SherpaBSTier
{
    /// <summary>Shows and edits a DateTimeParams; raises mChangeEvent on every change.</summary>
    public class DateTimeSelectorUC : UserControl
    {
        public delegate void ChangeEventHandler(object sender, EventArgs e);
        public event ChangeEventHandler mChangeEvent;

        private DateTimeParams mParams;
        private RadioButton rbDays = new RadioButton { Text = "Last days", Location = new Point(8, 8) };
        private NumericUpDown numDays = new NumericUpDown { Location = new Point(24, 32), Minimum = 1, Maximum = 3650 };
        private RadioButton rbWeeks = new RadioButton { Text = "Last weeks", Location = new Point(8, 64) };
        private NumericUpDown numWeeks = new NumericUpDown { Location = new Point(24, 88), Minimum = 1, Maximum = 520 };
        private RadioButton rbRange = new RadioButton { Text = "From - To", Location = new Point(8, 120) };
        private DateTimePicker dtFrom = new DateTimePicker { Location = new Point(24, 144), Width = 150 };
        private DateTimePicker dtTo = new DateTimePicker { Location = new Point(24, 176), Width = 150 };

        public DateTimeSelectorUC()
        {
            Controls.AddRange(new Control[] { rbDays, numDays, rbWeeks, numWeeks, rbRange, dtFrom, dtTo });
            rbDays.CheckedChanged += OnChange;
            rbWeeks.CheckedChanged += OnChange;
            rbRange.CheckedChanged += OnChange;
            numDays.ValueChanged += OnChange;
            numWeeks.ValueChanged += OnChange;
            dtFrom.ValueChanged += OnChange;
            dtTo.ValueChanged += OnChange;
        }

        public void InitializeUC(DateTimeParams dateTimeParams)
        {
            mParams = null;
            numDays.Value = Math.Max(numDays.Minimum, Math.Min(numDays.Maximum, dateTimeParams.Days));
            numWeeks.Value = Math.Max(numWeeks.Minimum, Math.Min(numWeeks.Maximum, dateTimeParams.Weeks));
            dtFrom.Value = dateTimeParams.From;
            dtTo.Value = dateTimeParams.To;
            rbDays.Checked = dateTimeParams.SelectType == DateTimeParams.DateSelect.Days;
            rbWeeks.Checked = dateTimeParams.SelectType == DateTimeParams.DateSelect.Weeks;
            rbRange.Checked = dateTimeParams.SelectType == DateTimeParams.DateSelect.Range;
            mParams = dateTimeParams;
        }

        private void OnChange(object sender, EventArgs e)
        {
            if (mParams == null)
                return;
            mParams.SelectType = rbWeeks.Checked ? DateTimeParams.DateSelect.Weeks
                : rbRange.Checked ? DateTimeParams.DateSelect.Range : DateTimeParams.DateSelect.Days;
            mParams.Days = (int)numDays.Value;
            mParams.Weeks = (int)numWeeks.Value;
            mParams.From = dtFrom.Value;
            mParams.To = dtTo.Value;
            if (mChangeEvent != null)
                mChangeEvent(this, e);
        }
    }

    /// <summary>
    /// The browser dialog: the derived dialog's query fields in PanelSelect, the result grid, and
    /// Apply (query the tier), Get All, OK and Cancel. OK and Get All put the key of the chosen
    /// (or all) rows into the session's SampleIDs.
    /// </summary>
    public abstract class BrowserDlg : Form, IBSTierSetup
    {
        private static readonly string[] WizardText = { "Set the date search", "Enter a sample code", "Press Apply", "Choose samples, then OK" };

        private BSTier mBSTier;
        private ISetupParams mSetupParams;
        private UltraGrid mGrid = new UltraGrid();
        private Panel mPanelSelect = new Panel { Dock = DockStyle.Left, Width = 230 };
        private Label mWizard = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private string[] mWizardText = (string[])WizardText.Clone();
        protected Button btnApply = new Button { Name = "btnApply", Text = "Apply" };
        protected Button btnGetAll = new Button { Name = "btnGetAll", Text = "Get All", Enabled = false };
        private Button btnOK = new Button { Name = "btnOK", Text = "OK" };
        private Button btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };

        protected BrowserDlg()
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.RightToLeft, Width = 340 };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOK, btnGetAll, btnApply });
            Panel bottom = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            bottom.Controls.AddRange(new Control[] { mWizard, buttons });
            mGrid.Dock = DockStyle.Fill;
            Controls.AddRange(new Control[] { mGrid, mPanelSelect, bottom });
            CancelButton = btnCancel;
            btnApply.Click += OnApply;
            btnGetAll.Click += delegate { Choose(true); };
            btnOK.Click += delegate { Choose(false); };
            ShowWizard();
        }

        protected BrowserDlg(BSTier bsTier, ISetupParams setupParams) : this()
        {
            mBSTier = bsTier;
            mSetupParams = setupParams;
        }

        protected Panel PanelSelect { get { return mPanelSelect; } }
        protected UltraGrid GridRef { get { return mGrid; } }
        /// <summary>The result of the last Apply.</summary>
        protected DataSet DataSetRef { get; private set; }
        public ColFilterList FilterList { get; set; }

        protected DataTable GetTable(string name)
        {
            return DataSetRef == null ? null : DataSetRef.Tables[name];
        }

        /// <summary>The column whose values go into SampleIDs.</summary>
        protected abstract string DefineManualSelectKey();
        /// <summary>The table of a result that the grid shows.</summary>
        protected abstract DataTable SelectTable(DataSet dataSet);
        /// <summary>Writes the dialog's fields into the query parameters.</summary>
        protected abstract void InitDerivedBrowserParam();
        /// <summary>Updates the dialog's fields from a new result.</summary>
        protected abstract void InitDerivedSelectionParam();

        protected void RemoveWizardInstruct(int index)
        {
            mWizardText[index] = null;
            ShowWizard();
        }

        /// <summary>The query of a monitor: no samples are picked, so there is no Get All.</summary>
        protected void InitMonitorMode(DataSet monitorData)
        {
            btnGetAll.Visible = false;
        }

        public void Execute()
        {
            ShowDialog();
        }

        public bool GetStatus()
        {
            return DialogResult == DialogResult.OK;
        }

        private void ShowWizard()
        {
            mWizard.Text = string.Join("  >  ", Array.FindAll(mWizardText, t => t != null));
        }

        private void OnApply(object sender, EventArgs e)
        {
            InitDerivedBrowserParam();
            try
            {
                DataSetRef = mBSTier.GetBrowserData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text);
                return;
            }
            mGrid.DataSource = DataSetRef == null ? null : SelectTable(DataSetRef);
            btnGetAll.Enabled = DataSetRef != null;
            InitDerivedSelectionParam();
        }

        private void Choose(bool all)
        {
            BrowserParam param = mSetupParams as BrowserParam;
            if (param != null)
            {
                param.SampleIDs.Clear();
                foreach (DataGridViewRow row in mGrid.Rows)
                {
                    DataRowView item = row.DataBoundItem as DataRowView;
                    if (item != null && (all || row.Selected))
                        param.SampleIDs.Add(item[DefineManualSelectKey()]);
                }
            }
            DialogResult = DialogResult.OK;
            InitDerivedBrowserParam();
        }
    }
}
