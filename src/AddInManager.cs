/*
 * Maps data-source type names to the tier objects that read them. GetDataTypeList offers seven
 * names for a caller to pick from. GetBSTier turns the chosen name, read from
 * BSTierInfo.DataTypeName, into one of three kinds of tier: a samples-file tier, a sample tier or
 * a monitor tier. The sample and monitor tiers are each bound to one of three instruments. The two
 * methods share no state, so a listed name resolves only while its spelling is identical in both.
 */
using System;
using System.Collections;
using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;

namespace DrariLix.Data
{
	public class AddInManager : IAddInMgr
	{
		public AddInManager()
		{
		}

        /// <summary>
        /// factory method to return bstier
        /// </summary>
        /// <param name="bsTierInfo"></param>
        /// <returns></returns>
        public BSTier GetBSTier(BSTierInfo bsTierInfo)
        {
            BSTier bsTier = null;

            // Each branch tests for an exact match, with CompareTo returning 0 on equality. A name
            // that matches no branch leaves bsTier null, and null is what the method returns, so
            // callers must check the result.
            if (bsTierInfo.DataTypeName.CompareTo("Samples File") == 0)
            {
               // Load a samples file
                bool isFlat = false;
                // Samples File is read into linked Samples and Elements tables rather than a flat table.
                bsTier = new BSTSamplesFile(isFlat);
            }
            else if (bsTierInfo.DataTypeName.CompareTo("G8 Galileo Samples Database") == 0)
            {
                // Plain database names give a BSTSample, and names with the "Monitor " prefix give
                // a BSTMonitor; both are told which instrument they serve.
                bsTier = new BSTSample(JuweUtils.Instrument.Galileo);
            }
            else if (bsTierInfo.DataTypeName.CompareTo("G4 Phoenix Samples Database") == 0)
            {
                bsTier = new BSTSample(JuweUtils.Instrument.Phoenix);
            }
            else if (bsTierInfo.DataTypeName.CompareTo("G4 Icarus Samples Database") == 0)
            {
                bsTier = new BSTSample(JuweUtils.Instrument.Icarus);
            }
            else if (bsTierInfo.DataTypeName.CompareTo("Monitor G8 Galileo Samples Database") == 0)
            {
                bsTier = new BSTMonitor(JuweUtils.Instrument.Galileo);
            }
            else if (bsTierInfo.DataTypeName.CompareTo("Monitor G4 Phoenix Samples Database") == 0)
            {
                bsTier = new BSTMonitor(JuweUtils.Instrument.Phoenix);
            }
            else if (bsTierInfo.DataTypeName.CompareTo("Monitor G4 Icarus Samples Database") == 0)
            {
                bsTier = new BSTMonitor(JuweUtils.Instrument.Icarus);
            }
            return bsTier;
        }

        /// <summary>
        /// return type names
        /// </summary>
        /// <returns></returns>
        public ArrayList GetDataTypeList()
        {
            // The order here is the order callers receive, and it differs from the order of the
            // branches in GetBSTier.
            ArrayList arrayList = new ArrayList();
            arrayList.Add("G8 Galileo Samples Database");
            arrayList.Add("Monitor G8 Galileo Samples Database");
            arrayList.Add("G4 Phoenix Samples Database");
            arrayList.Add("Monitor G4 Phoenix Samples Database");
            arrayList.Add("G4 Icarus Samples Database");
            arrayList.Add("Monitor G4 Icarus Samples Database");
            arrayList.Add("Samples File");
            return arrayList;
        }

        public byte[] GetWhat()
        {
            return new byte[64];
        }
     }
}
