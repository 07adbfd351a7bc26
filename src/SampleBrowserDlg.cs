/*
 * Implements a sample browser dialog on top of BrowserDlg that filters samples by date range,
 * user, analysis type, sample code and low/high flags for up to three elements. The parameterised
 * constructor casts the setup parameter to a SampleBrowserParam and fills the controls from it.
 * InitDerivedBrowserParam writes the control state back into that object.
 * InitDerivedSelectionParam rebuilds the user and analysis-type lists from the loaded "Samples"
 * table and keeps the current choice. Change handlers only toggle the Apply and GetAll buttons,
 * and on load the designer's selection panel is moved into the base dialog's PanelSelect.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Infragistics.Win.UltraWinTabControl;

using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;


namespace DrariLix.Data
{
	/// <summary>
	/// Browser Dialog to pick samples from the database
	/// </summary>
	public  class SampleBrowserDlg : BrowserDlg
	{
		/// <summary>
		/// Sentinel first item of both combo boxes; while it is selected, InitDerivedBrowserParam
		/// adds no user or sample-type value.
		/// </summary>
		private const string mAllString = "All";
		
		/// <summary>
		/// Assigned only by the parameterised constructor, so the designer constructor leaves it
		/// null and every method that reads it needs the other constructor.
		/// </summary>
		private SampleBrowserParam mSampleBrowserParam; 

		protected Infragistics.Win.UltraWinTabControl.UltraTabControl ultraTabControl1;
		protected Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage ultraTabSharedControlsPage1;
		protected Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl1;
		protected Infragistics.Win.UltraWinTabControl.UltraTabPageControl ultraTabPageControl2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.Panel panelSelect;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cmbUser;
		private System.Windows.Forms.ComboBox cmbSampleType;
		private System.Windows.Forms.TextBox txtSampleCode;
		private System.Windows.Forms.Label lblSampleCode;
		private Sherpa.SherpaBSTier.DateTimeSelectorUC dateTimeSelectorUC1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnlElem1;
		private System.Windows.Forms.Label txtElem1;
		private System.Windows.Forms.CheckBox chkElem1Low;
		private System.Windows.Forms.CheckBox chkElem1High;
		private System.Windows.Forms.Panel pnlElem2;
		private System.Windows.Forms.Label txtElem2;
		private System.Windows.Forms.CheckBox chkElem2Low;
		private System.Windows.Forms.CheckBox chkElem2High;
		private System.Windows.Forms.Label txtElem3;
		private System.Windows.Forms.CheckBox chkElem3Low;
		private System.Windows.Forms.CheckBox chkElem3High;
		private System.Windows.Forms.Panel pnlElem3;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required constructor for the Windows Forms Designer
		/// </summary>
		public SampleBrowserDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}




		/// <summary>
		/// Constructor
		/// </summary>
		public SampleBrowserDlg(BSTier bsTier, ISetupParams smplParam): base(bsTier, smplParam)
		{
			// A cast rather than "as", so a setup parameter of another type throws
			// InvalidCastException here before any control is built.
			mSampleBrowserParam = (SampleBrowserParam)smplParam;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			dateTimeSelectorUC1.InitializeUC(mSampleBrowserParam.RefDateTimeParams);
			dateTimeSelectorUC1.mChangeEvent += new Sherpa.SherpaBSTier.DateTimeSelectorUC.ChangeEventHandler(Event_DateChanged);
			// Resets both combo boxes to the single "All" item, so the stored property lists added
			// below land at index 1 onward.
			InitSelectionParam();

			// Init User properties
			string[] propNames =mSampleBrowserParam.UserPropList();
			cmbUser.Items.AddRange(propNames);
			// With a non-empty list the first stored value replaces "All" as the initial
			// selection, e.g. users {"U1","U2"} give items {"All","U1","U2"} with "U1" selected.
			if (propNames.Length >0)
			{
				if ( cmbUser.Items.Contains( propNames[0] ))
				{
					cmbUser.SelectedItem= propNames[0];
				}
			}

			// Init Sample Type properties
			propNames = mSampleBrowserParam.SmplTypePropList();
			cmbSampleType.Items.AddRange(propNames);
			if (propNames.Length >0)
			{
				if ( cmbSampleType.Items.Contains( propNames[0] ))
				{
					cmbSampleType.SelectedItem= propNames[0];
				}
			}

			// Elements
			this.pnlElem1.Visible = false;
			// All three rows start hidden; a row is shown only when the list holds a non-null
			// ElementInfo at index 0, 1 or 2, and entries past index 2 get no row.
			this.pnlElem2.Visible = false;
			this.pnlElem3.Visible = false;
			mSampleBrowserParam.InitializeAllFromActiveElem();
			ElementInfo eleminfo;
			for ( int i=0; i<mSampleBrowserParam.GetElemInfoAll.Count; i++)
			{
				eleminfo = mSampleBrowserParam.GetElemInfoAll[i] as ElementInfo;
				if ( eleminfo != null )
				{
					if (i == 0)
					{
						this.pnlElem1.Visible = true;
						this.txtElem1.Text = eleminfo.GetElement;
						this.chkElem1Low.Checked = eleminfo.ElemLow;
						this.chkElem1High.Checked = eleminfo.ElemHigh;
					}
					else if (i == 1)
					{
						this.pnlElem2.Visible = true;
						this.txtElem2.Text = eleminfo.GetElement;
						this.chkElem2Low.Checked = eleminfo.ElemLow;
						this.chkElem2High.Checked = eleminfo.ElemHigh;
					}
					else if (i == 2)
					{
						this.pnlElem3.Visible = true;
						this.txtElem3.Text = eleminfo.GetElement;
						this.chkElem3Low.Checked = eleminfo.ElemLow;
						this.chkElem3High.Checked = eleminfo.ElemHigh;
					}
				}
			}
		}

		/// <summary>
		/// Write-only; setting true hides both the sample code text box and its label together.
		/// </summary>
		protected bool HideSampleCodeSelection
		{
			set
			{
				txtSampleCode.Visible = !value;
				lblSampleCode.Visible = !value;
			}
		}

		/// <summary>
		/// Clears both combo boxes back to just "All" and selects it; the constructor and
		/// InitDerivedSelectionParam both start from this state.
		/// </summary>
		private void InitSelectionParam()
		{
			cmbSampleType.Items.Clear();
			cmbSampleType.Items.Add(mAllString);
			cmbSampleType.SelectedIndex = 0;
			cmbUser.Items.Clear();
			cmbUser.Items.Add(mAllString);
			cmbUser.SelectedIndex = 0;
		}

		/// <summary>
		/// Key of table column that identifies the row (needed to mark rows by pressing F6 and show on main window)
		/// </summary>
		protected override string DefineManualSelectKey()
		{
			// Column whose value identifies a row in the samples table.
			return "MessID";
		}

		/// <summary>
		/// Cast table out of the DataSet
		/// </summary>
		protected override System.Data.DataTable SelectTable(DataSet dataSet)
		{
			return dataSet.Tables["Samples"];
		}

		/// <summary>
		/// Add additional data base search criteria
		/// </summary>
		protected override void InitDerivedBrowserParam()
		{
			// Clears each list before adding, so after this method the user and sample-type lists
			// each receive at most one value from the combo boxes.
			mSampleBrowserParam.InitStartEndDates();

			// User props
			mSampleBrowserParam.UserPropClear();
			if ((string)cmbUser.SelectedItem != mAllString)
			{
				mSampleBrowserParam.UserPropAdd((string)cmbUser.SelectedItem);
			}

			// Sample Type props
			mSampleBrowserParam.SmplTypePropClear();
			if ((string)cmbSampleType.SelectedItem != mAllString)
			{
				mSampleBrowserParam.SmplTypePropAdd((string)cmbSampleType.SelectedItem);
			}
			// Empty text stores null, not an empty string, as the sample name.
			if ( this.txtSampleCode.Text != null && this.txtSampleCode.Text.Length>0)
			{
				mSampleBrowserParam.SampleName = this.txtSampleCode.Text;
			}
			else
			{
				mSampleBrowserParam.SampleName = null;
			}
			// Elements
			ElementInfo eleminfo;
			// Uses the same index-to-row mapping as the constructor, so checkbox row 1 always
			// writes to element 0, row 2 to element 1 and row 3 to element 2.
			for ( int i=0; i<mSampleBrowserParam.GetElemInfoAll.Count; i++)
			{
				eleminfo = mSampleBrowserParam.GetElemInfoAll[i] as ElementInfo;
				if ( eleminfo != null )
				{
					if (i == 0)
					{
						eleminfo.ElemLow = this.chkElem1Low.Checked ;
						eleminfo.ElemHigh = this.chkElem1High.Checked; 
					}
					else if (i == 1)
					{
						eleminfo.ElemLow = this.chkElem2Low.Checked ;
						eleminfo.ElemHigh = this.chkElem2High.Checked; 
					}
					else if (i == 2)
					{
						eleminfo.ElemLow = this.chkElem3Low.Checked ;
						eleminfo.ElemHigh = this.chkElem3High.Checked; 
					}
				}
			}
			// Runs after the low/high flags above have been written back into the element infos.
			mSampleBrowserParam.InitializeActiveElem();
		}

		/// <summary>
		/// Fill the user and analysis type combo boxes from the loaded samples
		/// </summary>
		protected override void InitDerivedSelectionParam()
		{
			// remember the current selections so they can be restored after refilling the combo boxes
			string curSamplePropItem = (string)cmbUser.SelectedItem;
			string curSampleTypePropItem = (string)cmbSampleType.SelectedItem;
			// The selections must be saved first because InitSelectionParam wipes the items and
			// reselects "All".
			InitSelectionParam();
			DataTable dataTable = GetTable("Samples");
			if ( dataTable != null )
			{
				object obj;
				int index = dataTable.Columns.IndexOf("User");
				if ( index != -1 )
				{
					foreach(DataRow dataRow  in dataTable.Rows) 
					{
						// User cells are added as the raw cell objects, whereas analysis types
						// below are compared and added as their ToString values.
						obj = dataRow[index];
						if ( !cmbUser.Items.Contains(obj) )
						{
							cmbUser.Items.Add(obj);
						}
					}
				}
				if ( cmbUser.Items.Contains(curSamplePropItem))
				{
					cmbUser.SelectedItem = curSamplePropItem;
				}
				else
				{
					// A previous choice missing from the new data is appended and reselected, e.g.
					// prior "U2" with a table lacking it gives items {"All",…,"U2"} with "U2"
					// still selected, so a reload does not silently drop the filter.
					cmbUser.Items.Add(curSamplePropItem);
					cmbUser.SelectedItem = curSamplePropItem;
				}
				index = dataTable.Columns.IndexOf("AnalysisType");
				if ( index != -1 )
				{
					foreach(DataRow dataRow  in dataTable.Rows) 
					{
						obj = dataRow[index];
						if ( !cmbSampleType.Items.Contains(obj.ToString()) )
						{
							cmbSampleType.Items.Add(obj.ToString());
						}
					}
				}
				if ( cmbSampleType.Items.Contains(curSampleTypePropItem))
				{
					cmbSampleType.SelectedItem = curSampleTypePropItem;
				}
				else
				{
					// Same restore rule as for the user list.
					cmbSampleType.Items.Add(curSampleTypePropItem);
					cmbSampleType.SelectedItem = curSampleTypePropItem;
				}
			}
			// Init width of the date column
			int columnIndex = this.GridRef.DisplayLayout.Bands[0].Columns.IndexOf("DateTime");
			if ( columnIndex != -1 )
			{
				// Applied only when the first band has a "DateTime" column; otherwise the grid
				// layout is left untouched.
				this.GridRef.DisplayLayout.Bands[0].Columns[columnIndex].Width = 150;
			}
		}

		private void Event_DateChanged(object sender, EventArgs e)
		{
			// A date change makes Apply available and GetAll unavailable.
			btnApply.Enabled = true;
			btnGetAll.Enabled = false;
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab1 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			Infragistics.Win.UltraWinTabControl.UltraTab ultraTab2 = new Infragistics.Win.UltraWinTabControl.UltraTab();
			this.ultraTabPageControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.pnlElem1 = new System.Windows.Forms.Panel();
			this.txtElem1 = new System.Windows.Forms.Label();
			this.chkElem1Low = new System.Windows.Forms.CheckBox();
			this.chkElem1High = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.dateTimeSelectorUC1 = new Sherpa.SherpaBSTier.DateTimeSelectorUC();
			this.label3 = new System.Windows.Forms.Label();
			this.pnlElem2 = new System.Windows.Forms.Panel();
			this.txtElem2 = new System.Windows.Forms.Label();
			this.chkElem2Low = new System.Windows.Forms.CheckBox();
			this.chkElem2High = new System.Windows.Forms.CheckBox();
			this.pnlElem3 = new System.Windows.Forms.Panel();
			this.txtElem3 = new System.Windows.Forms.Label();
			this.chkElem3Low = new System.Windows.Forms.CheckBox();
			this.chkElem3High = new System.Windows.Forms.CheckBox();
			this.ultraTabPageControl2 = new Infragistics.Win.UltraWinTabControl.UltraTabPageControl();
			this.txtSampleCode = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.lblUser = new System.Windows.Forms.Label();
			this.cmbUser = new System.Windows.Forms.ComboBox();
			this.cmbSampleType = new System.Windows.Forms.ComboBox();
			this.lblSampleCode = new System.Windows.Forms.Label();
			this.ultraTabControl1 = new Infragistics.Win.UltraWinTabControl.UltraTabControl();
			this.ultraTabSharedControlsPage1 = new Infragistics.Win.UltraWinTabControl.UltraTabSharedControlsPage();
			this.panelSelect = new System.Windows.Forms.Panel();
			this.ultraTabPageControl1.SuspendLayout();
			this.pnlElem1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.pnlElem2.SuspendLayout();
			this.pnlElem3.SuspendLayout();
			this.ultraTabPageControl2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).BeginInit();
			this.ultraTabControl1.SuspendLayout();
			this.panelSelect.SuspendLayout();
			this.SuspendLayout();
			// 
			// ultraTabPageControl1
			// 
			this.ultraTabPageControl1.Controls.Add(this.pnlElem1);
			this.ultraTabPageControl1.Controls.Add(this.panel1);
			this.ultraTabPageControl1.Controls.Add(this.dateTimeSelectorUC1);
			this.ultraTabPageControl1.Controls.Add(this.label3);
			this.ultraTabPageControl1.Controls.Add(this.pnlElem2);
			this.ultraTabPageControl1.Controls.Add(this.pnlElem3);
			this.ultraTabPageControl1.Location = new System.Drawing.Point(1, 1);
			this.ultraTabPageControl1.Name = "ultraTabPageControl1";
			this.ultraTabPageControl1.Size = new System.Drawing.Size(212, 510);
			// 
			// pnlElem1
			// 
			this.pnlElem1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlElem1.Controls.Add(this.txtElem1);
			this.pnlElem1.Controls.Add(this.chkElem1Low);
			this.pnlElem1.Controls.Add(this.chkElem1High);
			this.pnlElem1.Location = new System.Drawing.Point(16, 360);
			this.pnlElem1.Name = "pnlElem1";
			this.pnlElem1.Size = new System.Drawing.Size(176, 24);
			this.pnlElem1.TabIndex = 32;
			// 
			// txtElem1
			// 
			this.txtElem1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.txtElem1.Location = new System.Drawing.Point(8, 0);
			this.txtElem1.Name = "txtElem1";
			this.txtElem1.Size = new System.Drawing.Size(80, 23);
			this.txtElem1.TabIndex = 29;
			this.txtElem1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkElem1Low
			// 
			this.chkElem1Low.Location = new System.Drawing.Point(96, 0);
			this.chkElem1Low.Name = "chkElem1Low";
			this.chkElem1Low.Size = new System.Drawing.Size(16, 24);
			this.chkElem1Low.TabIndex = 30;
			this.chkElem1Low.CheckedChanged += new System.EventHandler(this.chkElem1Low_CheckedChanged);
			// 
			// chkElem1High
			// 
			this.chkElem1High.Location = new System.Drawing.Point(144, 0);
			this.chkElem1High.Name = "chkElem1High";
			this.chkElem1High.Size = new System.Drawing.Size(16, 24);
			this.chkElem1High.TabIndex = 30;
			this.chkElem1High.CheckedChanged += new System.EventHandler(this.chkElem1High_CheckedChanged);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlLight;
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.label6);
			this.panel1.Controls.Add(this.label7);
			this.panel1.Location = new System.Drawing.Point(16, 336);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(176, 24);
			this.panel1.TabIndex = 31;
			// 
			// label5
			// 
			this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.label5.Location = new System.Drawing.Point(8, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 23);
			this.label5.TabIndex = 29;
			this.label5.Text = "Element";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.label6.Location = new System.Drawing.Point(80, 0);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(40, 23);
			this.label6.TabIndex = 29;
			this.label6.Text = "Low";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label7
			// 
			this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.label7.Location = new System.Drawing.Point(128, 0);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 23);
			this.label7.TabIndex = 29;
			this.label7.Text = "High";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// dateTimeSelectorUC1
			// 
			this.dateTimeSelectorUC1.Location = new System.Drawing.Point(16, 56);
			this.dateTimeSelectorUC1.Name = "dateTimeSelectorUC1";
			this.dateTimeSelectorUC1.Size = new System.Drawing.Size(184, 264);
			this.dateTimeSelectorUC1.TabIndex = 28;
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(16, 8);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(184, 23);
			this.label3.TabIndex = 27;
			this.label3.Text = "Date-Time Search";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pnlElem2
			// 
			this.pnlElem2.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlElem2.Controls.Add(this.txtElem2);
			this.pnlElem2.Controls.Add(this.chkElem2Low);
			this.pnlElem2.Controls.Add(this.chkElem2High);
			this.pnlElem2.Location = new System.Drawing.Point(16, 384);
			this.pnlElem2.Name = "pnlElem2";
			this.pnlElem2.Size = new System.Drawing.Size(176, 24);
			this.pnlElem2.TabIndex = 32;
			// 
			// txtElem2
			// 
			this.txtElem2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.txtElem2.Location = new System.Drawing.Point(8, 0);
			this.txtElem2.Name = "txtElem2";
			this.txtElem2.Size = new System.Drawing.Size(80, 23);
			this.txtElem2.TabIndex = 29;
			this.txtElem2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkElem2Low
			// 
			this.chkElem2Low.Location = new System.Drawing.Point(96, 0);
			this.chkElem2Low.Name = "chkElem2Low";
			this.chkElem2Low.Size = new System.Drawing.Size(16, 24);
			this.chkElem2Low.TabIndex = 30;
			this.chkElem2Low.CheckedChanged += new System.EventHandler(this.chkElem2Low_CheckedChanged);
			// 
			// chkElem2High
			// 
			this.chkElem2High.Location = new System.Drawing.Point(144, 0);
			this.chkElem2High.Name = "chkElem2High";
			this.chkElem2High.Size = new System.Drawing.Size(16, 24);
			this.chkElem2High.TabIndex = 30;
			this.chkElem2High.CheckedChanged += new System.EventHandler(this.chkElem2High_CheckedChanged);
			// 
			// pnlElem3
			// 
			this.pnlElem3.BackColor = System.Drawing.SystemColors.ControlLight;
			this.pnlElem3.Controls.Add(this.txtElem3);
			this.pnlElem3.Controls.Add(this.chkElem3Low);
			this.pnlElem3.Controls.Add(this.chkElem3High);
			this.pnlElem3.Location = new System.Drawing.Point(16, 408);
			this.pnlElem3.Name = "pnlElem3";
			this.pnlElem3.Size = new System.Drawing.Size(176, 24);
			this.pnlElem3.TabIndex = 32;
			// 
			// txtElem3
			// 
			this.txtElem3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
			this.txtElem3.Location = new System.Drawing.Point(8, 0);
			this.txtElem3.Name = "txtElem3";
			this.txtElem3.Size = new System.Drawing.Size(80, 23);
			this.txtElem3.TabIndex = 29;
			this.txtElem3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// chkElem3Low
			// 
			this.chkElem3Low.Location = new System.Drawing.Point(96, 0);
			this.chkElem3Low.Name = "chkElem3Low";
			this.chkElem3Low.Size = new System.Drawing.Size(16, 24);
			this.chkElem3Low.TabIndex = 30;
			this.chkElem3Low.CheckedChanged += new System.EventHandler(this.chkElem3Low_CheckedChanged);
			// 
			// chkElem3High
			// 
			this.chkElem3High.Location = new System.Drawing.Point(144, 0);
			this.chkElem3High.Name = "chkElem3High";
			this.chkElem3High.Size = new System.Drawing.Size(16, 24);
			this.chkElem3High.TabIndex = 30;
			this.chkElem3High.CheckedChanged += new System.EventHandler(this.chkElem3High_CheckedChanged);
			// 
			// ultraTabPageControl2
			// 
			this.ultraTabPageControl2.Controls.Add(this.txtSampleCode);
			this.ultraTabPageControl2.Controls.Add(this.label2);
			this.ultraTabPageControl2.Controls.Add(this.label1);
			this.ultraTabPageControl2.Controls.Add(this.lblUser);
			this.ultraTabPageControl2.Controls.Add(this.cmbUser);
			this.ultraTabPageControl2.Controls.Add(this.cmbSampleType);
			this.ultraTabPageControl2.Controls.Add(this.lblSampleCode);
			this.ultraTabPageControl2.Location = new System.Drawing.Point(-10000, -10000);
			this.ultraTabPageControl2.Name = "ultraTabPageControl2";
			this.ultraTabPageControl2.Size = new System.Drawing.Size(212, 510);
			// 
			// txtSampleCode
			// 
			this.txtSampleCode.BackColor = System.Drawing.SystemColors.ControlLight;
			this.txtSampleCode.Location = new System.Drawing.Point(24, 176);
			this.txtSampleCode.Name = "txtSampleCode";
			this.txtSampleCode.Size = new System.Drawing.Size(160, 20);
			this.txtSampleCode.TabIndex = 36;
			this.txtSampleCode.Text = "";
			this.txtSampleCode.TextChanged += new System.EventHandler(this.txtSampleCode_TextChanged);
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
			this.label2.Location = new System.Drawing.Point(24, 96);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(168, 16);
			this.label2.TabIndex = 31;
			this.label2.Text = "Analysis Type";
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(184, 23);
			this.label1.TabIndex = 26;
			this.label1.Text = "Advanced Search";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// lblUser
			// 
			this.lblUser.BackColor = System.Drawing.Color.Transparent;
			this.lblUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
			this.lblUser.Location = new System.Drawing.Point(24, 48);
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size(168, 16);
			this.lblUser.TabIndex = 25;
			this.lblUser.Text = "User";
			// 
			// cmbUser
			// 
			this.cmbUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbUser.Items.AddRange(new object[] {
			mAllString});
			this.cmbUser.Location = new System.Drawing.Point(24, 64);
			this.cmbUser.MaxDropDownItems = 20;
			this.cmbUser.Name = "cmbUser";
			this.cmbUser.Size = new System.Drawing.Size(168, 21);
			this.cmbUser.TabIndex = 24;
			this.cmbUser.SelectedIndexChanged += new System.EventHandler(this.cmbUser_SelectedIndexChanged);
			// 
			// cmbSampleType
			// 
			this.cmbSampleType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cmbSampleType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbSampleType.ItemHeight = 13;
			this.cmbSampleType.Items.AddRange(new object[] {
			mAllString});
			this.cmbSampleType.Location = new System.Drawing.Point(24, 112);
			this.cmbSampleType.MaxDropDownItems = 20;
			this.cmbSampleType.Name = "cmbSampleType";
			this.cmbSampleType.Size = new System.Drawing.Size(168, 21);
			this.cmbSampleType.TabIndex = 22;
			this.cmbSampleType.SelectedIndexChanged += new System.EventHandler(this.cmbSampleType_SelectedIndexChanged);
			// 
			// lblSampleCode
			// 
			this.lblSampleCode.BackColor = System.Drawing.Color.Transparent;
			this.lblSampleCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
			this.lblSampleCode.Location = new System.Drawing.Point(24, 152);
			this.lblSampleCode.Name = "lblSampleCode";
			this.lblSampleCode.Size = new System.Drawing.Size(168, 16);
			this.lblSampleCode.TabIndex = 31;
			this.lblSampleCode.Text = "SampleCode1 - wildcard *";
			// 
			// ultraTabControl1
			// 
			this.ultraTabControl1.Controls.Add(this.ultraTabSharedControlsPage1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl1);
			this.ultraTabControl1.Controls.Add(this.ultraTabPageControl2);
			this.ultraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ultraTabControl1.Location = new System.Drawing.Point(0, 0);
			this.ultraTabControl1.Name = "ultraTabControl1";
			this.ultraTabControl1.SharedControlsPage = this.ultraTabSharedControlsPage1;
			this.ultraTabControl1.Size = new System.Drawing.Size(216, 536);
			this.ultraTabControl1.TabButtonStyle = Infragistics.Win.UIElementButtonStyle.Office2003;
			this.ultraTabControl1.TabIndex = 1;
			this.ultraTabControl1.TabOrientation = Infragistics.Win.UltraWinTabs.TabOrientation.BottomLeft;
			ultraTab1.TabPage = this.ultraTabPageControl1;
			ultraTab1.Text = "Date";
			ultraTab1.ToolTipText = "Date Range";
			ultraTab2.TabPage = this.ultraTabPageControl2;
			ultraTab2.Text = "Advanced";
			ultraTab2.ToolTipText = "Advanced Filters";
			this.ultraTabControl1.Tabs.AddRange(new Infragistics.Win.UltraWinTabControl.UltraTab[] {
																									   ultraTab1,
																									   ultraTab2});
			this.ultraTabControl1.TabsPerRow = 2;
			// 
			// ultraTabSharedControlsPage1
			// 
			this.ultraTabSharedControlsPage1.Location = new System.Drawing.Point(-10000, -10000);
			this.ultraTabSharedControlsPage1.Name = "ultraTabSharedControlsPage1";
			this.ultraTabSharedControlsPage1.Size = new System.Drawing.Size(212, 510);
			// 
			// panelSelect
			// 
			this.panelSelect.Controls.Add(this.ultraTabControl1);
			this.panelSelect.Location = new System.Drawing.Point(56, 32);
			this.panelSelect.Name = "panelSelect";
			this.panelSelect.Size = new System.Drawing.Size(216, 536);
			this.panelSelect.TabIndex = 2;
			// 
			// SampleBrowserDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1056, 678);
			this.Controls.Add(this.panelSelect);
			this.Name = "SampleBrowserDlg";
			this.Load += new System.EventHandler(this.SampleBrowserDlg_Load);
			this.ultraTabPageControl1.ResumeLayout(false);
			this.pnlElem1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.pnlElem2.ResumeLayout(false);
			this.pnlElem3.ResumeLayout(false);
			this.ultraTabPageControl2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ultraTabControl1)).EndInit();
			this.ultraTabControl1.ResumeLayout(false);
			this.panelSelect.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void cbxUnk_CheckedChanged(object sender, System.EventArgs e)
		{
			// Same button state as a date change.
			btnApply.Enabled = true;
			btnGetAll.Enabled = false;
		}
		#endregion

		private void SampleBrowserDlg_Load(object sender, System.EventArgs e)
		{
			// Because to many tabpages reside in the low panel of browserdlg ultratabcontrol1 is not managed there
			// and must be included there by ourself 
			//
			this.Controls.Remove(this.panelSelect);
			// Reparents the designer-built panel into the base dialog's PanelSelect and fills it,
			// so the tab control sizes with that area instead of its fixed designer location.
			this.PanelSelect.Controls.Add(this.panelSelect);
			this.panelSelect.Dock = DockStyle.Fill;
		}


		#region CHANGED EVENTS

		private void cmbSampleType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = true;
		}

		private void cmbUser_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = true;
		}

		/// <summary>
		/// Returns true when any Low or High box on a row that exists is checked; rows at or beyond
		/// the element count are ignored.
		/// </summary>
		private bool CheckedStateAll()
		{
			int elemCount = mSampleBrowserParam.GetElemInfoAll.Count;
			// For example, with two elements and only chkElem3High checked, every clause is false
			// and the method returns false.
			if ( (elemCount >= 1 && (this.chkElem1Low.Checked || this.chkElem1High.Checked) ) ||
				 (elemCount >= 2 && (this.chkElem2Low.Checked || this.chkElem2High.Checked) ) ||
				 (elemCount >= 3 && (this.chkElem3Low.Checked || this.chkElem3High.Checked) )
				 )
			{
				return true;
			}
			return false;
		}

		private void chkElem1Low_CheckedChanged(object sender, System.EventArgs e)
		{
			// Unlike the other handlers, element checkboxes can also disable Apply: it ends up
			// disabled when no existing row has a box checked.
			btnApply.Enabled = CheckedStateAll();
		}

		private void chkElem1High_CheckedChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = CheckedStateAll();
		}

		private void chkElem2Low_CheckedChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = CheckedStateAll();
		}

		private void chkElem2High_CheckedChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = CheckedStateAll();
		}

		private void chkElem3Low_CheckedChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = CheckedStateAll();
		}

		private void chkElem3High_CheckedChanged(object sender, System.EventArgs e)
		{
			btnApply.Enabled = CheckedStateAll();
		}

		#endregion

		private void txtSampleCode_TextChanged(object sender, System.EventArgs e)
		{
			// Any edit, including clearing the box, enables Apply.
			btnApply.Enabled = true;
		}
	}
}
