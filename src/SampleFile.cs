/*
 * Reads a line-based text file of numeric opcodes into DataSet tables. GetSessionData stores the
 * FileParams and calls InitProcess, which creates or reuses a "Samples" table (plus, in non-flat
 * mode, an "Elements" table with three column builders) and builds the opcode map. It then reads
 * each line, looks up its first token in mOpCodes, and passes the remaining tokens along a chain
 * of operands returned by ProcessOp. In flat mode the values land in prefixed columns of the
 * sample row. Otherwise they land in up to three element rows linked to it by SplID and labelled
 * by DeviceIdent. Tables, builders and opcodes are built on the first call and reused, so later
 * calls keep the layout chosen by IsFlat on that first call.
 */
namespace DrariLix.Data
{
	using System;
	using System.IO;
	using System.Data;
    using System.Text;
    using System.Globalization;
    using System.Threading;
    using System.Collections;
	using Topos.TPDataTier;
	using Sherpa.BSTierInterface;
	using Sherpa.DataTierInterface;

	public class SampleFile : FileTxt, IGetData 
	{
		/// <summary>
		/// Replaced on every GetSessionData call; InitProcess, BuildOpCodes and MakeSamplesTable
		/// read IsFlat from it, so it must be set before they run.
		/// </summary>
		private FileParams mFileParams;
		private string mFilename = "";
		/// <summary>
		/// Taken from the culture of the thread that constructs this object and handed to every
		/// double-parsing operand. Decimal separators in the file are therefore read with that
		/// culture, not with the culture active at parse time.
		/// </summary>
		private NumberFormatInfo mNumInfo;

		/// <summary>
		/// Samples row count recorded before the current file is parsed; a larger count afterwards
		/// shows that this file committed a sample row.
		/// </summary>
		private int mStartSplRow;
		/// <summary>
		/// Column builder for the Samples table; in flat mode it also takes the per-gas prefixed
		/// fields.
		/// </summary>
		private MakeDataTbl mSampleData;
		/// <summary>
		/// Three builders over the one shared Elements table, each holding its own pending record;
		/// they are created only in non-flat mode and stay null in flat mode.
		/// </summary>
		private MakeDataTbl mElemData1;
		private MakeDataTbl mElemData2;
		private MakeDataTbl mElemData3;
		private DataTable mSplTbl;
		private DataTable mElemTbl;

		// bag 'o opcodes
		private Hashtable mOpCodes;

		public SampleFile(string connection) : base(connection) 
		{
			mNumInfo = Thread.CurrentThread.CurrentCulture.NumberFormat;
		}

		/// <summary>
		/// Write-only; it replaces the base Connection. It does not change mFileParams.Filename,
		/// which is the value GetSessionData writes to the Filename column and uses in its error
		/// messages.
		/// </summary>
		public string SetFilename 
		{
			set 
			{
				Connection = value;
			}
		}

		/// <summary>
		/// Builds the tables, builders and opcode map on first use, and refreshes mStartSplRow on
		/// every call. DataTierExceptions raised while building are rethrown with an initialization
		/// message. When this returns false, the caller stops without reading the file.
		/// </summary>
		private bool InitProcess(DataSet dataSet) 
		{
			bool result = false;
			try 
			{
				if (mSplTbl == null) 
				{
					MakeSamplesTable(dataSet);
				}
				if (mSplTbl != null) 
				{
					// Taken before the new sample record is opened, so the row count after
					// NewRecordEnd can be compared with it.
					mStartSplRow = mSplTbl.Rows.Count;
					if (!mFileParams.IsFlat) 
					{
						if (mElemData1 == null) 
						{
							// Passed by ref so that MakeElements can assign the new builder to
							// this field.
							MakeElements(dataSet, ref mElemData1);
						}
						if (mElemData2 == null) 
						{
							MakeElements(dataSet, ref mElemData2);
						}
						if (mElemData3 == null) 
						{
							MakeElements(dataSet, ref mElemData3);
						}
					}
					// Must run after the builders exist: BuildOpCodes passes the current
					// mSampleData and mElemData references into each operand, so building it
					// earlier would leave the operands holding null builders.
					if (mOpCodes == null) 
					{
						BuildOpCodes();
					}
					result = true;
				}
			}
			catch(DataTierException e) 
			{
				throw new DataTierException("File parsing error", @"Initialization failure", e);
			}
			return result;
		}

