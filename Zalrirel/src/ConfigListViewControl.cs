/*
 * Lists configuration files with the .box ending from a set of registered directories, one
 * ListView row per file, and turns the user's actions on a row into events or file operations.
 * AddPath collects the directories, LoadAllPath clears the list and reloads all of them, and each
 * row keeps the file's full path in its Tag, which every handler reads back from the first
 * selected row. Double-click, Upload and Load layout raise events carrying that path for the host,
 * Delete removes the file after a confirmation, and Open in new Instance starts this executable
 * again with the path as its argument.
 */
using Zalrirel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalrirel
{
    public partial class ConfigListViewControl : UserControl
    {
        public delegate void ConfigSelectedEventDelegate(string path, ConnectionConfig connection);
        public delegate void FileSelectedEventDelegate(string path);
        public delegate void LoadLayoutEventDelegate(string path, List<FormData> forms);
        public virtual event FileSelectedEventDelegate FileUploadSelectedEvent;
        public virtual event ConfigSelectedEventDelegate ConfigSelectedEvent;
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual event LoadLayoutEventDelegate LoadLayoutEvent;
        /// <summary>
        /// Kept in insertion order and duplicates are allowed, so a directory added twice is listed
        /// twice by LoadAllPath.
        /// </summary>
        List<string> _Paths = new List<string>();


        public ConfigListViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Existence is checked only when the path is added; LoadPath checks again, so a directory
        /// removed later is skipped without error.
        /// </summary>
        public void AddPath(string path)
        {
            if (path == "" || !System.IO.Directory.Exists(path))
                return;
            _Paths.Add(path);
        }

        public void LoadAllPath()
        {
               lvConfig.Items.Clear();
            foreach (var path in _Paths)
                LoadPath(path);
        }

        /// <summary>
        /// Adds rows without clearing the list, so calling it directly adds to what is shown. Only
        /// files directly inside the directory are read, and the case-sensitive ending test skips a
        /// file ending in .BOX.
        /// </summary>
        public void LoadPath(string path)
        {
            if (path == "" || !System.IO.Directory.Exists(path))
                return;
           
            var files = System.IO.Directory.GetFiles(path);


            foreach(var file in files)
            {
                if (file.EndsWith(".box"))
                {
                    var fr = new DIOConfiguration.FastReader(file);
                    System.IO.FileInfo fi = new System.IO.FileInfo(file);
                    var item = new ListViewItem();
                    item.Tag = file;
                    // The first column shows serial and device name; the subitems follow the
                    // designer's column order: Project, Note, Connection, File name.
                    item.Text = fr.Serial + " - " + fr.DeviceName;
                    item.SubItems.Add(fr.ConfigName);
                    item.SubItems.Add(fr.Note);
                    item.SubItems.Add(fr.LastConnection);
                    item.SubItems.Add(fi.Name);
                    lvConfig.Items.Add(item);
                    fr = null;
                }
              
            }
        }

        private void LvConfig_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lvConfig.SelectedItems.Count is 0)
                return;
            var path = lvConfig.SelectedItems[0].Tag.ToString();
            // The whole file is opened here, unlike the FastReader used for listing; if Open
            // returns null, subscribers receive a null connection.
            var config = DIOConfiguration.Open(path);

            ConfigSelectedEvent?.Invoke(path, config?.LastConnection);
        }

        void DeleteSelectedFile()
        {
            if (lvConfig.SelectedItems.Count is 0)
                return;
            var path = lvConfig.SelectedItems[0].Tag.ToString();
            System.IO.FileInfo fi = new System.IO.FileInfo(path);
            if (MessageBox.Show("Are you sure to delete file\n" + fi.Name , "File delete", MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // The row is removed only after the delete returns, so a delete that throws leaves
                // the row in the list.
                System.IO.File.Delete(path);
                lvConfig.SelectedItems[0].Remove();
            }
        }

        private void DeleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelectedFile();
        }

        private void LvConfig_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
                DeleteSelectedFile();
            // Runs after every key, not just Delete, and returns focus to the list once the
            // confirmation box has closed.
            lvConfig.Focus();
        }

        private void ContextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only Upload and Delete are switched; Load layout and Open in new Instance stay
            // enabled and check the selection in their own handlers.
            if (lvConfig.SelectedItems.Count == 0)
            {
                uploadToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Enabled = false;
                return;
            }
                
            else
            {
                uploadToolStripMenuItem.Enabled = true;
                deleteToolStripMenuItem.Enabled = true;
            }
        }

        private void RefreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            LoadAllPath();
        }

        private void LoadLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvConfig.SelectedItems.Count is 0)
                return;
            var path = lvConfig.SelectedItems[0].Tag.ToString();
            var config = DIOConfiguration.Open(path);
            if (DesignMode)
                return;
            LoadLayoutEvent?.Invoke(path, config.Forms);
        }

        private void UploadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvConfig.SelectedItems.Count is 0)
                return;
            var path = lvConfig.SelectedItems[0].Tag.ToString();

            if (DesignMode)
                return;
            FileUploadSelectedEvent?.Invoke(path);
        }

        private void openInNewInstanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvConfig.SelectedItems.Count is 0)
                return;
            var path = lvConfig.SelectedItems[0].Tag.ToString();

            if (DesignMode)
            return;

            var startInfo = new System.Diagnostics.ProcessStartInfo
              (Application.ExecutablePath);
            // The quotes keep a path with spaces as one argument, and with UseShellExecute false
            // the executable is started directly rather than through the shell.
            startInfo.Arguments = "\"" + path + "\"";
            startInfo.UseShellExecute = false;
            System.Diagnostics.Process.Start(startInfo);
        }
    }
}
