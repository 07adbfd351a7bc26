/*
 * Shows a multi-select open-file dialog for result files and, on OK, replaces the FileParams list
 * with the chosen paths in sorted order; GetStatus then tells whether the user confirmed.
 */
using System.Windows.Forms;
using System.IO;
using Sherpa.SherpaBSTier;

namespace DrariLix.Data
{
	public class FileSelectSetup : IBSTierSetup
	{
		private bool mStatus = false;
		private FileParams mFileParams;
		private string mRootFilename;
		public FileSelectSetup(FileParams fileParams, string rootFilename)
		{
			mFileParams = fileParams;
			mRootFilename = rootFilename;
		}

		public void Execute()
		{
			OpenFileDialog oDlg = new OpenFileDialog();
			oDlg.Multiselect = true;
			oDlg.Filter = "JUWE Result Files (*.ERG) | *.ERG";
			// Falls back to the C drive root when the root filename's folder does not exist.
			if (Directory.Exists(Path.GetDirectoryName(mRootFilename)))
				oDlg.InitialDirectory = Path.GetDirectoryName(mRootFilename);
			else
				oDlg.InitialDirectory = @"C:\";
			oDlg.Title = "Select Multiple JUWE Result Files";
			// On cancel the status becomes false and the existing file list stays unchanged.
			if (oDlg.ShowDialog() == DialogResult.OK)
			{
				mStatus = true;
				if (oDlg.FileNames.Length > 0)
				{
					mFileParams.FileListClear();
					foreach (string filename in oDlg.FileNames)
					{
						mFileParams.FileListAdd(filename);
					}
					mFileParams.FileListSort();
				}

			}
			else
				mStatus = false;
			Application.DoEvents();
		}

		public bool GetStatus()
		{
			return mStatus;
		}
	}
}
