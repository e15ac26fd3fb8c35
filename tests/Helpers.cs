/*
 * Test helpers shared by the job tests. Drawing renders the design surface to a bitmap and looks
 * for a grid dot. Dialog arms a 50 ms timer that waits for the modal "properties" form, runs the
 * test's action on the framework PropertyGrid inside it, and keeps any exception for AssertRan to
 * rethrow once the modal call returns. Saving round-trips saved panel data through BinaryFormatter
 * and lists the panel's controls as name, text and location.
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
using Xunit;

namespace LiveForm.Tests
{
    internal static class Drawing
    {
        /// <summary>
        /// The design surface as it paints itself.
        /// </summary>
        public static Bitmap Snapshot(Host host)
        {
            var bitmap = new Bitmap(host.Surface.Width, host.Surface.Height);
            host.Surface.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
            return bitmap;
        }

        /// <summary>
        /// Whether a dot stands at (15,15), where the default grid puts one.
        /// </summary>
        public static bool HasGridDots(Host host)
        {
            var bitmap = Snapshot(host);
            var background = bitmap.GetPixel(7, 7);
            // Pixel (7,7) is taken as plain background; any pixel of the 4×4 block from (14,14) to
            // (17,17) that differs from it counts as a dot, so Gridsize 0 gives false.
            for (var x = 14; x < 18; x++)
                for (var y = 14; y < 18; y++)
                    if (bitmap.GetPixel(x, y) != background)
                        return true;
            return false;
        }
    }

    /// <summary>
    /// Drives the modal properties dialog from a timer, as the user would while it is shown.
    /// </summary>
    internal static class Dialog
    {
        private static Timer _timer;
        private static Exception _error;
        private static bool _ran;

        /// <summary>
        /// Call this before the step that opens the dialog: the modal call blocks the test, and the
        /// timer ticks on the dialog's own message loop.
        /// </summary>
        public static void WhenShown(Action<Form, PropertyGrid, PropertyDescriptorCollection> act)
        {
            _error = null;
            _ran = false;
            _timer = new Timer {Interval = 50};
            _timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "properties" && f.Visible);
                if (dialog == null) return;
                // Stopped before act runs, so no later tick calls act a second time.
                _timer.Stop();
                try
                {
                    var grid = Descendants(dialog).OfType<PropertyGrid>().Single();
                    act(dialog, grid, TypeDescriptor.GetProperties(grid.SelectedObject));
                    _ran = true;
                }
                catch (Exception x)
                {
                    // Closing the dialog lets the blocked modal call return; AssertRan then
                    // rethrows this error.
                    _error = x;
                    dialog.Close();
                }
            };
            _timer.Start();
        }

        public static void AssertRan()
        {
            _timer.Dispose();
            if (_error != null) throw _error;
            // Fails when the dialog never appeared. The fields are static, so only one dialog can
            // be driven at a time.
            Assert.True(_ran);
        }

        public static Button Button(Form dialog, string text)
        {
            return dialog.Controls.OfType<Button>().First(b => b.Text == text);
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] {c}.Concat(Descendants(c)));
        }
    }

    internal static class Saving
    {
        public static ArrayList RoundTrip(ArrayList data)
        {
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, data);
            stream.Position = 0;
            return (ArrayList) new BinaryFormatter().Deserialize(stream);
        }

        public static string[] Describe(LiveFormPanel panel)
        {
            return panel.Controls.Cast<Control>().Select(c => c.Name + " " + c.Text + " " + c.Location).ToArray();
        }
    }
}
