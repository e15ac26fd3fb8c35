/*
 * Each test builds a fresh Host, in design mode unless given false, drives the panel and toolbar
 * through public members or the simulated mouse and keys, and checks the outcome through the
 * panel's events, its Controls, private fields read by reflection, or rendered pixels. Points
 * given to Click and Drag are surface coordinates, and a placed TextLabel is 100×23, so a click at
 * (50,30) lands on a label placed at (20,20). Placed controls are named after their GUID and a
 * counter from 0, e.g. TextLabel_0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LiveFormExample;
using Xunit;

namespace LiveForm.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, through the panel and the toolbar joined as the example
    /// joins them.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Registered types are keyed by GUID; IsControlRegistered takes a type or an instance, and
        /// RegisterControl also takes an instance.
        /// </summary>
        [Fact]
        public void J01_RegisterControlTypes()
        {
            using (var host = new Host())
            {
                Assert.Equal(new[] {"Square", "TextLabel"}, host.Panel.RegisteredControls.Keys.OrderBy(k => k));
                Assert.True(host.Panel.IsControlRegistered(typeof(TextLabel)));
                Assert.True(host.Panel.IsControlRegistered(new Square()));
                Assert.False(host.Panel.IsControlRegistered(typeof(AnotherLabel)));
                host.Panel.RegisterControl(new AnotherLabel());
                Assert.True(host.Panel.IsControlRegistered(typeof(AnotherLabel)));
            }
        }

        [Fact]
        public void J02_CreateAndPlaceControls()
        {
            using (var host = new Host())
            {
                var added = new List<string>();
                var removed = new List<string>();
                host.Panel.ControlAdded += (panel, control) => added.Add(control.Name);
                host.Panel.ControlRemoved += (panel, control) => removed.Add(control.Name);
                // Registered values are prototype instances: CreateControl returns a new object
                // carrying the prototype's parameters, so the changed Text carries over, and an
                // unknown GUID gives null rather than an exception.
                var prototype = host.Panel.RegisteredControls["TextLabel"];
                prototype.setParameter("Text", "prototype");

                var created = host.Panel.CreateControl("TextLabel");
                Assert.IsType<TextLabel>(created);
                Assert.NotSame(prototype, created);
                Assert.Equal("prototype", created.getParameter("Text"));
                Assert.Null(host.Panel.CreateControl("unknown"));

                host.Panel.PlaceControl(created);
                host.Panel.PlaceControl(host.Panel.CreateControl("TextLabel"));
                // ControlAdded fires on each placement, and ControlRemoved fires when a control
                // leaves Controls by key, each with the control's name.
                host.Panel.Controls.RemoveByKey("TextLabel_0");
                Assert.Equal(new[] {"TextLabel_0", "TextLabel_1"}, added);
                Assert.Equal(new[] {"TextLabel_0"}, removed);
            }
        }

        [Fact]
        public void J03_DesignModeFollowsTheToolbar()
        {
            // Out of design mode the toolbar is hidden and the panel has no surface.
            using (var host = new Host(false))
            {
                var changes = 0;
                host.Panel.DesignmodeChanged += (s, e) => changes++;
                Assert.False(host.Toolbar.Visible);
                Assert.Null(host.Surface);

                host.Panel.Padding = new Padding(40);
                // A BackColor set before design mode still reaches the surface: once it is on, a
                // pixel 8 in from the surface's lower right corner is red.
                host.Panel.SetParameter("BackColor", Color.Red);
                host.Panel.Designmode = true;
                Assert.Equal(1, changes);
                Assert.True(host.Toolbar.Visible);
                Assert.True(Drawing.HasGridDots(host));
                var snapshot = Drawing.Snapshot(host);
                Assert.Equal(Color.Red.ToArgb(), snapshot.GetPixel(snapshot.Width - 8, snapshot.Height - 8).ToArgb());

                // Hiding the toolbar turns design mode off and removes the surface.
                host.Toolbar.Visible = false;
                Assert.False(host.Panel.Designmode);
                Assert.Null(host.Surface);

                // Assert.Throws wants exactly Exception: registering the same panel twice is
                // refused until it is unregistered.
                Assert.Throws<Exception>(() => host.Toolbar.RegisterPanel(host.Panel));
                host.Toolbar.UnregisterPanel(host.Panel);
                host.Toolbar.RegisterPanel(host.Panel);
            }
        }

        [Fact]
        public void J04_NewControlFromTheToolbar()
        {
            using (var host = new Host())
            {
                // A toolbar with no registered panel refuses to build its buttons. After
                // AnotherLabel is registered, CreateMenuButtons rebuilds the "new" drop-down as
                // non-design types, a separator, then design types such as Square; Another label
                // comes before Text label though it was registered later.
                Assert.Throws<Exception>(() => new LiveFormToolStripMenu().CreateMenuButtons());
                host.Panel.RegisterControl(typeof(AnotherLabel));
                host.Toolbar.CreateMenuButtons();
                var items = ((ToolStripSplitButton) host.ToolbarItem("new")).DropDownItems.Cast<ToolStripItem>();
                Assert.Equal(new[] {"Another label", "Text label", null, "Square"},
                    items.Select(i => i is ToolStripSeparator ? null : i.Text));

                host.ToolbarItem("Text label").PerformClick();
                // The chosen type is placed with its corner at the click. With Square chosen, the
                // drag from (100,100) to (160,130) sets bounds 100,100,60,30, the frame drawn, not
                // Square's 50×50.
                host.Click(40, 50);
                host.ToolbarItem("Square").PerformClick();
                host.Drag(100, 100, 160, 130);
                Assert.Equal(new Point(40, 50), host.Panel.Controls[0].Location);
                Assert.Equal(new Rectangle(100, 100, 60, 30), host.Panel.Controls[1].Bounds);
            }
        }

        [Fact]
        public void J05_SelectByClickAndByFrame()
        {
            using (var host = new Host())
            {
                var a = host.Place("TextLabel", 20, 20);
                var b = host.Place("TextLabel", 20, 80);
                // The pixel inside label a is sampled while unselected, so a change after the
                // click shows that the selection is marked.
                var unmarked = Drawing.Snapshot(host).GetPixel(50, 30);

                host.Click(50, 30);
                Assert.Equal(new[] {a.Name}, host.Selected);
                Assert.NotEqual(unmarked, Drawing.Snapshot(host).GetPixel(50, 30));
                host.Click(300, 300);
                Assert.Empty(host.Selected);
                // The frame from (5,5) to (200,120) covers both a (20..120, 20..43) and b
                // (20..120, 80..103), so both are selected.
                host.Drag(5, 5, 200, 120);
                Assert.Equal(new[] {a.Name, b.Name}, host.Selected);
            }
        }

        [Fact]
        public void J06_MoveSelectedControlsTogether()
        {
            using (var host = new Host())
            {
                var moved = new HashSet<string>();
                host.Panel.ControlMoved += (panel, control) => moved.Add(control.Name);
                var a = host.Place("TextLabel", 20, 20);
                var b = host.Place("TextLabel", 60, 80);
                host.Drag(5, 5, 200, 120);

                // The cached background bitmap is taken before the move; afterward its Width
                // throws ArgumentException, showing that the move disposed it.
                var background = Host.Field<Bitmap>(host.Surface, "_backgroundBitmap");
                // The drag starts inside a and moves both by (10,20): a from (20,20) to (30,40), b
                // from (60,80) to (70,100), each raising ControlMoved.
                host.Drag(30, 30, 40, 50);
                Assert.Throws<ArgumentException>(() => background.Width);
                Assert.Equal(new Point(30, 40), a.Location);
                Assert.Equal(new Point(70, 100), b.Location);
                Assert.Equal(new[] {a.Name, b.Name}, moved.OrderBy(n => n));

                // A move of -40 in x would put a at -10, so the group moves only by -30: a stops
                // at x 0 and b goes from 70 to 40, keeping their spacing.
                host.Drag(50, 50, 10, 50);
                Assert.Equal(new Point(0, 40), a.Location);
                Assert.Equal(new Point(40, 100), b.Location);

                host.ToolbarItem("auto align").PerformClick();
                // With auto align on, after a drag by (9,3) each selected control's left and top
                // are multiples of 15, the default grid size.
                host.Drag(50, 50, 59, 53);
                Assert.All(new[] {a, b}, c => Assert.Equal(Point.Empty, new Point(c.Left % 15, c.Top % 15)));
            }
        }

        [Fact]
        public void J07_ResizeAtAnEdge()
        {
            using (var host = new Host())
            {
                var label = host.Place("TextLabel", 50, 50);
                // The label spans x 50..150, so a press on its right edge at (150,60) dragged 20
                // to the right widens it from 100 to 120; then its bottom edge at y 73 dragged
                // down 20 makes it 43 high, while the corner stays at (50,50).
                host.Drag(150, 60, 170, 60);
                Assert.Equal(new Rectangle(50, 50, 120, 23), label.Bounds);
                host.Drag(100, 73, 100, 93);
                Assert.Equal(new Rectangle(50, 50, 120, 43), label.Bounds);
            }
        }

        [Fact]
        public void J08_CopySize()
        {
            using (var host = new Host())
            {
                var label = host.Place("TextLabel", 20, 20);
                host.Place("Square", 200, 200);
                // With the label selected, copy size stays checked until the next click: clicking
                // the 50×50 square at (225,225) gives the label that size and unchecks the button.
                host.Click(50, 30);
                var button = (ToolStripButton) host.ToolbarItem("copy size");
                button.PerformClick();
                Assert.True(button.Checked);

                host.Click(225, 225);
                Assert.Equal(new Size(50, 50), label.Size);
                Assert.False(button.Checked);
            }
        }

        [Fact]
        public void J09_Grid()
        {
            using (var host = new Host())
            {
                var grid = (ToolStripSplitButton) host.ToolbarItem("grid");
                // The grid size box is private, so the test sets its text and sends Enter through
                // the host's protected OnKeyPress while the drop-down is open; the panel's
                // Gridsize becomes 20.
                var box = Host.Field<ToolStripTextBox>(host.Toolbar, "tSTBGridSize");
                box.Text = "20";
                grid.ShowDropDown();
                typeof(ToolStripControlHost).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(box, new object[] {new KeyPressEventArgs('\r')});
                Assert.Equal(20, host.Panel.GetParameter("Gridsize"));

                var label = host.Place("TextLabel", 23, 37);
                host.Click(50, 50);
                // Clicking the grid button snaps the selected label to the nearest grid point: 23
                // rounds to 20 and 37 rounds up to 40.
                grid.PerformButtonClick();
                Assert.Equal(new Point(20, 40), label.Location);

                var autoAlign = (ToolStripMenuItem) host.ToolbarItem("auto align");
                autoAlign.PerformClick();
                Assert.True(autoAlign.Checked);
                autoAlign.PerformClick();
                Assert.False(autoAlign.Checked);

                // Gridsize 0 draws no grid dots.
                host.Panel.SetParameter("Gridsize", 0);
                Assert.False(Drawing.HasGridDots(host));
            }
        }

        [Fact]
        public void J10_DeleteFromToolbarKeyAndContextMenu()
        {
            using (var host = new Host())
            {
                var removed = new List<string>();
                host.Panel.ControlRemoved += (panel, control) => removed.Add(control.Name);
                host.Place("TextLabel", 20, 20);
                host.Place("TextLabel", 20, 80);
                host.Place("TextLabel", 20, 140);

                // One label is deleted each way: the toolbar's delete, the Delete key, then a
                // right click and the context menu's Delete; ControlRemoved reports them in that
                // order.
                host.Click(50, 30);
                host.ToolbarItem("delete").PerformClick();
                host.Click(50, 90);
                host.Key(Keys.Delete);
                host.Click(50, 150, MouseButtons.Right);
                host.MenuItem("Delete").PerformClick();
                Assert.Equal(new[] {"TextLabel_0", "TextLabel_1", "TextLabel_2"}, removed);
                Assert.Empty(host.Panel.Controls);
            }
        }

        [Fact]
        public void J11_CopyCutAndPaste()
        {
            using (var host = new Host())
            {
                var events = new List<EControlClipboardChangedType>();
                host.Panel.ControlClipboardChanged += (s, e) => events.Add(((ControlClipboardChangedEventArgs) e).Type);
                host.Place("TextLabel", 20, 20);
                host.Click(50, 30);

                host.Key(Keys.Control | Keys.C);
                // The keyboard paste puts the copy at the screen cursor, so the cursor is moved
                // over surface point (200,150); the copy gets the next name, TextLabel_1.
                Cursor.Position = host.Surface.PointToScreen(new Point(200, 150));
                host.Key(Keys.Control | Keys.V);
                var copy = host.Panel.Controls[1];
                Assert.Equal("TextLabel_1", copy.Name);
                Assert.Equal(new Point(200, 150), copy.Location);

                // The pasted copy is now the selection, so Ctrl+X removes it; pasting from the
                // context menu re-inserts that same instance at the right-clicked point (300,300).
                host.Key(Keys.Control | Keys.X);
                Assert.Equal(1, host.Panel.Controls.Count);
                host.Click(300, 300, MouseButtons.Right);
                host.MenuItem("Paste").PerformClick();
                Assert.Same(copy, host.Panel.Controls[1]);
                Assert.Equal(new Point(300, 300), copy.Location);
                // Each paste empties the clipboard, so the events run Copied, Clear, Cuted, Clear.
                Assert.Equal("Copied Clear Cuted Clear", string.Join(" ", events));
            }
        }

        [Fact]
        public void J12_Layers()
        {
            using (var host = new Host())
            {
                host.Place("TextLabel", 20, 20);
                host.Place("TextLabel", 20, 80);
                host.Place("TextLabel", 20, 140);
                // The last character of each name, in Controls order. The foreground is the end of
                // Controls and the background its start, and TextLabel_0, right-clicked once,
                // stays the target of every menu item: 012, 120, 102, 012, 102.
                Func<string> order = () => string.Concat(host.Panel.Controls.Cast<Control>().Select(c => c.Name.Last()));

                host.Click(50, 30, MouseButtons.Right);
                host.MenuItem("Send to foreground").PerformClick();
                Assert.Equal("120", order());
                host.MenuItem("One layer down").PerformClick();
                Assert.Equal("102", order());
                host.MenuItem("Send to background").PerformClick();
                Assert.Equal("012", order());
                host.MenuItem("One layer up").PerformClick();
                Assert.Equal("102", order());
            }
        }

        [Fact]
        public void J13_PropertiesOfTheSelectedControls()
        {
            using (var host = new Host())
            {
                var a = host.Place("TextLabel", 20, 20);
                var b = host.Place("TextLabel", 20, 80);
                a.Text = "a";
                host.Drag(5, 5, 200, 120);
                string[] rows = null;
                object text = "", size = null;
                Size[] edited = null;

                // Armed before Ctrl+P opens the modal dialog. With a's Text "a" and b's still
                // "Text label", the shared Text row shows null, while the equal Size shows 100×23;
                // a Size edit applies to both at once, and Cancel puts 100×23 back.
                Dialog.WhenShown((dialog, grid, properties) =>
                {
                    rows = properties.Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
                    text = properties["Text"].GetValue(grid.SelectedObject);
                    size = properties["Size"].GetValue(grid.SelectedObject);
                    properties["Size"].SetValue(grid.SelectedObject, new Size(60, 20));
                    edited = new[] {a.Size, b.Size};
                    Dialog.Button(dialog, "Cancel").PerformClick();
                });
                host.Key(Keys.Control | Keys.P);

                Dialog.AssertRan();
                Assert.Equal(new[] {"BackColor", "Location", "Size", "Text"}, rows.OrderBy(r => r));
                Assert.Null(text);
                Assert.Equal(new Size(100, 23), size);
                Assert.Equal(new[] {new Size(60, 20), new Size(60, 20)}, edited);
                Assert.Equal(new Size(100, 23), a.Size);
                Assert.Equal(new Size(100, 23), b.Size);
            }
        }

        [Fact]
        public void J13_PropertiesOfThePanelOnEmptySpace()
        {
            using (var host = new Host())
            {
                host.Panel.Text = "Form1";
                object name = null;
                // Properties on empty space edits the panel: its Name row shows the panel's Text,
                // and OK keeps the new Gridsize 30.
                Dialog.WhenShown((dialog, grid, properties) =>
                {
                    name = properties["Name"].GetValue(grid.SelectedObject);
                    properties["Gridsize"].SetValue(grid.SelectedObject, 30);
                    Dialog.Button(dialog, "OK").PerformClick();
                });
                host.Click(300, 300, MouseButtons.Right);
                host.MenuItem("Properties").PerformClick();

                Dialog.AssertRan();
                Assert.Equal("Form1", name);
                Assert.Equal(30, host.Panel.GetParameter("Gridsize"));

                // With nothing selected, Ctrl+P opens the panel's dialog too, and Cancel leaves
                // BackgroundImage null.
                Dialog.WhenShown((dialog, grid, properties) =>
                {
                    properties["BackgroundImage"].SetValue(grid.SelectedObject, new Bitmap(2, 2));
                    Dialog.Button(dialog, "Cancel").PerformClick();
                });
                host.Key(Keys.Control | Keys.P);
                Dialog.AssertRan();
                Assert.Null(host.Panel.GetParameter("BackgroundImage"));
            }
        }

        [Fact]
        public void J14_PanelParameters()
        {
            using (var host = new Host())
            {
                // The panel starts with SystemColors.ActiveCaption and lists its parameters in
                // this fixed order.
                Assert.Equal(SystemColors.ActiveCaption, host.Panel.GetParameter("BackColor"));
                Assert.Equal(new[] {"Name", "BackColor", "BackgroundImage", "BackgroundImageLayout", "Gridsize", "GUID"},
                    host.Panel.Parameters.Select(p => p.Name));
                var textChanges = 0;
                host.Panel.TextChanged += (s, e) => textChanges++;
                // Name and Text are one value: a set through either is read through the other, and
                // each set raises TextChanged, giving 2.
                host.Panel.SetParameter("Name", "Form1");
                Assert.Equal("Form1", host.Panel.Text);
                host.Panel.Text = "Form2";
                Assert.Equal("Form2", host.Panel.GetParameter("Name"));
                Assert.Equal(2, textChanges);

                var values = new Dictionary<string, object>
                {
                    {"BackColor", Color.Red}, {"BackgroundImage", new Bitmap(2, 2)},
                    {"BackgroundImageLayout", ImageLayout.Zoom}, {"Gridsize", 20}, {"GUID", "{panel}"}
                };
                foreach (var value in values)
                    host.Panel.SetParameter(value.Key, value.Value);
                // Every other parameter reads back what was set.
                Assert.All(values, value => Assert.Equal(value.Value, host.Panel.GetParameter(value.Key)));
            }
        }

        [Fact]
        public void J15_SaveAndRestore()
        {
            ArrayList data;
            string[] savedOrder;
            using (var host = new Host())
            {
                host.Place("TextLabel", 20, 20).Text = "first";
                host.Place("Square", 100, 100);
                host.Panel.SetParameter("Gridsize", 25);
                host.Panel.Text = "Saved";
                // The data goes through BinaryFormatter, as a saved file would. Out of design
                // mode, Controls lists Square_0 before TextLabel_0, though the label was placed
                // first.
                data = Saving.RoundTrip(host.Panel.Save());
                host.Panel.Designmode = false;
                savedOrder = Saving.Describe(host.Panel);
            }
            using (var host = new Host(false))
            {
                host.Place("TextLabel", 0, 0);
                // Restore replaces the label already placed, since the listing then equals the
                // saved one exactly, and brings back Gridsize 25 and the panel's Text.
                host.Panel.Restore(data);
                Assert.Equal(savedOrder, Saving.Describe(host.Panel));
                Assert.Equal(new[] {"Square_0 Square {X=100,Y=100}", "TextLabel_0 first {X=20,Y=20}"}, savedOrder);
                Assert.Equal(25, host.Panel.GetParameter("Gridsize"));
                Assert.Equal("Saved", host.Panel.Text);
                host.Panel.Designmode = true;
                // Restoring again in design mode still ends with the same two controls and no
                // duplicates.
                host.Panel.Restore(data);
                host.Panel.Designmode = false;
                Assert.Equal(new[] {"Square", "TextLabel"}, host.Panel.Controls.Cast<Control>().Select(c => c.GetType().Name));
            }
        }

        [Fact]
        public void J16_HostCancelsTheDesigner()
        {
            using (var host = new Host())
            {
                var label = host.Place("TextLabel", 20, 20);
                // The panel's handlers get LFMouseEventArgs and LFKeyEventArgs, and setting Cancel
                // stops the designer's own handling: a cancelled MouseDown leaves nothing
                // selected, a cancelled MouseMove leaves the label at (20,20), and a cancelled
                // KeyDown keeps Delete from removing it.
                MouseEventHandler cancel = (s, e) => ((LFMouseEventArgs) e).Cancel = true;
                host.Panel.MouseDown += cancel;
                host.Click(50, 30);
                Assert.Empty(host.Selected);
                host.Panel.MouseDown -= cancel;

                host.Click(50, 30);
                host.Panel.MouseMove += cancel;
                host.Drag(50, 30, 90, 60);
                Assert.Equal(new Point(20, 20), label.Location);

                host.Panel.KeyDown += (s, e) => ((LFKeyEventArgs) e).Cancel = true;
                host.Key(Keys.Delete);
                Assert.Equal(1, host.Panel.Controls.Count);
            }
        }

        [Fact]
        public void J17_ControlSnapshotForTheClipboard()
        {
            // CBFormCtrl needs no panel: it records the type name, the assembly's short name and a
            // map of property values without Parent. Its Format is the clipboard format registered
            // under the type's full name, so its Id matches DataFormats.GetFormat for that name.
            var snapshot = new CBFormCtrl(new TextLabel {Text = "hello"});
            Assert.Equal("TextLabel", snapshot.CtrlName);
            Assert.Equal("LiveFormExample", snapshot.PartialName);
            Assert.Equal("hello", snapshot.PropertyList["Text"]);
            Assert.False(snapshot.PropertyList.ContainsKey("Parent"));
            Assert.Equal(typeof(CBFormCtrl).FullName, CBFormCtrl.Format.Name);
            Assert.Equal(DataFormats.GetFormat(typeof(CBFormCtrl).FullName).Id, CBFormCtrl.Format.Id);
        }
    }
}
