// Stand-in for the host program's framework (Topos.TPDBConnection, Topos.DatabaseTypes,
// Topos.ToposExceptions): the host is not to be had, so this plain replacement lets the add-in run.
using System;

namespace Topos.TPDBConnection
{
    /// <summary>What to connect to: an OLE DB connection string or a file or folder path.</summary>
    public class DBConnection
    {
        public DBConnection(string connection)
        {
            Connection = connection;
        }

        public string Connection { get; private set; }
    }
}

namespace Topos.DatabaseTypes
{
    public enum ProviderType { DBAccess, FILE }
}

namespace Topos.ToposExceptions
{
    public class BSTierException : Exception
    {
        public BSTierException(string msg) : base(msg) { }
        public BSTierException(string msg, Exception inner) : base(msg, inner) { }
    }
}
