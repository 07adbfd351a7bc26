using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

using Topos.TPDataTier;
using Topos.DatabaseTypes;
using Topos.TPDBConnection;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using Sherpa.DataTierInterface;

namespace DrariLix.Data
{
	/// <summary>
	/// This is the JUWE BSTier to allow browsing and viewing juwe data from the
	/// database. A list of sessions will show results. Existing sessions can also be viewed and
	/// data appended to them
	/// </summary>
	public class BSTSample : BSTier
	{
		protected JuweUtils.Instrument mInstrument;
		protected string mIdColName = "MessID";
		private ProviderAccessJuwe mProviderJuwe;
		private IGetData mIGetDataSample;
		private IGetData mIGetDataElements;
		protected ISetupParams mISetupParams;
		protected int mStartingSamplesRow = 0;
		protected int mStartingElementRow = 0;
		/// <summary>
		/// -1 until a last inserted MessID has been recorded.
		/// </summary>
		protected int mRefreshLastID = -1;

		/// <summary>
		/// BSData Constructor
		/// </summary>
		/// <param name="inst">Instrument whose data is browsed</param>
		public BSTSample(JuweUtils.Instrument inst) : base()
		{
			mInstrument = inst;
			mDeleteEnabled = false;			//no session delete, the data is there for tracking purposes
			mRequeryEnable = true;
			mAppendEnable = true;
			mRefreshEnable = true;
		}

		protected override Provider ProviderRef { get { return mProviderJuwe; } }

		/// <summary>
		/// Initialize DataSet tables
		/// </summary>
		/// <param name="smplTbl"></param>
		private void InitSamplesTable(DataTable smplTbl)
		{
			DataColumn dcol = new DataColumn("Instrument", typeof(System.String));
			dcol.DefaultValue = JuweUtils.TranslateInstrumentName(mInstrument);
			smplTbl.Columns.Add(dcol);													//0
			smplTbl.Columns.Add("DateTime", typeof(System.DateTime));			//1 derived
			smplTbl.Columns.Add("SampleCode1", typeof(System.String));			//2 derived
			smplTbl.Columns.Add("SampleCode2", typeof(System.String));			//3 derived
			smplTbl.Columns.Add("User", typeof(System.String));					//4
			smplTbl.Columns.Add("Comment", typeof(System.String));				//5
			smplTbl.Columns.Add("AnalysisTime", typeof(System.Double));			//6
			smplTbl.Columns.Add("AnalysisMode", typeof(System.String));			//7
			smplTbl.Columns.Add("AnalysisType", typeof(System.String));			//8 derived
			smplTbl.Columns.Add("Volume", typeof(System.Double));				//9
			smplTbl.Columns.Add("VolumeUnits", typeof(System.String));			//10 derived
			smplTbl.Columns.Add("Weight", typeof(System.Double));				//11 computed field
			smplTbl.Columns.Add("WeightUnits", typeof(System.String));			//12 derived
			smplTbl.Columns.Add("AirPressure", typeof(System.Double));			//13
			smplTbl.Columns.Add("Temperature", typeof(System.Double));			//14
			smplTbl.Columns.Add("SampleCode", typeof(System.String));			//15
			smplTbl.Columns.Add("Filename", typeof(System.String));				//16
			smplTbl.Columns.Add("AnalysisNum", typeof(System.Int32));			//17
			smplTbl.Columns.Add("Info", typeof(System.String));					//18
			smplTbl.Columns.Add("ConfigFile", typeof(System.String));			//19
			smplTbl.Columns.Add("DeviceIdent", typeof(System.Int32));			//20
		}
		private void InitElementsTable(DataTable elemTbl)
		{
			DataColumn dcol = new DataColumn("ElemID", System.Type.GetType("System.String"));
			dcol.AutoIncrement = true;			//0 ID for joins with sample data
			dcol.AutoIncrementStep = 1;
			dcol.AutoIncrementSeed = 1;
			elemTbl.Columns.Add(dcol);
			elemTbl.Columns.Add("Element", typeof(System.String));				//1 derived
			elemTbl.Columns.Add("Symbol", typeof(System.String));				//2
			elemTbl.Columns.Add("Scope", typeof(System.String));				//3 derived
			elemTbl.Columns.Add("Results", typeof(System.Double));				//4
			elemTbl.Columns.Add("ResultsUnits", typeof(System.String));			//5 derived
			elemTbl.Columns.Add("Integral", typeof(System.Int32));				//6
			elemTbl.Columns.Add("Target", typeof(System.Double));				//7
			elemTbl.Columns.Add("TargetUnits", typeof(System.String));			//8 derived
			elemTbl.Columns.Add("Type", typeof(System.String));					//9 derived
			elemTbl.Columns.Add("Enabled", typeof(System.String));				//10
			elemTbl.Columns.Add("Factor", typeof(System.Double));
			elemTbl.Columns.Add("BlindValue", typeof(System.Double));
			elemTbl.Columns.Add("CorrectionFactor", typeof(System.Double));
			elemTbl.Columns.Add("Concentration", typeof(System.Double));
			elemTbl.Columns.Add("GasConstant", typeof(System.Double));
		}
		
