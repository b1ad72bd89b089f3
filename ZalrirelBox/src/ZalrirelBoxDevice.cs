/*
 * Adds a device plugin for the box: it declares its description, changelog, map, layout and
 * command files, builds a toolbar and a tool panel for the device, and keeps analog input units in
 * step with their type registers. OnDeviceAdd creates the controls once and hands them the current
 * device, and Stop disposes them so the next add builds fresh ones. Each toolbar button writes a
 * command value into a device register or opens a web address in a separate process.
 */
using Zalrirel;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;

namespace ZalrirelBox
{
    [PluginFile("Description.txt", "Description", PluginFileAttribute.PluginFileTypes.Description)]
    [PluginFile("Changelog.txt", "Changelog", PluginFileAttribute.PluginFileTypes.Changelog)]
    [PluginFile("I1000-Map.xml", "ZalrirelBox Map", PluginFileAttribute.PluginFileTypes.Map)]
    [PluginFile("I1000-Layout.xml", "Layout", PluginFileAttribute.PluginFileTypes.Layout)]
    [PluginFile("CommandBank.xml", "CommandBank", PluginFileAttribute.PluginFileTypes.CommandBank)]
    [DevicePlugin((ushort)DIODevice.WhoAmIs.BoxPro, "Zalrirel Box", "ZalrirelBox descriptor", "I1000-Map.xml")]
    public class ZalrirelBoxDevice : DevicePluginBase
    {
        private ToolBarControl _ToolBarControl;

        public ZalrirelBoxDevice()
        {
        }

        public override void OnDeviceAdd()
        {
            base.OnDeviceAdd();

            // Controls are built only when missing, so repeated adds reuse them and add the strip
            // to the toolbar items only once; the device is reassigned below on every add either
            // way.
            if (_ToolBarControl == null)
            {
                _ToolBarControl = new ToolBarControl();
                _ToolControl = new BoxTool() { Location = new Point(0, 0), Dock = DockStyle.Fill };
                _ToolBarControlItems.Add(_ToolBarControl.ToolStripControl);
            }

            ((BoxTool)_ToolControl).Device = _Device;
            _ToolBarControl.Device = _Device;
        }

        /// <summary>
        /// Handle device register changes that affect the endpoint units
        /// </summary>
        public override void Device_RegisterChanged(object sender, DIODevice.RegisterChangedEventArgs e)
        {
            try
            {
                // Only the two input type registers are handled. A value of 0 sets the endpoint
                // unit to "V" and any other value sets "mA". Any exception from the lookup or
                // assignment is swallowed, so this handler never throws.
                switch (e.Register.UniqName)
                {
                    // Changing the unit of the settings name based on the selection
                    case "InputSettings.Input.AI0.Type":

                        _Device["Endpoint.AI0"].Unit = e.Value == 0 ? "V" : "mA";
                        break;

                    case "InputSettings.Input.AI1.Type":

                        _Device["Endpoint.AI1"].Unit = e.Value == 0 ? "V" : "mA";
                        break;
                }
            }
            catch { }
        }

        public override void Stop()
        {
            // Call base class
            base.Stop();

            // Nulling after disposal lets the null check in OnDeviceAdd rebuild both controls.
            _ToolBarControl?.Dispose();
            _ToolBarControl = null;

            _ToolControl?.Dispose();
            _ToolControl = null;
        }
    }

    /// <summary>
    /// Toolbar whose buttons act on the device set through Device; that device must be set before
    /// any click, because the handlers index it without a null check.
    /// </summary>
    public class ToolBarControl : UserControl
    {
        private DIODevice _Device;

        private ToolStripButton tsReboot;
        private ToolStripButton tsSavetoBox;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton tsClearOW;
        private ToolStripButton tsSearchOW;
        public ToolStrip ToolStripControl;
        private ToolStripButton tsSetClock;
        private ToolStripButton tsOpenWebpage;
        private ToolStripButton toolStripButton1;

        public DIODevice Device
        { 
            get { return _Device; }
            set { _Device = value; }
        }

        #region Designer

        private IContainer components = null;

        public ToolBarControl()
        {
            InitializeComponent();
        }
        
        private void ToolBarControl_Load(object sender, System.EventArgs e)
        {
            // The custom renderer is applied at load time, replacing the system render mode chosen
            // in InitializeComponent.
            ToolStripControl.Renderer = new CustomToolStripProfessionalRenderer();
        }

        private void TsReboot_Click(object sender, System.EventArgs e)
        {
            _Device["SystemControl.ResetProcessor"].Value = 1;
        }

        private void TsSavetoBox_Click(object sender, System.EventArgs e)
        {
            _Device["SystemControl.Config"].Value = 2;
        }

        private void TsSearchOW_Click(object sender, System.EventArgs e)
        {
            // Search and clear write different values (1 and 3) to the same register.
            _Device["SystemControl.OneWireCommand"].Value = 1;
        }

        private void TsClearOW_Click(object sender, System.EventArgs e)
        {
            _Device["SystemControl.OneWireCommand"].Value = 3;
        }

        /// <summary>
        /// Counts seconds from 1970-01-01 using local clock time. The int cast drops the fraction,
        /// so 90.7 seconds becomes 90.
        /// </summary>
        private void TsSetClock_Click(object sender, System.EventArgs e)
        {
            // Convert from C# time to epoh
            var secondsSinceEpoch = (int)System.DateTime.Now.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
            
            // Set clock
            _Device["SystemControl.Epoh"].Value = secondsSinceEpoch;
        }