		/// <summary>
		/// The do-while always reads at least one line, even when cnt is 0 or negative. It stops
		/// early at end of file. For example, cnt 3 discards three lines unless the file ends
		/// first.
		/// </summary>
		private void Skip(int cnt) 
		{
			do 
			{
				GetLine();
				cnt--;
			} while (cnt > 0 && !IsEndOfFile);
		}

		/// <summary>
		/// Joins every token left on the current line with single spaces. For example, the tokens
		/// "re", "run", "2" give "re run 2". It returns an empty string when no tokens remain.
		/// </summary>
		private string BuildTokenString() 
		{
			string result;
			StringBuilder buff = new StringBuilder();
			result = GetToken();
			if (result != null) 
			{
				buff.Append(result);
				result = GetToken();
				while (result != null) 
				{
					buff.AppendFormat(@" {0}", result);
					result = GetToken();
				}
			}
			return buff.ToString();
		}

		/// <summary>
		/// Maps the first token of a line to the operand that handles it. Hashtable.Add throws
		/// ArgumentException on a repeated key, so each opcode may appear only once per branch. The
		/// flat and non-flat branches register the same keys but bind them to different targets.
		/// </summary>
		private void BuildOpCodes() 
		{
			mOpCodes = new Hashtable();
			// These raw-data opcodes are registered with no column name and no builder.
			mOpCodes.Add("160", new OpRawData(null, null));
			mOpCodes.Add("170", new OpRawData(null, null));
			mOpCodes.Add("175", new OpRawData(null, null));
			mOpCodes.Add("180", new OpRawData(null, null));
			mOpCodes.Add("190", new OpRawData(null, null));
			mOpCodes.Add("192", new OpRawData(null, null));

			// sample info
			mOpCodes.Add("1", new Operand("Info", mSampleData));
			// Operands passed in an array are not keys in mOpCodes, so the only reference to them
			// is through the operand that receives the array.
			Operand opInstrument = new Operand("Instrument", mSampleData);
			mOpCodes.Add("2", new OpDevice("DeviceIdent", mSampleData, new Operand[] {opInstrument}));
			// Opcodes 4 and 6 both target the single DateTime column.
			mOpCodes.Add("4", new OpDate("DateTime", mSampleData));
			mOpCodes.Add("6", new OpTime("DateTime", mSampleData));
			mOpCodes.Add("8", new Operand("AnalysisNum", mSampleData));
			mOpCodes.Add("10", new Operand("SampleCode1", mSampleData));
			mOpCodes.Add("11", new Operand("SampleCode2", mSampleData));
			mOpCodes.Add("12", new Operand("User", mSampleData));
			mOpCodes.Add("14", new Operand("Comment", mSampleData));
			mOpCodes.Add("20", new OpDouble("AnalysisTime", mSampleData, mNumInfo));
			mOpCodes.Add("23", new Operand("AnalysisMode", mSampleData));
			Operand opWeightUnits = new Operand("WeightUnits", mSampleData);
			// Opcodes 34 and 86 each carry an operand for the AnalysisType column, with the fixed
			// texts "Sample Analysis" and "Gas Calibration".
			Operand opWeightUnitsType = new OpText("AnalysisType", mSampleData, @"Sample Analysis");
			mOpCodes.Add("34", new OpDouble("Weight", mSampleData, new Operand[] {opWeightUnits, opWeightUnitsType}, mNumInfo));
			Operand opConfigFile = new Operand("ConfigFile", mSampleData);
			mOpCodes.Add("52", new Operand("ConfigFileID", mSampleData, new Operand[] {opConfigFile}));
			mOpCodes.Add("76", new OpSampleCode("SampleCode", mSampleData));
			mOpCodes.Add("78", new OpDouble("AirPressure", mSampleData, mNumInfo));
			mOpCodes.Add("80", new OpDouble("Temperature", mSampleData, mNumInfo));
			Operand opVolumeUnits = new Operand("VolumeUnits", mSampleData);
			Operand opVolumeUnitsType = new OpText("AnalysisType", mSampleData, @"Gas Calibration");
			mOpCodes.Add("86", new OpDouble("Volume", mSampleData, new Operand[] {opVolumeUnits, opVolumeUnitsType}, mNumInfo));

			// Flat layout: odd keys from 25 go to Oxygen columns, the paired even keys to Nitrogen
			// columns, and 7xx keys to Hydrogen columns, all in the one sample row.
			if (mFileParams.IsFlat) 
			{
				// O2 and N2 info
				mOpCodes.Add("25", new OpType("Oxygen-Type", mSampleData));
				mOpCodes.Add("26", new OpType("Nitrogen-Type", mSampleData));
				mOpCodes.Add("27", new OpEnabled("Oxygen-Enabled", mSampleData));
				mOpCodes.Add("28", new OpEnabled("Nitrogen-Enabled", mSampleData));
                mOpCodes.Add("30", new OpDouble("Oxygen-Results", mSampleData, new Operand[] {new Operand("Oxygen-ResultsUnits", mSampleData)}, mNumInfo));
                mOpCodes.Add("32", new OpDouble("Nitrogen-Results", mSampleData, new Operand[] {new Operand("Nitrogen-ResultsUnits", mSampleData)}, mNumInfo));
				mOpCodes.Add("31", new OpDouble("Oxygen-ResultsFactor", mSampleData, mNumInfo));
				mOpCodes.Add("33", new OpDouble("Nitrogen-ResultsFactor", mSampleData, mNumInfo));
                mOpCodes.Add("36", new OpDouble("Oxygen-Target", mSampleData, new Operand[] {new Operand("Oxygen-TargetUnits", mSampleData)}, mNumInfo));
                mOpCodes.Add("38", new OpDouble("Nitrogen-Target", mSampleData, new Operand[] {new Operand("Nitrogen-TargetUnits", mSampleData)}, mNumInfo));
				mOpCodes.Add("40", new OpDouble("Oxygen-BlindValue", mSampleData, mNumInfo));
				mOpCodes.Add("44", new OpDouble("Nitrogen-BlindValue", mSampleData, mNumInfo));
				mOpCodes.Add("48", new OpDouble("Oxygen-Factor", mSampleData, mNumInfo));
				mOpCodes.Add("50", new OpDouble("Nitrogen-Factor", mSampleData, mNumInfo));
				mOpCodes.Add("62", new OpScope("Oxygen-Scope", mSampleData));
				mOpCodes.Add("64", new OpScope("Nitrogen-Scope", mSampleData));
				mOpCodes.Add("82", new OpDouble("Oxygen-Concentration", mSampleData, mNumInfo));
				mOpCodes.Add("84", new OpDouble("Nitrogen-Concentration", mSampleData, mNumInfo));
				mOpCodes.Add("92", new OpDouble("Oxygen-GasConstant", mSampleData, mNumInfo));
				mOpCodes.Add("94", new OpDouble("Nitrogen-GasConstant", mSampleData, mNumInfo));
				mOpCodes.Add("96", new OpDouble("Oxygen-CorrectionFactor", mSampleData, mNumInfo));
				mOpCodes.Add("98", new OpDouble("Nitrogen-CorrectionFactor", mSampleData, mNumInfo));
				mOpCodes.Add("150", new Operand("Oxygen-Integral", mSampleData));
				mOpCodes.Add("152", new Operand("Nitrogen-Integral", mSampleData));

				// H2 info
				mOpCodes.Add("725", new OpType("Hydrogen-Type", mSampleData));
				mOpCodes.Add("727", new OpEnabled("Hydrogen-Enabled", mSampleData));
				mOpCodes.Add("730", new OpDouble("Hydrogen-Results", mSampleData, new Operand[] {new Operand("Hydrogen-ResultsUnits", mSampleData)}, mNumInfo));
				mOpCodes.Add("736", new OpDouble("Hydrogen-Target", mSampleData, new Operand[] {new Operand("Hydrogen-TargetUnits", mSampleData)}, mNumInfo));
				mOpCodes.Add("740", new OpDouble("Hydrogen-BlindValue", mSampleData, mNumInfo));
				mOpCodes.Add("748", new OpDouble("Hydrogen-Factor", mSampleData, mNumInfo));
				mOpCodes.Add("750", new Operand("Hydrogen-Integral", mSampleData));
				mOpCodes.Add("762", new OpScope("Hydrogen-Scope", mSampleData));
				mOpCodes.Add("796", new OpDouble("Hydrogen-CorrectionFactor", mSampleData, mNumInfo));
				mOpCodes.Add("782", new OpDouble("Hydrogen-Concentration", mSampleData, mNumInfo));
				mOpCodes.Add("785", new OpDouble("Hydrogen-GasConstant", mSampleData, mNumInfo));
			} 
			else 
			{
				// 1st elem
				mOpCodes.Add("25", new OpType("Type", mElemData1));
				// Non-flat layout: the keys that flat mode gives to Oxygen feed builder 1, the
				// Nitrogen keys feed builder 2, and the 7xx keys feed builder 3. The element names
				// are attached only after parsing, according to DeviceIdent.
				mOpCodes.Add("27", new OpEnabled("Enabled", mElemData1));
				mOpCodes.Add("30", new OpDouble("Results", mElemData1, new Operand[] {new Operand("ResultsUnits", mElemData1)}, mNumInfo));
				mOpCodes.Add("31", new OpDouble("ResultsFactor", mElemData1, mNumInfo));
				mOpCodes.Add("36", new OpDouble("Target", mElemData1, new Operand[] {new Operand("TargetUnits", mElemData1)}, mNumInfo));
				mOpCodes.Add("40", new OpDouble("BlindValue", mElemData1, mNumInfo));
				mOpCodes.Add("48", new OpDouble("Factor", mElemData1, mNumInfo));
				mOpCodes.Add("62", new OpScope("Scope", mElemData1));
				mOpCodes.Add("82", new OpDouble("Concentration", mElemData1, mNumInfo));
				mOpCodes.Add("92", new OpDouble("GasConstant", mElemData1, mNumInfo));
				mOpCodes.Add("96", new OpDouble("CorrectionFactor", mElemData1, mNumInfo));
				mOpCodes.Add("150", new Operand("Integral", mElemData1));

				// 2nd elem
				mOpCodes.Add("26", new OpType("Type", mElemData2));
				mOpCodes.Add("28", new OpEnabled("Enabled", mElemData2));
				mOpCodes.Add("32", new OpDouble("Results", mElemData2, new Operand[] {new Operand("ResultsUnits", mElemData2)}, mNumInfo));
				mOpCodes.Add("33", new OpDouble("ResultsFactor", mElemData2, mNumInfo));
				mOpCodes.Add("38", new OpDouble("Target", mElemData2, new Operand[] {new Operand("TargetUnits", mElemData2)}, mNumInfo));
				mOpCodes.Add("44", new OpDouble("BlindValue", mElemData2, mNumInfo));
				mOpCodes.Add("50", new OpDouble("Factor", mElemData2, mNumInfo));
				mOpCodes.Add("64", new OpScope("Scope", mElemData2));
				mOpCodes.Add("84", new OpDouble("Concentration", mElemData2, mNumInfo));
				mOpCodes.Add("94", new OpDouble("GasConstant", mElemData2, mNumInfo));
				mOpCodes.Add("98", new OpDouble("CorrectionFactor", mElemData2, mNumInfo));
				mOpCodes.Add("152", new Operand("Integral", mElemData2));

				// 3rd elem
				mOpCodes.Add("725", new OpType("Type", mElemData3));
				mOpCodes.Add("727", new OpEnabled("Enabled", mElemData3));
				mOpCodes.Add("730", new OpDouble("Results", mElemData3, new Operand[] {new Operand("ResultsUnits", mElemData3)}, mNumInfo));
				mOpCodes.Add("736", new OpDouble("Target", mElemData3, new Operand[] {new Operand("TargetUnits", mElemData3)}, mNumInfo));
				mOpCodes.Add("740", new OpDouble("BlindValue", mElemData3, mNumInfo));
				mOpCodes.Add("748", new OpDouble("Factor", mElemData3, mNumInfo));
				mOpCodes.Add("750", new Operand("Integral", mElemData3));
				mOpCodes.Add("762", new OpScope("Scope", mElemData3));
				mOpCodes.Add("796", new OpDouble("CorrectionFactor", mElemData3, mNumInfo));
				mOpCodes.Add("782", new OpDouble("Concentration", mElemData3, mNumInfo));
				mOpCodes.Add("785", new OpDouble("GasConstant", mElemData3, mNumInfo));
			}
		}