		/// <summary>
		/// Do Juwe Sample Table Translations
		/// </summary>
		/// <param name="dataSet"></param>
		/// <param name="startingRow">first row to translate</param>
		private void DoSampleTranslations(DataSet dataSet, int startingRow)
		{
			if (dataSet.Tables.Contains("Samples"))
			{
				int ivalue;
				string svalue;
				DateTime dtmValue;
				DateTime tmValue;
				DataTable smplTbl = dataSet.Tables["Samples"];
				int dmyOfUseCol = smplTbl.Columns.IndexOf("DateOfUse");
				int hmsOfUseCol = smplTbl.Columns.IndexOf("TimeOfUse");
				int dateColIndex = smplTbl.Columns.IndexOf("DateTime");
				int atypeIdColIndex = smplTbl.Columns.IndexOf("AnalysisTypeId");
				int atypeColIndex = smplTbl.Columns.IndexOf("AnalysisType");
				int vUnitsIdColIndex = smplTbl.Columns.IndexOf("VolumeUnitsId");
				int volumeColIndex = smplTbl.Columns.IndexOf("Volume");
				int vUnitsColIndex = smplTbl.Columns.IndexOf("VolumeUnits");
				int weightColIndex = smplTbl.Columns.IndexOf("Weight");
				int wUnitsColIndex = smplTbl.Columns.IndexOf("WeightUnits");
				// All ten columns must exist, or no row is translated at all. DateOfUse,
				// TimeOfUse, AnalysisTypeId and VolumeUnitsId are not created by InitSamplesTable,
				// so the data tier load has to supply them.
				if (dmyOfUseCol != -1 && hmsOfUseCol != -1 && dateColIndex != -1 && atypeIdColIndex != -1 && atypeColIndex != -1 &&
					vUnitsIdColIndex != -1 && volumeColIndex != -1 && vUnitsColIndex != -1 && weightColIndex != -1 && wUnitsColIndex != -1)
				{
					// Append and replace start at the previous row count, so rows from an earlier
					// load are not translated twice. A second pass over a "g" row would copy its
					// already cleared Volume into Weight and blank the weight.
					for (int i = startingRow; i < smplTbl.Rows.Count; i++)
					{
						DataRow smplRow = smplTbl.Rows[i];
						// A DBNull date, time or id makes Convert throw. GetData wraps that in
						// BSTierException; GetBrowserData only wraps DataTierException.
						dtmValue = Convert.ToDateTime(smplRow[dmyOfUseCol]);
						tmValue = Convert.ToDateTime(smplRow[hmsOfUseCol]);
						smplRow[dateColIndex] = JuweUtils.TranslateDateTime(dtmValue, tmValue);
						ivalue = Convert.ToInt32(smplRow[atypeIdColIndex]);
						smplRow[atypeColIndex] = JuweUtils.TranslateAnalysisType(ivalue);
						ivalue = Convert.ToInt32(smplRow[vUnitsIdColIndex]);
						svalue = JuweUtils.TranslateVolumeUnits(ivalue);
						// Volume units of "g" mean the stored value is a weight. It moves to
						// Weight/WeightUnits, Volume becomes DBNull, and VolumeUnits stays empty.
						// Example: Volume 2.5 with "g" ends as Weight 2.5 "g".
						if (svalue == "g")
						{
							smplRow[weightColIndex] = smplRow[volumeColIndex];
							smplRow[wUnitsColIndex] = svalue;
							smplRow[volumeColIndex] = DBNull.Value;
						}
						else
						{
							smplRow[vUnitsColIndex] = svalue;
						}
					}
				}
			}
		}

