namespace DrariLix.Data
{
	using System;
	using System.Data;
	using System.Windows.Forms;
	using System.Security.Cryptography;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Runtime.Serialization;
	using System.Collections;
	using System.IO;
	using System.Text;
	using System.Data.OleDb;
	using System.Data.SqlClient;

	using Topos.ToposExceptions;
	using Topos.TPDBConnection;
	using Topos.TPDataTier;
	using Sherpa.DataTierInterface;
	using Sherpa.BSTierInterface;

	using Sherpa.SherpaBSTier;

	using Topos.DatabaseTypes;


	/// <summary>
	/// ProviderFile is a type of a Provider that enables to connect and retrieve
	/// data files (txt data files).
	/// </summary>
	public class ProviderFile : ProviderFileTxt
	{
		IGetData iGetData;

		/// <summary>
		/// Constructor
		/// </summary>
		public ProviderFile():base()
		{
			
		}

		public string GetFilename
		{
			get
			{
				// The connection string of this provider is the file path. It is null until a
				// connection is assigned.
				return Connection;
			}
		}
	
		public IGetData GetSampleFile()
		{
			// Without a connection, no reader is created and callers get null.
			if(Connection != null)
			{
				iGetData = new SampleFile(Connection);
				// Readers inherit the provider's IsCriticalEncryption setting so their connection
				// error messages follow it.
				iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return iGetData;
			}
			else
			{
				return null;
			}
		}

		public IGenPurpose GetGenPurpose()
		{
			if(Connection != null)
			{
				IGenPurpose ifMisc = new GenPurposeTxtFile(Connection);
				ifMisc.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return ifMisc;
			}
			else
				return null;
		}
	}

	/// <summary>
	/// AccessDetektorInfo class is used to obtain the parameter values.
	/// It inherits from MSAccessOLE and also inherits interface IGetData.
	/// </summary>
	public class AccessDetektorInfo: MSAccessOLE, IGetData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AccessDetektorInfo(OleDbConnection connection):base(connection)
		{
			base.TableName = "DetectorInfo";
			base.PrimaryKey = "IndexResultsPerSignal";
		}

		public int GetElementNrID(string elem)
		{
			int dectInfoID = -1;
			StringBuilder SqlCmd;
			OleDbCommand dbCmd;
			object dectIDObj;
			string elementNrStr;
			int elmNr = -1;

			try
			{
				// Two lookups: first the DetektorInfoID whose 'Element' row matches elem, then the
				// 'ElementNr' text of that same ID. The result stays -1 if either row is missing.
				// A null elem is searched as an empty string.
				SqlCmd = new StringBuilder("SELECT `DetektorInfoID`");
				SqlCmd.Append(" FROM DetektorInfo DI WHERE Key = 'Element' and Text = ?");

				Connection.Open();
				dbCmd = new OleDbCommand(SqlCmd.ToString(), Connection);
				dbCmd.Parameters.AddWithValue("@Element", elem != null ? elem : string.Empty);
				dectIDObj = dbCmd.ExecuteScalar();
							
				if(dectIDObj != null)
				{
					// The cast requires the column to come back as Int32. The number is inlined
					// because it came from the database as an int.
					dectInfoID = (int) dectIDObj;
					SqlCmd = new StringBuilder("SELECT `Text`");
					SqlCmd.AppendFormat(" FROM DetektorInfo DI WHERE Key = 'ElementNr' and DetektorInfoID = {0}", dectInfoID);
					dbCmd = new OleDbCommand(SqlCmd.ToString(), Connection);
					dectIDObj = dbCmd.ExecuteScalar();
							
					if(dectIDObj != null)
					{
						elementNrStr = (string) dectIDObj;
						// Throws FormatException when the stored text is not an integer. The
						// finally block still closes the connection.
						elmNr = Convert.ToInt32(elementNrStr);
					}
				}
			}
			finally
			{
				// Closes the connection on every path, including exceptions from Open or the
				// queries.
				base.Connection.Close();
			}
			return elmNr;
		}


		/// <summary>
		/// This method populates the DataSet with the records from the
		/// data source that correspond to the inputs in brParam
		/// </summary>
		public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
		{

		}

		/// <summary>
		/// This method populates the DataSet with specific record(s)
		/// from the data source retrieved from a session file
		/// </summary>
		public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{

		}

