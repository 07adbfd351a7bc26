/*
 * Runs the Samples File tier end to end on real text files. Each test gets its own temp folder,
 * made in the constructor and deleted with its contents in Dispose. Connect points the tier at the
 * folder and checks that it exists. Load opens a new FileParams session, adds the files and loads
 * them with the given acquisition type. The two constants are sample files of numbered lines. The
 * tests check the Samples and Elements tables built from them, the flat layout, error reporting
 * and merging.
 */
using System;
using System.Data;
using System.IO;
using Sherpa.SherpaBSTier;
using Topos.ToposExceptions;
using Topos.TPDataTier;
using Topos.TPDBConnection;
using Xunit;

namespace DrariLix.Data.Tests
{
    /// <summary>The "Samples File" data type, joined as the program joins it.</summary>
    public class SamplesFileTests : IDisposable
    {
        /// <summary>
        /// The first load test fixes what this file yields: one sample row and three element rows.
        /// </summary>
        private const string Galileo =
            "1 Info text\n2 96\n4 2024-03-12\n6 14:05:09\n8 17\n10 STEEL-01\n12 anna\n14 first run of the day\n20 45.5\n" +
            "25 T\n26 S\n27 1\n28 0\n30 0.0123 %\n32 0.0045 ppm\n34 1.0234 g\n62 L\n64 H\n150 12345\n" +
            "725 T\n727 1\n730 1.5 ppm\n762 L\n52 7 config.cfg\n";
        /// <summary>
        /// One sample with two elements and a volume in place of a weight, as the assertions
        /// expect.
        /// </summary>
        private const string Icarus =
            "2 104\n4 2024-03-13\n6 09:00:00\n10 IRON-7\n86 10.5 ml\n30 0.25 %\n62 H\n32 0.010 %\n64 L\n";

        /// <summary>
        /// xUnit makes a new instance for each test, and the GUID gives each instance a folder of
        /// its own.
        /// </summary>
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "samplesfile-" + Guid.NewGuid().ToString("N"));