		private void DoElementTranslations(DataSet dataSet)
		{
			if (dataSet.Tables.Contains("Elements"))
			{
				int ivalue;
				DataTable smplTbl = dataSet.Tables["Elements"];
				int scopeIdColIndex = smplTbl.Columns.IndexOf("ScopeId");
				int scopeColIndex = smplTbl.Columns.IndexOf("Scope");
				int resultUnitsIdColIndex = smplTbl.Columns.IndexOf("ResultsUnitsId");
				int resultUnitsColIndex = smplTbl.Columns.IndexOf("ResultsUnits");
				if (scopeIdColIndex != -1 && scopeColIndex != -1 && resultUnitsIdColIndex != -1 && resultUnitsColIndex != -1)
				{
					// Every row is translated on each call, not just new ones. This is harmless
					// because Scope and ResultsUnits are rewritten from their id columns, which
					// are never changed.
					foreach (DataRow smplRow in smplTbl.Rows)
					{
						ivalue = Convert.ToInt32(smplRow[scopeIdColIndex]);
						smplRow[scopeColIndex] = JuweUtils.TranslateScope(ivalue);
						ivalue = Convert.ToInt32(smplRow[resultUnitsIdColIndex]);
						smplRow[resultUnitsColIndex] = JuweUtils.TranslateResultsUnits(ivalue);
					}
				}			
			}
		}		

		/// <summary>
		/// EstablishDataTiers 
		/// This is a concrete instance of IBSTier's abstract method 
		/// </summary>
		protected override void EstablishDataTiers()
		{
			// Must run after EstablishProvider. Otherwise both getters stay null and GetData
			// fails.
			if (mProviderJuwe != null)
			{
				mIGetDataSample = mProviderJuwe.GetSample();
				mIGetDataElements = mProviderJuwe.GetElements();
			}
		}


		/// <summary>
		/// InvokeBSTierSetup 
		/// This is a concrete instance of IBSTier's abstract method 
		/// </summary>
		/// <returns>IBSTierSetup</returns>
		protected override IBSTierSetup InvokeBSTierSetup()
		{
			return new SampleBrowserDlg(this, mISetupParams);
		}
		
		/// <summary>
		/// EstablishSetupParams
		/// This is a concrete instance of IBSTier's abstract method used
		/// to create a ISetupParms that was not found in a serialized 
		/// session. 
		/// Typically this would happen when a new session is created.
		/// </summary>
		/// <returns>ISetupParams</returns>
		protected override ISetupParams EstablishSetupParams()
		{
			// New sessions get element info for this instrument before the setup dialog uses it.
			SampleBrowserParam juweParam = new SampleBrowserParam();
			juweParam.InitializeElemInfo(mInstrument);
			mISetupParams = juweParam;
			return mISetupParams;
		}
		
		/// <summary>
		/// EstablishSetupParams
		/// This is an overload method that instantiates an ISetupParams from a serialized 
		/// stream. Typically this would happen when the Browser (domain application) has 
		/// established a stream from a stored session.
		/// </summary>
		/// <returns>ISetupParams</returns>
		protected override ISetupParams EstablishSetupParams(Stream stream)
		{
			SampleBrowserParam juweParam;
			try
			{
				BinaryFormatter bDeserialize = new BinaryFormatter();
				// Only types accepted by SessionParamsBinder are read back. A rejected type
				// surfaces as a BSTierException.
				bDeserialize.Binder = new SessionParamsBinder();
				juweParam = (SampleBrowserParam) bDeserialize.Deserialize(stream);
				if (juweParam == null)
					throw new Topos.ToposExceptions.BSTierException("Failed reading Query Parameters");
				// Element info is rebuilt for the current instrument after reading, as for a new
				// session.
				juweParam.InitializeElemInfo(mInstrument);

			}
			catch (SerializationException serEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed reading Query Parameters", serEx);
			}
			catch (TargetInvocationException invEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed reading Query Parameters", invEx);
			}
			catch (SystemException sysEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed reading Query Parameters", sysEx);
			}
			if (juweParam != null)
				mISetupParams = juweParam;
			return mISetupParams;
		}
		
        /// <summary>
        /// EstablishDepSessionObjects
        /// This is a concrete instance of IBSTier's method that is part of 
        /// the browser data laoding process. This concrete class has no need
        /// for dependent session objects such as data templates, so this method
        /// is empty.
        /// </summary>
        protected override void EstablishDepSessionObjects()
        {
        }

