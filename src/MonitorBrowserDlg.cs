using System.Windows.Forms;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;

namespace DrariLix.Data
{
	/// <summary>
	/// Summary description for MonitorBrowserDlg.
	/// </summary>
	public class MonitorBrowserDlg : SampleBrowserDlg
	{
		private IMonitorBrowser mIMonBrowser = null;
		private bool                mChangeStatus = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// designer constructor
        /// </summary>
        public MonitorBrowserDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Matches the regular constructor so the designer view shows the same layout as the
            // monitor dialog at run time.
            this.HideSampleCodeSelection = true;
        }

        /// <summary>
        /// regular constructor
        /// </summary>
        /// <param name="bsTier"></param>
        /// <param name="smplParam"></param>
        /// <param name="iMonBrowser"></param>
        public MonitorBrowserDlg(BSTier bsTier, ISetupParams smplParam, IMonitorBrowser iMonBrowser) : base(bsTier, smplParam)
        {
            mIMonBrowser = iMonBrowser;

            // set sample type to monitor mode
            //
            InitMonitorMode(null);

            // hide wizard instruction
            //
            RemoveWizardInstruct((int)SampleBrowserParam.WizIns.SampleCodeSelection);

            // hide green highlight
            HideSampleCodeSelection = true;

        }

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        /// <summary>
        /// get change status; to be called by client
        /// </summary>
        /// <returns></returns>
        public bool GetChangeStatus()
        {
            return mChangeStatus;
        }
      
        /// <summary>
        /// override base class for extra dialog specific init()
        /// </summary>
        protected override void InitDerivedBrowserParam()
        {
            base.InitDerivedBrowserParam();
            // The monitor settings are saved only when the user confirmed with OK and a monitor
            // browser was supplied; the designer constructor leaves it null, so nothing is saved
            // there.
            if (DialogResult == DialogResult.OK  &&  mIMonBrowser != null)
            {
                mIMonBrowser.MonitorSaveBrParams(DataSetRef);
                mChangeStatus = true;
                // Resetting the result to Cancel after saving keeps the OK close from being
                // treated as a normal sample selection by the caller; GetChangeStatus is how the
                // save is reported instead.
                DialogResult = DialogResult.Cancel;
            }
        }
 

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(768, 478);
			this.Name = "MonitorBrowserDlg";
			this.Text = "MonitorBrowserDlg";

		}
		#endregion
	}
}
