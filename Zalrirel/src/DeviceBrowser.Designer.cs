namespace Zalrirel
{
    partial class DeviceBrowser
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceBrowser));
            this.tsMenuTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.stopPollToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.lblDescription = new System.Windows.Forms.Label();
            this.devView = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tsMenuVirtualTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.newSetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.pgItem = new System.Windows.Forms.PropertyGrid();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.tsMenuTable.SuspendLayout();
            this.tsMenuVirtualTable.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsMenuTable
            // 
            this.tsMenuTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stopPollToolStripMenuItem,
            this.readToolStripMenuItem,
            this.closeTableToolStripMenuItem});
            this.tsMenuTable.Name = "contextMenuStrip1";
            this.tsMenuTable.Size = new System.Drawing.Size(133, 70);
            this.tsMenuTable.Text = "asdfasdfsadf";
            this.tsMenuTable.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.ContextMenuStrip1_Closed);
            this.tsMenuTable.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip1_Opening);
            // 
            // stopPollToolStripMenuItem
            // 
            this.stopPollToolStripMenuItem.Checked = true;
            this.stopPollToolStripMenuItem.CheckOnClick = true;
            this.stopPollToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.stopPollToolStripMenuItem.Name = "stopPollToolStripMenuItem";
            this.stopPollToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.stopPollToolStripMenuItem.Text = "Poll";
            this.stopPollToolStripMenuItem.CheckStateChanged += new System.EventHandler(this.StopPollToolStripMenuItem_CheckStateChanged);
            // 
            // readToolStripMenuItem
            // 
            this.readToolStripMenuItem.Name = "readToolStripMenuItem";
            this.readToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.readToolStripMenuItem.Text = "Read";
            this.readToolStripMenuItem.Click += new System.EventHandler(this.ReadToolStripMenuItem_Click);
            // 
            // closeTableToolStripMenuItem
            // 
            this.closeTableToolStripMenuItem.Name = "closeTableToolStripMenuItem";
            this.closeTableToolStripMenuItem.Size = new System.Drawing.Size(132, 22);
            this.closeTableToolStripMenuItem.Text = "Close table";
            this.closeTableToolStripMenuItem.Click += new System.EventHandler(this.CloseTableToolStripMenuItem_Click);
            // 
            // lblDescription
            // 
            this.lblDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblDescription.Location = new System.Drawing.Point(0, 0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(358, 164);
            this.lblDescription.TabIndex = 2;
            this.lblDescription.Text = "No register";
            // 
            // devView
            // 
            this.devView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.devView.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.devView.ImageIndex = 0;
            this.devView.ImageList = this.imageList1;
            this.devView.Location = new System.Drawing.Point(0, 0);
            this.devView.Name = "devView";
            this.devView.SelectedImageIndex = 0;
            this.devView.Size = new System.Drawing.Size(358, 408);
            this.devView.TabIndex = 3;
            this.devView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.DevView_BeforeLabelEdit);
            this.devView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.DevView_AfterLabelEdit);
            this.devView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.DevView_AfterSelect);
            this.devView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.DevView_NodeMouseClick);
            this.devView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DevView_KeyDown);
            this.devView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.DevView_MouseClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "server_light.png");
            this.imageList1.Images.SetKeyName(1, "table_light.png");
            this.imageList1.Images.SetKeyName(2, "cog_light.png");
            this.imageList1.Images.SetKeyName(3, "cart_light.png");
            this.imageList1.Images.SetKeyName(4, "table_light.png");
            this.imageList1.Images.SetKeyName(5, "script_edit_light.png");
            this.imageList1.Images.SetKeyName(6, "control_equalizer_light.png");
            this.imageList1.Images.SetKeyName(7, "information_light.png");
            this.imageList1.Images.SetKeyName(8, "table_lightning_light.png");
            this.imageList1.Images.SetKeyName(9, "shape_group_light.png");
            this.imageList1.Images.SetKeyName(10, "layout_link_light.png");
            // 
            // tsMenuVirtualTable
            // 
            this.tsMenuVirtualTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newSetToolStripMenuItem,
            this.tsDelete});
            this.tsMenuVirtualTable.Name = "contextMenuStrip2";
            this.tsMenuVirtualTable.Size = new System.Drawing.Size(137, 48);
            this.tsMenuVirtualTable.Opening += new System.ComponentModel.CancelEventHandler(this.tsMenuVirtualTable_Opening);
            // 
            // newSetToolStripMenuItem
            // 
            this.newSetToolStripMenuItem.Name = "newSetToolStripMenuItem";
            this.newSetToolStripMenuItem.Size = new System.Drawing.Size(136, 22);
            this.newSetToolStripMenuItem.Text = "New table";
            this.newSetToolStripMenuItem.Click += new System.EventHandler(this.NewSetToolStripMenuItem_Click);
            // 
            // tsDelete
            // 
            this.tsDelete.Name = "tsDelete";
            this.tsDelete.Size = new System.Drawing.Size(136, 22);
            this.tsDelete.Text = "Delete table";
            this.tsDelete.Click += new System.EventHandler(this.DeleteSetToolStripMenuItem_Click);
            // 
            // pgItem
            // 
            this.pgItem.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgItem.Location = new System.Drawing.Point(3, 3);
            this.pgItem.Name = "pgItem";
            this.pgItem.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.pgItem.Size = new System.Drawing.Size(352, 194);
            this.pgItem.TabIndex = 4;
            this.pgItem.ToolbarVisible = false;
            this.pgItem.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.PgItem_PropertyValueChanged);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.devView);
            this.splitContainer1.Panel1MinSize = 200;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(358, 781);
            this.splitContainer1.SplitterDistance = 408;
            this.splitContainer1.TabIndex = 6;
            this.splitContainer1.SizeChanged += new System.EventHandler(this.SplitContainer1_SizeChanged);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.pgItem);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.lblDescription);
            this.splitContainer2.Size = new System.Drawing.Size(358, 369);
            this.splitContainer2.SplitterDistance = 200;
            this.splitContainer2.SplitterWidth = 5;
            this.splitContainer2.TabIndex = 5;
            // 
            // DeviceBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DeviceBrowser";
            this.Size = new System.Drawing.Size(358, 781);
            this.tsMenuTable.ResumeLayout(false);
            this.tsMenuVirtualTable.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip tsMenuTable;
        private System.Windows.Forms.ToolStripMenuItem stopPollToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readToolStripMenuItem;
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.TreeView devView;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip tsMenuVirtualTable;
        private System.Windows.Forms.ToolStripMenuItem newSetToolStripMenuItem;
        private System.Windows.Forms.PropertyGrid pgItem;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ToolStripMenuItem tsDelete;
        private System.Windows.Forms.ToolStripMenuItem closeTableToolStripMenuItem;
    }
}
