// Stand-in for the Infragistics controls (a commercial control library that is not to be had):
// a tab control and a grid with the members the add-in's dialogs use, built on Windows Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public enum UIElementButtonStyle { Default, Office2003 }
}

namespace Infragistics.Win.UltraWinTabs
{
    public enum TabOrientation { TopLeft, BottomLeft }
}

namespace Infragistics.Win.UltraWinTabControl
{
    using Infragistics.Win.UltraWinTabs;

    public class UltraTabPageControl : Panel { }

    public class UltraTabSharedControlsPage : Panel { }

    public class UltraTab
    {
        public UltraTabPageControl TabPage { get; set; }
        public string Text { get; set; }
        public string ToolTipText { get; set; }
    }

    public class UltraTabsCollection : List<UltraTab>
    {
        private UltraTabControl mOwner;

        internal UltraTabsCollection(UltraTabControl owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// Only AddRange makes a tab button here; a tab added with the inherited Add gets no button
        /// and never shows, unlike Infragistics, where any tab added to Tabs appears.
        /// </summary>
        public new void AddRange(IEnumerable<UltraTab> tabs)
        {
            foreach (UltraTab tab in tabs)
            {
                Add(tab);
                mOwner.AddTabButton(tab);
            }
        }
    }

    /// <summary>Shows one page at a time; a row of buttons, one a tab, picks the page.</summary>
    public class UltraTabControl : Panel, ISupportInitialize
    {
        private FlowLayoutPanel mStrip = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 26 };
        private ToolTip mToolTip = new ToolTip();
        private TabOrientation mOrientation;

        public UltraTabControl()
        {
            Tabs = new UltraTabsCollection(this);
            Controls.Add(mStrip);
        }

        public UltraTabsCollection Tabs { get; private set; }
        /// <summary>
        /// Only stored and never placed on the control, so nothing on it shows, unlike
        /// Infragistics, which shows the shared page's controls on every tab.
        /// </summary>
        public UltraTabSharedControlsPage SharedControlsPage { get; set; }
        public UIElementButtonStyle TabButtonStyle { get; set; }
        public int TabsPerRow { get; set; }

        public TabOrientation TabOrientation
        {
            get { return mOrientation; }
            set
            {
                mOrientation = value;
                mStrip.Dock = value == TabOrientation.BottomLeft ? DockStyle.Bottom : DockStyle.Top;
            }
        }

        internal void AddTabButton(UltraTab tab)
        {
            RadioButton button = new RadioButton { Text = tab.Text, Appearance = Appearance.Button, AutoSize = true };
            if (TabButtonStyle == UIElementButtonStyle.Office2003)
                button.FlatStyle = FlatStyle.Flat;
            mToolTip.SetToolTip(button, tab.ToolTipText);
            button.CheckedChanged += delegate { if (button.Checked) SelectTab(tab); };
            mStrip.Controls.Add(button);
            button.Checked = Tabs.Count == 1;
        }

        private void SelectTab(UltraTab selected)
        {
            foreach (UltraTab tab in Tabs)
                tab.TabPage.Visible = tab == selected;
            selected.TabPage.Dock = DockStyle.Fill;
            selected.TabPage.BringToFront();
            mStrip.SendToBack();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>The result grid; DisplayLayout.Bands[0] stands for its columns.</summary>
    public class UltraGrid : DataGridView
    {
        public UltraGrid()
        {
            ReadOnly = true;
            AllowUserToAddRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            DisplayLayout = new UltraGridLayout(this);
        }

        public UltraGridLayout DisplayLayout { get; private set; }
    }

    public class UltraGridLayout
    {
        internal UltraGridLayout(UltraGrid grid)
        {
            Bands = new[] { new UltraGridBand(grid) };
        }

        public UltraGridBand[] Bands { get; private set; }
    }

    public class UltraGridBand
    {
        internal UltraGridBand(UltraGrid grid)
        {
            Columns = new ColumnsCollection(grid);
        }

        public ColumnsCollection Columns { get; private set; }
    }

    public class ColumnsCollection
    {
        private UltraGrid mGrid;

        internal ColumnsCollection(UltraGrid grid)
        {
            mGrid = grid;
        }

        /// <summary>The index of the column with that key, or -1.</summary>
        public int IndexOf(string key)
        {
            return mGrid.Columns.Contains(key) ? mGrid.Columns[key].Index : -1;
        }

        /// <summary>
        /// Gives a Windows Forms DataGridViewColumn, not an Infragistics UltraGridColumn.
        /// </summary>
        public DataGridViewColumn this[int index] { get { return mGrid.Columns[index]; } }
    }
}
