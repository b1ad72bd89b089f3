/*
 * Shows a DIODevice as a tree of a root device node, a Tables branch with Control, Information and
 * Configuration categories and optional group nodes, and a Virtual tables branch. Every node is
 * made through NewNode, which files it by name in _NodeCache, so attaching to a parent, icon
 * changes, selection by name and saving or restoring expand state all look nodes up there.
 * Selecting a table node shows it in the property grid and raises TableSelectedEvent, while the
 * context menus act on ClickedNode. Setting Device rebuilds the tree and moves the RegisterChanged
 * subscriptions to the new device, and NodeStates must be set after it to restore expansion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Zalrirel;
namespace Zalrirel
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public partial class DeviceBrowser : UserControl
    {
        #region  Vars
        /// <summary>
        /// Source of every node; null leaves the control empty. It is replaced only through the
        /// Device setter, which also moves the register event subscriptions.
        /// </summary>
        DIODevice _Device;

        #endregion

        /// <summary>
        /// Called when Device is set to null. It leaves _NodeStates as it is, so a later BuildTree
        /// still starts from its own clear of that list.
        /// </summary>
        public void CleanUp()
        {
            lblDescription.Text = "";
            pgItem.SelectedObject = null;
            devView.Nodes.Clear();
            _NodeCache.Clear();

        }

        /// <summary>
        /// Adds the node to _NodeCache under name; Dictionary.Add throws on a duplicate, so names
        /// must be unique within one build. The node is attached only when the parent name is
        /// already cached, so a node with parent "" or an unknown parent is returned detached,
        /// which is why BuildTree adds Root to the tree itself. With no image key the node falls
        /// back to the tree's ImageIndex 0.
        /// </summary>
        private TreeNode NewNode(string name, string text, object tag, string parent = "", string imagekey = "")
        {
            var n = new TreeNode();
            n.Text = text;
            n.Name = name;
            n.Tag = tag;
            if (imagekey != "")
            {
                n.ImageKey = imagekey;
                n.SelectedImageKey = imagekey;
            }
            _NodeCache.Add(name, n);
            if (parent != "")
            {
                if (_NodeCache.ContainsKey(parent))
                {
                    _NodeCache[parent].Nodes.Add(n);
                }

            }
            return n;
        }

        /// <summary>
        /// Restores the plain table icon on every cached node tagged with a Table of this name; the
        /// counterpart of OpenTable.
        /// </summary>
        public void CloseTable(string tablename)
        {
            foreach(var n in _NodeCache)
            {
                if(n.Value.Tag is DIODevice.Table t)
                {
                    if(t.Name == tablename)
                    {
                        n.Value.SelectedImageKey = "table_light.png";
                        n.Value.ImageKey = "table_light.png";
                    }
                }
            }
        }
        /// <summary>
        /// Marks each cached node whose Table has this name with the lightning icon; icons change
        /// only through this method and CloseTable.
        /// </summary>
        public void OpenTable(string tablename)
        {
            foreach (var n in _NodeCache)
            {
                if (n.Value.Tag is DIODevice.Table t)
                {
                    if (t.Name == tablename)
                    {
                        n.Value.SelectedImageKey = "table_lightning_light.png";
                        n.Value.ImageKey = "table_lightning_light.png";
                    }
                }
            }
        }

        /// <summary>
        /// Places a table under its type category, inside a group node when Group is not empty. A
        /// table whose Type matches none of the three cases keeps parent "" and NewNode leaves it
        /// detached.
        /// </summary>
        public void TreeTableBuilder(DIODevice.Table table)
        {
            TreeNode n;
            string nodeName = table.Name;
            string parentName = "";
            string groupNode;

            switch (table.Type)
            {
                case DIODevice.TableTypes.Configuration:
                    parentName = "Config";
                    break;
                case DIODevice.TableTypes.Control:
                    parentName = "Control";
                    break;
                case DIODevice.TableTypes.Information:
                    parentName = "Information";
                    break;
            }
            // Group key example: Type Control, Group "Main pumps" gives
            // "Group_Control_Main_pumps". With an empty group the key is "Group_Control_", which
            // is never created, so the last branch puts the table straight under its category.
            groupNode = "Group_" + table.Type + "_" + table.Group.Replace(' ','_');
            // The first table of a group creates the group node, and later tables of the same type
            // and group find it in the cache through the second branch.
            if ((table.Group != "") && (!_NodeCache.ContainsKey(groupNode)))
            {
                NewNode(groupNode, table.Group, null, parentName, "shape_group_light.png");
                n = NewNode(nodeName, table.UserTitle, table, groupNode, "table_light.png");
            }
            else if (_NodeCache.ContainsKey(groupNode))
            {
                n = NewNode(nodeName, table.UserTitle, table, groupNode, "table_light.png");
            }
            else
            {
                n = NewNode(nodeName, table.UserTitle, table, parentName, "table_light.png");
            }

            // Only these three table types get the Poll / Read / Close table menu.
            if ((table.Type == DIODevice.TableTypes.Configuration) || (table.Type == DIODevice.TableTypes.Control) || (table.Type == DIODevice.TableTypes.Information))
            {
                n.ContextMenuStrip = tsMenuTable;
            }
        }

        /// <summary>
        /// Clears _NodeStates, so the final UpdateState call finds no saved states; expand state
        /// has to be applied through NodeStates after Device is set.
        /// </summary>
        public void BuildTree()
        {
            _NodeCache.Clear();
            devView.Nodes.Clear();
            devView.LabelEdit = true;
            _NodeStates.Clear();

            if (_Device == null)
            {
                return;
            }
            // Removing before adding keeps one handler per register when BuildTree runs again for
            // the same device; removing a handler that was never added does nothing.
            _Device.Registers.ForEach((r) => {
                r.RegisterChanged -= R_RegisterChanged; });
            _Device.Registers.ForEach((r) => { r.RegisterChanged += R_RegisterChanged; });

            TreeNode n;
            // Fixed nodes go in parent-first order because NewNode attaches children only to names
            // already cached. Root joins the tree after its branches are built.
            NewNode("Root", "Device", null, "", "server_light.png");
            devView.SelectedNode = _NodeCache["Root"];
            NewNode("Tables", "Tables", null, "Root", "table_light.png");
            NewNode("VirtualTables", "Virtual tables", null, "Root", "cog_light.png");
            NewNode("Control", "Controls", null, "Tables", "control_equalizer_light.png");
            NewNode("Information", "Informations", null, "Tables", "information_light.png");
            NewNode("Config", "Configuration", null, "Tables", "script_edit_light.png");
            devView.Nodes.Add(_NodeCache["Root"]);
            _NodeCache["VirtualTables"].ContextMenuStrip = tsMenuVirtualTable;


            // Siblings are ordered by Title, though each node shows UserTitle.
            foreach (var table in _Device.Tables.OrderBy(o => o.Title))
            {
                TreeTableBuilder(table);
            }
            foreach (var table in _Device.VirtualTables)
            {
                // Virtual table nodes are keyed by TableRepresentation.Name and tagged with the
                // VirtualTable itself, not with its representation.
                n = NewNode(table.TableRepresentation.Name, table.TableRepresentation.UserTitle, table, "VirtualTables", "layout_link_light.png");
                n.ContextMenuStrip = tsMenuVirtualTable;
            }
            UpdateState();
        }
        /// <summary>
        /// Only a change in a register of the table named "DeviceName" renames the root node.
        /// BeginInvoke lets the handler run from any thread and does the update on the UI thread.
        /// _Device is checked again inside because it may be cleared before the queued call runs.
        /// </summary>
        private void R_RegisterChanged(object sender, DIODevice.RegisterChangedEventArgs e)
        {
            if ((sender as DIODevice.RegisterItem).ParentTable.Name == "DeviceName")
            {
                this.BeginInvoke(new Action(() =>
                {
                    if (_Device != null)
                    {
                        _NodeCache["Root"].Text = _Device.DeviceName;
                    }

                }));
            }
        }
        #region Properties
        /// <summary>
        /// Write-only; shows the register's InfoText in the lower description label.
        /// </summary>
        [Browsable(false)]
        [Bindable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DIODevice.RegisterItem HoverRegister
        {
            set
            {
                lblDescription.Text = value.InfoText;
            }
        }
        /// <summary>
        /// Needs a non-null _Device. DataList is refilled from all registers before the grid shows
        /// the register, so it holds the device's current class names: class names "A", "", "A",
        /// "B" give ["A", "B"].
        /// </summary>
        public DIODevice.RegisterItem SelectedRegister
        {
            set
            {

                TemplateConverter.DataList.Clear();
                TemplateConverter.DataList.AddRange(_Device.Registers.
                    Where((r) => r.ClassName != "").
                    Select((r) => r.ClassName).Distinct().ToList());

                pgItem.SelectedObject = value;
            }
        }

        /// <summary>
        /// Last table shown in the grid. For a virtual table it holds the TableRepresentation,
        /// while the grid holds the VirtualTable.
        /// </summary>
        private DIODevice.Table SelectedTable
        {
            get;set;
        }

        /// <summary>
        /// Node whose text PgItem_PropertyValueChanged refreshes after a grid edit.
        /// </summary>
        private TreeNode SelectedNode
        {
            get; set;
        }

        /// <summary>
        /// Target of the context menu actions. It is set by NodeMouseClick and by the menus'
        /// Opening handlers, and cleared after Close table and Delete.
        /// </summary>
        private TreeNode ClickedNode
        {
            get; set;
        }


        /// <summary>
        /// Unknown names and nodes not tagged with a Table are ignored. AfterSelect is detached
        /// while the node is selected so this selection from code shows the table in the grid
        /// without raising TableSelectedEvent back to the host.
        /// </summary>
        public string SelectedTableName
        {
            set
            {
                if (_NodeCache.Count == 0)
                {
                    return;
                }
                if(!_NodeCache.ContainsKey(value))
                {
                    return;
                }
                if(!(_NodeCache[value].Tag is DIODevice.Table))
                {
                    return;
                }
                devView.AfterSelect -= DevView_AfterSelect;
                devView.SelectedNode = _NodeCache[value];
                SelectedNode = _NodeCache[value];
                SelectedTable = _NodeCache[value].Tag as DIODevice.Table;
                pgItem.SelectedObject = SelectedTable;
                devView.AfterSelect += DevView_AfterSelect;
            }
        }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DIODevice Device
        {
            get { return _Device; }
            // Unsubscribing from the old device first means its register events no longer reach
            // this control. The root keeps the text "Device" when DeviceName is empty.
            set
            {
                _Device?.Registers.ForEach((r) => { r.RegisterChanged -= R_RegisterChanged; });
                _Device = value;
                if (_Device == null)
                {
                    this.CleanUp();
                    return;
                }
                BuildTree();
                if(_Device.DeviceName != "")
                {
                    _NodeCache["Root"].Text = _Device.DeviceName;
                }
            }
        }

        /// <summary>
        /// Expand states still to be applied; replaced by the NodeStates setter and cleared by
        /// BuildTree.
        /// </summary>
        List<NodeState> _NodeStates = new List<NodeState>();
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<NodeState> NodeStates
        {
            // Builds a new snapshot from the live nodes, one entry per cached node, and does not
            // read _NodeStates.
            get {
                List<NodeState> state = new List<NodeState>();
                foreach (var tn in _NodeCache)
                {
                    state.Add(new NodeState { Key = tn.Key, Expand = tn.Value.IsExpanded });
                }
                return state;
            }
            set {
                _NodeStates = value;
                UpdateState();
            }
        }

        /// <summary>
        /// Only nodes with a saved entry change, and the first entry with a matching key wins;
        /// other nodes keep their current expansion.
        /// </summary>
        void UpdateState()
        {
            foreach (KeyValuePair<string, TreeNode> tn in _NodeCache)
            {
                var state = _NodeStates.FirstOrDefault(ns => ns.Key == tn.Key);
                if(state != null)
                {
                    if (state.Expand)
                    {
                        tn.Value.Expand();
                    }
                    else
                    {
                        tn.Value.Collapse();
                    }
                }
            }
        }


        #endregion
        /// <summary>
        /// Name-to-node map for every node made by NewNode, detached ones included.
        /// </summary>
        Dictionary<string, TreeNode> _NodeCache = new Dictionary<string, TreeNode>();
        public DeviceBrowser()
        {
            InitializeComponent();
            InitPGToolbar();
            
        }

        /// <summary>
        /// Both steps run after InitializeComponent, which builds pgItem.
        /// </summary>
        private void InitPGToolbar()
        {
            pgItem.ToolbarVisible = false;
            Helpers.HidePGComment(pgItem);
        }

        /// <summary>
        /// Key and Expand serialize as XML attributes. ToString gives, for example, "Config: True".
        /// </summary>
        [Serializable]
        public class NodeState
        {
            [XmlAttribute("Key")]
            public string Key { get; set; } = "";
            [XmlAttribute("Expand")]
            public bool Expand { get; set; }

            public override string ToString()
            {
                return Key + ": " + Expand.ToString();
            }
        }



        /// <summary>
        /// Requires ClickedNode to be a table node; the menu's check state goes straight into that
        /// table's EnablePoll.
        /// </summary>
        private void StopPollToolStripMenuItem_CheckStateChanged(object sender, EventArgs e)
        {
            (ClickedNode.Tag as DIODevice.Table).EnablePoll = stopPollToolStripMenuItem.Checked;
        }

        private void ContextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The menu acts on the table node under the mouse, which a right-click does not
            // select and NodeMouseClick may not have reported yet. The checked state is set before
            // this handler is attached, so syncing the box to the table's current state does not
            // write back to EnablePoll. The detach on Closed then removes only this extra
            // subscription.
            ClickedNode = devView.GetNodeAt(devView.PointToClient(Cursor.Position)) ?? ClickedNode;
            stopPollToolStripMenuItem.Checked = (ClickedNode.Tag as DIODevice.Table).EnablePoll;
            stopPollToolStripMenuItem.CheckStateChanged += StopPollToolStripMenuItem_CheckStateChanged;
        }

        private void ContextMenuStrip1_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            stopPollToolStripMenuItem.CheckStateChanged -= StopPollToolStripMenuItem_CheckStateChanged;
        }

        /// <summary>
        /// Asks the clicked table for one read, whether or not polling is on.
        /// </summary>
        private void ReadToolStripMenuItem_Click(object sender, EventArgs e)
        {
            (ClickedNode.Tag as DIODevice.Table).PollOne();
        }



        /// <summary>
        /// Acts on the node's tag type. Root, category and group nodes carry no tag, so selecting
        /// them changes nothing and the grid keeps its previous object.
        /// </summary>
        private void DevView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Tag is DIODevice.Table)
            {
                SelectedTable = e.Node.Tag as DIODevice.Table;
                pgItem.SelectedObject = SelectedTable;
                SelectedNode = e.Node;
                TableSelectedEvent?.Invoke(SelectedTable);
                return;
            }
            if (e.Node.Tag is DIODevice.RegisterItem)
            {
                var reg = e.Node.Tag as DIODevice.RegisterItem;
                // The dialog is modal, and the register's Value is written only when it closes
                // with OK.
                EditRegister editRegister = new EditRegister();
                if(reg != null)
                {
                    editRegister.Register = reg;
                }

                if (editRegister.ShowDialog() == DialogResult.OK)
                {
                    reg.Value = editRegister.Value;
                }
                editRegister.Dispose();
                return;
            }

            // The grid edits the VirtualTable object, but SelectedTable and the event get its
            // TableRepresentation.
            if (e.Node.Tag is DIODevice.VirtualTable)
            {
                SelectedTable = (e.Node.Tag as DIODevice.VirtualTable).TableRepresentation;
                pgItem.SelectedObject = (e.Node.Tag as DIODevice.VirtualTable);
                SelectedNode = e.Node;
                TableSelectedEvent?.Invoke(((e.Node.Tag as DIODevice.VirtualTable).TableRepresentation));
            }

        }

        /// <summary>
        /// F2 is handled only while a register node is selected.
        /// </summary>
        private void DevView_KeyDown(object sender, KeyEventArgs e)
        {
            if (devView.SelectedNode == null)
            {
                return;
            }
            if(devView.SelectedNode.Tag is DIODevice.RegisterItem)
            {
                if(e.KeyCode == Keys.F2)
                {
                    devView.SelectedNode.BeginEdit();
                }
            }
        }
        /// <summary>
        /// A null Label means the edit left the text unchanged, so each branch skips it. Root
        /// carries no tag, so none of the type branches match it, and the separate check at the end
        /// handles it.
        /// </summary>
        private void DevView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Tag is DIODevice.Table)
            {
                if (e.Label != null)
                {
                    // An empty title resets UserTitle to Title. CancelEdit keeps the tree from
                    // applying the empty label over the text set here.
                    if (e.Label == "")
                    {
                        (e.Node.Tag as DIODevice.Table).UserTitle = (e.Node.Tag as DIODevice.Table).Title;
                        e.Node.Text = (e.Node.Tag as DIODevice.Table).Title;
                        e.CancelEdit = true;
                    }
                    else
                    {
                        (e.Node.Tag as DIODevice.Table).UserTitle = e.Label;
                    }
                }
            }
            else if (e.Node.Tag is DIODevice.RegisterItem)
            {
                if (e.Label != null)
                {
                    // Clearing the title makes the node show the register's UniqName.
                    if (e.Label == "")
                    {
                        (e.Node.Tag as DIODevice.RegisterItem).UserTitle = "";
                        e.Node.Text = (e.Node.Tag as DIODevice.RegisterItem).UniqName;
                    }
                    else
                    {
                        (e.Node.Tag as DIODevice.RegisterItem).UserTitle = e.Label;
                    }
                }
            }
            else if (e.Node.Tag is DIODevice.VirtualTable)
            {
                if (e.Label != null)
                {
                    // An empty name is refused and the representation keeps its UserTitle.
                    if (e.Label == "")
                    {
                        e.CancelEdit = true;
                    }
                    else
                    {
                        (e.Node.Tag as DIODevice.VirtualTable).TableRepresentation.UserTitle = e.Label;
                    }
                }
            }
            if (e.Node.Name == "Root")
            {
                if(e.Label != null)
                {
                    // Any non-null label, including an empty one, becomes the device name.
                    _Device.DeviceName = e.Label;
                }

            }
        }

        /// <summary>
        /// The name comes from the table count: with 12 tables the new one is "VirtualTables12".
        /// The representation goes into both VirtualTables and Tables, and its node into the cache
        /// under the representation's name. Selecting the node runs AfterSelect, which shows it in
        /// the grid.
        /// </summary>
        private void NewSetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var tab = new DIODevice.VirtualTable();
            tab.Name = "VirtualTables" + _Device.Tables.Count().ToString();
            tab.TableRepresentation.Title = "New virtual table";
            tab.TableRepresentation.Group = "Virtual table";
            _Device.VirtualTables.Add(tab);
            _Device.Tables.Add(tab.TableRepresentation);
            TreeNode n = NewNode(tab.TableRepresentation.Name, tab.TableRepresentation.UserTitle, tab, "VirtualTables", "table_light.png");
            devView.SelectedNode = n;
            n.ContextMenuStrip = tsMenuVirtualTable;
        }

        /// <summary>
        /// Only table, virtual table and root nodes can be renamed; the edit is cancelled on all
        /// other nodes.
        /// </summary>
        private void DevView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Tag is DIODevice.Table)
            {
                e.CancelEdit = false;
                return;
            }
            else if (e.Node.Tag is DIODevice.VirtualTable)
            {
                e.CancelEdit = false;
                return;
            }
            else if (e.Node.Name == "Root")
            {
                e.CancelEdit = false;
                return;
            }
            e.CancelEdit = true;
        }

        private void SplitContainer1_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Nothing happens before a table has been selected. The node text is refreshed from
        /// SelectedTable.UserTitle even when the grid holds a register, and a register edit also
        /// raises its RegisterChanged so R_RegisterChanged and other listeners see it.
        /// </summary>
        private void PgItem_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (SelectedNode == null)
            {
                return;
            }
            SelectedNode.Text = SelectedTable.UserTitle;
            if (pgItem.SelectedObject is DIODevice.RegisterItem)
            {
                (pgItem.SelectedObject as DIODevice.RegisterItem).OnRegisterChanged();
            }
        }

        #region Events

        /// <summary>
        /// TableSelectedEvent fires from AfterSelect and TableCloseEvent from the Close table menu.
        /// </summary>
        public event VirtualTableSelectedEventDelegate VirtualTableSelectedEvent;
        public event TableEventDelegate TableSelectedEvent;
        public event TableEventDelegate TableCloseEvent;

        public delegate void VirtualTableSelectedEventDelegate(DIODevice.VirtualTable virtualtable);
        public delegate void TableEventDelegate(DIODevice.Table table);
        #endregion

        /// <summary>
        /// Delete is visible only on a virtual table node, so the casts here hold. Removal runs by
        /// name from VirtualTables, then by reference from Tables, then from the cache and the
        /// tree. ClickedNode is cleared so a later action cannot reach the removed node.
        /// </summary>
        private void DeleteSetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _Device.VirtualTables.RemoveAll(c => c.TableRepresentation.Name == (ClickedNode.Tag as DIODevice.VirtualTable).TableRepresentation.Name);
            // A set made with "New set" also stands in Tables and in the node cache.
            _Device.Tables.Remove((ClickedNode.Tag as DIODevice.VirtualTable).TableRepresentation);
            _NodeCache.Remove(ClickedNode.Name);
            ClickedNode.Remove();
            ClickedNode = null;
        }

        private void tsMenuVirtualTable_Opening(object sender, CancelEventArgs e)
        {
            // The menu acts on the node under the mouse, as the table menu does. Delete is offered
            // only when that node is a virtual table.
            ClickedNode = devView.GetNodeAt(devView.PointToClient(Cursor.Position)) ?? ClickedNode;
            if((ClickedNode != null) && (ClickedNode.Tag is DIODevice.VirtualTable))
            {
                // Example: a node titled "Pumps" shows "Delete set: Pumps". When Delete is hidden,
                // New table is the only item left.
                tsDelete.Text = "Delete set: " + ClickedNode.Text;
                tsDelete.Visible = true;
            }
            else
            {
                tsDelete.Visible = false;
            }

        }

        /// <summary>
        /// Only raises TableCloseEvent and changes no icon itself. ClickedNode is cleared even when
        /// it held no table.
        /// </summary>
        private void CloseTableToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ClickedNode != null)
            {
                if(ClickedNode.Tag is DIODevice.Table)
                {
                    TableCloseEvent?.Invoke(ClickedNode.Tag as DIODevice.Table);
                }
            }
            ClickedNode = null;
        }

        private void DevView_MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Fires for left and right clicks. Only tagged nodes become ClickedNode, so clicking a
        /// root, category or group node leaves the previous target in place.
        /// </summary>
        private void DevView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if(e.Node.Tag != null)
            {
                ClickedNode = e.Node;
            }
        }
    }
}
