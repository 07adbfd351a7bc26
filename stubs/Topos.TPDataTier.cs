// Stand-in for the host program's framework (Topos.TPDataTier): providers and data tiers for
// OLE DB (MS Access) and for text files. The host is not to be had, so this plain replacement
// lets the add-in run; the OLE DB part is written for Windows with the Access engine.
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Sherpa.DataTierInterface;
using Topos.TPDBConnection;

namespace Topos.TPDataTier
{
    public class DataTierException : Exception
    {
        public DataTierException(string msg) : base(msg) { }
        public DataTierException(string msg, Exception inner) : base(msg, inner) { }
        public DataTierException(string msg, string details) : base(msg) { Details = details; }
        public DataTierException(string msg, string details, Exception inner) : base(msg, inner) { Details = details; }

        public string Details { get; private set; }
    }

    public class DataTierEndOfFile : DataTierException
    {
        public DataTierEndOfFile(string msg) : base(msg) { }
    }

    public class DataTierEndOfLine : DataTierException
    {
        public DataTierEndOfLine(string msg) : base(msg) { }
    }

    /// <summary>Takes what to connect to from the host; the data tiers use the connection.</summary>
    public abstract class Provider
    {
        /// <summary>When set, error messages leave out the connection details.</summary>
        public bool IsCriticalEncryption { get; set; }

        public abstract void Open(DBConnection dbCon);
    }

    public class ProviderAccess : Provider
    {
        public OleDbConnection Connection { get; private set; }

        /// <summary>Makes the connection from the connection string; the data tiers open and close it.</summary>
        public override void Open(DBConnection dbCon)
        {
            Connection = new OleDbConnection(dbCon.Connection);
        }
    }

    public class ProviderFileTxt : Provider
    {
        /// <summary>The file or folder path.</summary>
        public string Connection { get; private set; }

        public override void Open(DBConnection dbCon)
        {
            Connection = dbCon.Connection;
        }
    }

    public class MSAccessOLE
    {
        public MSAccessOLE(OleDbConnection connection)
        {
            Connection = connection;
        }

        public OleDbConnection Connection { get; private set; }
        public string TableName { get; set; }
        public string PrimaryKey { get; set; }
        public bool RestrictConnectionErrorMsg { get; set; }

        /// <summary>Fills the table TableName of the DataSet with the command's rows.</summary>
        public void LoadDataSet(DataSet dataSet, OleDbCommand command)
        {
            try
            {
                new OleDbDataAdapter(command).Fill(dataSet, TableName);
            }
            catch (OleDbException ex)
            {
                throw new DataTierException("Failed reading " + TableName, Details(), ex);
            }
        }

        /// <summary>Fills the table with the command's rows; returns how many were read.</summary>
        public int LoadDataTable(DataTable table, OleDbCommand command)
        {
            try
            {
                return new OleDbDataAdapter(command).Fill(table);
            }
            catch (OleDbException ex)
            {
                throw new DataTierException("Failed reading " + TableName, Details(), ex);
            }
        }

        private string Details()
        {
            return RestrictConnectionErrorMsg ? null : Connection.ConnectionString;
        }
    }

    public class GenPurposeAccess : IGenPurpose
    {
        private OleDbConnection mConnection;

        public GenPurposeAccess(OleDbConnection connection)
        {
            mConnection = connection;
        }

        public bool RestrictConnectionErrorMsg { get; set; }

        public void TestConnection()
        {
            try
            {
                mConnection.Open();
                mConnection.Close();
            }
            catch (Exception ex) when (ex is OleDbException || ex is InvalidOperationException)
            {
                throw new DataTierException("Failed connecting to the database",
                    RestrictConnectionErrorMsg ? null : mConnection.ConnectionString, ex);
            }
        }
    }

    /// <summary>Reads a text file line by line and splits a line into tokens.</summary>
    public class FileTxt
    {
        private StreamReader mReader;
        private string mLine;
        private string[] mTokens = new string[0];
        private int mTokenIdx;

        public FileTxt(string connection)
        {
            Connection = connection;
        }

        /// <summary>The file's path.</summary>
        public string Connection { get; set; }
        public bool RestrictConnectionErrorMsg { get; set; }
        public int LineNum { get; private set; }
        public bool IsEndOfFile { get { return mReader == null || mReader.Peek() < 0; } }
        /// <summary>All tokens of the current line.</summary>
        public int TokenCnt { get { return mTokens.Length; } }

        public void Open()
        {
            Close();
            LineNum = 0;
            try
            {
                mReader = new StreamReader(Connection);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                throw new DataTierException("Failed opening the file", RestrictConnectionErrorMsg ? null : Connection, ex);
            }
        }

        /// <summary>The next line, or null past the end.</summary>
        public string GetLine()
        {
            mLine = mReader == null ? null : mReader.ReadLine();
            if (mLine != null)
                LineNum++;
            return mLine;
        }

        public void Tokenize(string separators)
        {
            mTokens = mLine == null ? new string[0] : mLine.Split(separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            mTokenIdx = 0;
        }

        /// <summary>The next token of the line, or null when none is left.</summary>
        public string GetToken()
        {
            return mTokenIdx < mTokens.Length ? mTokens[mTokenIdx++] : null;
        }

        public void Close()
        {
            if (mReader != null)
                mReader.Close();
            mReader = null;
        }
    }

    public class GenPurposeTxtFile : IGenPurpose
    {
        private string mPath;

        public GenPurposeTxtFile(string path)
        {
            mPath = path;
        }

        public bool RestrictConnectionErrorMsg { get; set; }

        /// <summary>The file or folder must exist.</summary>
        public void TestConnection()
        {
            if (!File.Exists(mPath) && !Directory.Exists(mPath))
                throw new DataTierException("File or folder not found", RestrictConnectionErrorMsg ? null : mPath);
        }
    }
}
