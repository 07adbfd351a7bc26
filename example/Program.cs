// Plays the part of the host program: loads the add-in through AddInManager and drives one of its
// data types as the host would.
using System;
using System.Data;
using DrariLix.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.TPDBConnection;

namespace ExampleHost
{
    /// <summary>
    /// Command-line host: with no arguments it prints the add-in's data type names; with a data
    /// type name and a connection it connects that tier, then either monitors it or runs its setup
    /// and prints the loaded session data.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            AddInManager addIn = new AddInManager();
            if (args.Length == 0)
            {
                foreach (string name in addIn.GetDataTypeList())
                    Console.WriteLine(name);
                return 0;
            }
            try
            {
                BSTier tier = addIn.GetBSTier(new BSTierInfo(args[0]));
                // A null tier or a missing connection argument goes to the catch below, which
                // prints the usage message and returns 1.
                if (tier == null || args.Length < 2)
                    throw new ArgumentException("Usage: ExampleHost.exe [\"<data type name>\" <connection>]");
                // Connect opens the provider and sets up the tier's data tiers and session
                // objects, so it has to come before the calls below.
                tier.Connect(new DBConnection(args[1]));
                tier.TestConnection();
                tier.NewSession();
                // A tier whose session object is an IMonitor is monitored instead of being set up
                // and loaded.
                IMonitor monitor = tier.GetDepSessionObject() as IMonitor;
                if (monitor != null)
                    return Monitor(tier, monitor);
                // Setup gives false when the tier's setup did not end with OK; this is not an
                // error, so 0 is returned.
                if (!tier.Setup())
                {
                    Console.WriteLine("Setup cancelled.");
                    return 0;
                }
                Print(tier.Load(AcquisitionType.LoadSession));
                return 0;
            }
            catch (Exception ex)
            {
                for (Exception e = ex; e != null; e = e.InnerException)
                    Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Sends the monitor's three callbacks to the console, then monitors until Enter is
        /// pressed; returns 1 only when monitoring does not start.
        /// </summary>
        private static int Monitor(BSTier tier, IMonitor monitor)
        {
            monitor.SetMessageDelegate(e => Console.WriteLine("Message: " + e.Message));
            monitor.SetPendingCntDelegate(e => Console.WriteLine("Pending samples: " + e.PendingCount));
            monitor.SetNewDataDelegate(e =>
            {
                // With eMonitorAppendData the new samples reach the tier's data only through
                // GetMonitorDataUI, so it runs before tier.Data is printed.
                if (e.AcqType == MonitorAcqType.eMonitorAppendData)
                    monitor.GetMonitorDataUI();
                Print(tier.Data);
            });
            monitor.SetupMonitorQuery();
            monitor.SetupMonitor(false, 5, 1);
            if (!monitor.StartMonitoring())
            {
                Console.Error.WriteLine("Monitoring did not start.");
                return 1;
            }
            Console.WriteLine("Monitoring; press Enter to stop.");
            Console.ReadLine();
            monitor.StopMonitoring();
            monitor.MonitorDispose();
            return 0;
        }

        /// <summary>
        /// For each table, prints its name, a tab-separated line of column names, then one
        /// tab-separated line per row; Convert.ToString turns null and DBNull into empty text.
        /// </summary>
        private static void Print(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                Console.WriteLine("Table " + table.TableName);
                string[] columns = new string[table.Columns.Count];
                for (int i = 0; i < columns.Length; i++)
                    columns[i] = table.Columns[i].ColumnName;
                Console.WriteLine(string.Join("\t", columns));
                foreach (DataRow row in table.Rows)
                    Console.WriteLine(string.Join("\t", Array.ConvertAll(row.ItemArray, Convert.ToString)));
            }
        }
    }
}
