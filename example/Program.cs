using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using LiveForm;

namespace LiveFormExample
{
    /// <summary>
    /// The host's part: a toolbar and a panel on a form, the host's control types registered,
    /// design mode switched from a menu, and the layout saved to and loaded from the file named
    /// on the command line.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : "layout.bin";
            var form = new Form {Text = "LiveForm example", ClientSize = new Size(640, 480)};
            var panel = new LiveFormPanel {Dock = DockStyle.Fill};
            var toolbar = new LiveFormToolStripMenu {Dock = DockStyle.Top};
            var menu = new MenuStrip();
            form.Controls.Add(panel);
            form.Controls.Add(toolbar);
            form.Controls.Add(menu);

            panel.RegisterControls(new List<Type> {typeof(TextLabel), typeof(Square)});
            toolbar.RegisterPanel(panel);

            var design = new ToolStripMenuItem("Design mode");
            design.Click += (s, e) => panel.Designmode = !panel.Designmode;
            panel.DesignmodeChanged += (s, e) => design.Checked = panel.Designmode;
            menu.Items.Add(design);
            menu.Items.Add("Save", null, (s, e) =>
            {
                using (var stream = File.Create(file))
                    new BinaryFormatter().Serialize(stream, panel.Save());
            });
            menu.Items.Add("Load", null, (s, e) =>
            {
                if (File.Exists(file))
                    using (var stream = File.OpenRead(file))
                        panel.Restore((ArrayList) new BinaryFormatter().Deserialize(stream));
            });

            Application.Run(form);
        }
    }
}