        /// <summary>
        /// The page opens only when the connected register reads 2; any other value does nothing.
        /// </summary>
        private void TsOpenWebpage_Click(object sender, System.EventArgs e)
        {
            // Are we connected to a wifi hotspot?
            if (_Device["WifiInfo.Connected"].Value == 2)
            {
                // Open the configured webpage
                Process.Start(_Device.UrlIndex);
            }
        }
        /// <summary>
        /// Unlike the webpage button, this opens the configured cloud address without checking the
        /// connection.
        /// </summary>
        private void ToolStripButton1_Click(object sender, System.EventArgs e)
        {
            // Open the configured web address
            Process.Start(_Device.Options.Config["Web.CloudAddress"]["Address"]);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The array passed to AddRange sets the left-to-right order of the buttons. Layout is
        /// suspended while properties are set and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToolBarControl));
            ToolStripControl = new ToolStrip();
            tsReboot = new ToolStripButton();
            tsSavetoBox = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            tsClearOW = new ToolStripButton();
            tsSearchOW = new ToolStripButton();
            tsSetClock = new ToolStripButton();
            tsOpenWebpage = new ToolStripButton();
            toolStripButton1 = new ToolStripButton();
            ToolStripControl.SuspendLayout();
            SuspendLayout();
            // 
            // ToolStripControl
            // 
            ToolStripControl.GripStyle = ToolStripGripStyle.Hidden;
            ToolStripControl.Items.AddRange(new ToolStripItem[] { tsReboot, tsSavetoBox, toolStripSeparator1, tsClearOW, tsSearchOW, tsSetClock, tsOpenWebpage, toolStripButton1 });
            ToolStripControl.Location = new System.Drawing.Point(0, 0);
            ToolStripControl.Name = "ToolStripControl";
            ToolStripControl.RenderMode = ToolStripRenderMode.System;
            ToolStripControl.Size = new System.Drawing.Size(1128, 38);
            ToolStripControl.TabIndex = 1;
            ToolStripControl.Text = "toolStrip1";
            // 
            // tsReboot
            // 
            tsReboot.Image = (System.Drawing.Image)resources.GetObject("tsReboot.Image");
            tsReboot.ImageTransparentColor = Color.Magenta;
            tsReboot.Name = "tsReboot";
            tsReboot.Size = new System.Drawing.Size(49, 35);
            tsReboot.Text = "Reboot";
            tsReboot.TextImageRelation = TextImageRelation.ImageAboveText;
            tsReboot.Click += TsReboot_Click;
            // 
            // tsSavetoBox
            // 
            tsSavetoBox.Image = Properties.Resources.disk_light;
            tsSavetoBox.ImageTransparentColor = Color.Magenta;
            tsSavetoBox.Name = "tsSavetoBox";
            tsSavetoBox.Size = new System.Drawing.Size(72, 35);
            tsSavetoBox.Text = "Save config";
            tsSavetoBox.TextImageRelation = TextImageRelation.ImageAboveText;
            tsSavetoBox.Click += TsSavetoBox_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 38);
            // 
            // tsClearOW
            // 
            tsClearOW.Image = Properties.Resources.brick_delete_light;
            tsClearOW.ImageTransparentColor = Color.Magenta;
            tsClearOW.Name = "tsClearOW";
            tsClearOW.Size = new System.Drawing.Size(61, 35);
            tsClearOW.Text = "Clear OW";
            tsClearOW.TextImageRelation = TextImageRelation.ImageAboveText;
            tsClearOW.ToolTipText = "Clear OW";
            tsClearOW.Click += TsClearOW_Click;
            // 
            // tsSearchOW
            // 
            tsSearchOW.Image = Properties.Resources.find_light;
            tsSearchOW.ImageTransparentColor = Color.Magenta;
            tsSearchOW.Name = "tsSearchOW";
            tsSearchOW.Size = new System.Drawing.Size(69, 35);
            tsSearchOW.Text = "Search OW";
            tsSearchOW.TextImageRelation = TextImageRelation.ImageAboveText;
            tsSearchOW.Click += TsSearchOW_Click;
            // 
            // tsSetClock
            // 
            tsSetClock.Image = Properties.Resources.clock_edit_light;
            tsSetClock.ImageTransparentColor = Color.Magenta;
            tsSetClock.Name = "tsSetClock";
            tsSetClock.Size = new System.Drawing.Size(58, 35);
            tsSetClock.Text = "Set clock";
            tsSetClock.TextImageRelation = TextImageRelation.ImageAboveText;
            tsSetClock.Click += TsSetClock_Click;
            // 
            // tsOpenWebpage
            // 
            tsOpenWebpage.Image = Properties.Resources.world_go_light;
            tsOpenWebpage.ImageTransparentColor = Color.Magenta;
            tsOpenWebpage.Name = "tsOpenWebpage";
            tsOpenWebpage.Size = new System.Drawing.Size(117, 35);
            tsOpenWebpage.Text = "Open  box webpage";
            tsOpenWebpage.TextImageRelation = TextImageRelation.ImageAboveText;
            tsOpenWebpage.Click += TsOpenWebpage_Click;
            // 
            // toolStripButton1
            // 
            toolStripButton1.Image = (System.Drawing.Image)resources.GetObject("toolStripButton1.Image");
            toolStripButton1.ImageTransparentColor = Color.Magenta;
            toolStripButton1.Name = "toolStripButton1";
            toolStripButton1.Size = new System.Drawing.Size(43, 35);
            toolStripButton1.Text = "Cloud";
            toolStripButton1.TextImageRelation = TextImageRelation.ImageAboveText;
            toolStripButton1.Click += ToolStripButton1_Click;
            // 
            // ToolBarControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(ToolStripControl);
            Name = "ToolBarControl";
            Size = new System.Drawing.Size(1128, 44);
            Load += ToolBarControl_Load;
            ToolStripControl.ResumeLayout(false);
            ToolStripControl.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

    #endregion
  }
}
