/*
 * Holds the settings one parse run reads: a flat/non-flat layout switch that starts as true, a
 * file name, a root path, and an ordered list of file strings that callers clear, fill and sort.
 */
namespace DrariLix.Data
{
	using System;
    using System.IO;
    using System.Collections;
	using Sherpa.BSTierInterface;

	public class FileParams : ISetupParams 
	{
        /// <summary>
        /// Starts as true, so a new instance selects the flat layout until a caller sets IsFlat to
        /// false.
        /// </summary>
        private bool mIsFlat = true;
		private string mFilename;
		private string mRootPath;
        private ArrayList mFileList;

        public FileParams()
		{
            mFileList = new ArrayList();
		}

		#region ISetupParams Members

		public bool ParamsSave 
		{
			get 
			{
				return false;
			}
		}

		#endregion

		#region public properties

        public bool IsFlat
        {
            get {return mIsFlat;}
            set {mIsFlat = value;}
        }

		public string Filename 
		{
			get {return mFilename;}
			set {mFilename = value;}
		}

		public string RootPath 
		{
			get {return mRootPath;}
			set {mRootPath = value;}
		}

        /// <summary>
        /// Hands out the live list itself, so anything the caller adds or removes changes this
        /// instance's list.
        /// </summary>
        public ArrayList GetFileList
        {
            get {return mFileList;}
        }

        public int GetFileCount
        {
            get {return mFileList.Count;}
        }

        #endregion

        public void FileListClear()
        {
            if (mFileList != null) 
            {
                mFileList.Clear();
            }
        }

        public void FileListAdd(string file)
        {
            mFileList.Add(file);
        }

        /// <summary>
        /// ArrayList.Sort uses the default comparer, so every entry must be comparable with the
        /// others; strings added through FileListAdd are.
        /// </summary>
        public void FileListSort()
        {
            mFileList.Sort();
        }

        public void Save(Stream stream) 
        {
        }
    }
}
