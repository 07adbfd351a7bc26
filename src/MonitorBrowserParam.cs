/*
 * Extends the sample browser query parameters with an optional column filter list, saved by
 * BinaryFormatter through custom ISerializable methods. GetObjectData writes the base fields, a
 * version number and the filter list, storing null when the list is missing or empty; the private
 * deserialization constructor reads the same keys back. FilterList creates an empty list on first
 * access, while DeleteFilterList drops it.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection; 

using Sherpa.SherpaBSTier;
using Sherpa.BSTierInterface;
using Topos.ToposExceptions;

namespace DrariLix.Data
{
	[Serializable()]
	public class MonitorBrowserParam : SampleBrowserParam, ISerializable
	{
		ColFilterList mFilterList = null;
		private int mVersion = 1;
		public MonitorBrowserParam()
		{
		}

		private MonitorBrowserParam(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
		{
			int lversion = info.GetInt32("MonitorBrowserVersion");
			mFilterList = (ColFilterList) info.GetValue("FilterList", typeof(ColFilterList));
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
		{
			base.GetObjectData(info, ctxt);
			info.AddValue("MonitorBrowserVersion", mVersion);
			if (mFilterList != null && mFilterList.Count > 0)
				info.AddValue("FilterList", mFilterList);
			else
			{
				// Writing the key even as null keeps it present, so the deserializing
				// constructor's GetValue call for FilterList finds it.
				info.AddValue("FilterList", null);
			}
		}
		public ColFilterList FilterList
		{
			get
			{
				if (mFilterList == null)
					mFilterList = new ColFilterList();
				return mFilterList;
			}
		}
		public void DeleteFilterList()
		{
			mFilterList = null;
		}
		public ColFilterList GetNewFilterList()
		{
			// Replaces any current list with a new empty one and returns it.
			return mFilterList = new ColFilterList();
		}

		public override void Save(Stream stream)
		{
			try
			{
				BinaryFormatter bSerialize = new BinaryFormatter();
				bSerialize.Serialize(stream, this);
			}
			catch (SerializationException serEx)
			{
				throw new BSTierException("Failed Saving Session Query params", serEx);
			}
			catch (TargetInvocationException invEx)
			{
				throw new BSTierException("Failed Saving Session Query params", invEx);
			}
			catch (SystemException sysEx)
			{
				throw new BSTierException("Failed Saving Session Query Params", sysEx);
			}
		}

	}
}
