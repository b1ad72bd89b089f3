/*
 * Drives the program's main window as Program.OpenWindow builds it. The window holds the register
 * grid, the table tree with its editors and context menus, charts and CSV logging, the .box file
 * list with layouts and second windows, and uploads with their message boxes. The helpers write
 * table data as a poll would, raise private grid events and find context-menu items. Each window
 * test opens a Form1, shows it and closes it at the end. The tests that need live values run
 * inside a StandIn serving the Box registers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zalrirel.Tests
{
    /// <summary>
    /// The program's windows as Program.Main joins them, against the Box stand-in on this machine.
    /// </summary>
    public class ProgramTests
    {
        static readonly string[] Box = { "tcp", "127.0.0.1", "100=1000", "101=515", "104=7", "106=42", "300=1234", "302=65531", "600=0!" };

        static ProgramTests()
        {
            // Runs once before any test, so whatever NewBoxPro sets up is in place before
            // Connected builds a device from WhoAmIs.BoxPro alone.
            Plugins.NewBoxPro();
        }

        static DIOConfiguration Connected(DIODevice device = null)
        {
            return new DIOConfiguration { Device = device ?? new DIODevice(DIODevice.WhoAmIs.BoxPro), LastConnection = { IPAddress = "127.0.0.1" } };
        }

        /// <summary>
        /// Values as a poll brings them in, which is what a .box file keeps.
        /// </summary>
        static void Polled(DIODevice device, string table, params ushort[] values)
        {
            DIODevice.Table t = device.Tables.Single(x => x.Name == table);
            // Writes from the table's own start address, so values[0] always lands on the first
            // register.
            t.SetData((ushort)t.Address, (ushort)values.Length, values);
        }

        static void RightClick(DataGridView grid, int row, int column)
        {
            // Raises the grid's protected handler directly so the right click reaches the editor's
            // menu code without any real mouse input.
            Ui.Raise(grid, "OnCellMouseClick", new DataGridViewCellMouseEventArgs(column, row, 0, 0, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)));
        }

        static ToolStripItem MenuItem(TableEditor editor, string text)
        {
            return Ui.Field<ContextMenuStrip>(editor, "registercontextMenu").Items.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        [Fact]
        public void WindowShowsTheDeviceFromItsMapAndRefreshes()
        {
            // An empty path opens the window with no file.
            Form1 form = Program.OpenWindow(Program.Load(""), "");
            form.Show();
            var grid = form.Controls.OfType<DataGridView>().Single();
            int named = form.Controls.OfType<DeviceBrowser>().Single().Device.Registers.Count(r => r.Name != "");
            // One grid row per named register, and the row count must not change after Refresh.
            Assert.Equal(named, grid.Rows.Count);
            Assert.Contains(form.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()), i => i.Text == "Reboot");

            form.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text == "Refresh").PerformClick();
            Assert.Equal(named, grid.Rows.Count);
            form.Close();
        }

        [Fact]
        public void TreeOpensTablesWithLiveValuesAndEditsReachTheDevice()
        {
            using (var box = new StandIn(Box))
            {
                Form1 form = Program.OpenWindow(Connected(), "");
                form.Show();
                var browser = form.Controls.OfType<DeviceBrowser>().Single();
                DIODevice device = browser.Device;
                var tree = Ui.Find<TreeView>(browser);
                TreeNode endpoint = tree.Nodes.Find("Endpoint", true).Single();
                // The tree nests Endpoint under a group node under Information.
                Assert.Equal("Group_Information_IO", endpoint.Parent.Name);
                Assert.Equal("Information", endpoint.Parent.Parent.Name);
                Assert.Equal("Overview", tree.Nodes.Find("VirtualTables", true).Single().Nodes[0].Text);

                tree.SelectedNode = endpoint;
                // Selecting a node opens one owned TableEditor for that table.
                TableEditor editor = form.OwnedForms.OfType<TableEditor>().Single();
                var grid = Ui.Find<DataGridView>(editor);
                // Waits until the device has polled 1234 and the grid's value cell shows the same
                // text as NiceValue.
                Assert.True(Ui.Until(() => device["Endpoint.AI0"].Value == 1234 && (string)grid.Rows[0].Cells[1].Value == device["Endpoint.AI0"].NiceValue), "no live value");
                Assert.Equal("table_lightning_light.png", endpoint.ImageKey);

                Ui.Raise(grid, "OnCellMouseMove", new DataGridViewCellMouseEventArgs(1, 2, 0, 0, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0)));
                // Hovering row 2 shows that register's name and value in the browser's label.
                Assert.StartsWith("Endpoint.Temperature=-5", Ui.Find<Label>(browser).Text);

                tree.SelectedNode = tree.Nodes.Find("DeviceSettings", true).Single();
                TableEditor settings = form.OwnedForms.OfType<TableEditor>().Single(e => e.Table.Name == "DeviceSettings");
                // Answers the EditRegister dialog with 77 and OK, and the edit is then written to
                // register 400.
                Ui.Answering(f => f is EditRegister, f => { ((EditRegister)f).Value = 77; f.DialogResult = DialogResult.OK; },
                    () => Ui.Raise(Ui.Find<DataGridView>(settings), "OnCellClick", new DataGridViewCellEventArgs(1, 0)));
                Assert.True(box.WaitFor(l => l == "W 400=77"), "the edited value was not written");

                // Renaming the root node sets DeviceName. 20597 is 0x5075, the first word of the
                // name written at 410.
                Ui.Raise(tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(tree.Nodes[0], "Pump"));
                Assert.Equal("Pump", device.DeviceName);
                Assert.True(box.WaitFor(l => l == "W 410=20597"), "the device name was not written");

                // The table menu acts on the right-clicked table, which is not the selected one.
                TreeNode control = tree.Nodes.Find("SystemControl", true).Single();
                var controlTable = (DIODevice.Table)control.Tag;
                bool controlPolled = controlTable.EnablePoll, settingsPolled = settings.Table.EnablePoll;
                control.EnsureVisible();
                // The cursor is moved over the node so the menu treats SystemControl as the
                // right-clicked table.
                Cursor.Position = tree.PointToScreen(new Point(control.Bounds.X + 5, control.Bounds.Y + 5));
                control.ContextMenuStrip.Show(tree, tree.PointToClient(Cursor.Position));
                control.ContextMenuStrip.Items["stopPollToolStripMenuItem"].PerformClick();
                control.ContextMenuStrip.Close();
                Assert.Equal(!controlPolled, controlTable.EnablePoll);
                // Only the right-clicked table toggles its poll; the table open in the editor is
                // untouched.
                Assert.Equal(settingsPolled, settings.Table.EnablePoll);

                Ui.Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(endpoint, MouseButtons.Right, 1, 0, 0));
                // Closing disposes the editor, and the node icon loses its lightning mark.
                endpoint.ContextMenuStrip.Items["closeTableToolStripMenuItem"].PerformClick();
                Ui.Until(() => editor.IsDisposed);
                Assert.True(editor.IsDisposed);
                Assert.Equal("table_light.png", endpoint.ImageKey);

                // Sets made with "New set" and deleted stay gone when the tree is built again.
                for (int i = 0; i < 2; i++)
                {
                    tree.Nodes.Find("VirtualTables", true).Single().ContextMenuStrip.Items["newSetToolStripMenuItem"].PerformClick();
                    TreeNode set = tree.SelectedNode;
                    Ui.Raise(tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(set, MouseButtons.Right, 1, 0, 0));
                    set.ContextMenuStrip.Items["tsDelete"].PerformClick();
                }
                browser.BuildTree();
                Assert.DoesNotContain(device.Tables, t => t.Title == "New virtual table");
                form.Close();
            }
        }

        [Fact]
        public void ChartPlotsAndLogWritesCsvRows()
        {
            using (new StandIn(Box))
            {
                Form1 form = Program.OpenWindow(Connected(), "");
                form.Show();
                var tree = Ui.Find<TreeView>(form.Controls.OfType<DeviceBrowser>().Single());
                tree.SelectedNode = tree.Nodes.Find("Endpoint", true).Single();
                TableEditor editor = form.OwnedForms.OfType<TableEditor>().Single();
                var grid = Ui.Find<DataGridView>(editor);
                DIODevice.RegisterItem temperature = editor.Table[302];

                // Row 2 is the temperature at 302. The second right click reopens the menu for
                // "Add to log".
                RightClick(grid, 2, 0);
                MenuItem(editor, "View chart").PerformClick();
                RightClick(grid, 2, 0);
                // Lists the CSV files already present so the new log file can be told apart.
                string[] before = Directory.Exists(Program.BoxDirectory) ? Directory.GetFiles(Program.BoxDirectory, "*.csv") : new string[0];
                MenuItem(editor, "Add to log").PerformClick();

                Assert.True(Ui.Until(() => temperature.RegisterChart != null && temperature.RegisterChart.Samples.Contains(-5m), 8000), "the chart got no samples");
                string csv = null;
                Assert.True(Ui.Until(() => (csv = Directory.GetFiles(Program.BoxDirectory, "*.csv").Except(before).FirstOrDefault()) != null && File.ReadAllLines(csv).Length >= 2, 8000), "no CSV rows");
                form.Close();
                string[] rows = File.ReadAllLines(csv);
                Assert.Equal("Time;Name;Endpoint.Temperature", rows[0]);
                // Rows are separated by ";" with time, device name and value, here -5.
                Assert.EndsWith(";BoxPro;-5", rows[1]);
                File.Delete(csv);
            }
        }

        [Fact]
        public void BoxFileIsListedOpenedAndItsLayoutRestored()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-box-" + Guid.NewGuid().ToString("N"))).FullName;
            string file = Path.Combine(dir, "pump.box");
            DIODevice polled = Plugins.NewBoxPro();
            Polled(polled, "SelfDescriptor", 1000, 515, 0, 0, 7, 0, 42);
            // The name words are read back as DeviceName "Pump", and 9 becomes ConfigID.
            Polled(polled, "DeviceName", 0x5075, 0x6D70, 0);
            Polled(polled, "DeviceSettings", 9);
            polled["Endpoint.AI1"].UserTitle = "Tank level";
            DIOConfiguration saved = Connected(polled);
            saved.MetaData.ConfigName = "Line 1";
            saved.MetaData.Note = "north side";
            // The layout saved for Endpoint is what "Load layout" restores below.
            saved.Forms.Add(new FormData { TableName = "Endpoint", Location = new Point(40, 50), Size = new Size(300, 280), DescriptionColumnWidth = 120, ValueColumnWidth = 150 });
            saved.Save(file);

            using (new StandIn(Box))
            {
                Form1 form = Program.OpenWindow(Program.Load(file), file);
                form.Show();
                DIODevice device = form.Controls.OfType<DeviceBrowser>().Single().Device;
                Assert.Equal("Pump", device.DeviceName);
                Assert.Equal(9, device.ConfigID);
                Assert.Equal("Tank level", device["Endpoint.AI1"].UserTitle);

                var list = Ui.Find<ListView>(form.Controls.OfType<ConfigListViewControl>().Single());
                ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => (string)i.Tag == file);
                // Item text joins the serial with the device name. The sub-items are config name,
                // note, last connection and file name.
                Assert.Equal("7-42 - Pump", item.Text);
                Assert.Equal(new[] { "Line 1", "north side", "115200 bps @ ", "pump.box" }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text));

                item.Selected = true;
                // Loading the layout opens the Endpoint editor at the saved place, size and column
                // width.
                list.ContextMenuStrip.Items["loadLayoutToolStripMenuItem"].PerformClick();
                TableEditor editor = form.OwnedForms.OfType<TableEditor>().Single();
                Assert.Equal("Endpoint", editor.Table.Name);
                Assert.Equal(new Point(40, 50), editor.Location);
                Assert.Equal(new Size(300, 280), editor.Size);
                Assert.Equal(120, editor.DescriptionColumnWidth);

                // Double-clicking the selected file opens a second Form1 for it.
                Ui.Raise(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
                Form1 second = Application.OpenForms.OfType<Form1>().Single(f => f != form);
                Assert.Equal("Pump", second.Controls.OfType<DeviceBrowser>().Single().Device.DeviceName);
                second.Close();
                form.Close();
            }
        }

        [Fact]
        public void UnreadableBoxFileIsListedAndOpeningItKeepsTheWindow()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-bad-" + Guid.NewGuid().ToString("N"))).FullName;
            string good = Path.Combine(dir, "good.box");
            Connected().Save(good);
            string broken = Path.Combine(dir, "broken.box");
            File.WriteAllText(broken, "not xml");

            Form1 form = Program.OpenWindow(Program.Load(good), good);
            form.Show();
            var list = Ui.Find<ListView>(form.Controls.OfType<ConfigListViewControl>().Single());
            // The unreadable file is still listed alongside the good one.
            Assert.Equal(new[] { broken, good }, list.Items.Cast<ListViewItem>().Select(i => (string)i.Tag).Where(t => t.StartsWith(dir)).OrderBy(t => t));

            list.Items.Cast<ListViewItem>().Single(i => (string)i.Tag == broken).Selected = true;
            // Opening the broken file shows one message box and leaves this window as the only
            // Form1.
            List<string> captions = Ui.ClosingMessageBoxes(() => Ui.Raise(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
            Assert.Equal(new[] { "Zalrirel" }, captions);
            Assert.Equal(new[] { form }, Application.OpenForms.OfType<Form1>());
            form.Close();
        }

        [Fact]
        public void UploadReportsSuccessAndDifferences()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-upload-" + Guid.NewGuid().ToString("N"))).FullName;
            DIODevice named = Plugins.NewBoxPro();
            // 0x476F is the first name word; it reappears below as the write "W 410=18287".
            Polled(named, "DeviceName", 0x476F, 0x6F64, 0);
            DIOConfiguration good = Connected(named);
            good.Save(Path.Combine(dir, "good.box"));
            DIOConfiguration refused = Connected();
            // This saved value makes the upload end with an "Error" box before "Upload failed".
            Polled(refused.Device, "InputSettings", 1);
            refused.Save(Path.Combine(dir, "refused.box"));
            File.WriteAllText(Path.Combine(dir, "unreadable.box"), "not xml");

            // The upload's awaits come back on the window's thread, as under Application.Run.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            System.Threading.SynchronizationContext.SetSynchronizationContext(new Ui.WindowThreadContext());
            using (var box = new StandIn(Box))
            {
                Form1 form = Program.OpenWindow(Connected(), Path.Combine(dir, "good.box"));
                form.Show();
                DIODevice device = form.Controls.OfType<DeviceBrowser>().Single().Device;
                var list = Ui.Find<ListView>(form.Controls.OfType<ConfigListViewControl>().Single());

                foreach (string name in new[] { "good.box", "refused.box", "unreadable.box" })
                {
                    // Sub-item 4 is the file name, as the list's item layout shows.
                    list.Items.Cast<ListViewItem>().Single(i => i.SubItems[4].Text == name).Selected = true;
                    var captions = new System.Collections.Generic.List<string>();
                    // Only refused.box yields two boxes, so the wait stops when both have been
                    // closed.
                    int expected = name == "refused.box" ? 2 : 1;
                    Ui.Answering(f => f.GetType().Name == "MessageBoxForm", f => { captions.Add(f.Text); f.Close(); }, () =>
                    {
                        list.ContextMenuStrip.Items["uploadToolStripMenuItem"].PerformClick();
                        Ui.Until(() => captions.Count == expected, 20000);
                    });
                    if (name == "good.box")
                        Assert.Equal(new[] { "Upload done" }, captions);
                    else if (name == "refused.box")
                        Assert.Equal(new[] { "Error", "Upload failed" }, captions);
                    else
                        Assert.Equal(new[] { "Upload failed" }, captions);
                }
                Assert.Contains("W 410=18287", box.Lines);

                // Resetting PollValue and seeing 1234 again shows polling resumes after the
                // uploads.
                device["Endpoint.AI0"].PollValue = 0;
                Assert.True(Ui.Until(() => device["Endpoint.AI0"].Value == 1234), "the device does not poll again");
                form.Close();
            }
            // Restores the default so later tests get the usual context.
            WindowsFormsSynchronizationContext.AutoInstall = true;
        }
    }
}
