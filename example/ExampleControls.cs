/*
 * Supplies the host's two placeable control types, both labels under one abstract base that
 * implements ILiveFormControl. The base lists four parameters, and getParameter and setParameter
 * map each name to the label property of that name. CloneCtrl copies a control by creating a new
 * instance and passing every listed parameter through that pair, so a property left off the list
 * is not copied. The subclasses supply only names, flags and, for Square, its starting size and
 * color.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using HelperLib;
using LiveForm;

namespace LiveFormExample
{
    /// <summary>
    /// The host's own control types: a label with a text, Location, Size and BackColor as its
    /// parameters, so that copies, the properties dialog and save/restore carry them.
    /// </summary>
    public abstract class ExampleControl : Label, ILiveFormControl
    {
        protected ExampleControl()
        {
            BorderStyle = BorderStyle.FixedSingle;
            // VisibleName is read in the base constructor, before a subclass constructor body
            // runs; the overrides return constants, so a new Square is captioned "Square".
            Text = VisibleName;
        }

        public abstract string VisibleName { get; }
        public abstract string GUID { get; }
        public virtual bool KeepAspectRatio { get { return false; } }
        public virtual bool DesignControl { get { return false; } }
        public GUIDType GUIDType { get { return GUIDType.TypeBased; } }
        public Image Icon { get { return null; } }

        public List<ControlParameter> Parameters
        {
            get
            {
                // A new list on each read, so callers can't change the control's own list;
                // CloneCtrl copies in this order, Text first.
                return new List<ControlParameter>
                {
                    new ControlParameter("Text", typeof(string)),
                    new ControlParameter("Location", typeof(Point)),
                    new ControlParameter("Size", typeof(Size)),
                    new ControlParameter("BackColor", typeof(Color))
                };
            }
        }

        public object getParameter(string name)
        {
            switch (name)
            {
                case "Text": return Text;
                case "Location": return Location;
                case "Size": return Size;
                case "BackColor": return BackColor;
            }
            // An unknown name gives null here and is ignored by setParameter; there a wrong-typed
            // value throws InvalidCastException, and null throws for Location, Size or BackColor.
            return null;
        }

        public void setParameter(string name, object value)
        {
            switch (name)
            {
                case "Text": Text = (string) value; break;
                case "Location": Location = (Point) value; break;
                case "Size": Size = (Size) value; break;
                case "BackColor": BackColor = (Color) value; break;
            }
        }
    }

    /// <summary>
    /// A basic control.
    /// </summary>
    public class TextLabel : ExampleControl
    {
        public override string VisibleName { get { return "Text label"; } }
        public override string GUID { get { return "TextLabel"; } }
    }

    /// <summary>
    /// A design control that keeps its aspect ratio.
    /// </summary>
    public class Square : ExampleControl
    {
        public Square()
        {
            Size = new Size(50, 50);
            BackColor = Color.LightSteelBlue;
        }

        public override string VisibleName { get { return "Square"; } }
        public override string GUID { get { return "Square"; } }
        public override bool KeepAspectRatio { get { return true; } }
        public override bool DesignControl { get { return true; } }
    }
}