		/// <summary>
		/// GetData
		/// This is a concrete instance of IBSTier's abstract method 
		/// </summary>
		/// <returns>Object (DataTable)</returns>
		protected override DataSet GetData()
		{
			// Fresh loads translate and assign from row 0. The append and replace paths overwrite
			// these counts with the existing row counts.
			mStartingSamplesRow = 0;
			mStartingElementRow = 0;
			DataSet juweDataSet;
			DataTable smplTbl = null;
			if (mAcquisitionType == AcquisitionType.LoadSession ||
				 mAcquisitionType == AcquisitionType.RefreshBrowser || mAcquisitionType == AcquisitionType.Monitor)
			{
				juweDataSet = new DataSet();
				smplTbl = juweDataSet.Tables.Add("Samples");
				InitSamplesTable(smplTbl);		//Tests and Data
			}
			else if (mAcquisitionType == AcquisitionType.AppendBrowserSelection ||
				mAcquisitionType == AcquisitionType.ReplaceBrowserSelection)
			{
				if (mDataSet != null)
				{
					juweDataSet = mDataSet;
					if (juweDataSet.Tables.Contains("Samples"))
					{
						smplTbl = juweDataSet.Tables["Samples"];
						// The row count before loading is the index of the first row this load
						// adds.
						mStartingSamplesRow = smplTbl.Rows.Count;
						DataColumn dcol = smplTbl.Columns["Instrument"];
						// Reapplied so rows appended now get this tier's instrument name.
						if (dcol != null)
							dcol.DefaultValue = JuweUtils.TranslateInstrumentName(mInstrument);
					}
					if (juweDataSet.Tables.Contains("Elements"))
					{
						DataTable elemTbl = juweDataSet.Tables["Elements"];
						mStartingElementRow = elemTbl.Rows.Count;
					}
				}
				else
					throw new Topos.ToposExceptions.BSTierException("Invalid or unsupported Data acquisition request for current Session");
			}
			else
				throw new Topos.ToposExceptions.BSTierException("Invalid or unsupported Data acquisition request for current Session");
			try
			{
				SampleBrowserParam juweParam = (SampleBrowserParam)mISetupParams;
				mIGetDataSample.GetSessionData(juweDataSet, mISetupParams);		//load session samples
			
				DataTable elemTbl;
				// Created only when absent, so appended element rows land in the existing table.
				if (!juweDataSet.Tables.Contains("Elements"))
				{
					elemTbl = juweDataSet.Tables.Add("Elements");
					InitElementsTable(elemTbl);
				}

				mIGetDataElements.GetSessionData(juweDataSet, mISetupParams);	//load element results

				elemTbl = juweDataSet.Tables["Elements"];
				if (elemTbl != null)
				{
					// Only element rows added by this load get element data assigned.
					JuweUtils.AssignElement(juweParam, elemTbl, mStartingElementRow);
					// Joins Samples and Elements on MessID. Both tables must be loaded before this
					// call.
					AddRelation(juweDataSet, "Samples", "MessID", "Elements", "MessID", "Elements", false);
				}

				// Translation runs after both loads because it reads id columns the data tier
				// fills.
				DoSampleTranslations(juweDataSet, mStartingSamplesRow);
				DoElementTranslations(juweDataSet);

				//---New Samples: Get the last inserted MessID
				if (juweParam.IsRefreshNewSamplesState && mAcquisitionType != AcquisitionType.Monitor)
				{
					//we need to get the MessID of the last inserted row.. but this is a one cycle only
					//so torch the table...just using it for consistency of syntax
					DataTable lidTable = new DataTable();
					IGetDataMonitor idgm = mProviderJuwe.GetMonitorSample();
					mRefreshLastID = idgm.GetLastRow(lidTable, mISetupParams);
				}
				
			}
			catch (DataTierException tierEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed getting Session Data", tierEx);
			}
			catch (Topos.ToposExceptions.BSTierException bstEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed getting Session Data", bstEx);
			}
			catch (Exception ex)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed getting Session Data", ex);
			}
			return juweDataSet;
		}

