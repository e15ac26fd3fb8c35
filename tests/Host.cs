/*
 * Builds the fixture each job test uses: a shown 640×480 form holding a LiveFormPanel and a
 * LiveFormToolStripMenu, with the example's two control types registered and the toolbar tied to
 * the panel. Mouse and keys are simulated by invoking Control's protected OnMouseDown,
 * OnMouseMove, OnMouseUp and OnKeyDown through reflection on the panel's child of type
 * DesignPanel, so all points are in that surface's client coordinates. Private state of the
 * surface and toolbar is read by field name. Parallel tests are turned off, since the static
 * dialog helper and the cursor are shared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LiveForm;
using LiveFormExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LiveForm.Tests
{
    /// <summary>
    /// The host's part as the example does it: a shown form with the toolbar and the panel, the
    /// example's control types registered, the toolbar registered with the panel. The user's mouse
    /// and keys are handed to the design surface's own handlers.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly Form Form = new Form {ClientSize = new Size(640, 480)};
        public readonly LiveFormPanel Panel = new LiveFormPanel {Dock = DockStyle.Fill};
        public readonly LiveFormToolStripMenu Toolbar = new LiveFormToolStripMenu {Dock = DockStyle.Top};

        public Host(bool designmode = true)
        {
            Form.Controls.Add(Panel);
            // Added after the panel, the toolbar is docked first and takes the top strip; the Fill
            // panel gets the rest.
            Form.Controls.Add(Toolbar);
            Panel.RegisterControls(new List<Type> {typeof(TextLabel), typeof(Square)});
            Toolbar.RegisterPanel(Panel);
            Form.Show();
            Panel.Designmode = designmode;
        }

        public Control Surface
        {
            // The cast reaches Control.Controls, where the surface sits; null while the panel is
            // not in design mode, as J03 checks.
            get { return ((Control) Panel).Controls.Cast<Control>().FirstOrDefault(c => c.GetType().Name == "DesignPanel"); }
        }

        public Control Place(string guid, int x, int y)
        {
            var control = (Control) Panel.CreateControl(guid);
            control.Location = new Point(x, y);
            Panel.PlaceControl((ILiveFormControl) control);
            return control;
        }

        private void Send(string handler, EventArgs e)
        {
            // GetMethod on Control finds the protected handler, and Invoke dispatches to the
            // surface's override; with no surface, Invoke throws.
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Surface, new object[] {e});
        }

        public void Down(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Send("OnMouseDown", new MouseEventArgs(button, 1, x, y, 0));
        }

        public void Move(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Send("OnMouseMove", new MouseEventArgs(button, 0, x, y, 0));
        }

        public void Up(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Send("OnMouseUp", new MouseEventArgs(button, 1, x, y, 0));
        }

        /// <summary>
        /// Hovers, presses, and releases at one point.
        /// </summary>
        public void Click(int x, int y, MouseButtons button = MouseButtons.Left)
        {
            Move(x, y, MouseButtons.None);
            Down(x, y, button);
            Up(x, y, button);
        }

        public void Drag(int x0, int y0, int x1, int y1)
        {
            Move(x0, y0, MouseButtons.None);
            Down(x0, y0);
            Move(x0, y0);
            // With the button held, the pointer jumps in one move from start to end: Drag(100,
            // 100, 160, 130) with Square chosen gives bounds 100,100,60,30.
            Move(x1, y1);
            Up(x1, y1);
        }

        public void Key(Keys keys)
        {
            Send("OnKeyDown", new KeyEventArgs(keys));
        }

        public static T Field<T>(object owner, string name)
        {
            // Only fields declared on the owner's runtime type are found, not private ones of its
            // base classes; a missing name gives a NullReferenceException.
            return (T) owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public IEnumerable<string> Selected
        {
            get { return Field<Dictionary<string, ILiveFormControl>>(Surface, "_selectedControls").Keys.OrderBy(n => n); }
        }

        /// <summary>
        /// A toolbar button, or an item of one of its drop-downs, by its text.
        /// </summary>
        public ToolStripItem ToolbarItem(string text)
        {
            var items = Toolbar.Items.Cast<ToolStripItem>().ToList();
            // The inner ToList takes the drop-down items out before AddRange grows the list that
            // query reads. Top-level items come first, so they win a tie of text, and a text not
            // found throws.
            items.AddRange(items.OfType<ToolStripDropDownItem>().SelectMany(i => i.DropDownItems.Cast<ToolStripItem>()).ToList());
            return items.First(i => i.Text == text);
        }

        public ToolStripItem MenuItem(string text)
        {
            return Field<ContextMenuStrip>(Surface, "_cMsMouseMenu").Items.Cast<ToolStripItem>().First(i => i.Text == text);
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