		/// <summary>
		/// Reuses a "Samples" table already in the DataSet, or creates and adds one, then creates a
		/// new builder over it. InitProcess calls this only while mSplTbl is null.
		/// </summary>
		private void MakeSamplesTable(DataSet dataSet) 
		{
			mSplTbl = dataSet.Tables["Samples"];
			if (mSplTbl == null) 
			{
				mSplTbl = new DataTable("Samples");
				dataSet.Tables.Add(mSplTbl);
			}
			mSampleData = new MakeDataTbl(mSplTbl, true);
			mSampleData.AddCol("Instrument", "System.String", true);
			mSampleData.AddCol("DateTime", "System.DateTime", true);
			mSampleData.AddCol("SampleCode1", "System.String", true);
			mSampleData.AddCol("SampleCode2", "System.String", true);
			mSampleData.AddCol("User", "System.String", true);
			mSampleData.AddCol("Comment", "System.String", true);
			mSampleData.AddCol("AnalysisTime", "System.Double", true);
			mSampleData.AddCol("AnalysisMode", "System.String", true);
			mSampleData.AddCol("AnalysisType", "System.String", true);
			mSampleData.AddCol("Volume", "System.Double", true);
			mSampleData.AddCol("VolumeUnits", "System.String", true);
			mSampleData.AddCol("Weight", "System.Double", true);
			mSampleData.AddCol("WeightUnits", "System.String", true);
			mSampleData.AddCol("AirPressure", "System.Double", true);
			mSampleData.AddCol("Temperature", "System.Double", true);
			mSampleData.AddCol("SampleCode", "System.String", true);
			mSampleData.AddCol("Filename", "System.String", true);
			mSampleData.AddCol("AnalysisNum", "System.Int32", true);
			mSampleData.AddCol("Info", "System.String", true);
			mSampleData.AddCol("ConfigFile", "System.String", true);
			mSampleData.AddCol("ConfigFileID", "System.String", true);
			mSampleData.AddCol("DeviceIdent", "System.Int32", true);
			// Flat mode gives each of the three gases its own prefixed column set in the sample
			// row.
			if (mFileParams.IsFlat) 
			{
				mSampleData.AddCol("Oxygen-Element", "System.String", true);
				mSampleData.AddCol("Oxygen-Symbol", "System.String", true);
				mSampleData.AddCol("Oxygen-Scope", "System.String", true);
				mSampleData.AddCol("Oxygen-Type", "System.String", true);
				mSampleData.AddCol("Oxygen-Enabled", "System.String", true);
				mSampleData.AddCol("Oxygen-Target", "System.Double", true);
				mSampleData.AddCol("Oxygen-TargetUnits", "System.String", true);
				mSampleData.AddCol("Oxygen-Results", "System.Double", true);
				mSampleData.AddCol("Oxygen-ResultsUnits", "System.String", true);
				mSampleData.AddCol("Oxygen-ResultsFactor", "System.Double", true);
				mSampleData.AddCol("Oxygen-Integral", "System.Int32", true);
				mSampleData.AddCol("Oxygen-Factor", "System.Double", true);
				mSampleData.AddCol("Oxygen-BlindValue", "System.Double", true);
				mSampleData.AddCol("Oxygen-CorrectionFactor", "System.Double", true);
				mSampleData.AddCol("Oxygen-Concentration", "System.Double", true);
				mSampleData.AddCol("Oxygen-GasConstant", "System.Double", true);
				mSampleData.AddCol("Nitrogen-Element", "System.String", true);
				mSampleData.AddCol("Nitrogen-Symbol", "System.String", true);
				mSampleData.AddCol("Nitrogen-Scope", "System.String", true);
				mSampleData.AddCol("Nitrogen-Type", "System.String", true);
				mSampleData.AddCol("Nitrogen-Enabled", "System.String", true);
				mSampleData.AddCol("Nitrogen-Target", "System.Double", true);
				mSampleData.AddCol("Nitrogen-TargetUnits", "System.String", true);
				mSampleData.AddCol("Nitrogen-Results", "System.Double", true);
				mSampleData.AddCol("Nitrogen-ResultsUnits", "System.String", true);
				mSampleData.AddCol("Nitrogen-ResultsFactor", "System.Double", true);
				mSampleData.AddCol("Nitrogen-Integral", "System.Int32", true);
				mSampleData.AddCol("Nitrogen-Factor", "System.Double", true);
				mSampleData.AddCol("Nitrogen-BlindValue", "System.Double", true);
				mSampleData.AddCol("Nitrogen-CorrectionFactor", "System.Double", true);
				mSampleData.AddCol("Nitrogen-Concentration", "System.Double", true);
				mSampleData.AddCol("Nitrogen-GasConstant", "System.Double", true);
				mSampleData.AddCol("Hydrogen-Element", "System.String", true);
				mSampleData.AddCol("Hydrogen-Symbol", "System.String", true);
				mSampleData.AddCol("Hydrogen-Scope", "System.String", true);
				mSampleData.AddCol("Hydrogen-Type", "System.String", true);
				mSampleData.AddCol("Hydrogen-Enabled", "System.String", true);
				mSampleData.AddCol("Hydrogen-Target", "System.Double", true);
				mSampleData.AddCol("Hydrogen-TargetUnits", "System.String", true);
				mSampleData.AddCol("Hydrogen-Results", "System.Double", true);
				mSampleData.AddCol("Hydrogen-ResultsUnits", "System.String", true);
				mSampleData.AddCol("Hydrogen-ResultsFactor", "System.Double", true);
				mSampleData.AddCol("Hydrogen-Integral", "System.Int32", true);
				mSampleData.AddCol("Hydrogen-Factor", "System.Double", true);
				mSampleData.AddCol("Hydrogen-BlindValue", "System.Double", true);
				mSampleData.AddCol("Hydrogen-CorrectionFactor", "System.Double", true);
				mSampleData.AddCol("Hydrogen-Concentration", "System.Double", true);
				mSampleData.AddCol("Hydrogen-GasConstant", "System.Double", true);
			}

			// add an id
			if (!mSplTbl.Columns.Contains("SplID")) 
			{
				// Guarded by Contains because DataColumnCollection.Add throws
				// DuplicateNameException for an existing name. With seed 1 and step 1, the first
				// row of a new table gets 1 and the next gets 2. GetSessionData reads this value
				// back to link element rows.
				DataColumn d = new DataColumn("SplID", typeof(int));
				d.AutoIncrement = true;
				d.AutoIncrementStep = 1;
				d.AutoIncrementSeed = 1;
				mSplTbl.Columns.Add(d);
			}
		}

