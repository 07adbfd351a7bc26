using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Data;
using System.Text;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;

namespace DrariLix.Data
{
    [Serializable]
    public class ElementInfo : ISerializable
    {
        public enum ELowHighState { Low = 0, High = 1, Off = 2 }

        public bool mElemLow;
        public bool mElemHigh;
        private string mElem = null;
        /// <summary>
        /// ElementNR is not serialized and comes back as -1 after loading until it is assigned
        /// again.
        /// </summary>
        [NonSerialized]
        private int mElementNR = -1;
        [NonSerialized]
        private string mSymbol = null;
        private int mVersion = 2;
        public ElementInfo(string elem)
        {
            this.mElem = elem;            
            mSymbol = TranslateSymbol(elem);
        }
        private ElementInfo(SerializationInfo info, StreamingContext ctxt)
        {
            // Version 1 streams stored a single LowHighState; version 2 and later store the
            // ElemLow and ElemHigh flags instead.
            int version = (int)info.GetValue("ElementInfoVersion", typeof(int));

            this.mElem = info.GetString("Elem");
            
            // For backwards compatibility
            if (version == 1)
            {
                // The setter turns the stored state into the ElemLow and ElemHigh flags.
                LowHighState = (ELowHighState)info.GetValue("LowHighState", typeof(ELowHighState));
            }

            // The symbol is not serialized, so it is rebuilt from the element name on every load.
            mSymbol = TranslateSymbol(this.mElem);

            // This tests for newer versions of ElementInfo
            if (version > 1)
            {
                mElemLow = info.GetBoolean("ElemLow");
                mElemHigh = info.GetBoolean("ElemHigh");                
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            // Always writes mVersion (2): LowHighState is not written, it is read back from the
            // ElemLow and ElemHigh flags.
            info.AddValue("ElementInfoVersion", mVersion);
            info.AddValue("Elem", mElem);
            info.AddValue("ElemLow", mElemLow);
            info.AddValue("ElemHigh", mElemHigh);
        }

        public string TranslateSymbol(string elem)
        {
            // Reads the field mElem rather than the argument, so mElem must be assigned before
            // this is called; any unlisted name gives an empty symbol.
            if (mElem == "Oxygen")
                return "O";
            else if (mElem == "Hydrogen")
                return "H";
            else if (mElem == "Nitrogen")
                return "N";
            else if (mElem == "Carbon")
                return "C";
            else if (mElem == "Sulfur")
                return "S"; 
            else
                return "";
        }        

        /// <summary>
        /// Low and High map to 0 and 1 in the database, the same codes GetScopeText and
        /// JuweUtils.TranslateScope accept.
        /// </summary>
        public int GetLowDBValue
        {
            get { return (int) ELowHighState.Low; }
        }

        public int GetHighDBValue
        {
            get { return (int) ELowHighState.High; }
        }

        /// <summary>
        /// The legacy state as text, taken from the ElemLow/ElemHigh flags.
        /// </summary>
        public string GetLowHighText()
        {
            if (LowHighState == ELowHighState.Low)
                return "Low";
            else if (LowHighState == ELowHighState.High)
                return "High";
            else
                return "";            
        }

        public string GetElement
        {
            get { return mElem;}
        }


        public string GetSymbol 
        {
            get { return mSymbol;}
        }


        public int  ElementNR
        {
            get { return mElementNR;}
            set { mElementNR = value;}
        }

        // On backwards compatibility:  LowHighState is basically deprecated, but we wish to maintain it.  
        // Since a property is used in multiple areas, we wish to minimize code changes, so we'll copy the state from
        // its member versions by demand with gets/sets
        //
        // NOTE:  will go back to public member var if we break backwards compatibility
        //
        public ELowHighState LowHighState
        {
            get 
            {                
                return mElemLow ? ELowHighState.Low : mElemHigh ? ELowHighState.High : ELowHighState.Off;                
            }
            set 
            {
                mElemLow = value == ELowHighState.Low;
                mElemHigh = value == ELowHighState.High;
            }
        }


        public string GetScopeText(int scope)
        {
            if (scope == GetLowDBValue)
                return "Low";
            else if (scope == GetHighDBValue)
                return "High";
            else
                return "";
        }

        public string GetElemLow()
        {
            return mElem + " (Low)";
        }

        public string GetElemHigh()
        {
            return mElem + " (High)";
        }

        public bool ElemLow
        {
            get { return mElemLow; }
            set { mElemLow = value; }
        }

        public bool ElemHigh
        {
            get { return mElemHigh; }
            set { mElemHigh = value; }
        }



    }
}
