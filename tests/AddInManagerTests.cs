/*
 * Checks that the add-in manager lists seven data types and maps each listed name to a tier class.
 * For the database and monitor types it also checks that a new session's element list follows the
 * instrument named in the type. The assembly attribute below turns off parallel runs, so the tests
 * of all classes run one at a time.
 */
using System.Linq;
using Sherpa.SherpaBSTier;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrariLix.Data.Tests
{
    public class AddInManagerTests
    {
        [Theory]
        [InlineData("Samples File", typeof(BSTSamplesFile), null)]
        [InlineData("G8 Galileo Samples Database", typeof(BSTSample), "Oxygen,Nitrogen,Hydrogen")]
        [InlineData("G4 Phoenix Samples Database", typeof(BSTSample), "Hydrogen")]
        [InlineData("G4 Icarus Samples Database", typeof(BSTSample), "Carbon,Sulfur")]
        [InlineData("Monitor G8 Galileo Samples Database", typeof(BSTMonitor), "Oxygen,Nitrogen,Hydrogen")]
        [InlineData("Monitor G4 Phoenix Samples Database", typeof(BSTMonitor), "Hydrogen")]
        [InlineData("Monitor G4 Icarus Samples Database", typeof(BSTMonitor), "Carbon,Sulfur")]
        public void GetBSTier_GivesTheTierOfEachListedDataType(string name, System.Type tierType, string elements)
        {
            AddInManager addIn = new AddInManager();
            // The name must be in the list before it is resolved, so a tier that is only reachable
            // through an unlisted name fails here.
            Assert.Contains(name, addIn.GetDataTypeList().ToArray());

            BSTier tier = addIn.GetBSTier(new BSTierInfo(name));

            Assert.Equal(tierType, tier.GetType());
            // Skipped for the file type, whose session the file tests cast to FileParams rather
            // than SampleBrowserParam.
            if (elements != null)
            {
                // the instrument decides the elements of a new session's query
                SampleBrowserParam param = (SampleBrowserParam)tier.NewSession();
                // Element names are joined in list order, so each expected string fixes the order
                // as well as the members.
                Assert.Equal(elements, string.Join(",", param.GetElemInfoAll.Cast<ElementInfo>().Select(e => e.GetElement)));
            }
        }

        [Fact]
        public void GetBSTier_GivesNullForAnUnknownName()
        {
            // This name differs from a listed one only by a trailing s, so the lookup must match
            // the whole name, and a miss must give null rather than throw.
            Assert.Null(new AddInManager().GetBSTier(new BSTierInfo("Samples Files")));
            // Seven is the number of names in the theory above.
            Assert.Equal(7, new AddInManager().GetDataTypeList().Count);
        }
    }
}
