/*
 * A panel that hosts live controls on an inner ControlPanel and can switch into a design mode, in
 * which a DesignPanel is laid over that panel for editing. Control registration, creation and
 * naming are delegated to a ControlHandler, whose placement and removal callbacks come back here
 * as ControlAdded and ControlRemoved events. Design mode is tied to an optional
 * LiveFormToolStripMenu: showing or hiding the menu toggles it. The menu's buttons call the public
 * click handlers at the end, which act on the DesignPanel and on the grid parameters of the
 * ControlPanel. Save and Restore hand the panel to a LiveFormSaver.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HelperLib;
using LiveForm.Properties;

namespace LiveForm
{
    // ReSharper disable InconsistentNaming
    public partial class LiveFormPanel : Panel, ILiveFormPanel
// ReSharper restore InconsistentNaming
    {
        /// <summary>
        /// Produces and consumes the ArrayList form of this panel used by Save and Restore.
        /// </summary>
        private readonly LiveFormSaver _myLiveFormSaver = new LiveFormSaver();
        private readonly ControlHandler _controlHandler;

        /// <summary>
        /// Docked to fill this panel; the live controls sit on it, and the public Controls property
        /// returns its collection.
        /// </summary>
        private readonly ControlPanel _controlPanel;
        public bool DrawGridOverControls;

        /// <summary>
        /// Exists only while design mode is on and is null otherwise, which the Invalidate and
        /// Refresh overrides check for.
        /// </summary>
        private DesignPanel _myDesignPanel;
        private bool _myDesignmode;
        private LiveFormToolStripMenu _myToolStripMenu;

        public LiveFormPanel()
        {
            InitializeComponent();
            DrawGridOverControls = true;
            _controlHandler = new ControlHandler(this);
            _controlPanel = new ControlPanel {Dock = DockStyle.Fill};
            // Of these, only MouseUp and Paint are passed on to this panel; the MouseDown and
            // MouseMove handlers are empty.
            _controlPanel.MouseDown += MyControlPanelMouseDown;
            _controlPanel.MouseUp += MyControlPanelMouseUp;
            _controlPanel.MouseMove += MyControlPanelMouseMove;
            _controlPanel.Paint += MyControlPanelPaint;
            base.Controls.Add(_controlPanel);
            MouseDown += MyControlPanelMouseDown;

            // The handler names controls added to the inner panel and forwards additions and
            // removals to this panel's events.
            _controlPanel.ControlAdded += _controlHandler.ControlPlaced;
            _controlPanel.ControlRemoved += _controlHandler.ControlRemoved;

            // Starts out of design mode; with the flag already false, this only raises
            // DesignmodeChanged and refreshes the inner panel.
            Designmode = false;
        }

        /// <summary>
        /// Adopting a menu sets design mode from the menu's current visibility; assigning null only
        /// forgets the menu and leaves the mode as it is.
        /// </summary>
        public LiveFormToolStripMenu ToolStripMenu
        {
            set
            {
                _myToolStripMenu = value;
                if (_myToolStripMenu != null)
                {
                    if (_myToolStripMenu.Visible)
                        Designmode = true;
                    else
                        Designmode = false;
                }
            }
        }

        /// <summary>
        /// Hides Control.Text so that setting it also raises this class's own TextChanged event
        /// through the parameterless OnTextChanged.
        /// </summary>
        public new string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                OnTextChanged();
            }
        }

        public bool Designmode
        {
            get { return _myDesignmode; }
            set
            {
                if (value)
                {
                    // Guarded so that re-entry does nothing. Showing the menu below makes its
                    // VisibleChanged handler set Designmode to true again, and by then the flag is
                    // already true.
                    if (!_myDesignmode)
                    {
                        _myDesignmode = true;
                        OnDesignmodeChanged();
                        _myDesignPanel = new DesignPanel(_controlPanel, _controlHandler);
                        _myDesignPanel.MouseModeChanged += DesignPanelMouseModeChanged;
                        _myDesignPanel.MouseMove += MyDesignPanelMouseMove;
                        _myDesignPanel.MouseUp += MyDesignPanelMouseUp;
                        _myDesignPanel.MouseDown += MyDesignPanelMouseDown;
                        _myDesignPanel.KeyDown += MyDesignPanelKeyDown;
                        _myDesignPanel.ControlClipboardChanged += MyDesignPanelControlClipboardChanged;
                        _myDesignPanel.Dock = DockStyle.Fill;
                        // The inner panel is removed and added back after the design panel, so the
                        // design panel gets the lower index in Controls. That places it in front
                        // in z-order, over the live controls.
                        base.Controls.Remove(_controlPanel);
                        base.Controls.Add(_myDesignPanel);
                        base.Controls.Add(_controlPanel);
                        // Copies the current grid size into the menu's text box; the cast requires
                        // getParameter to return a boxed int.
                        if (_myToolStripMenu != null) _myToolStripMenu.StbGridSizeText = ((int) _controlPanel.getParameter("Gridsize")).ToString();
                        if (_myToolStripMenu != null) _myToolStripMenu.Visible = true;
                    }
                }
                else
                {
                    // This branch has no guard, so every assignment of false raises
                    // DesignmodeChanged and refreshes the inner panel.
                    _myDesignmode = false;
                    OnDesignmodeChanged();
                    if (_myDesignPanel != null)
                    {
                        Controls.Remove(_myDesignPanel);
                        _myDesignPanel.Dispose();
                        _myDesignPanel = null;
                    }
                    if (_myToolStripMenu != null) _myToolStripMenu.Visible = false;
                    _controlPanel.Refresh();
                }
            }
        }

        /// <summary>
        /// Hides Control.Controls. Adding a control through this collection places it on the inner
        /// panel, where ControlPlaced names and reports it.
        /// </summary>
        public new ControlCollection Controls
        {
            get { return _controlPanel.Controls; }
        }

        public event LiveFormControlChanged ControlAdded;
        public event LiveFormControlChanged ControlMoved;
        public event LiveFormControlChanged ControlRemoved;
        
        public ILiveFormControl CreateControl(string guid, string name)
        {
            return _controlHandler.CreateControl(guid, name);
        }

        public List<ControlParameter> Parameters
        {
            get { return _controlPanel.Parameters; }
        }

        public Object GetParameter(string name)
        {
            return _controlPanel.getParameter(name);
        }

        public void SetParameter(string name, Object value)
        {
            _controlPanel.setParameter(name, value);
        }

        /// <summary>
        /// The visible content lives on the child panels, so they are invalidated along with this
        /// panel. The design panel rebuilds its background first.
        /// </summary>
        public new void Invalidate()
        {
            _controlPanel.Invalidate();
            if (_myDesignPanel != null)
            {
                _myDesignPanel.UpdateBackground();
                _myDesignPanel.Invalidate();
            }
            base.Invalidate();
        }

        public new void Invalidate(Region region)
        {
            base.Invalidate(region);
            _controlPanel.Invalidate(region);
            if (_myDesignPanel != null)
            {
                _myDesignPanel.UpdateBackground();
                _myDesignPanel.Invalidate(region);
            }
        }

        public new void Invalidate(Rectangle rect)
        {
            base.Invalidate(rect);
            _controlPanel.Invalidate(rect);
            if (_myDesignPanel != null)
            {
                _myDesignPanel.UpdateBackground();
                _myDesignPanel.Invalidate(rect);
            }
        }

        public override void Refresh()
        {
            _controlPanel.Refresh();
            if (_myDesignPanel != null) _myDesignPanel.Refresh();
            base.Refresh();
        }

        private void MyControlPanelMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void MyControlPanelMouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void MyControlPanelMouseDown(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// The inner panel's Paint is raised as this panel's Paint with the same arguments, so
        /// handlers here draw with the inner panel's Graphics.
        /// </summary>
        private void MyControlPanelPaint(object sender, PaintEventArgs e)
        {
            OnPaint(e);
        }

        private void MyDesignPanelMouseDown(object sender, MouseEventArgs e)
        {
            OnMouseDown(e);
        }

        private void MyDesignPanelMouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void MyDesignPanelMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void MyDesignPanelKeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
        }

        /// <summary>
        /// The cast requires the design panel to pass a ControlClipboardChangedEventArgs.
        /// </summary>
        private void MyDesignPanelControlClipboardChanged(object sender, EventArgs e)
        {
            OnControlClipboardChanged((ControlClipboardChangedEventArgs) e);
        }

        public event EventHandler DesignmodeChanged;

        protected virtual void OnDesignmodeChanged()
        {
            if (DesignmodeChanged != null)
            {
                DesignmodeChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ControlClipboardChanged;

        private void OnControlClipboardChanged(ControlClipboardChangedEventArgs e)
        {
            if (ControlClipboardChanged != null)
            {
                ControlClipboardChanged(this, e);
            }
        }

        /// <summary>
        /// Called by ControlHandler after a control lands on the inner panel, in or out of design
        /// mode.
        /// </summary>
        internal virtual void OnControlAdded(ILiveFormControl control)
        {
            if (ControlAdded != null)
                ControlAdded(this, control);
        }

        internal virtual void OnControlMoved(ILiveFormControl control)
        {
            if (ControlMoved != null)
                ControlMoved(this, control);
        }

        internal virtual void OnControlRemoved(ILiveFormControl control)
        {
            if (ControlRemoved != null)
                ControlRemoved(this, control);
        }

        public bool IsControlRegistered(Type controlType)
        {
            return _controlHandler.IsControlRegistered(controlType);
        }

        public bool IsControlRegistered(ILiveFormControl control)
        {
            return _controlHandler.IsControlRegistered(control);
        }

        public ReadOnlyDictionary<string, ILiveFormControl> RegisteredControls
        {
            get { return _controlHandler.RegisteredControls; }
        }

        public void RegisterControl(Type controlType)
        {
            _controlHandler.RegisterControl(controlType);
        }

        public void RegisterControl(ILiveFormControl control)
        {
            _controlHandler.RegisterControl(control);
        }

        /// <summary>
        /// Registers one type at a time; a failing type throws and leaves the earlier ones
        /// registered.
        /// </summary>
        public void RegisterControls(List<Type> controls)
        {
            foreach (Type control in controls)
                RegisterControl(control);
        }

        public ILiveFormControl CreateControl(string guid)
        {
            return _controlHandler.CreateControl(guid);
        }

        /// <summary>
        /// Adding to the inner panel fires its ControlAdded, so in design mode the control is named
        /// by ControlHandler, and in either mode it is reported through ControlAdded.
        /// </summary>
        public void PlaceControl(ILiveFormControl control)
        {
            _controlPanel.Controls.Add((Control) control);
        }

        public event EventHandler TextChanged;

        protected virtual void OnTextChanged()
        {
            if (TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// In design mode the design panel's control order is reversed before saving and reversed
        /// back afterwards. The saver sees the reversed order and the panel ends as it began.
        /// </summary>
        public System.Collections.ArrayList Save()
        {
            if (Designmode) _myDesignPanel.ReverseControlOrder();
            System.Collections.ArrayList formData = _myLiveFormSaver.Save(this);
            if (Designmode) _myDesignPanel.ReverseControlOrder();
            return formData;
        }

        /// <summary>
        /// In design mode the design panel's control order is reversed once after the restore, then
        /// the design panel is redrawn.
        /// </summary>
        public void Restore(System.Collections.ArrayList data)
        {
            _myLiveFormSaver.Restore(data, this);
            _controlPanel.Refresh();
            if (Designmode)
            {
                _myDesignPanel.ReverseControlOrder();
                _myDesignPanel.Refresh();
            }
        }

        /// <summary>
        /// When the design panel switches to any mouse mode other than CopySize, the copy-size
        /// button is unchecked so that button and mode agree.
        /// </summary>
        private void DesignPanelMouseModeChanged(object sender, EventArgs e)
        {
            if (_myToolStripMenu.SbCopySizeChecked && _myDesignPanel.MouseMode != DesignPanel.Mode.CopySize)
                _myToolStripMenu.SbCopySizeChecked = false;
        }

        /// <summary>
        /// Toggles between the CopySize and Select mouse modes, with the button's Checked state
        /// showing which one is active.
        /// </summary>
        public void SbCopySizeClick(object sender, EventArgs e)
        {
            if (_myToolStripMenu.SbCopySizeChecked)
            {
                _myToolStripMenu.SbCopySizeChecked = false;
                _myDesignPanel.MouseMode = DesignPanel.Mode.Select;
            }
            else
            {
                _myToolStripMenu.SbCopySizeChecked = true;
                _myDesignPanel.MouseMode = DesignPanel.Mode.CopySize;
            }
        }

        /// <summary>
        /// Turning auto align on first applies the grid size typed in the menu. If that fails, for
        /// example with "abc", the exception is caught and the text box is reset to the current
        /// Gridsize. Turning it off only stops snapping.
        /// </summary>
        public void SmItAutoAlignClick(object sender, EventArgs e)
        {
            if (!_myToolStripMenu.SmItAutoAlignChecked)
            {
                try
                {
                    _controlPanel.setParameter("Gridsize", Int32.Parse(_myToolStripMenu.StbGridSizeText));
                }
                catch (Exception)
                {
                    _myToolStripMenu.StbGridSizeText = ((int) _controlPanel.getParameter("Gridsize")).ToString();
                }

                _myDesignPanel.SnapOnGrid = true;
                _myToolStripMenu.SmItAutoAlignChecked = true;
                _myDesignPanel.Refresh();
            }
            else
            {
                _myDesignPanel.SnapOnGrid = false;
                _myToolStripMenu.SmItAutoAlignChecked = false;
            }
        }

        /// <summary>
        /// These handlers are wired only by the menu and use _myDesignPanel, so they require design
        /// mode to be on.
        /// </summary>
        public void SsbGridButtonClick(object sender, EventArgs e)
        {
            _myDesignPanel.AlignOnGrid();
        }

        public void AlignOnGridToolStripMenuItemClick(object sender, EventArgs e)
        {
            _myDesignPanel.AlignOnGrid();
        }

        /// <summary>
        /// Runs when the grid drop-down closes, including after Enter in the size box. It applies
        /// the typed size the same way as SmItAutoAlignClick, then redraws the design panel.
        /// </summary>
        public void SsbGridDropDownClosed(object sender, EventArgs e)
        {
            try
            {
                _controlPanel.setParameter("Gridsize", Int32.Parse(_myToolStripMenu.StbGridSizeText));
            }
            catch (Exception)
            {
                _myToolStripMenu.StbGridSizeText = ((int) _controlPanel.getParameter("Gridsize")).ToString();
            }
            _myDesignPanel.Refresh();

        }

        public void SbDeleteClick(object sender, EventArgs e)
        {
            _myDesignPanel.DeleteControls();
        }

        /// <summary>
        /// The menu item's Tag holds the GUID of the registered control it stands for, set when the
        /// menu builds its items.
        /// </summary>
        public void NewControlClick(object sender, EventArgs e)
        {
            _myDesignPanel.CreateControl((String) ((ToolStripMenuItem) sender).Tag);
        }
    }
}
