/*
 * Exercises the panel's rules and error paths through a Host helper: registration checks,
 * name-suffix counting, keyboard focus, grid alignment and grid-size parsing, aspect-ratio and
 * minimum-size resizing, and saving and restoring. Each test builds a fresh Host and disposes it
 * at the end, so no state carries between tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LiveFormExample;
using Xunit;

namespace LiveForm.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void RegisteringRejectsADuplicateGuidAndTypesThatAreNotConcreteControls()
        {
            using (var host = new Host())
            {
                // The same type that raised the GUID clash is refused whether it is registered as
                // a type, as an instance or inside a list.
                Assert.Throws<Exception>(() => host.Panel.RegisterControl(typeof(SameGuidLabel)));
                Assert.Throws<Exception>(() => host.Panel.RegisterControl(new SameGuidLabel()));
                Assert.Throws<Exception>(() => host.Panel.RegisterControl(typeof(ExampleControl)));
                Assert.Throws<Exception>(() => host.Panel.RegisterControls(new List<Type> {typeof(Button)}));
            }
        }

        [Fact]
        public void ANameSuffixRaisesThePlacementCounterButNeverLowersIt()
        {
            using (var host = new Host())
            {
                // The suffix 7 in "X_7" lifts the shared counter, so the next automatic name is
                // "Square_8".
                Assert.Equal("X_7", host.Panel.CreateControl("Square", "X_7").Name);
                Assert.Equal("Square_8", host.Place("Square", 0, 0).Name);
                // The lower suffix 2 must not pull the counter back: the next name is "Square_9",
                // not "Square_3".
                host.Panel.CreateControl("Square", "X_2");
                Assert.Equal("Square_9", host.Place("Square", 60, 0).Name);
            }
        }

        [Fact]
        public void AClickGivesTheDesignSurfaceTheKeyboard()
        {
            using (var host = new Host())
            {
                host.Place("TextLabel", 20, 20);
                host.Surface.Focus();
                var grid = (ToolStripSplitButton) host.ToolbarItem("grid");
                var box = Host.Field<ToolStripTextBox>(host.Toolbar, "tSTBGridSize");
                grid.ShowDropDown();
                // The grid-size text box takes the focus while the drop-down is open, so the
                // surface has lost it before the click.
                box.Focus();
                grid.HideDropDown();
                // WndProc is protected, so reflection is the only way to send the surface a raw
                // message.
                var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
                // Win32 packs the position with y in the high word and x in the low word, so this
                // is (50, 30).
                var position = (IntPtr) ((30 << 16) | 50);
                // 0x0201 and 0x0202 are the Win32 left-button-down and left-button-up messages,
                // and wParam 1 marks the left button as held.
                wndProc.Invoke(host.Surface, new object[] {Message.Create(host.Surface.Handle, 0x0201, (IntPtr) 1, position)});
                wndProc.Invoke(host.Surface, new object[] {Message.Create(host.Surface.Handle, 0x0202, IntPtr.Zero, position)});
                Assert.True(host.Surface.Focused);
            }
        }

        [Fact]
        public void AligningRoundsToTheNearestGridLineWithTiesGoingDown()
        {
            using (var host = new Host())
            {
                // With a grid of 10, x = 15 lies exactly between 10 and 20 and goes down to 10,
                // while y = 16 rounds to 20.
                host.Panel.SetParameter("Gridsize", 10);
                var label = host.Place("TextLabel", 15, 16);
                host.Click(50, 30);
                ((ToolStripSplitButton) host.ToolbarItem("grid")).PerformButtonClick();
                Assert.Equal(new Point(10, 20), label.Location);
            }
        }

        [Fact]
        public void GridSizeTextThatIsNotANumberRevertsToTheCurrentSize()
        {
            using (var host = new Host())
            {
                var grid = (ToolStripSplitButton) host.ToolbarItem("grid");
                var box = Host.Field<ToolStripTextBox>(host.Toolbar, "tSTBGridSize");
                box.Text = "abc";
                grid.ShowDropDown();
                grid.HideDropDown();
                // Closing the drop-down reparses "abc", fails and writes back the current size,
                // which starts at 15.
                Assert.Equal("15", box.Text);
                Assert.Equal(15, host.Panel.GetParameter("Gridsize"));

                box.Text = "abc";
                // The auto align button runs the same revert.
                host.ToolbarItem("auto align").PerformClick();
                Assert.Equal("15", box.Text);
            }
        }

        [Fact]
        public void AControlThatKeepsItsAspectRatioResizesOnlyAtCorners()
        {
            using (var host = new Host())
            {
                var square = host.Place("Square", 300, 200);
                // Dragging the mid-right edge by 20 does not resize a square; it moves it from x =
                // 300 to x = 320 at 50 × 50.
                host.Drag(349, 225, 369, 225);
                Assert.Equal(new Rectangle(320, 200, 50, 50), square.Bounds);
                // A corner drag of 20 across and 10 down grows both sides by 20, to 70 × 70.
                host.Drag(370, 250, 390, 260);
                Assert.Equal(new Rectangle(320, 200, 70, 70), square.Bounds);
            }
        }

        [Fact]
        public void TheTopAndLeftEdgesStopAtTheMinimumSize()
        {
            using (var host = new Host())
            {
                var label = host.Place("TextLabel", 50, 50);
                // The left edge stops where the width reaches 15, leaving the right edge at 150,
                // so x = 135.
                host.Drag(50, 60, 300, 60);
                Assert.Equal(new Rectangle(135, 50, 15, 23), label.Bounds);
                // The top edge stops where the height reaches 15, so the bottom stays at 73 and y
                // = 58.
                host.Drag(142, 50, 142, 200);
                Assert.Equal(new Rectangle(135, 58, 15, 15), label.Bounds);
            }
        }

        [Fact]
        public void RestoreSkipsControlsOfAnUnknownGuid()
        {
            using (var host = new Host(false))
            {
                host.Place("TextLabel", 0, 0);
                host.Place("Square", 60, 0);
                var panel = new LiveFormPanel();
                // Only Square is registered, so the saved TextLabel is skipped rather than failing
                // the restore.
                panel.RegisterControl(typeof(Square));
                panel.Restore(host.Panel.Save());
                Assert.Equal(new[] {"Square"}, panel.Controls.Cast<Control>().Select(c => c.GetType().Name));
            }
        }

        [Fact]
        public void ASaverRestoresOnlyWhatItHolds()
        {
            using (var host = new Host(false))
            {
                host.Place("TextLabel", 0, 0);
                var saver = new LiveFormSaver();
                // An empty saver throws, and the panel keeps its one control.
                Assert.Throws<Exception>(() => saver.Restore(host.Panel));
                Assert.Equal(1, host.Panel.Controls.Count);

                saver.Save(host.Panel);
                host.Panel.Controls.Clear();
                saver.Restore(host.Panel);
                Assert.Equal(1, host.Panel.Controls.Count);
            }
        }
    }
}
