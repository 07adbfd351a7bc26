/*
 * Exercises the sample database tiers without OLE DB: the setup dialog and how its choices land in
 * the session, saving and opening a session, the JuweUtils helpers that translate codes and build
 * SQL IN lists, and the versioned serialization of ElementInfo. Tiers come from a new AddInManager
 * by data type name, and the dialog tests drive the modal setup form through Dialogs.Run.
 * ElementInfoVersion1 writes the older stream layout, so ElementInfo's loading code can be checked
 * against it.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Sherpa.SherpaBSTier;
using Xunit;

namespace DrariLix.Data.Tests
{
    /// <summary>The database data types as far as they run without OLE DB.</summary>
    public class SampleDatabaseTests
    {
        private static BSTier Tier(string name)
        {
            return new AddInManager().GetBSTier(new BSTierInfo(name));
        }

        [Fact]
        public void Setup_SampleBrowser_OKWritesTheChoicesIntoTheSession()
        {
            BSTier tier = Tier("G8 Galileo Samples Database");
            SampleBrowserParam param = (SampleBrowserParam)tier.NewSession();
            // A three-day span; after OK the session's start and end dates are expected to lie
            // exactly three days apart.
            param.RefDateTimeParams.Days = 3;
            string shown = null;
            bool applyWithNoneChecked = true, applyWithOneChecked = false;

            bool ok = Dialogs.Run(() => tier.Setup(), dialog =>
            {
                // Label texts of the three element rows, in order; they are expected to match the
                // instrument's element list in the same order.
                shown = string.Join(",", new[] { "txtElem1", "txtElem2", "txtElem3" }.Select(n => Dialogs.Find<Label>(dialog, n).Text));
                Button apply = Dialogs.Find<Button>(dialog, "btnApply");
                // Ticking and then unticking leaves no box checked, so Apply is expected to be
                // disabled; ticking one box later enables it.
                Dialogs.Find<CheckBox>(dialog, "chkElem2High").Checked = true;
                Dialogs.Find<CheckBox>(dialog, "chkElem2High").Checked = false;
                applyWithNoneChecked = apply.Enabled;
                Dialogs.Find<CheckBox>(dialog, "chkElem3Low").Checked = true;
                applyWithOneChecked = apply.Enabled;
                ComboBox user = Dialogs.Find<ComboBox>(dialog, "cmbUser");
                // The user combo is filled here because no database supplies the names.
                user.Items.Add("anna");
                user.SelectedItem = "anna";
                // A wildcard pattern, expected to be stored as typed in SampleName.
                Dialogs.Find<TextBox>(dialog, "txtSampleCode").Text = "ST*";
                Dialogs.Find<Button>(dialog, "btnOK").PerformClick();
            });

            Assert.True(ok);
            Assert.Equal("Oxygen,Nitrogen,Hydrogen", shown);
            Assert.False(applyWithNoneChecked);
            Assert.True(applyWithOneChecked);
            Assert.Equal(new[] { "anna" }, param.UserPropList());
            // No sample type was chosen, so that list stays empty.
            Assert.Empty(param.SmplTypePropList());
            Assert.Equal("ST*", param.SampleName);
            // Only the ticked element is active after OK: Hydrogen, with low scope set and high
            // scope clear.
            ElementInfo hydrogen = (ElementInfo)Assert.Single(param.GetElemInfoActive);
            Assert.Equal("Hydrogen", hydrogen.GetElement);
            Assert.True(hydrogen.ElemLow && !hydrogen.ElemHigh);
            Assert.Equal(TimeSpan.FromDays(3), param.EndDate - param.StartDate);
            // OK leaves no sample IDs in the session.
            Assert.Empty(param.SampleIDs);
        }

        [Fact]
        public void Setup_SampleBrowser_CancelLeavesTheSessionAndAnEmptySampleCodeIsNoName()
        {
            BSTier tier = Tier("G4 Phoenix Samples Database");
            SampleBrowserParam param = (SampleBrowserParam)tier.NewSession();
            param.SampleName = "old";

            Assert.False(Dialogs.Run(() => tier.Setup(), dialog =>
            {
                // This type has a single element, so the second element row is hidden.
                Assert.False(Dialogs.Find<Panel>(dialog, "pnlElem2").Visible);
                Dialogs.Find<Button>(dialog, "btnCancel").PerformClick();
            }));
            // Cancel writes nothing back to the session.
            Assert.Equal("old", param.SampleName);

            // OK with an empty sample code box is expected to set SampleName to null rather than
            // keep the old value.
            Assert.True(Dialogs.Run(() => tier.Setup(), dialog => Dialogs.Find<Button>(dialog, "btnOK").PerformClick()));
            Assert.Null(param.SampleName);
        }

        [Fact]
        public void OpenSession_GivesBackTheSavedQuery()
        {
            SampleBrowserParam saved = (SampleBrowserParam)Tier("G4 Icarus Samples Database").NewSession();
            saved.UserPropAdd("anna");
            saved.SmplTypePropAdd("Gas Calibration");
            ((ElementInfo)saved.GetElemInfoAll[1]).ElemHigh = true;
            saved.InitializeActiveElem();
            // The select type and the week count are both expected to be saved, not only the dates
            // that result from them.
            saved.RefDateTimeParams.SelectType = DateTimeParams.DateSelect.Weeks;
            saved.RefDateTimeParams.Weeks = 2;
            // An int ID, which loading accepts; the next test shows a non-numeric object makes
            // loading fail.
            saved.SampleIDs.Add(42);
            MemoryStream stream = new MemoryStream();
            saved.Save(stream);
            stream.Position = 0;

            SampleBrowserParam loaded = (SampleBrowserParam)Tier("G4 Icarus Samples Database").OpenSession(stream);

            Assert.Equal(new[] { "anna" }, loaded.UserPropList());
            Assert.Equal(new[] { "Gas Calibration" }, loaded.SmplTypePropList());
            ElementInfo sulfur = (ElementInfo)Assert.Single(loaded.GetElemInfoActive);
            Assert.Equal("Sulfur", sulfur.GetElement);
            Assert.Equal("S", sulfur.GetSymbol);
            Assert.True(sulfur.ElemHigh && !sulfur.ElemLow);
            Assert.Equal(DateTimeParams.DateSelect.Weeks, loaded.RefDateTimeParams.SelectType);
            Assert.Equal(2, loaded.RefDateTimeParams.Weeks);
            Assert.Equal(new object[] { 42 }, loaded.SampleIDs.ToArray());
            // The full element list is rebuilt for the instrument, so it holds both elements and
            // not only the active one.
            Assert.Equal(new[] { "Carbon", "Sulfur" }, loaded.GetElemInfoAll.Cast<ElementInfo>().Select(e => e.GetElement));
        }

        [Fact]
        public void OpenSession_FailsOnAStreamThatHoldsNoQuery()
        {
            // Three arbitrary bytes are not a saved session; the failure is expected as
            // BSTierException rather than a serializer exception.
            Assert.Throws<Topos.ToposExceptions.BSTierException>(() =>
                Tier("G8 Galileo Samples Database").OpenSession(new MemoryStream(new byte[] { 1, 2, 3 })));

            SampleBrowserParam saved = (SampleBrowserParam)Tier("G8 Galileo Samples Database").NewSession();
            // A StringBuilder saves without error but is not accepted as a sample ID when the
            // session is opened.
            saved.SampleIDs.Add(new System.Text.StringBuilder("not a sample id"));
            MemoryStream stream = new MemoryStream();
            saved.Save(stream);
            stream.Position = 0;
            Assert.Throws<Topos.ToposExceptions.BSTierException>(() => Tier("G8 Galileo Samples Database").OpenSession(stream));
        }

        [Fact]
        public void Translations_OfUnitsScopeAndAnalysisType()
        {
            // Different codes can map to the same unit, and a code with no unit gives an empty
            // string instead of throwing.
            Assert.Equal("ml", JuweUtils.TranslateVolumeUnits(0x13));
            Assert.Equal("g", JuweUtils.TranslateVolumeUnits(0x20));
            Assert.Equal("g", JuweUtils.TranslateVolumeUnits(-16));
            Assert.Equal("", JuweUtils.TranslateVolumeUnits(0x15));
            // Codes without a unit give an empty string, including 3, which lies between codes
            // that have one.
            Assert.Equal(new[] { "ppm", "%", "", "ml/100g", "" }, new[] { 1, 2, 3, 4, 5 }.Select(JuweUtils.TranslateResultsUnits));
            Assert.Equal(new[] { "Low", "High", "" }, new[] { 0, 1, 2 }.Select(JuweUtils.TranslateScope));
            // TranslateAnalysisType works both ways: an int gives the name, a name gives the int,
            // and an unknown name gives -1.
            Assert.Equal(new[] { "Gas Calibration", "Sample Analysis", "" }, new[] { 0, 1, 2 }.Select(i => JuweUtils.TranslateAnalysisType(i)));
            Assert.Equal(new[] { 0, 1, -1 }, new[] { "Gas Calibration", "Sample Analysis", "Other" }.Select(JuweUtils.TranslateAnalysisType));
        }

        [Fact]
        public void AssignElement_NamesTheRowsOfActiveElementsFromTheStartingRow()
        {
            SampleBrowserParam param = new SampleBrowserParam();
            // A session built directly, without a tier, takes its element list from the instrument
            // value.
            param.InitializeElemInfo(JuweUtils.Instrument.Galileo);
            foreach (ElementInfo info in param.GetElemInfoAll)
                info.ElemLow = info.GetElement != "Nitrogen";
            param.InitializeActiveElem();
            ((ElementInfo)param.GetElemInfoActive[0]).ElementNR = 10;
            ((ElementInfo)param.GetElemInfoActive[1]).ElementNR = 30;
            DataTable table = new DataTable();
            foreach (string col in new[] { "Element", "Symbol", "Scope" })
                table.Columns.Add(col, typeof(string));
            table.Columns.Add("ElementNr", typeof(int));
            table.Columns.Add("ScopeID", typeof(int));
            // Row 0 has Oxygen's number 10 but lies before the starting row; row 1 has Hydrogen's
            // 30; row 2 has 20, which matches no active element.
            table.Rows.Add("old", null, null, 10, 0);
            table.Rows.Add(null, null, null, 30, 1);
            table.Rows.Add("kept", null, null, 20, 0);

            // Only rows from index 1 on are named, so row 0 keeps its text. Row 1 gets its scope
            // from ScopeID 1, which is High, even though Hydrogen was marked low.
            JuweUtils.AssignElement(param, table, 1);

            Assert.Equal(new[] { "old||", "Hydrogen|H|High", "kept||" },
                table.Rows.Cast<DataRow>().Select(r => string.Join("|", r["Element"], r["Symbol"], r["Scope"])));
        }

        [Fact]
        public void WhereLists_AndTheSampleIDList()
        {
            // Ints are joined inside parentheses, followed by a trailing space; an empty list
            // gives null rather than empty parentheses.
            Assert.Equal("(3,7) ", JuweUtils.BuildWhereList(new ArrayList { 3, 7 }));
            Assert.Null(JuweUtils.BuildWhereList(new ArrayList()));
            // String items are quoted and an embedded apostrophe is doubled, as SQL literals need.
            Assert.Equal("('anna','O''Neil') ", JuweUtils.BuildWhereListStr(new ArrayList { "anna", "O'Neil" }));
            Assert.Null(JuweUtils.BuildWhereListStr(new ArrayList()));
            // Analysis type names become their codes, 1 and 0, kept in list order.
            Assert.Equal("(1,0) ", JuweUtils.BuildAnalysisTypeWhereList(new ArrayList { "Sample Analysis", "Gas Calibration" }));
            Assert.Null(JuweUtils.BuildAnalysisTypeWhereList(new ArrayList()));

            DataTable table = new DataTable();
            table.Columns.Add("MessID", typeof(int));
            // A table with no rows gives null rather than an empty list.
            Assert.Null(JuweUtils.BuildSampleIDList(table, "MessID"));
            table.Rows.Add(5);
            table.Rows.Add(9);
            Assert.Equal(new object[] { 5, 9 }, JuweUtils.BuildSampleIDList(table, "MessID").ToArray());
            // Naming a column the table lacks also gives null.
            Assert.Null(JuweUtils.BuildSampleIDList(table, "Other"));
        }

        [Theory]
        [InlineData(ElementInfo.ELowHighState.Low, true, false)]
        [InlineData(ElementInfo.ELowHighState.High, false, true)]
        [InlineData(ElementInfo.ELowHighState.Off, false, false)]
        public void ElementInfo_Version1StreamLoadsTheMatchingFlag(ElementInfo.ELowHighState state, bool low, bool high)
        {
            // The version 1 stream holds only the name and one state value. Loading sets the flag
            // that matches that state and fills the symbol from the name.
            ElementInfo info = RoundTrip<ElementInfo>(new ElementInfoVersion1 { State = state });

            Assert.Equal("Oxygen", info.GetElement);
            Assert.Equal("O", info.GetSymbol);
            Assert.Equal(low, info.ElemLow);
            Assert.Equal(high, info.ElemHigh);
            Assert.Equal(state, info.LowHighState);
        }

        [Fact]
        public void ElementInfo_Version2StreamKeepsBothFlags()
        {
            // ElementNR is set here but expected back as -1, so it does not survive serialization.
            ElementInfo info = new ElementInfo("Nitrogen") { ElemLow = true, ElemHigh = true, ElementNR = 7 };

            ElementInfo loaded = RoundTrip<ElementInfo>(info);

            Assert.True(loaded.ElemLow && loaded.ElemHigh);
            Assert.Equal("N", loaded.GetSymbol);
            Assert.Equal(-1, loaded.ElementNR);
            // Setting LowHighState to High before saving is expected to give High back after
            // loading.
            Assert.Equal(ElementInfo.ELowHighState.High,
                RoundTrip<ElementInfo>(new ElementInfo("Oxygen") { LowHighState = ElementInfo.ELowHighState.High }).LowHighState);
        }

        private static T RoundTrip<T>(object value)
        {
            MemoryStream stream = new MemoryStream();
            // A new formatter is used for reading; the cast to ElementInfo works even for
            // ElementInfoVersion1 because that class records ElementInfo as its type.
            new BinaryFormatter().Serialize(stream, value);
            stream.Position = 0;
            return (T)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>Writes an ElementInfo as the first version of the class did.</summary>
        [Serializable]
        private class ElementInfoVersion1 : ISerializable
        {
            public ElementInfo.ELowHighState State;

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // SetType makes the stream name ElementInfo, so deserialization builds an
                // ElementInfo from these values.
                info.SetType(typeof(ElementInfo));
                // Version 1 marks the old layout, with one LowHighState value instead of separate
                // low and high flags.
                info.AddValue("ElementInfoVersion", 1);
                info.AddValue("Elem", "Oxygen");
                info.AddValue("LowHighState", State);
            }
        }
    }
}