		/// <summary>
		/// Has two modes. In time-span mode the browser query is rerun over the refreshed dates. In
		/// new-samples mode, rows after the last seen MessID are fetched. Either way the found
		/// MessIDs are reloaded through GetData, and null means nothing new.
		/// </summary>
		protected override DataSet GetRefreshData()
		{
			//Refresh came in as a Monitor request, so we know we are there (monitor datatable handler knows  that)! 
			DataTable samplesTable = null;
			IGetDataMonitor idgm = mProviderJuwe.GetMonitorSample();
			if (mISetupParams != null)
			{
				SampleBrowserParam juweParam = (SampleBrowserParam)mISetupParams;

				if (!juweParam.IsRefreshNewSamplesState)
				{
					juweParam.InitRefreshStartEndDates();
					DataSet bsSamples = GetBrowserData();				//resets Param to Selection State
					samplesTable = bsSamples.Tables["Samples"];			//Query of DB rows that occurred in Time-span
				}
				else							//there will be no bsSamples table here just the MessID of the idranged rows
				{
					// -1 means no last MessID is recorded yet. The first call only records it and
					// returns null, so rows already present before monitoring started are not
					// reloaded.
					if (mRefreshLastID == -1)		//first time through ... assign last MesssID (last inserted)
					{
						DataTable lidTable = new DataTable();
						mRefreshLastID = idgm.GetLastRow(lidTable, mISetupParams);
						return null;				//This is a one cycle only
					}
					samplesTable = new DataTable();
					DataTable newLidTable = new DataTable();
					int lidLast = idgm.GetLastRow(newLidTable, mISetupParams);
					// The marker advances only when rows came back, so an empty fetch retries the
					// same range next cycle. Example: marker 120, last row 125, the range 120..125
					// is requested and the marker becomes 125.
					if (lidLast > mRefreshLastID)
					{
						int nrows = idgm.GetDataRowRange(samplesTable, mISetupParams, mRefreshLastID, lidLast);
						if (nrows > 0)
							mRefreshLastID = lidLast;
					}

				}
				if (samplesTable != null && samplesTable.Rows.Count > 0)
				{
					// SampleIDs are taken from the MessID column and drive the following GetData
					// call.
					juweParam.SampleIDs = JuweUtils.BuildSampleIDList(samplesTable, mIdColName);
					if (juweParam.SampleIDs != null && juweParam.SampleIDs.Count > 0)
						return GetData();
				}
			}
			return null;
		}

		public override DataSet GetBrowserData()
		{
			// Get the New Session Settings
			//  Call SessionData with passed Session settings
			//  Fill the dlg's list with the Resultant.
			DataSet smplSet = new DataSet();
			try
			{
                 SampleBrowserParam juweParam = (SampleBrowserParam)mISetupParams;
                 IGetData idgd = mProviderJuwe.GetDetectorInfo();
                 // Element numbers are resolved per active element before the browser query. The
                 // detector info getter must return AccessDetektorInfo for the cast.
                 if (juweParam.GetElemInfoActive != null && juweParam.GetElemInfoActive.Count > 0 && idgd != null)
				 {
						foreach (ElementInfo elemInfo in juweParam.GetElemInfoActive)
							 elemInfo.ElementNR = ((AccessDetektorInfo)idgd).GetElementNrID(elemInfo.GetSymbol);
				 }
 
				DataTable smplTbl = smplSet.Tables.Add("Samples");
				InitSamplesTable(smplTbl);									//Tests and Data
				mIGetDataSample.GetBrowserData(smplSet, mISetupParams);		//load browser from db
				DoSampleTranslations(smplSet, 0);
			}
			catch (DataTierException dtEx)
			{
				throw new Topos.ToposExceptions.BSTierException("Failed getting Browser Data", dtEx);
			}
			return smplSet;
		}

		public override void EstablishProvider(DBConnection dbCon)
		{
			mProviderJuwe = new ProviderAccessJuwe();
			if (mProviderJuwe == null)
				throw new Topos.ToposExceptions.BSTierException("Failed to get a valid database provider");
		}
		
		public override ProviderType[] GetProviderList()
		{
			ProviderType[] providerList = new ProviderType[1];
			providerList[0] = ProviderType.DBAccess;
			return providerList;
		}

		public override void TestConnection()
		{
			IGenPurpose igen = mProviderJuwe.GetGenPurpose();
			try
			{
				igen.TestConnection();
			}
			catch (DataTierException dtEx)
			{
				throw new Topos.ToposExceptions.BSTierException(dtEx.Message);
			}
		}


	}

	/// <summary>
	/// Reads a stored session's query parameters back only as the types a session holds: the
	/// add-in's own, the host framework's, and plain values and lists.
	/// </summary>
	internal class SessionParamsBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// Resolves the type from the name as written in the stream. A type that cannot be
			// loaded is rejected like a disallowed one.
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsSessionType(type))
				throw new SerializationException("Type not allowed in a stored session: " + typeName);
			return type;
		}

		private static bool IsSessionType(Type type)
		{
			// Arrays, including nested ones, are judged by their element type.
			if (type.IsArray)
				return IsSessionType(type.GetElementType());
			// Of generic types only List<T> is accepted, and only with an accepted T.
			if (type.IsGenericType)
				return type.GetGenericTypeDefinition() == typeof(List<>) && IsSessionType(type.GetGenericArguments()[0]);
			// Each type in the stream passes through BindToType separately, so values held in
			// ArrayList or object fields are checked when their own types are read.
			return type.Assembly == typeof(SessionParamsBinder).Assembly || type.Assembly == typeof(BrowserParam).Assembly ||
				type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) ||
				type == typeof(ArrayList) || type == typeof(object);
		}
	}
}