		/// <summary>
		/// Each call looks up or creates the shared "Elements" table and, if elemData is still
		/// null, creates a new builder over it. Three calls therefore give three builders on the
		/// same table. mElemTbl points to whichever table the latest call found.
		/// </summary>
		private void MakeElements(DataSet dataSet, ref MakeDataTbl elemData) 
		{
			mElemTbl = dataSet.Tables["Elements"];
			if (mElemTbl == null) 
			{
				mElemTbl = new DataTable("Elements");
				dataSet.Tables.Add(mElemTbl);
			}
			if (elemData == null) 
			{
				elemData = new MakeDataTbl(mElemTbl, true);
				elemData.AddCol("Element", "System.String", true);
				elemData.AddCol("Symbol", "System.String", true);
				elemData.AddCol("Scope", "System.String", true);
				elemData.AddCol("Results", "System.Double", true);
				elemData.AddCol("ResultsUnits", "System.String", true);
				elemData.AddCol("ResultsFactor", "System.Double", true);
				elemData.AddCol("Integral", "System.Int32", true);
				elemData.AddCol("Target", "System.Double", true);
				elemData.AddCol("TargetUnits", "System.String", true);
				elemData.AddCol("Type", "System.String", true);
				elemData.AddCol("Enabled", "System.String", true);
				elemData.AddCol("Factor", "System.Double", true);
				elemData.AddCol("BlindValue", "System.Double", true);
				elemData.AddCol("CorrectionFactor", "System.Double", true);
				elemData.AddCol("Concentration", "System.Double", true);
				elemData.AddCol("GasConstant", "System.Double", true);
				// A plain Int32 column, filled after parsing with the SplID of the committed
				// sample row.
				elemData.AddCol("SplID", "System.Int32", true);

				// Guarded so that the second and third builders do not add EleID again, which
				// DataColumnCollection.Add would reject.
				if (!mElemTbl.Columns.Contains("EleID")) 
				{
					DataColumn d = new DataColumn("EleID", typeof(int));
					d.AutoIncrement = true;
					d.AutoIncrementStep = 1;
					d.AutoIncrementSeed = 1;
					mElemTbl.Columns.Add(d);
				}
			}
		}