		/// <summary>
		/// This method validates that a record exists on the Data source
		/// </summary>
		/// <param name="RecordId">RecordId in the data source to Validate</param>
		/// <returns>true if the record exists else false</returns>
		public bool ValidateData(int RecordId)
		{
			return false;
		}
	}


	/// <summary>
	/// AccessSample class is used to obtain the parameter values.
	/// It inherits from MSAccessOLE and also inherits interface IGetData.
	/// </summary>
	public class AccessSample: MSAccessOLE, IGetData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AccessSample(OleDbConnection connection):base(connection)
		{
			base.TableName = "Samples";
			base.PrimaryKey = "MessID";
		}

		private void GetSessionDataManual(DataSet dataSet, SampleBrowserParam smplBrwParam)
		{
			StringBuilder SqlCmd = new StringBuilder("SELECT ");

			SqlCmd.Append("`DateOfUse`, `TimeOfUse`, `Probencode` AS [SampleCode1], `User`, `Einwaage` AS [Volume], ");
			SqlCmd.Append(" `Kommentar` AS [Comment], `Analysenzeit` AS [AnalysisTime], `Pfad` AS [Filename], `MessID`,`Analysentyp` AS [AnalysisTypeId], `UnitEinwaage` AS [VolumeUnitsId] ");
			SqlCmd.Append(" FROM Results R");
			// ManualWhereList is used as-is, so it must already be a complete parenthesised list
			// such as "(1,2,3)".
			SqlCmd.Append(" WHERE R.MessID IN " + smplBrwParam.ManualWhereList);
			SqlCmd.Append(" ORDER BY R.MessID");

			OleDbCommand smplCmd = new OleDbCommand(SqlCmd.ToString(), Connection);

			try
			{
				base.LoadDataSet(dataSet, smplCmd);
			}
			catch(DataTierException dtEx)
			{
				throw new DataTierException("Failed Loading Sample Data", dtEx);
			}
		}
		/// <summary>
		/// This method populates the DataSet with the records from the
		/// data source that correspond to the inputs in brParam
		/// </summary>
		public void GetBrowserData(DataSet dataSet, ISetupParams brParam)
		{
			StringBuilder SqlCmd;
			SampleBrowserParam smplBrwParam;

			smplBrwParam = (SampleBrowserParam) brParam;

			// With no active elements, nothing is queried and the DataSet is left untouched.
			if(smplBrwParam.GetElemInfoActive != null && smplBrwParam.GetElemInfoActive.Count > 0)
			{
				SqlCmd = new StringBuilder("SELECT DISTINCT");

				SqlCmd.Append("`DateOfUse`, `TimeOfUse`, `Probencode` AS [SampleCode1], `User`, `Einwaage` AS [Volume], ");
				SqlCmd.Append(" `Kommentar` AS [Comment], `Analysenzeit` AS [AnalysisTime], `Pfad` AS [Filename], R.MessID, `Analysentyp` AS [AnalysisTypeId], `UnitEinwaage` AS [VolumeUnitsId] ");
				SqlCmd.Append(" FROM (Results R");
				SqlCmd.Append(" INNER JOIN ResultsPerSignal RPS ON R.MessID = RPS.MessID) ");
				// Adding the date and time columns gives the full timestamp, so both range bounds
				// include the time of day.
				SqlCmd.Append(" WHERE (((DateOfUse + TimeOfUse) >= @StartDate ) and ((DateOfUse + TimeOfUse) <= @EndDate)) " );
				SqlCmd.Append(" and RPS.Result <> -1 ");

				string sampleNameValue = null;
				if(smplBrwParam.SampleName != null && smplBrwParam.SampleName.Length > 0)
				{
					if(smplBrwParam.SampleName.IndexOf('*') == -1)
					{
						SqlCmd.Append(" and R.Probencode = @SampleName ");
						sampleNameValue = smplBrwParam.SampleName;
					}
					else
					{
						// '*' from the user becomes the SQL LIKE wildcard '%', e.g. "AB*" matches
						// "AB%". Names without '*' use an exact comparison.
						string sampleName = smplBrwParam.SampleName.Replace('*', '%');
						SqlCmd.Append(" and R.Probencode Like @SampleName ");
						sampleNameValue = sampleName;
					}
				}

                // start stays true until the first element clause is written. That clause opens
                // "and (", later ones join with "or ", and the group is closed only if it was
                // opened. Example: Oxygen low and high give " and ((...) or (...) )". The
                // parentheses keep the ORs from binding with the earlier AND conditions.
                bool start = true;
                foreach(ElementInfo elemInfo in smplBrwParam.GetElemInfoActive)
                {
                    if(elemInfo.ElemLow)
                    {
                        SqlCmd.AppendFormat(" {0}(RPS.ElementNr = {1} and RPS.Scope = {2} )", 
                            start == true ? "and (" : "or ", elemInfo.ElementNR, elemInfo.GetLowDBValue);
						if(start)start = false;
                    }

                    if(elemInfo.ElemHigh)
                    {
                        SqlCmd.AppendFormat(" {0}(RPS.ElementNr = {1} and RPS.Scope = {2} )", 
                            start == true ? "and (" : "or ", elemInfo.ElementNR, elemInfo.GetHighDBValue);
						if(start)start = false;
                    }
                }
                if (!start)
                    SqlCmd.Append(" ) ");

				if(smplBrwParam.SmplTypePropCount() > 0)
				{
					string analysisTypeFilter = JuweUtils.BuildAnalysisTypeWhereList(smplBrwParam.SampleTypeList);
					if(analysisTypeFilter != null)
					{
						SqlCmd.AppendFormat(" AND R.Analysentyp IN {0} ", analysisTypeFilter);
					}
				}

				ArrayList userValues = new ArrayList();
				if(smplBrwParam.UserPropCount() > 0)
				{
					StringBuilder userListQueryStr = new StringBuilder();
					foreach(object user in smplBrwParam.UserList)
					{
						if(userValues.Count > 0)
						{
							userListQueryStr.Append(", ");
						}
						// Placeholders are numbered from the count of values added so far (@User0,
						// @User1, ...), which keeps names and values in step. A null entry is sent
						// as DBNull.
						userListQueryStr.AppendFormat("@User{0}", userValues.Count);
						userValues.Add(user != null ? (object)user.ToString() : DBNull.Value);
					}
					if(userValues.Count > 0)
					{
						SqlCmd.AppendFormat(" AND R.User IN ({0}) ", userListQueryStr.ToString());
					}
				}

				SqlCmd.Append(" ORDER BY R.MessID");
			
				OleDbCommand smplCmd = new OleDbCommand(SqlCmd.ToString(), Connection);
				// OleDb binds these parameters by position, not by name, so they must be added in
				// the order their placeholders appear in the text: StartDate, EndDate, SampleName,
				// then User0, User1 and so on. Adding SampleName only when its clause was appended
				// keeps that order intact.
				smplCmd.Parameters.Add("@StartDate", OleDbType.Date, 8).Value = smplBrwParam.StartDate;
				smplCmd.Parameters.Add("@EndDate", OleDbType.Date, 8).Value = smplBrwParam.EndDate;
				if(sampleNameValue != null)
				{
					smplCmd.Parameters.Add("@SampleName", OleDbType.VarWChar).Value = sampleNameValue;
				}
				for(int userIdx = 0; userIdx < userValues.Count; userIdx++)
				{
					smplCmd.Parameters.Add("@User" + userIdx, OleDbType.VarWChar).Value = userValues[userIdx];
				}
			
				try
				{
					base.LoadDataSet(dataSet, smplCmd);
				}
				catch(DataTierException dtEx)
				{
					throw new DataTierException("Failed Loading Sample Data", dtEx);
				}
			}
		}

		/// <summary>
		/// This method populates the DataSet with specific record(s)
		/// from the data source retrieved from a session file 
		/// </summary>
		public void GetSessionData(DataSet dataSet, ISetupParams brParam)
		{
			SampleBrowserParam smplBrwPar = (SampleBrowserParam) brParam;

			// Builds the IN list from the stored sample IDs. With no IDs, nothing is loaded.
			if(smplBrwPar.SampleIDs.Count > 0)
			{
				smplBrwPar.ManualWhereList = null;
				smplBrwPar.ManualWhereList = JuweUtils.BuildWhereList(smplBrwPar.SampleIDs);
				GetSessionDataManual(dataSet, smplBrwPar);
			}
		}

		/// <summary>
		/// This method validates that a record exists on the Data source
		/// </summary>
		/// <param name="RecordId">RecordId in the data source to Validate</param>
		/// <returns>true if the record exists else false</returns>
		public bool ValidateData(int RecordId)
		{
			return false;
		}
	}

	/// <summary>
	/// SamplesFile class derives from BSTier that  provides a way of accessing and modifying Samples data 
	/// previously stored in a phisycal text file (.txt) file is used.
	/// </summary>
	public class BSTSamplesFile: BSTier
	{
		private ProviderFile mProviderFile;
		private IGetData mIGetDataAnalyzer;

        private FileParams mFileParams;
		private bool mIsFlat = true;

		/// <summary>
		/// Constructor
		/// </summary>
		public BSTSamplesFile(bool isFlat)
		{
			mRequeryEnable = true;
			mAppendEnable = true;
			mIsFlat = isFlat;
		}

		/// <summary>
		/// provides a reference to a provider class used by BSTSamplesFile.
		/// Note that ProviderRef in the base class returns Provider. So it 
		/// required casting to be done in this case
		/// </summary>
		protected override Provider ProviderRef
		{
			get{ return mProviderFile; }
		}

		/// <summary>
		/// create dataTiers used by a BSTier object.
		/// </summary>
		protected override void EstablishDataTiers(){}

		/// <summary>
		/// Creates sessions object that are dependent on the BSTier.
		/// </summary>
		protected override void EstablishDepSessionObjects(){}

		/// <summary>
		/// This method is used by a BSTier object for it to instantiate an ISetupParams object and return it to the application
		/// </summary>
		/// <returns>Returns an ISetupParams specific to the Instance (e.g. for Samples it returns SampleParam object)</returns>
		protected override ISetupParams EstablishSetupParams()
		{
			mFileParams = new FileParams();
			mFileParams.IsFlat = mIsFlat;

			return mFileParams;
		}

		/// <summary>
		/// This method is used by a BSTier object for it to instantiate an ISetupParams object
		/// and return it to the application
		/// </summary>
		/// <param name="stream">Session stream</param>
		/// <returns>Returns a new ISetupParams specific to the Instance</returns>
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			mFileParams = new FileParams();
			mFileParams.IsFlat = mIsFlat;

			return mFileParams;
		}

		/// <summary>
		/// Method to Invoke the BSTier's Setup
		/// </summary>
		/// <returns></returns>
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			// Stays null until EstablishProvider has created the provider.
			IBSTierSetup ibSetup = null;

			if(mProviderFile != null)
			{
				string filename = mProviderFile.GetFilename;
				ibSetup = new FileSelectSetup(mFileParams, filename); 
			}

			return ibSetup;
		}

		public override DataSet GetBrowserData()
		{
			return null;
		}
		/// <summary>
		/// This method helps the BSTier instance while populating a DataSet.
		/// The Client application will call this method to get a populated DataSet
		/// based on context of request
		/// </summary>
		/// <returns>Returns the DataSet that was populated</returns>
		protected override DataSet GetData()
		{
			DataSet ds;

			// call appropriate method to get the DataSet.
			if(mAcquisitionType == AcquisitionType.SESSION || mAcquisitionType == AcquisitionType.SESSION_TRYAGAIN)
			{
				// A session request starts a new DataSet, while the refresh requests below add
				// into the existing mDataSet.
				ds = new DataSet();		
				mIGetDataAnalyzer = mProviderFile.GetSampleFile();
			}
			else if(mAcquisitionType == AcquisitionType.REFRESH_MERGE || mAcquisitionType == AcquisitionType.REFRESH_SINGLERECORD)
			{
				if(mDataSet != null)
				{
					ds = mDataSet;		
					mIGetDataAnalyzer = mProviderFile.GetSampleFile();
				}
				else
				{
					throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
				}
			}
			else // do not have a valid method
			{
			    throw new BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}

			try
			{
				SampleFile sampfile = mIGetDataAnalyzer as SampleFile;
				if(sampfile != null && mFileParams.GetFileCount > 0)
				{
					// Every listed file is read into the same DataSet. The filename is set on both
					// the reader and the params before each read because GetSessionData takes the
					// params, not the reader.
					foreach(string filename in mFileParams.GetFileList)
					{
						sampfile.SetFilename = filename;
						mFileParams.Filename = filename;
						mIGetDataAnalyzer.GetSessionData(ds, mFileParams);
					} // for each file
					mIGetDataAnalyzer = null;
				} // if valid sampfile

				// The hierarchical layout links Samples to Elements on SplID. The flat layout has
				// no relation.
				if(!mFileParams.IsFlat)
				{
					this.AddRelation(ds, "Samples", "SplID", "Elements", "SplID", "Elements", false);
				}
			}
			catch(DataTierException DataTierEx)
			{
				throw new BSTierException("Failed getting Session Data", DataTierEx);
			}
			
			return ds;
		}


		public override void EstablishProvider(DBConnection dbCon)
		{
			mProviderFile = new ProviderFile();

			if(mProviderFile == null) // not a valid Access connection 
			{
				 throw new BSTierException("Failed to get a valid file provider");
			}
		}

		public override ProviderType[] GetProviderList()
		{
			ProviderType[] providerTypes = new ProviderType[1];
			providerTypes[0] = ProviderType.FILE;

			return providerTypes;
		}


		public override bool HasAddinConnectionHandler()
		{
			return false;
		}

		public override void TestConnection()
		{
			IGenPurpose testCon = mProviderFile.GetGenPurpose();
			try
			{
				testCon.TestConnection();
			}
			catch(DataTierException dataTierEx)
			{
				// Only the message is kept; the inner exception is not attached.
				throw new BSTierException(dataTierEx.Message);
			}
		}

		public override object GetDepSessionObject()
		{
			return null;
		}
	}


	/// <summary>
	/// ProviderAccessJuwe inherits from ProviderAccess and implements interface ITopos.
	/// </summary>
	public class ProviderAccessJuwe : ProviderAccess, ITopos
	{
		IGetData iGetData;

		/// <summary>
		/// Constructor
		/// </summary>
		public ProviderAccessJuwe() : base()
		{
		}

        /// <summary>
        /// Get all the data for the SAMPLE TABLE
        /// </summary>
		public IGetData GetSample()
		{
			if(Connection != null)
			{
				iGetData = new AccessSample(Connection);
				iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return iGetData;
			}
			else
			{
				return null;
			}
		}
        /// <summary>
        /// Get the Element data
        /// </summary>
        public IGetData GetElements()
		{
			if(Connection != null)
			{
				iGetData = new AccessElement(Connection);
				iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return iGetData;
			}
			else
			{
				return null;
			}
		}


        /// <summary>
        /// Get all the data for the Detector Info TABLE
        /// </summary>
		public IGetData GetDetectorInfo()
		{
			if(Connection != null)
			{
				iGetData = new AccessDetektorInfo(Connection);
				iGetData.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return iGetData;
			}
			else
			{
				return null;
			}
		}

        /// <summary>
        /// Get the monitor sample data
        /// </summary>
		public IGetDataMonitor GetMonitorSample()
		{
			if(Connection != null)
			{
				IGetDataMonitor iGetSampleMon = new AccessMonitorSample(Connection);
				iGetSampleMon.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return iGetSampleMon;
			}
			else
			{
				return null;
			}
		}
		
		public ICFR21 Get21CFR()
		{
			return null;
		}

		public IJournal GetJournal()
		{
			return null;
		}

		public IUser GetUser()
		{
			return null;
		}


		/// <summary>
		/// Provides a general purpose interface for Miscellaneous purposes
		/// </summary>
		public IGenPurpose GetGenPurpose()
		{
			if(Connection != null)
			{
				IGenPurpose ifMisc = new GenPurposeAccess(Connection);
				ifMisc.RestrictConnectionErrorMsg = this.IsCriticalEncryption;
				return ifMisc;
			}
			else
			{
				return null;
			}
		}
	}

	public class Operand
	{
		public Operand(string fldName, MakeDataTbl mdt)
		{
			mFieldName = fldName;
			mMakeDataTbl = mdt;
			if(fldName != null && mdt != null && !mMakeDataTbl.FindField(mFieldName))
			{
				throw new DataTierException("Database field does not exist",
					string.Format("Database Field - '{0}' of table name  - '{1}' does not exist", mFieldName, mMakeDataTbl.GetTableName));
			}
		}

		/// <summary>
		/// Links this operand and the given ones into a chain through mOpLink: this, then
		/// Operands[0], Operands[1], and so on. The last one keeps its existing link. mProcessCnt
		/// counts this operand plus the linked ones, e.g. 2 operands give 3.
		/// </summary>
		public Operand(string fldName, MakeDataTbl mdt, Operand[] Operands)
		{
			mFieldName = fldName; 
			mMakeDataTbl = mdt;
			if(fldName != null && mdt != null && !mMakeDataTbl.FindField(mFieldName))
			{
				throw new DataTierException("Database field does not exist",
					string.Format("Database Field - '{0}' of table name  - '{1}' does not exist", mFieldName, mMakeDataTbl.GetTableName));
			}

			Operand opCur = this; 
			for(int opIdx = 0; opIdx < Operands.Length; opIdx++)
			{
				opCur.mOpLink = Operands[opIdx];
				opCur = Operands[opIdx];
			}
			mProcessCnt = Operands.Length + 1;
		}

		public virtual int GetProcessCnt{get{return mProcessCnt;}}
		public virtual int GetSkipCnt{get{return mSkipCnt;}}

		/// <summary>
		/// Writes the value to this operand's field and hands back the next operand in the chain,
		/// or null at the end.
		/// </summary>
		public virtual Operand ProcessOp(object op)
		{
			mMakeDataTbl.AddData(mFieldName, op);
			return mOpLink;
		}

		public virtual Operand GetNextOp()
		{
			return mOpLink;
		}

		/// <summary>
		/// Clears any half-filled date/time pair so it cannot combine with a value from a later
		/// record.
		/// </summary>
		public void ResetDateTime()
		{
			mDate = null;
			mTime = null;
		}
		
		/// <summary>
		/// Static, so every Operand instance shares one pending date/time pair. OpDate and OpTime
		/// each fill one half, and whichever arrives second writes the pair and clears it. The
		/// order of the date and time columns therefore does not matter.
		/// </summary>
		protected static string mDate, mTime;
        protected int mSkipCnt;
		protected string mFieldName;
        protected DataTable mTbl;
		protected MakeDataTbl mMakeDataTbl;
		protected Operand mOpLink;
		protected int mProcessCnt = 1;
	}


	public class OpRawData: Operand
	{
		public OpRawData(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		/// <summary>
		/// Consumes the value as a skip count and writes nothing to the table. A non-numeric value
		/// throws from Convert.ToInt32.
		/// </summary>
		public override Operand ProcessOp(object op)
		{
			mSkipCnt = Convert.ToInt32(op);
			return mOpLink;
		}
	}

	public class OpDate: Operand
	{
		public OpDate(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			try
			{
				mDate = op.ToString();

				if(mDate != null && mTime != null)
				{
					// The combined "date time" string goes into this operand's own field, so the
					// field of whichever of OpDate/OpTime completes the pair receives the value.
					// Example: "2.1.2020" and "10:15" give "2.1.2020 10:15".
					base.ProcessOp(mDate + " " + mTime);
					mDate = null;
					mTime = null;
				}
			}
			catch(System.FormatException)
			{
				// Both halves are cleared before rethrowing so the next record starts with no
				// pending pair. A null op also ends up in the general catch below.
				string datetime = mDate + " " + mTime;
				mDate = null;
				mTime = null;
				throw new DataTierException(string.Format("Invalid Date / Time format - '{0}'", datetime));
			}
			catch(Exception)
			{
				string datetime = mDate + " " + mTime;
				mDate = null;
				mTime = null;
				throw new DataTierException(string.Format("Error processing the Date / Time - '{0}'", datetime));
			}
			return mOpLink;
		}
	}

	public class OpTime: Operand
	{
		public OpTime(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			try
			{
				mTime = op.ToString();

				if(mDate != null && mTime != null)
				{
					base.ProcessOp(mDate + " " + mTime);
					mDate = null;
					mTime = null;
				}
			}
			catch(System.FormatException)
			{
				string datetime = mDate + " " + mTime;
				mDate = null;
				mTime = null;
				throw new DataTierException(string.Format("Invalid Date / Time format - '{0}'", datetime));
			}
			catch(Exception)
			{
				string datetime = mDate + " " + mTime;
				mDate = null;
				mTime = null;
				throw new DataTierException(string.Format("Error processing the Date / Time - '{0}'", datetime));
			}
			return mOpLink;
		}
	}

	public class OpDevice: Operand
	{
		public OpDevice(string fldName, MakeDataTbl mdt, Operand[] Operands):
			base(fldName, mdt, Operands)
		{
		}

		/// <summary>
		/// Writes the raw device value to this field, then sends a model text to the next linked
		/// operand. It returns the operand after that one, so the model slot is consumed whether or
		/// not the value matched. This needs at least one linked operand.
		/// </summary>
		public override Operand ProcessOp(object op)
		{
			string val = op.ToString();
				
			base.ProcessOp(val);

			// With an unmatched value the next operand gets no call, so its field receives nothing
			// for this record.
			Operand opCur = GetNextOp();
			if(string.Compare(val, "96", true) == 0) // G8
			{
				opCur.ProcessOp("G8 GALILEO"); // model
			}
			else if(string.Compare(val, "103", true) == 0) // G4
			{
				opCur.ProcessOp("G4 PHOENIX"); // model
			}
			else if(string.Compare(val, "104", true) == 0) // G4
			{
			    opCur.ProcessOp("G4 ICARUS"); // model
			}
		
			return opCur.GetNextOp(); 
		}
	}

	public class OpScope: Operand
	{
		public OpScope(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			string val = op.ToString();
				
			// Codes are compared case-insensitively, e.g. "l" gives "Low". Unknown codes are
			// written unchanged.
			if(string.Compare(val, "L", true) == 0) // Low Scope
			{
				base.ProcessOp("Low"); 
			}
			else if(string.Compare(val, "H", true) == 0) // High Scope
			{
				base.ProcessOp("High"); 
			}
			else
			{
				base.ProcessOp(val); 
			}
			return mOpLink; 
		}
	}

	public class OpType: Operand
	{
		public OpType(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			string val = op.ToString();
				
			if(string.Compare(val, "T", true) == 0) // Total
			{
				base.ProcessOp("Total"); 
			}
			else if(string.Compare(val, "S", true) == 0) // Spectrum
			{
				base.ProcessOp("Spectrum"); 
			}
			else
			{
				base.ProcessOp(val); 
			}
			return mOpLink; 
		}
	}
	
	public class OpEnabled: Operand
	{
		public OpEnabled(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			string val = op.ToString();
				
			// The comparison is exact, so " 1" or "01" is written as-is.
			if(val == "1")
			{
				base.ProcessOp("On"); 
			}
			else if(val == "0")
			{
				base.ProcessOp("Off"); 
			}
			else
			{
				base.ProcessOp(val); 
			}
			return mOpLink; 
		}
	}
	public class OpSampleCode: Operand
	{
		public OpSampleCode(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			string val = op.ToString();
				
			if(string.Compare(val, "G", true) == 0)
			{
				base.ProcessOp("Gas"); 
			}
			else if(string.Compare(val, "S", true) == 0)
			{
				base.ProcessOp("Sample"); 
			}
			else
			{
				base.ProcessOp(val); 
			}
			return mOpLink; 
		}
	}

	public class OpAnalysisType: Operand
	{
		public OpAnalysisType(string fldName, MakeDataTbl mdt):
			base(fldName, mdt)
		{
		}

		public override Operand ProcessOp(object op)
		{
			string val = op.ToString();
				
			// The numeric codes are compared as exact strings. Anything else is written unchanged.
			if(val == "0")
			{
				base.ProcessOp("Std"); 
			}
			else if(val == "1")
			{
				base.ProcessOp("TC"); 
			}
			else if(val == "2")
			{
				base.ProcessOp("TIC"); 
			}
			else if(val == "3")
			{
				base.ProcessOp("TOC"); 
			}
			else
			{
				base.ProcessOp(val); 
			}
			return mOpLink; 
		}
	}

	public class OpDouble: Operand
	{
		public OpDouble(string fldName, MakeDataTbl mdt, System.Globalization.NumberFormatInfo numInfo):
			base(fldName, mdt)
		{
			mCurrNumSep = numInfo.NumberDecimalSeparator;
			if(mEngUSNumSep != mCurrNumSep)
			{
				mConvRequired = true;
			}
		}

		public OpDouble(string fldName, MakeDataTbl mdt, Operand[] Operands, System.Globalization.NumberFormatInfo numInfo):
			base(fldName, mdt, Operands)
		{
			mCurrNumSep = numInfo.NumberDecimalSeparator;
			if(mEngUSNumSep != mCurrNumSep)
			{
				mConvRequired = true;
			}
		}

		public override Operand ProcessOp(object op)
		{
			if(mConvRequired)
			{
				// Rewrites "." to the current decimal separator so a later culture-dependent
				// conversion reads it correctly. Example: with "," as separator, "1.25" becomes
				// "1,25". When no rewrite is needed, the value passes through unchanged and is not
				// turned into a string.
				string origStr = op.ToString();
				string convStr = origStr.Replace(mEngUSNumSep, mCurrNumSep);
				base.ProcessOp(convStr);
			}
			else
			{
				base.ProcessOp(op);
			}
			return mOpLink;
		}

		private bool mConvRequired = false;
		private string mEngUSNumSep = ".";
		private string mCurrNumSep = ".";

	}


	public class OpText: Operand
	{
		public OpText(string fldName, MakeDataTbl mdt, string text):
			base(fldName, mdt)
		{
			mText = text;
		}

		public OpText(string fldName, MakeDataTbl mdt, Operand[] Operands, string text):
			base(fldName, mdt, Operands)
		{
			mText = text;
		}

		public override Operand ProcessOp(object op)
		{
			// Ignores the input and always writes the fixed text given at construction.
			return base.ProcessOp(mText);
		}

		private string mText;
	}

	/// <summary>
	/// Browser parameters used for the sample queries.
	/// </summary>
	[Serializable]
	public class SampleBrowserParam : BrowserParam, ISerializable
	{
		// append all new class variables to the end of the set and modify this constructor appropriately
		private DateTimeParams mDateTimeParams; // we assume that DateTimeParams will never return null
		private ArrayList mSampleTypes; // we assume that SampleList will never return null
        private ArrayList mUserNames; // List of User Added to filter also never returns null
        private int mVersion = 2;

		[NonSerialized]
		private string mSampleName;
		[NonSerialized]
		private bool mGetElements = true;
		[NonSerialized]
        private ArrayList mElemInfoAll = null;
        private ArrayList mElemInfoActive = null;

		[NonSerialized]
		private string mManualWhereList = null;

		/// <summary>
		/// Constructor of the class
		/// </summary>
		public SampleBrowserParam(): base()
		{
			mDateTimeParams = new DateTimeParams();
			mSampleTypes = new ArrayList();
			mUserNames = new ArrayList();
		}

		/// <summary>
		/// The Constructor deserializes the class. This method should be used whenever
		/// serializable members are added to the class
		/// </summary>
		/// <param name="info">SerializationInfo object containing information required for deserialization</param>
		/// <param name="ctxt">StreamingContext object contain persistent information for deserialization</param>
		protected SampleBrowserParam(SerializationInfo info, StreamingContext ctxt): base(info,ctxt)
		{ 
            // The version is read first because version 1 streams stored the date selection as
            // separate fields, while later ones use DateTimeParams items. The keys here must match
            // those written in GetObjectData.
            int ver = (int)info.GetValue("SampleBrowserVersion", typeof(int));

			mUserNames = (ArrayList)info.GetValue("UserNames", typeof(ArrayList));
			mSampleTypes = (ArrayList)info.GetValue("SampleTypes", typeof(ArrayList));

			mElemInfoActive = (ArrayList) info.GetValue("ElemInfoActive", typeof(ArrayList));
			
			mDateTimeParams = new DateTimeParams();
            if(ver == 1)
            {
                // backward compatible stuff
                // first version of this structure
                string dateSelectType = info.GetString("DateSelectType");
                int daysSelected = info.GetInt32("DaysSelected");
                int weeksSelected = info.GetInt32("WeeksSelected");
                // Runs after the base constructor, so StartDate and EndDate have already been
                // restored from the stream.
                mDateTimeParams.BackwardCompInit(dateSelectType, daysSelected, weeksSelected, this.StartDate, this.EndDate);
            }
            else
            {
                // new stuff
                mDateTimeParams.LoadItems(info);
            }
		}

		/// <summary>
		/// Method used to serialize this object. 
		/// </summary>
		/// <param name="info">SerializationInfo object containing information required for serialization</param>
		/// <param name="ctxt">StreamingContext object contain persistent information for serialization</param>
		public override void GetObjectData(SerializationInfo info,StreamingContext ctxt)
		{
			base.GetObjectData(info, ctxt);
			// The version written here decides which branch the deserializing constructor takes.
			// Raise it whenever the stored layout changes.
			info.AddValue("SampleBrowserVersion", mVersion);
			info.AddValue("UserNames", mUserNames);
			info.AddValue("SampleTypes", mSampleTypes);
			// Only the active element list is stored. The full list is rebuilt through
			// InitializeElemInfo and can be synced with InitializeAllFromActiveElem.
			info.AddValue("ElemInfoActive", mElemInfoActive );
            mDateTimeParams.SaveItems(info);
		}

        public DateTimeParams RefDateTimeParams
        {
            get{return mDateTimeParams;}
        }

		public void InitStartEndDates()
		{
            // convert the date and timerange into start/end dates
			mDateTimeParams.InitStartEndDate();
			this.StartDate = mDateTimeParams.StartDate;
			this.EndDate = mDateTimeParams.EndDate;
		}

		public void InitRefreshStartEndDates()
		{
            // convert the date and timerange into start/end dates
			if(RefDateTimeRefreshParams != null && RefDateTimeRefreshParams.InitStartEndDate())
			{
				this.StartDate = RefDateTimeRefreshParams.StartDate;
				this.EndDate = RefDateTimeRefreshParams.EndDate;
			}
		}
        		
		public bool GetElements
		{
			get{return mGetElements;}
			set{mGetElements = value;}
		}

		public ArrayList SampleTypeList
		{
			get{ return mSampleTypes; }
			set{ mSampleTypes = value; }
		}
					
		public ArrayList UserList
		{
			get{ return mUserNames; }
			set{ mUserNames = value; }
		}

		public string ManualWhereList
		{
			get{ return mManualWhereList; }
			set{ mManualWhereList = value; }
		}

		public string SampleName
		{
			get{ return mSampleName; }
			set{ mSampleName = value; }
		}

		public ArrayList GetElemInfoAll{get { return mElemInfoAll; }}
		public ArrayList GetElemInfoActive{get { return mElemInfoActive; }}

		/// <summary>
		/// Appends without clearing, so calling it twice adds the elements again. An instrument not
		/// listed adds nothing.
		/// </summary>
		public void InitializeElemInfo(JuweUtils.Instrument inst)
		{
			if(mElemInfoAll == null)
                mElemInfoAll = new ArrayList();

			if(inst == JuweUtils.Instrument.Galileo)
			{
				mElemInfoAll.Add(new ElementInfo("Oxygen"));
				mElemInfoAll.Add(new ElementInfo("Nitrogen"));
				mElemInfoAll.Add(new ElementInfo("Hydrogen"));
			}
			else if(inst == JuweUtils.Instrument.Phoenix)
			{
				mElemInfoAll.Add(new ElementInfo("Hydrogen"));
			}
			else if(inst == JuweUtils.Instrument.Icarus)
			{
				mElemInfoAll.Add(new ElementInfo("Carbon"));
				mElemInfoAll.Add(new ElementInfo("Sulfur"));
			}
		}

        /// <summary>
        /// Copies the Low/High flags from active entries onto entries of the full list with the
        /// same element name. Entries with no active counterpart keep their flags.
        /// </summary>
        public void InitializeAllFromActiveElem()
        {
            if(mElemInfoAll != null && mElemInfoAll.Count > 0 
                && mElemInfoActive != null && mElemInfoActive.Count > 0)
            {
                foreach(ElementInfo elemInfo in mElemInfoAll)
                {
                    foreach(ElementInfo actElemInfo in mElemInfoActive)
                    {
                        if(elemInfo.GetElement == actElemInfo.GetElement)
                        {
                            elemInfo.ElemLow = actElemInfo.ElemLow;
                            elemInfo.ElemHigh = actElemInfo.ElemHigh;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the active list from the full list and keeps the same ElementInfo objects, so
        /// later flag changes on one list show in the other. If the full list is null or empty, the
        /// active list is left as it was.
        /// </summary>
        public void InitializeActiveElem()
        {
            if(mElemInfoAll != null && mElemInfoAll.Count > 0)
            {
                if(mElemInfoActive == null) 
                    mElemInfoActive = new ArrayList();
                else
                    mElemInfoActive.Clear();

                foreach(ElementInfo elemInfo in mElemInfoAll)
                {
                    if(elemInfo.ElemLow || elemInfo.ElemHigh)
                    {
                        mElemInfoActive.Add(elemInfo);
                    }
                }
            }
        }
	
        /// <summary>
        /// Needs mElemInfoActive to be set, either by InitializeActiveElem or by deserialization.
        /// Returns null when no entry has the number.
        /// </summary>
        public ElementInfo FindElemInfo(int elemNR)
        {
            foreach(ElementInfo elemInfo in mElemInfoActive)
            {
                if(elemInfo.ElementNR == elemNR)
                    return elemInfo;
            }
            return null;
        }

		public int SmplTypePropCount()
		{
			int cnt = 0;
			if(mSampleTypes != null)
			{
				cnt = mSampleTypes.Count;
			}

			return cnt;
		}

		/// <summary>
		/// Requires mSampleTypes to be non-null, unlike SmplTypePropCount, which tolerates null.
		/// </summary>
		public void SmplTypePropClear()
		{
			mSampleTypes.Clear();
		}
		
		public void SmplTypePropAdd(string smplType)
		{
			mSampleTypes.Add(smplType);
		}

		public string[] SmplTypePropList()
		{
			string[] smplList = new string[mSampleTypes.Count];
			int idx = 0;
			// Each entry is cast to string, so a non-string entry throws InvalidCastException.
			foreach(string sample in mSampleTypes)
			{
				smplList[idx++] = sample;
			}

			return smplList;
		}

		public int UserPropCount()
		{
			int cnt = 0;
			if(mUserNames != null)
			{
				cnt = mUserNames.Count;
			}

			return cnt;
		}
	


		public void UserPropClear()
		{
			mUserNames.Clear();
		}

		public void UserPropAdd(string user)
		{
			mUserNames.Add(user);
		}

		public string[] UserPropList()
		{
			string[] usrList = new string[mUserNames.Count];
			int idx = 0;
			foreach(string user in mUserNames)
			{
				usrList[idx++] = user;
			}

			return usrList;
		}

		public int SmplIDPropCount()
		{
			int cnt = 0;
			if(this.SampleIDs != null)
			{
				cnt = this.SampleIDs.Count;
			}
			return cnt;
		}

		public int[] SmplIDPropIDList()
		{
			int[] sampleIdAry = new int[this.SampleIDs.Count];
			int idx = 0;
			// Each entry is unboxed as int, so a SampleIDs list holding other types throws.
			foreach(int sampleId in this.SampleIDs)
			{
				sampleIdAry[idx++] = sampleId;
			}
			return sampleIdAry;
		}

		public override void Save(Stream stream)
		{
			try
			{
				// Any serialization or system failure is rethrown as BSTierException with the
				// cause kept as the inner exception.
				BinaryFormatter BinfMtr = new BinaryFormatter();
				BinfMtr.Serialize(stream, this);
			}
			catch(SerializationException sEx)
			{
				throw new BSTierException("Failed Saving Session Query params", sEx);
			}
			catch(System.Reflection.TargetInvocationException trgEx)
			{
				throw new BSTierException("Failed Saving Session Query params", trgEx);
			}
			catch(System.SystemException sysEx)
			{
				throw new BSTierException("Failed Saving Session Query Params", sysEx);
			}
		}

	}
}
