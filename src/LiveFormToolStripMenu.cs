/*
 * A tool strip that drives one LiveFormPanel in design mode: its visibility switches the panel's
 * design mode, and its buttons are wired to the panel's public click handlers. RegisterPanel must
 * be called before the buttons do anything, and only one panel may be attached at a time;
 * UnregisterPanel detaches it. The new-control drop-down is built from the panel's registered
 * controls when the panel is attached. Controls registered later appear only after
 * CreateMenuButtons runs again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LiveForm
{
    // ReSharper disable InconsistentNaming
    public partial class LiveFormToolStripMenu : ToolStrip
    // ReSharper restore InconsistentNaming
    {
        private LiveFormPanel _myPanel;

        public LiveFormToolStripMenu()
        {
            InitializeComponent();
        }

        public bool SbCopySizeChecked
        {
            get { return tSBCopySize.Checked; }
            set { tSBCopySize.Checked = value; }
        }

        public bool SmItAutoAlignChecked
        {
            get { return tSMItAutoAlign.Checked; }
            set { tSMItAutoAlign.Checked = value; }
        }

        public string StbGridSizeText
        {
            get { return tSTBGridSize.Text; }
            set { tSTBGridSize.Text = value; }
        }

        /// <summary>
        /// Clicking the main part of the split button opens its list, just as the arrow does.
        /// </summary>
        private void SsbNewControlButtonClick(object sender, EventArgs e)
        {
            tSSBNewControl.ShowDropDown();
        }

        /// <summary>
        /// Enter in the grid size box closes the grid drop-down, which raises DropDownClosed and so
        /// makes the panel apply the typed size. Marking the key handled stops it from being
        /// processed further.
        /// </summary>
        private void StbGridSizeKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                tSSBGrid.HideDropDown();
                e.Handled = true;
            }
        }

        public void RegisterPanel(LiveFormPanel panel)
        {
            // Only one panel may be attached; a second call throws.
            if (_myPanel != null)
                throw new Exception("A LiveFormPanel is already registered");
            tSSBNewControl.ButtonClick += SsbNewControlButtonClick;
            tSBDelete.Click += panel.SbDeleteClick;
            tSBCopySize.Click += panel.SbCopySizeClick;
            tSSBGrid.ButtonClick += panel.SsbGridButtonClick;
            tSSBGrid.DropDownClosed += panel.SsbGridDropDownClosed;
            tSMItAutoAlign.Click += panel.SmItAutoAlignClick;
            tSTBGridSize.KeyPress += StbGridSizeKeyPress;
            // This may switch the panel into design mode. Since _myPanel is assigned only
            // afterwards, a VisibleChanged raised meanwhile is ignored by the handler below.
            panel.ToolStripMenu = this;
            _myPanel = panel;
            CreateMenuButtons(panel);
        }

        /// <summary>
        /// Detaches the handlers of the panel passed in. Setting its ToolStripMenu to null leaves
        /// its design mode unchanged.
        /// </summary>
        public void UnregisterPanel(LiveFormPanel panel)
        {
            if (_myPanel == null)
                throw new Exception("No LiveFormPanel registered");
            tSSBNewControl.ButtonClick -= SsbNewControlButtonClick;
            tSBDelete.Click -= panel.SbDeleteClick;
            tSBCopySize.Click -= panel.SbCopySizeClick;
            tSSBGrid.ButtonClick -= panel.SsbGridButtonClick;
            tSSBGrid.DropDownClosed -= panel.SsbGridDropDownClosed;
            tSMItAutoAlign.Click -= panel.SmItAutoAlignClick;
            tSTBGridSize.KeyPress -= StbGridSizeKeyPress;
            panel.ToolStripMenu = null;
            _myPanel = null;
            tSSBNewControl.DropDownItems.Clear();
        }

        public void CreateMenuButtons()
        {
            if (_myPanel != null)
                CreateMenuButtons(_myPanel);
            else
                throw new Exception("No LiveFormPanel registered");
        }

        /// <summary>
        /// Basic controls come first with their icons, then a separator, then design controls
        /// without images; each group is sorted by VisibleName. The separator is added even when a
        /// group is empty.
        /// </summary>
        private void CreateMenuButtons(LiveFormPanel panel)
        {
            // Clearing first lets the list be rebuilt without duplicate items.
            tSSBNewControl.DropDownItems.Clear();
            var basicControls = new List<ILiveFormControl>();
            var designControls = new List<ILiveFormControl>();

            foreach (var registeredControl in panel.RegisteredControls.Values)
            {
                if (registeredControl.DesignControl)
                    designControls.Add(registeredControl);
                else
                    basicControls.Add(registeredControl);
            }
            designControls.Sort(SortControls);
            basicControls.Sort(SortControls);

            ToolStripMenuItem tmpButton;
            foreach (var registeredControl in basicControls)
            {
                tmpButton = new ToolStripMenuItem(registeredControl.VisibleName) {Tag = registeredControl.GUID};
                tmpButton.Click += panel.NewControlClick;
                if (registeredControl.Icon != null)
                    tmpButton.Image = registeredControl.Icon;
                tmpButton.ImageScaling = ToolStripItemImageScaling.None;
                tSSBNewControl.DropDownItems.Add(tmpButton);
            }
            tSSBNewControl.DropDownItems.Add(new ToolStripSeparator());
            foreach (var registeredControl in designControls)
            {
                tmpButton = new ToolStripMenuItem(registeredControl.VisibleName) {Tag = registeredControl.GUID};
                tmpButton.Click += panel.NewControlClick;
                tSSBNewControl.DropDownItems.Add(tmpButton);
            }
        }

        /// <summary>
        /// Orders by display name using String.CompareTo, which compares by culture rather than
        /// ordinally.
        /// </summary>
        private int SortControls(ILiveFormControl obj1, ILiveFormControl obj2)
        {
            return obj1.VisibleName.CompareTo(obj2.VisibleName);
        }

        /// <summary>
        /// Keeps the panel's design mode equal to the menu's visibility; does nothing while no
        /// panel is registered.
        /// </summary>
        private void LiveFormToolStripMenuVisibleChanged(object sender, EventArgs e)
        {
            if (_myPanel != null)
            {
                if (Visible)
                    _myPanel.Designmode = true;
                else
                    _myPanel.Designmode = false;
            }
        }
    }
}
