/*
 * Provides a property-editing dialog for one or more design objects that expose named parameters
 * through IAttributes, plus a design panel that finds which child control edge lies under the
 * mouse, and two event-argument classes. PropertyToMethodWrapper routes one named parameter
 * through getter and setter delegates, either writing at once or holding the value until commit.
 * propertyForm saves every parameter's value on its first showing. It then lists in the grid only
 * visible parameters whose name-plus-type count equals the number of objects, and blanks a grid
 * value when the objects disagree. A grid edit is written to every object, the panel is redrawn
 * and the grid is rebuilt by calling OnShown again, while Cancel writes the saved values back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using HelperLib;
using VisualHint.SmartPropertyGrid;

namespace LiveForm
{
  #region "Helper Klassen"

  /// <summary>
  /// Klasse zur Kapselung von Getter/Setter Methoden
  /// </summary>
  internal class PropertyToMethodWrapper {
    private readonly PropertyGetDelegate getD;
    private readonly PropertySetDelegate setD;
    private readonly string property;
    private readonly object wrappedObject;

    /// <summary>
    /// Defaults to INSTANT, so assigning Value writes through at once until Mode is changed.
    /// </summary>
    private EWrapperMode mode = EWrapperMode.INSTANT;
    /// <summary>
    /// Hilfsvariable für CommitMode
    /// </summary>
    private Object commitBuffer = null;

    /// <summary>
    /// The property name is passed as the key on every getD and setD call.
    /// </summary>
    public PropertyToMethodWrapper(string property, PropertyGetDelegate getD,
      PropertySetDelegate setD, Object wrappedObject) {
      this.getD = getD;
      this.setD = setD;
      this.property = property;
      this.wrappedObject = wrappedObject;
    }

    public string PropertyName { get { return property; } }

    /// <summary>
    /// Zugriff auf Eigenschaft
    /// </summary>
    public object Value {
      // In COMMIT mode a pending buffered value takes precedence over the live one; INSTANT and
      // READONLY always read through getD. Because null marks an empty buffer, buffering null
      // reads back the live value.
      get {
        switch (Mode) {
          case EWrapperMode.COMMIT:
            if (commitBuffer != null)
              return commitBuffer;
            return getD(property);

        }
        return getD(property);
      }
      // READONLY matches no case, so an assignment in that mode is silently dropped.
      set {
        switch (Mode) {
          case EWrapperMode.INSTANT:
            setD(property, value);
            break;
          case EWrapperMode.COMMIT:
            commitBuffer = value;
            break;
        }
      }
    }

    public Object WrappedObject { get { return wrappedObject; } }

    /// <summary>
    /// Zugriffsart auf Eigenschaft
    /// default = INSTANT
    /// </summary>
    public EWrapperMode Mode {
      get { return mode; }
      // Switching to INSTANT or READONLY discards any pending value; setting COMMIT again keeps
      // it.
      set {
        if (value != EWrapperMode.COMMIT)
          rollback();
        mode = value;
      }
    }

    /// <summary>
    /// Nur im Commit Modus. Wendet die Eigenschaft an.
    /// </summary>
    public void commit() {
      // The buffer is not cleared afterwards, so a second commit writes the same value again.
      if ((commitBuffer != null ) &&
        (Mode == EWrapperMode.COMMIT))
        setD(property, commitBuffer);
    }

    /// <summary>
    /// Nur im Commit Modus. Löscht Buffer.
    /// </summary>
    public void rollback() {
      commitBuffer = null;
    }

    /// <summary>
    /// Modus des Wrapper
    /// </summary>
    public enum EWrapperMode {
      INSTANT,
      COMMIT,
      READONLY,
    }
  }

  internal class propertyForm : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Created lazily when the first visible parameter is added, and reset on each rebuild.
    /// </summary>
    private PropertyEnumerator root = null;

    /// <summary>
    /// Each entry must implement IAttributes, since every loop casts it in its foreach.
    /// </summary>
    private readonly System.Collections.Generic.List<object> Objects = new System.Collections.Generic.List<object>();
    /// <summary>
    /// Keyed by parameter name plus parameter type string, so parameters of the same name but
    /// different type get separate grid entries.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, PropertyEnumerator> PropertyEnumerators = new System.Collections.Generic.Dictionary<string, PropertyEnumerator>();
    /// <summary>
    /// Keyed by object Name plus parameter name plus type string; filled only on the first showing
    /// and read back by Cancel.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, object> OldValues = new System.Collections.Generic.Dictionary<string, object>();

    private VisualHint.SmartPropertyGrid.PropertyGrid propertyGrid1;
    /// <summary>
    /// Applied as Location on each OnShown unless it is (0,0).
    /// </summary>
    public System.Drawing.Point Position;

    /// <summary>
    /// Separates the first showing, which snapshots values, from rebuilds triggered by grid edits.
    /// </summary>
    private bool initialized = false;

    private readonly DesignPanel Panel;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.propertyGrid1 = new VisualHint.SmartPropertyGrid.PropertyGrid();
      this.btnOK = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.propertyGrid1)).BeginInit();
      this.SuspendLayout();
      // 
      // propertyGrid1
      // 
      this.propertyGrid1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.propertyGrid1.Cursor = System.Windows.Forms.Cursors.Default;
      this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Top;
      this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
      this.propertyGrid1.Name = "propertyGrid1";
      this.propertyGrid1.PropertyLabelBackColor = System.Drawing.SystemColors.Window;
      this.propertyGrid1.PropertyValueBackColor = System.Drawing.SystemColors.Window;
      this.propertyGrid1.Size = new System.Drawing.Size(296, 493);
      this.propertyGrid1.TabIndex = 0;
      this.propertyGrid1.PropertyChanged += new VisualHint.SmartPropertyGrid.PropertyGrid.PropertyChangedEventHandler(this.propertyGrid1_PropertyChanged);
      // 
      // btnOK
      // 
      this.btnOK.Location = new System.Drawing.Point(128, 499);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 1;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Location = new System.Drawing.Point(209, 499);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 2;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // propertyForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(296, 527);
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.propertyGrid1);
      this.Name = "propertyForm";
      this.Text = "properties";
      ((System.ComponentModel.ISupportInitialize)(this.propertyGrid1)).EndInit();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.Button btnOK;
    private System.Windows.Forms.Button btnCancel;

    /// <summary>
    /// An empty array makes the form close as soon as it is shown.
    /// </summary>
    public propertyForm(DesignPanel panel, object[] objects)
    {
      InitializeComponent();
      Panel = panel;
      Objects.AddRange(objects);
    }


    /// <summary>
    /// Einbindung des PropertyGrid
    /// </summary>
    /// <param name="e"></param>
    protected override void OnShown(EventArgs e)
    {
      if (Position != new Point(0)) Location = Position;
      if (Objects.Count == 0) { Close(); return; }

      // On a rebuild the grid and lookup are cleared so entries are recreated from the objects'
      // current values.
      if (initialized)
      {
        PropertyEnumerators.Clear();
        propertyGrid1.Clear();
        root = null;
      }

      // Counts, per name-plus-type key, the visible parameters across all objects. Example: two
      // objects both with a visible Color "BackColor" give count 2, which equals Objects.Count, so
      // it is listed; a parameter only one object has gives 1 and stays hidden.
      Hashtable propertiesCount = new Hashtable();
      foreach (IAttributes attr in Objects)
      {
        List<ControlParameter> props = attr.Parameters;
        foreach (ControlParameter cp in props)
        {
          if (cp.IsVisible)
          {
            if (!propertiesCount.ContainsKey(cp.Name + cp.ParameterType.ToString()))
              propertiesCount.Add(cp.Name + cp.ParameterType.ToString(), 1);
            else
              propertiesCount[cp.Name + cp.ParameterType.ToString()] = (int)propertiesCount[cp.Name + cp.ParameterType.ToString()] + 1;
          }
        }
      }


      foreach (IAttributes attr in Objects)
      {
        List<ControlParameter> props = attr.Parameters;
        foreach (ControlParameter cp in props)
        {
          // The wrapper is still in INSTANT mode here, so its Value reads the live value through
          // getParameter.
          PropertyToMethodWrapper wrapper = new PropertyToMethodWrapper(cp.Name, attr.getParameter, attr.setParameter, cp);
          // Hidden parameters are saved too. Two objects with the same Name and parameter would
          // make Add throw ArgumentException.
          if (!this.initialized)
            OldValues.Add(attr.Name + cp.Name + cp.ParameterType.ToString(), wrapper.Value);

          if (cp.IsVisible)
          {
            if (!PropertyEnumerators.ContainsKey(cp.Name + cp.ParameterType.ToString()))
            {
              // No value is buffered, so later reads of wrapper.Value still come from
              // getParameter.
              wrapper.Mode = (cp.IsReadonly) ? PropertyToMethodWrapper.EWrapperMode.READONLY : PropertyToMethodWrapper.EWrapperMode.COMMIT;

              if (root == null) root = propertyGrid1.AppendRootCategory(0, "Parameters");

              if ((int)propertiesCount[cp.Name + cp.ParameterType.ToString()] == Objects.Count)
              {
                // The grid id is the name's hash code and the shown value comes from the first
                // object with this key.
                PropertyEnumerator p = propertyGrid1.AppendManagedProperty(root, cp.Name.GetHashCode(), cp.Name, cp.ParameterType, attr.getParameter(cp.Name), cp.Description);

                p.Property.Value.ReadOnly = cp.IsReadonly;
                PropertyEnumerators.Add(cp.Name + cp.ParameterType.ToString(), p); //to speed up the proces
              }
            }
            else
            {
              // A later object whose value differs blanks the shared entry to show mixed values.
              // Once it is null, later objects are no longer compared. Example: Red, Blue, Red
              // leaves it null after the second object.
              if (PropertyEnumerators[cp.Name + cp.ParameterType.ToString()].Property.Value.GetValue() != null &&
                !PropertyEnumerators[cp.Name + cp.ParameterType.ToString()].Property.Value.GetValue().Equals(wrapper.Value))
              {
                PropertyEnumerator ev = PropertyEnumerators[cp.Name + cp.ParameterType.ToString()];
                ev.Property.Value.SetValue(null);
              }
            }
          }
        }
      }
      initialized = true;
    }
    private void btnOK_Click(object sender, EventArgs e)
    {
      // Edits were already written in PropertyChanged, so OK only closes.
      Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      // OldValues lookups throw KeyNotFoundException if an object's parameter list changed since
      // the first showing.
      foreach (IAttributes attr in Objects)
      {
        List<ControlParameter> props = attr.Parameters;
        foreach (ControlParameter cp in props)
        {
          // A parameter whose old value was null is restored only when it has since been set.
          if (OldValues[attr.Name + cp.Name + cp.ParameterType.ToString()] != null || attr.getParameter(cp.Name) != null)
          {
            // The wrapper stays in INSTANT mode, so assigning Value writes at once and the
            // following commit does nothing.
            PropertyToMethodWrapper wrapper = new PropertyToMethodWrapper(cp.Name, attr.getParameter, attr.setParameter, cp);
            wrapper.Value = OldValues[attr.Name + cp.Name + cp.ParameterType.ToString()];
            wrapper.commit();
          }
        }
      }
      Panel.Refresh();
      Close();
    }

    private void propertyGrid1_PropertyChanged(object sender, VisualHint.SmartPropertyGrid.PropertyChangedEventArgs e)
    {
      PropertyEnumerator p = e.PropertyEnum;

      // Replaces the entry under the key built from the grid property's name and underlying type's
      // full name.
      this.PropertyEnumerators[p.Property.Value.Name + p.Property.Value.UnderlyingType.FullName] = p;

      foreach (IAttributes attr in Objects)
      {
        List<ControlParameter> props = attr.Parameters;
        foreach (ControlParameter cp in props)
        {
          // Only parameters whose name and type string match the edited grid property are written.
          if (PropertyEnumerators.ContainsKey(cp.Name + cp.ParameterType.ToString()) && cp.Name == p.Property.Value.Name && cp.ParameterType.ToString() == p.Property.Value.UnderlyingType.FullName)
          {
            // A null grid value, such as a blanked mixed entry, is not pushed to the objects.
            if (PropertyEnumerators[cp.Name + cp.ParameterType.ToString()].Property.Value.GetValue(0) != null)
            {
              PropertyToMethodWrapper wrapper = new PropertyToMethodWrapper(cp.Name, attr.getParameter, attr.setParameter, cp);
              wrapper.Value = PropertyEnumerators[cp.Name + cp.ParameterType.ToString()].Property.Value.GetValue(0);
              wrapper.commit();
            }
          }
        }
      }
      Panel.Refresh();
      // Rebuilds the grid to recompute mixed values; initialized is already true, so the saved
      // values are kept.
      OnShown(new EventArgs());
    }
  }

  #region Add Events

  /// <summary>
  /// Stellt einen LiveFormPanel bereit.
  /// Erweiterung des normalen Panel
  /// </summary>
  internal class ControlPanel : Panel, IAttributes
  {
    /// <summary>
    /// Exposed and edited through the "Gridsize" parameter.
    /// </summary>
    int _gridSize = 15;
    string _guid;
    #region IAttributes Members

    /// <summary>
    /// Maps to Control.Name, whereas the "Name" parameter reads and writes the parent
    /// LiveFormPanel's Text.
    /// </summary>
    string IAttributes.Name { get => this.Name; set => this.Name = value; }

    // Bit 0 = rechts
    // Bit 1 = links
    // Bit 2 = oben
    // Bit 3 = unten

    /// <summary>
    /// Gibt an, ob man sich am rand des Steuerelementes befindet
    /// </summary>
    /// <param name="mouseXy"></param>
    /// <returns></returns>
    public int MouseNearControlsEdge(Point mouseXy)
    {
      // Returns only the edge bit mask, the second element.
      return (int)MouseNearControlsEdgeWithControl(mouseXy)[1];
    }

    /// <summary>
    /// Gibt an, ob man sich am rand des Steuerelementes befindet
    /// </summary>
    /// <param name="mouseXy"></param>
    /// <returns>ArrayList[ILiveFormControl_Object, Int_ForBorderPosition]</returns>
    public ArrayList MouseNearControlsEdgeWithControl(Point mouseXy)
    {
      // Returns a two-element list: the control whose edge was hit, or null, and the bit mask.
      ILiveFormControl topControl = null;
      ArrayList alResult = new ArrayList();
      int navigation = 0;

      // Walks from the highest index down, which in Windows Forms starts at the back of the
      // z-order, and stops at the first control with an edge hit.
      for (int i = Controls.Count - 1; i >= 0; i--)
      {
        // Throws InvalidCastException if any child does not implement ILiveFormControl.
        ILiveFormControl control = (ILiveFormControl)Controls[i];

        // Edges count within 5 pixels. Example: Left=100, Right=200, Top=50, Bottom=80 and mouse
        // (198,78) hits right (+1) and bottom (+8), giving 9. A control at most 10 pixels wide can
        // hit both sides, giving 3.
        if (control.Top <= mouseXy.Y && control.Bottom >= mouseXy.Y)
        {
          // Größe über rechte und linke Kante verändern
          if (control.Left - 5 <= mouseXy.X && control.Left + 5 >= mouseXy.X)
          {
            navigation += 2;
            topControl = control;
          }
          if (control.Right - 5 <= mouseXy.X && control.Right + 5 >= mouseXy.X)
          {
            navigation += 1;
            topControl = control;
          }
        }
        if (control.Left <= mouseXy.X && control.Right >= mouseXy.X)
        {
          // Größe über untere und obere Kante verändern
          if (control.Bottom - 5 <= mouseXy.Y && control.Bottom + 5 >= mouseXy.Y)
          {
            navigation += 8;
            topControl = control;
          }
          if (control.Top - 5 <= mouseXy.Y && control.Top + 5 >= mouseXy.Y)
          {
            navigation += 4;
            topControl = control;
          }
        }

        if (navigation != 0) { break; }
      }

      // Erkennung ob Steuerelement über bzw. Niveau
      ILiveFormControl mouseoverControl = MouseOverControl(mouseXy);

      // When the mouse is inside a different control, the edge hit is dropped; outside all
      // controls, it is kept.
      if (mouseoverControl != topControl)
      {
        if (mouseoverControl != null)
        {
          topControl = null;
          navigation = 0;
        }
      }

      // Aspect-ratio controls can only be resized by corners. A single edge (1, 2, 4, 8) becomes 0
      // while the control is kept, so 9 stays 9 but 8 becomes 0.
      if (topControl != null && topControl.KeepAspectRatio)
      {
        switch (navigation)
        {
          case 1:
          case 2:
          case 4:
          case 8: navigation = 0;
            break;

          default: break;
        }
      }

      alResult.Add(topControl);
      alResult.Add(navigation);

      return alResult;
    }

    /// <summary>
    /// Gibt das (Bottom)Control aus, ober sich der Cursor befindet
    /// </summary>
    /// <param name="mouseXy"></param>
    /// <returns></returns>
    public ILiveFormControl MouseOverControl(Point mouseXy)
    {
      // Uses strict inequalities, so a point exactly on a border belongs to no control.
      for (int i = Controls.Count - 1; i >= 0; i--)
      {
        ILiveFormControl liveControl = ((ILiveFormControl)Controls[i]);

        if (liveControl.Top < mouseXy.Y && liveControl.Bottom > mouseXy.Y &&
            liveControl.Left < mouseXy.X && liveControl.Right > mouseXy.X)
        {
          return liveControl;
        }
      }

      return null;
    }

    public string VisibleName
    {
      get { return "Panel"; }
    }

    /// <summary>
    /// Builds a new list on every call; Gridsize and GUID carry IsBrowsable, the other four the
    /// constructor's default options.
    /// </summary>
    public List<ControlParameter> Parameters
    {
      get
      {
        List<ControlParameter> parameters = new List<ControlParameter>();

        // Lade Standard Eigenschaften
        parameters.Add(new ControlParameter("Name", typeof(string)));
        parameters.Add(new ControlParameter("BackColor", typeof(Color)));
        parameters.Add(new ControlParameter("BackgroundImage", typeof(Image)));
        parameters.Add(new ControlParameter("BackgroundImageLayout", typeof(ImageLayout)));

        // Lade Steuerelement spezifische Eigenschaften
        parameters.Add(new ControlParameter("Gridsize", typeof(int),
          EControlParameterOptions.IsBrowsable));
        parameters.Add(new ControlParameter("GUID", typeof(string),
          EControlParameterOptions.IsBrowsable));

        return parameters;
      }
    }

    /// <summary>
    /// Matches names case-insensitively through ToLower and returns null for unknown names. "name"
    /// throws if Parent is not a LiveFormPanel.
    /// </summary>
    public Object getParameter(string name)
    {
      switch (name.ToLower())
      {
        case "name": return ((LiveFormPanel)Parent).Text;
        case "backcolor": return BackColor;
        case "backgroundimage": return BackgroundImage;
        case "backgroundimagelayout": return BackgroundImageLayout;
        // Panel Eigenschaften
        case "gridsize": return _gridSize;
        case "guid": return _guid;
      }
      return null;
    }

    /// <summary>
    /// Unknown names are ignored. Values are cast directly, so a wrong type throws
    /// InvalidCastException and null for Color, ImageLayout or int throws NullReferenceException.
    /// </summary>
    public void setParameter(string name, Object value)
    {
      switch (name.ToLower())
      {
        case "name": ((LiveFormPanel)Parent).Text = (string)value; break;
        case "backcolor": BackColor = (Color)value; break;
        case "backgroundimage": BackgroundImage = ((Image)value); break;
        case "backgroundimagelayout": BackgroundImageLayout = (ImageLayout)value; break;
        // Panel Eigenschaften
        case "gridsize": _gridSize = (int)value; break;
        case "guid": _guid = (string)value; break;
      }
    }

    #endregion
    #region Eigenschaften
    /// <summary>
    /// While true, ControlAdded and ControlRemoved are not raised.
    /// </summary>
    public bool PauseControlEvents = false;
    #endregion
    #region Add/Remove Events
    /// <summary>
    /// Skipping the base call means ControlAdded subscribers are not notified.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
      if (!PauseControlEvents)
        base.OnControlAdded(e);
    }

    protected override void OnControlRemoved(ControlEventArgs e)
    {
      if (!PauseControlEvents)
        base.OnControlRemoved(e);
    }
    #endregion
  }
  #endregion
  #region Eigene EventArgs Klassen

  #region LFKeyEventArgs
  /// <summary>
  /// ArgumentKlasse für KeyPress Events
  /// </summary>
  public class LFKeyEventArgs : KeyEventArgs
  {
    bool myCancel = false;
    /// <summary>
    /// Only KeyData is copied from e, so Handled and SuppressKeyPress start fresh; Cancel starts
    /// false.
    /// </summary>
    public LFKeyEventArgs(KeyEventArgs e) : base(e.KeyData) { }
    /// <summary>
    /// Gibt an, ob das Event von der eigendlichen Steuerelement bearbeitet wird.
    /// </summary>
    public bool Cancel
    {
      set { myCancel = value; }
      get { return myCancel; }
    }
  }
  #endregion
  #region ControlClipboardChangedEventArgs
  /// <summary>
  /// Stellt Informationen für des ClipboardChanged Events bereit.
  /// </summary>
  public class ControlClipboardChangedEventArgs : EventArgs
  {
    public readonly EControlClipboardChangedType Type;
    public readonly System.Collections.Generic.List<string> From;
    public readonly System.Collections.Generic.List<string> To;
    /// <summary>
    /// The from and to lists are stored by reference, so later changes by the caller show through.
    /// </summary>
    public ControlClipboardChangedEventArgs(EControlClipboardChangedType type,
      System.Collections.Generic.List<string> from, System.Collections.Generic.List<string> to)
    {
      Type = type;
      From = from;
      To = to;
    }
  }
  #endregion
  #endregion
  #endregion
}
