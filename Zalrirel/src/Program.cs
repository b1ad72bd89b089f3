/*
 * Starts the program and builds each main window. Main lists the plugins, loads the .box file
 * named on the command line or a default Box Pro configuration, and runs the first window.
 * OpenWindow joins the device browser, the .box list, a CSV logger, table editors and any matching
 * plugin to one device, then starts polling and communication. Every window gets its own handler,
 * logger and editor table. The .box list can call Load and OpenWindow again to open more windows
 * beside the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Zalrirel
{
    public static class Program
    {
        /// <summary>
        /// Documents + DIODevice.BoxDirectoryName: the .box files listed beside every window and
        /// the CSV logs.
        /// </summary>
        public static string BoxDirectory { get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + DIODevice.BoxDirectoryName; } }

        /// <summary>
        /// Zalrirel.exe [file.box]: the .box file's device with its registers restored, or a new
        /// Box Pro device.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // The plugins are listed before any window is built, so OpenWindow can find a plugin
            // for the device.
            PluginLoader.ListPlugins(Path.GetDirectoryName(Application.ExecutablePath));
            string path = args.Length > 0 ? args[0] : "";
            DIOConfiguration config = Load(path);
            // If the file cannot be opened, Load has already shown the error and the program ends
            // without a window. Application.Run ends the message loop when this first window
            // closes, even if other windows are still open.
            if (config != null)
                Application.Run(OpenWindow(config, path));
        }

        /// <summary>
        /// Null, after saying so, when the file is missing or cannot be read.
        /// </summary>
        public static DIOConfiguration Load(string path)
        {
            // An empty path means no file argument was given.
            if (path == "")
                return new DIOConfiguration { Device = new DIODevice(DIODevice.WhoAmIs.BoxPro) };
            DIOConfiguration config = DIOConfiguration.Open(path);
            if (config == null)
                MessageBox.Show("Cannot open " + Path.GetFileName(path), "Zalrirel", MessageBoxButtons.OK, MessageBoxIcon.Error);
            else
                config.RestoreRegisters();
            return config;
        }

        /// <summary>
        /// A main window on the configuration's device, connected through its LastConnection, with
        /// the device browser, the .box list and the device's plugin joined to it.
        /// </summary>
        public static Form1 OpenWindow(DIOConfiguration config, string path)
        {
            DIODevice device = config.Device;
            var form = new Form1 { Device = device, Text = "Zalrirel - " + (path == "" ? device.WhoAmI.GetDescription() : Path.GetFileName(path)) };
            // Each window has its own handler, built from the connection stored in the
            // configuration.
            var handler = new CommunicationHandler(config.LastConnection);
            var browser = new DeviceBrowser { Device = device, Dock = DockStyle.Left, Width = 360 };
            var list = new ConfigListViewControl { Dock = DockStyle.Right, Width = 430 };
            var logger = new DIODevice.DataLogger();
            // The log is written to BoxDirectory under the device's FileName with ".csv" added.
            logger.AddLogger(new DIODevice.DataLogger.CSVLogger { Name = device.WhoAmI.ToString(), TargetDirectory = BoxDirectory, Filename = device.FileName + ".csv" });
            // This table allows at most one editor per table in this window. An entry is removed
            // when its editor closes, so the table can be opened again.
            var editors = new Dictionary<DIODevice.Table, TableEditor>();
            form.Controls.Add(browser);
            form.Controls.Add(list);

            TableEditor OpenTable(DIODevice.Table table, FormData layout)
            {
                // A table that is already open is brought to the front, and the layout passed in
                // is ignored.
                if (editors.ContainsKey(table))
                {
                    editors[table].Activate();
                    return editors[table];
                }
                var editor = new TableEditor { Owner = form, Table = table, VirtualTables = device.VirtualTables };
                if (layout != null)
                {
                    editor.StartPosition = FormStartPosition.Manual;
                    editor.Location = layout.Location;
                    editor.Size = layout.Size;
                }
                editor.RowHoverEvent += r => browser.HoverRegister = r;
                editor.RowClickEvent += r => browser.SelectedRegister = r;
                // Logging is switched on when the first register is added. It stays on until the
                // window closes.
                editor.AddtoLogger += r =>
                {
                    logger.AddRegister(r);
                    logger.Enabled = true;
                };
                // This keeps the browser's record of open tables in step with the dictionary,
                // whichever side closed the editor.
                editor.FormClosed += (s, e) =>
                {
                    editors.Remove(table);
                    browser.CloseTable(table.Name);
                };
                editors[table] = editor;
                browser.OpenTable(table.Name);
                editor.Show();
                // Column widths are set after Show, because Show sizes the columns to the window
                // and would override earlier values.
                if (layout != null)
                {
                    // After Show, which sizes the columns to the window.
                    editor.DescriptionColumnWidth = layout.DescriptionColumnWidth;
                    editor.ValueColumnWidth = layout.ValueColumnWidth;
                }
                return editor;
            }

            browser.TableSelectedEvent += table => OpenTable(table, null);
            // Close raises the editor's FormClosed event, and that handler removes the dictionary
            // entry.
            browser.TableCloseEvent += table => { if (editors.ContainsKey(table)) editors[table].Close(); };

            // The folder of the opened file is listed ahead of BoxDirectory.
            if (path != "")
                list.AddPath(Path.GetDirectoryName(Path.GetFullPath(path)));
            list.AddPath(BoxDirectory);
            list.LoadAllPath();
            // A file picked in the list opens in a new window of its own. The connection chosen in
            // the list replaces the connection stored in the file.
            list.ConfigSelectedEvent += (file, connection) =>
            {
                DIOConfiguration opened = Load(file);
                if (opened == null)
                    return;
                opened.LastConnection = connection;
                OpenWindow(opened, file).Show();
            };
            // A layout is applied to this window's device. Entries that name a table this device
            // lacks are skipped.
            list.LoadLayoutEvent += (file, forms) => forms.ForEach(f =>
            {
                DIODevice.Table table = device.Tables.FirstOrDefault(t => t.Name == f.TableName);
                if (table != null)
                    OpenTable(table, f);
            });
            // The file is opened again for the upload and sent over this window's handler. Once
            // DoWork completes, the device is added to the handler again and Connect is called, as
            // the window does at startup.
            list.FileUploadSelectedEvent += async file =>
            {
                var downloader = new ConfigDownloader(device.FirmwareVersion) { Communication = handler, Configuration = DIOConfiguration.Open(file) };
                // The comparison with DialogResult.OK makes each callback return a bool.
                downloader.OnSuccess += () => MessageBox.Show(form, "The configuration of " + Path.GetFileName(file) + " is uploaded and verified.", "Upload done") == DialogResult.OK;
                downloader.Onerror += () => MessageBox.Show(form, "The configuration of " + Path.GetFileName(file) + " was not uploaded.", "Upload failed", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK;
                await downloader.DoWork();
                handler.AddDevice(device);
                Connect(handler);
            };

            // The plugin is matched by comparing its WhoAmi number with the device's WhoAmI. Only
            // the first match is used, and without a match the window has no tool panel.
            PluginLoader.PluginData plugin = PluginLoader.DevicePlugins.FirstOrDefault(p => p.PluginInfo.WhoAmi == (int)device.WhoAmI);
            if (plugin != null)
            {
                // Each window creates a new instance. plugin.Instance is overwritten, so it holds
                // the instance of the most recently opened window.
                ISetup instance = (ISetup)Activator.CreateInstance(plugin.PluginType);
                plugin.Instance = instance;
                instance.Device = device;
                instance.OnDeviceAdd();
                instance.ToolBarControlItems.ForEach(bar => form.Controls.Add(bar));
                var tools = new Panel { Dock = DockStyle.Bottom, Height = 80 };
                tools.Controls.Add(instance.ToolControl);
                form.Controls.Add(tools);
                form.FormClosed += (s, e) => instance.Stop();
            }

            // The device is added and table polling started before the link is started.
            handler.AddDevice(device);
            device.StartTablePoll(true);
            Connect(handler);
            // Logging is turned off before the handler stops.
            form.FormClosed += (s, e) =>
            {
                logger.Enabled = false;
                handler.Stop();
            };
            return form;
        }

        /// <summary>
        /// A device that does not answer leaves the window offline.
        /// </summary>
        static void Connect(CommunicationHandler handler)
        {
            // If Start throws, the window stays open offline, and the message is written only to
            // the console.
            try
            {
                handler.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Offline: " + ex.Message);
            }
        }
    }
}