		#region IGetData Members

		public void GetBrowserData(DataSet dataSet, ISetupParams setupParam) 
		{
		}

		/// <summary>
		/// A file has no records to validate.
		/// </summary>
		public bool ValidateData(int RecordId) 
		{
			return false;
		}

		/// <summary>
		/// The cast of setupParam to FileParams sits outside the try, so a different ISetupParams
		/// type raises InvalidCastException without being wrapped. Every failure after that point
		/// is rethrown as a DataTierException that names the file. The base Close runs on every
		/// exit.
		/// </summary>
		public void GetSessionData(DataSet dataSet, ISetupParams setupParam) 
		{
			string lineData;
			string opCode = "";

			// save updated file params
			mFileParams = (FileParams)setupParam;

			try 
			{
				if (!InitProcess(dataSet)) 
				{
					return;
				}
                // Called on a new, unregistered instance, so whatever date/time state it resets is
                // not held by any operand in mOpCodes.
                new Operand(null, null).ResetDateTime();
                // Opens a record that the operands fill as lines are read; NewRecordEnd commits it
                // after the last line.
                mSampleData.NewRecord();
                // Keeps only the bare name; for example, "data/run7.txt" becomes "run7".
                mFilename = Path.GetFileNameWithoutExtension(mFileParams.Filename);
                mSampleData.AddData("Filename", mFilename);
						
				// Element records are opened only in non-flat mode, because only then do the
				// opcodes write to the element builders.
				if (!mFileParams.IsFlat) 
				{
					mElemData1.NewRecord();
					mElemData2.NewRecord();
					mElemData3.NewRecord();
				}

				Open();
				while(!IsEndOfFile) 
				{
					lineData = GetLine();
					if (lineData != null) 
					{
						Tokenize(" ");
						// A blank line or an opcode with no value has fewer than two tokens and is
						// skipped.
						if (TokenCnt > 1) 
						{
							opCode = GetToken();
							// An opcode missing from the map returns null from the Hashtable
							// indexer, so its line is ignored.
							object o = mOpCodes[opCode];
							if (o != null) 
							{
								Operand op = (Operand)o;
								// An operand that processes one value gets the rest of the line
								// joined when more than one value follows. For example, "14 needs
								// re run" has 4 tokens, so "needs re run" reaches the Comment
								// operand whole. Otherwise only the next token is passed.
								if (op.GetProcessCnt == 1 && TokenCnt > 2)
								{
									opCode = BuildTokenString();
								} 
								else 
								{
									opCode = GetToken();
								}
								// ProcessOp returns the operand for the next token, or null when
								// the chain is finished.
								Operand curOp = op.ProcessOp(opCode);
								// Discards the number of following lines that the operand reports
								// through GetSkipCnt.
								if (op.GetSkipCnt > 0) 
								{
									Skip(op.GetSkipCnt);
								}
								// Feeds each further token to the operand returned by the previous
								// step until the tokens run out or the chain ends. opCode is
								// reused here, so it ends up holding the last token read.
								while (opCode != null && curOp != null) 
								{
									opCode = GetToken();
									if (opCode != null) 
									{
										op = curOp;
										curOp = op.ProcessOp(opCode);
										if (op.GetSkipCnt > 0) 
										{
											Skip(op.GetSkipCnt);
										}
									}
								}
								// If the tokens run out while a chain is still open, each
								// remaining operand gets null until one returns null.
								while (curOp != null) 
								{
									curOp = curOp.ProcessOp(null);
								}
							}
						}
					}
				}

				// Flat mode writes fixed element names and symbols into the sample record, whether
				// or not the file gave values for those gases.
				if (mFileParams.IsFlat) 
				{
					mSampleData.AddData("Oxygen-Element", "Oxygen");
					mSampleData.AddData("Oxygen-Symbol", "O");
					mSampleData.AddData("Nitrogen-Element", "Nitrogen");
					mSampleData.AddData("Nitrogen-Symbol", "N");
					mSampleData.AddData("Hydrogen-Element", "Hydrogen");
					mSampleData.AddData("Hydrogen-Symbol", "H");
				}

				// write to the dataset - sample/browser table
				mSampleData.NewRecordEnd();

				// Reads SplID and DeviceIdent only when a new row was committed, and takes them
				// from the table's last row.
				if (mSplTbl.Rows.Count > mStartSplRow) 
				{
					int splID = (int)mSplTbl.Rows[mSplTbl.Rows.Count-1]["SplID"];
					object devIdent = mSplTbl.Rows[mSplTbl.Rows.Count-1]["DeviceIdent"];
					// DeviceIdent comes from the committed row (opcode 2). When it is DBNull, or a
					// value other than 96, 103 or 104, no element builder's NewRecordEnd is called
					// here.
					if ((!mFileParams.IsFlat) && (devIdent != DBNull.Value)) 
					{
						int dev = (int)devIdent;
						switch (dev)
						{
							// Device 96 uses all three builders, labelled Oxygen, Nitrogen and
							// Hydrogen. The label and SplID are added only to a builder that
							// received data, but NewRecordEnd is called for each of them.
							case 96:			// elemental
								if (mElemData1.Dirty) 
								{
									mElemData1.AddData("Element", "Oxygen");
									mElemData1.AddData("Symbol", "O");
									mElemData1.AddData("SplID", splID);
								}
								mElemData1.NewRecordEnd();

								if (mElemData2.Dirty) 
								{
									mElemData2.AddData("Element", "Nitrogen");
									mElemData2.AddData("Symbol", "N");
									mElemData2.AddData("SplID", splID);
								}
								mElemData2.NewRecordEnd();

								if (mElemData3.Dirty) 
								{
									mElemData3.AddData("Element", "Hydrogen");
									mElemData3.AddData("Symbol", "H");
									mElemData3.AddData("SplID", splID);
								}
								mElemData3.NewRecordEnd();
								break;
							// Device 103 uses only builder 1, which takes the opcodes keyed 25,
							// 27, 30 and so on, and labels its row Hydrogen.
							case 103:			// hydrogen
								if (mElemData1.Dirty) 
								{
									mElemData1.AddData("Element", "Hydrogen");
									mElemData1.AddData("Symbol", "H");
									mElemData1.AddData("SplID", splID);
								}
								mElemData1.NewRecordEnd();
								break;
							// Device 104 uses builders 1 and 2, labelled Carbon and Sulfur.
							case 104:			// carbon/sulfur
								if (mElemData1.Dirty) 
								{
									mElemData1.AddData("Element", "Carbon");
									mElemData1.AddData("Symbol", "C");
									mElemData1.AddData("SplID", splID);
								}
								mElemData1.NewRecordEnd();

								if (mElemData2.Dirty) 
								{
									mElemData2.AddData("Element", "Sulfur");
									mElemData2.AddData("Symbol", "S");
									mElemData2.AddData("SplID", splID);
								}
								mElemData2.NewRecordEnd();
								break;
						}
					}
				}
			} 
			catch (DataTierEndOfFile e) 
			{
				// All four handlers rethrow with the same text, apart from a period added in the
				// general one. The "Line" shown is the last token held in opCode, not the whole
				// line, and LineNum is the base reader's current line.
				throw new DataTierException(string.Format(@"File - '{0}' parsing error.  Line - '{1}'  Line number - '{2}'", 
					mFileParams.Filename, opCode, LineNum), 
					"Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified \n\n Please See Additional Details for more information ", e);
			}
			catch (DataTierEndOfLine e) 
			{
				throw new DataTierException(string.Format(@"File - '{0}' parsing error.  Line - '{1}'  Line number - '{2}'", 
					mFileParams.Filename, opCode, LineNum), 
					"Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified \n\n Please See Additional Details for more information ", e);
			}
			catch (DataTierException e) 
			{
				throw new DataTierException(string.Format(@"File - '{0}' parsing error.  Line - '{1}'  Line number - '{2}'", 
					mFileParams.Filename, opCode, LineNum), 
					"Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified \n\n Please See Additional Details for more information ", e);
			}
			catch (Exception e) 
			{
				// Also catches errors that are not data-tier ones, such as a failed Operand cast
				// or a type error raised while rows are being committed.
				throw new DataTierException(string.Format(@"File - '{0}' parsing error.  Line - '{1}'  Line number - '{2}'", 
					mFileParams.Filename, opCode, LineNum), 
					"Possible Cause: File doesn't exist, Attempt to parse incorrect file or file format has been modified. \n\n Please See Additional Details for more information ", e);
			}
			finally 
			{
				base.Close();
			}
		}

		#endregion
	}
}