        public SamplesFileTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            // Deleted recursively, so the files written by the test go with the folder.
            Directory.Delete(mFolder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(mFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private BSTier Connect(BSTier tier)
        {
            // The connection is the folder; files are later handed to the session by full path.
            tier.Connect(new DBConnection(mFolder));
            // Fails at once if the folder does not exist.
            tier.TestConnection();
            return tier;
        }

        private static DataSet Load(BSTier tier, AcquisitionType type, params string[] files)
        {
            FileParams fileParams = (FileParams)tier.NewSession();
            foreach (string file in files)
                fileParams.FileListAdd(file);
            return tier.Load(type);
        }

        private BSTier AddInTier()
        {
            return Connect(new AddInManager().GetBSTier(new BSTierInfo("Samples File")));
        }

        [Fact]
        public void Load_TwoFiles_GivesTranslatedSamplesAndTheirLinkedElements()
        {
            DataSet ds = Load(AddInTier(), AcquisitionType.SESSION, Write("a.ERG", Galileo), Write("b.ERG", Icarus));

            DataTable samples = ds.Tables["Samples"];
            Assert.Equal(2, samples.Rows.Count);
            DataRow g8 = samples.Rows[0];
            // Date and time come from separate lines and are combined into one DateTime.
            Assert.Equal(new DateTime(2024, 3, 12, 14, 5, 9), g8["DateTime"]);
            Assert.Equal(96, g8["DeviceIdent"]);
            Assert.Equal("G8 GALILEO", g8["Instrument"]);
            Assert.Equal("first run of the day", g8["Comment"]);
            Assert.Equal(17, g8["AnalysisNum"]);
            Assert.Equal(1.0234, g8["Weight"]);
            Assert.Equal("g", g8["WeightUnits"]);
            Assert.Equal("Sample Analysis", g8["AnalysisType"]);
            Assert.Equal("7", g8["ConfigFileID"]);
            Assert.Equal("config.cfg", g8["ConfigFile"]);
            // Filename holds the bare name, without folder or extension.
            Assert.Equal("a", g8["Filename"]);
            DataRow g4 = samples.Rows[1];
            Assert.Equal("G4 ICARUS", g4["Instrument"]);
            Assert.Equal(10.5, g4["Volume"]);
            Assert.Equal("ml", g4["VolumeUnits"]);
            Assert.Equal("Gas Calibration", g4["AnalysisType"]);
            Assert.Equal("b", g4["Filename"]);

            DataTable elements = ds.Tables["Elements"];
            // Each element reads Symbol|Scope|Type|Enabled|Results|ResultsUnits. The second file's
            // rows have empty Type and Enabled fields.
            Assert.Equal(new[] { "O|Low|Total|On|0.0123|%", "N|High|Spectrum|Off|0.0045|ppm", "H|Low|Total|On|1.5|ppm" },
                Rows(g8.GetChildRows("Elements")));
            Assert.Equal(new[] { "C|High|||0.25|%", "S|Low|||0.01|%" }, Rows(g4.GetChildRows("Elements")));
            // Five element rows in all, three for the first sample and two for the second, each
            // linked to its sample through the Elements relation.
            Assert.Equal(5, elements.Rows.Count);
            Assert.Equal(12345, elements.Rows[0]["Integral"]);
        }

        private static string[] Rows(DataRow[] rows)
        {
            // DBNull values join as empty strings, which gives the empty fields in the expected
            // rows.
            return Array.ConvertAll(rows, r => string.Join("|", r["Symbol"], r["Scope"], r["Type"], r["Enabled"], r["Results"], r["ResultsUnits"]));
        }

        [Fact]
        public void Load_SkipsTheLinesOfARawDataBlock()
        {
            // The two lines after the raw data marker are expected to be skipped, so the user
            // keeps its first value and only the later hydrogen result, 2.5, is kept.
            string file = Write("raw.ERG", "2 103\n12 anna\n160 2\n12 raw\n30 999 ppm\n30 2.5 ppm\n");

            DataSet ds = Load(AddInTier(), AcquisitionType.SESSION, file);

            Assert.Equal("anna", ds.Tables["Samples"].Rows[0]["User"]);
            DataRow hydrogen = Assert.Single(ds.Tables["Elements"].Select());
            Assert.Equal("Hydrogen", hydrogen["Element"]);
            Assert.Equal(2.5, hydrogen["Results"]);
        }

        [Fact]
        public void Load_FlatLayout_PutsTheElementsIntoTheSampleRow()
        {
            // The true argument selects the flat layout: there is no Elements table, and each
            // element's fields become Samples columns named element-field.
            DataSet ds = Load(Connect(new BSTSamplesFile(true)), AcquisitionType.SESSION, Write("a.ERG", Galileo));

            Assert.False(ds.Tables.Contains("Elements"));
            DataRow row = Assert.Single(ds.Tables["Samples"].Select());
            Assert.Equal("Oxygen", row["Oxygen-Element"]);
            Assert.Equal(0.0123, row["Oxygen-Results"]);
            Assert.Equal("%", row["Oxygen-ResultsUnits"]);
            Assert.Equal("High", row["Nitrogen-Scope"]);
            Assert.Equal("Off", row["Nitrogen-Enabled"]);
            Assert.Equal(1.5, row["Hydrogen-Results"]);
            Assert.Equal(12345, row["Oxygen-Integral"]);
        }

        [Fact]
        public void Load_BadDate_FailsNamingTheFileAndLine()
        {
            string file = Write("bad.ERG", "2 96\n4 2024-13-45\n6 14:05:09\n");

            BSTierException ex = Assert.Throws<BSTierException>(() => Load(AddInTier(), AcquisitionType.SESSION, file));

            // The tier wraps the data-tier error in a BSTierException, and the inner message names
            // the file path.
            DataTierException inner = Assert.IsType<DataTierException>(ex.InnerException);
            Assert.Contains(file, inner.Message);
            Assert.Contains("Line number - '3'", inner.Message);
        }

        [Fact]
        public void Load_Merge_AppendsToTheSameDataSet_AndNeedsALoadBefore()
        {
            BSTier tier = AddInTier();
            // A merge before any load fails, because there is no data set to merge into.
            Assert.Throws<BSTierException>(() => Load(tier, AcquisitionType.REFRESH_MERGE, Write("b.ERG", Icarus)));
            DataSet first = Load(tier, AcquisitionType.SESSION, Write("a.ERG", Galileo));

            DataSet merged = Load(tier, AcquisitionType.REFRESH_MERGE, Write("b.ERG", Icarus));

            // The merge returns the same DataSet object, with the new sample appended after the
            // first.
            Assert.Same(first, merged);
            Assert.Equal(2, merged.Tables["Samples"].Rows.Count);
            // The merged sample keeps its link to its own two element rows.
            Assert.Equal(2, merged.Tables["Samples"].Rows[1].GetChildRows("Elements").Length);
        }

        [Fact]
        public void TestConnection_FailsForAMissingFolder()
        {
            BSTier tier = new AddInManager().GetBSTier(new BSTierInfo("Samples File"));
            // Connect accepts a missing folder; only TestConnection checks that it exists.
            tier.Connect(new DBConnection(Path.Combine(mFolder, "missing")));

            Assert.Throws<BSTierException>(() => tier.TestConnection());
        }
    }
}
