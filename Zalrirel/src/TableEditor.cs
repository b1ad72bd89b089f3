/*
 * Shows one table's registers in a two-column grid and turns grid input into register changes.
 * Each row holds a Field wrapping the register in the first column and the register's display
 * value in the second. Assigning Table fills the backing DataTable through the Registers setter,
 * sizes the window and columns, and hooks table events so added registers become rows and color
 * changes recolor rows. Each row's register is also hooked so the value cell follows its changes.
 * Values change through the EditRegister dialog, digit and arrow keys and a right-click menu,
 * titles are edited in place, and hover, click and log requests go out through three events.
 */
using static Zalrirel.DIODevice;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Zalrirel
{
    // This is the GUI for displaying tables with various data - Temperature, info about firmware etc.
    public partial class TableEditor : Form
    {
        /// <summary>
        /// Table whose registers are shown. The activation, click, Enter and context-menu handlers
        /// read it without a null check, so it is assigned before the form is shown or used.
        /// </summary>
        private Table _Table;

        /// <summary>
        /// Registers currently shown. Rows are built only for registers with a non-empty Name, so
        /// the row count can be smaller than this list's count and a list index is not a row index.
        /// </summary>
        private List<RegisterItem> _Registers;
        /// <summary>
        /// Backing store for the grid, bound to it through source. Column 0 holds the row's Field
        /// and column 1 the display text of its value.
        /// </summary>
        private DataTable _Dt = new DataTable();
        private bool InEditMode;

        /// <summary>
        /// Raised on every mouse move over a row and whenever the current row changes, so
        /// subscribers receive it often.
        /// </summary>
        public event RowEventDelegate RowHoverEvent;
        /// <summary>
        /// Signature shared by all three events; handlers receive the register of the row
        /// concerned.
        /// </summary>
        public delegate void RowEventDelegate(RegisterItem register);
        /// <summary>
        /// Raised when the title column is clicked, after that row's value cell has been refreshed.
        /// </summary>
        public event RowEventDelegate RowClickEvent;
        /// <summary>
        /// Raised from the Add to log menu entry, once per selected row or once for the
        /// right-clicked register.
        /// </summary>
        public event RowEventDelegate AddtoLogger;

        public Table Table
        {
            get => _Table;
            // Setting the table loads its rows and subscribes to new registers and color changes.
            // The subscriptions are not removed here, so setting it twice adds the handlers twice;
            // closing the window removes them.
            set
            {
                this._Table = value;
                // Goes through the Registers setter, which clears and rebuilds the rows and fits
                // the window to them.
                this.Registers = _Table.Registers;
                _Table.Registers.OnAddEvent += Registers_OnAddEvent;
                _Table.TableColorChange += _Table_TableColorChange;
            }
        }

        /// <summary>
        /// Reapplies every row's background color from its register.
        /// </summary>
        private void _Table_TableColorChange(object sender, Table e)
        {
            FormatDGView();
        }

        /// <summary>
        /// Targets listed as Add to entries in the context menu of any table that is not itself a
        /// virtual table, so it must be set before such a menu opens.
        /// </summary>
        public List<VirtualTable> VirtualTables { get; set; }

        BindingSource source = new BindingSource();
        /// <summary>
        /// True while the grid's vertical scrollbar shows; First() expects the grid to contain a
        /// VScrollBar child control.
        /// </summary>
        private bool HasScrollbar => dgvTable.Controls.OfType<VScrollBar>().First().Visible;
        /// <summary>
        /// Width kept free to the right of the columns: 40 pixels with a scrollbar, 20 without.
        /// ResizeCols subtracts it from column 1.
        /// </summary>
        int SizeOffset => HasScrollbar ? 40 : 20;

        public List<RegisterItem> Registers
        {
            get => _Registers;
            // Replaces all rows: clears the DataTable, appends a row for each named register, then
            // fits height and columns.
            set
            {
                _Registers = value;
                _Dt.Rows.Clear();
                AddRegisterRows();
                // Height is the grid's preferred height plus 7, capped at 800. For example, a
                // preferred height of 500 gives 507, and a preferred height of 900 gives 800.
                if (dgvTable.PreferredSize.Height > 800)
                    this.Height = 800;
                else
                    this.Height = dgvTable.PreferredSize.Height + 7;
                ResizeCols();
            }
        }

        /// <summary>
        /// Always reports true and ignores assignments.
        /// </summary>
        public bool DescriptionColumnVisible { get => true; set { } }

        /// <summary>
        /// Column 0 is the title column and column 1 the value column; these pass straight through
        /// to the grid's column widths.
        /// </summary>
        public int DescriptionColumnWidth
        {
            get => dgvTable.Columns[0].Width;
            set => dgvTable.Columns[0].Width = value;
        }
        public int ValueColumnWidth
        {
            get => dgvTable.Columns[1].Width;
            set => dgvTable.Columns[1].Width = value;
        }

        /// <summary>
        /// Forwards subscriptions to the grid, so callers also hear about width changes made by
        /// ResizeCols.
        /// </summary>
        public event DataGridViewColumnEventHandler ColumnWidthChanged { add => dgvTable.ColumnWidthChanged += value; remove => dgvTable.ColumnWidthChanged -= value; }

        /// <summary>
        /// The two DataTable columns exist before binding, so the grid builds its two columns from
        /// them; the Field column is typed so each cell keeps the Field object.
        /// </summary>
        public TableEditor()
        {
            InitializeComponent();
            // Disposal takes this window's handlers off the table and its registers.
            this.Disposed += TableEditor_Disposed;
            _Dt.Columns.Add("Field", typeof(Field));
            _Dt.Columns.Add("Value");
            source.DataSource = _Dt;
            dgvTable.DataSource = source;
            dgvTable.Refresh();
        }

        private void TableEditor_Disposed(object sender, EventArgs e)
        {
            // The table outlives its window, so the window's handlers are taken off it.
            if (_Table != null)
            {
                _Table.Registers.OnAddEvent -= Registers_OnAddEvent;
                _Table.TableColorChange -= _Table_TableColorChange;
            }
            // Detaches value updates from every register in the current list.
            _Registers?.ForEach(r => r.RegisterChanged -= Register_RegisterChanged);
        }

        /// <summary>
        /// Runs when a register is added to the table's list. Unlike AddRegisterRows, it appends a
        /// row even for an empty Name, then refits the height with the same 800 cap and recolors
        /// all rows.
        /// </summary>
        private void Registers_OnAddEvent(object sender, ListWithEvents<RegisterItem>.ListAddEventArgs e)
        {
            AppendRegister(e.Item);
            this.Height = dgvTable.PreferredSize.Height > 800 ? 800 : dgvTable.PreferredSize.Height + 7;
            FormatDGView();
        }

        /// <summary>
        /// Wraps the register in a Field for column 0 and stores its NiceValue in column 1. It then
        /// subscribes, so later changes to that register update this row.
        /// </summary>
        private void AppendRegister(RegisterItem register)
        {
            Field f = new Field(register);
            _Dt.Rows.Add(new object[] { f, register.NiceValue });
            register.RegisterChanged += Register_RegisterChanged;
        }

        /// <summary>
        /// Registers with an empty Name get no row.
        /// </summary>
        private void AddRegisterRows()
        {
            foreach (var register in _Registers)
            {
                if (register.Name != "")
                    AppendRegister(register);
            }
        }

        /// <summary>
        /// Clears the selection, then colors each grid row from the register in the DataTable row
        /// with the same index.
        /// </summary>
        private void FormatDGView()
        {
            dgvTable.ClearSelection();
            for (int i = 0; i < _Dt.Rows.Count; i++)
            {
                var register = GetCurrentRegister(i);
                dgvTable.Rows[i].DefaultCellStyle.BackColor = register.BackColor;
            }
            dgvTable.Refresh();
        }

        /// <summary>
        /// Finds the row by comparing each Field's UniqName with the event's UniqName and writes
        /// the sender's NiceValue into that row's value cell. The search stops at the first match.
        /// </summary>
        private void Register_RegisterChanged(object sender, RegisterChangedEventArgs e)
        {
            var register = sender as RegisterItem;
            for (int i = 0; i < _Dt.Rows.Count; i++)
            {
                if ((_Dt.Rows[i][0] as Field).UniqName == e.UniqName)
                {
                    // If the matching row's title cell is being edited, the value cell is left
                    // unchanged and the search ends.
                    if (dgvTable.Rows[i].Cells[0].IsInEditMode)
                        return;
                    _Dt.Rows[i][1] = register.NiceValue;
                    break;
                }
            }
        }

        /// <summary>
        /// Maps a row index to its register by reading the Field in column 0 of the DataTable row,
        /// which relies on grid rows and DataTable rows sharing indices.
        /// </summary>
        RegisterItem GetCurrentRegister(int rowindex)
        {
            return (_Dt.Rows[rowindex][0] as Field).Register;
        }

        /// <summary>
        /// Clicking the title refreshes the value cell and reports the register. Clicking the value
        /// opens EditRegister for that register.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                _Dt.Rows[e.RowIndex][1] = GetCurrentRegister(e.RowIndex).NiceValue;
                RowClickEvent?.Invoke(GetCurrentRegister(e.RowIndex));
            }
            else
            {
                var edit = new EditRegister();
                if (_Registers != null)
                    edit.Register = GetCurrentRegister(e.RowIndex);
                if (edit.ShowDialog() == DialogResult.OK)
                {
                    var register = GetCurrentRegister(e.RowIndex);
                    // On OK the dialog's Value goes into the register, and the cell then shows the
                    // register's NiceValue.
                    register.Value = edit.Value;
                    dgvTable.Rows[e.RowIndex].Cells[1].Value = register.NiceValue;
                }
                // The dialog is disposed whether or not it was confirmed.
                edit.Dispose();
            }
        }

        /// <summary>
        /// Builds one tooltip for the whole grid from the hovered row's register: address,
        /// description when present, then display value with the raw value in brackets.
        /// </summary>
        private void dataGridView1_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (_Registers == null)
                return;
            var register = GetCurrentRegister(e.RowIndex);
            string message = "";
            if (register.Description != "")
                message = "Address: " + register.Address + Environment.NewLine +
                register.Description + Environment.NewLine +
                "Value: " + register.NiceValue + " (" + register.Value + ")";
            else
                message = "Address: " + register.Address + Environment.NewLine +
                    "Value: " + register.NiceValue + " (" + register.Value + ")";
            // A scaled register also shows raw divided by scale. For example, Value 250 with Scale
            // 10 adds "250 is actually 25".
            if (register.Scale != 1)
                message += Environment.NewLine + "Scale: " + register.Scale + ". " + register.Value + " is actually " + (register.Value / register.Scale);
            toolTip1.SetToolTip(dgvTable, message);
        }

        private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            //F2 pressed - start edit label text
            if (e.KeyCode == Keys.F2)
            {
                e.Handled = true;

                // The parsing handler is attached here, again in CellBeginEdit and on double
                // click, and removed in CellEndEdit; each attach removes it first, so it runs once.
                dgvTable.CellParsing -= DataGridView1_CellParsing;
                dgvTable.CellParsing += DataGridView1_CellParsing;
                // Makes the current row's title cell writable and starts editing with its text
                // selected.
                var c = dgvTable.Rows[dgvTable.CurrentRow.Index].Cells[0];
                c.ReadOnly = false;
                dgvTable.CurrentCell = c;
                dgvTable.BeginEdit(true);
            }

            //Escape pressed - clear selection
            if (e.KeyCode == Keys.Escape)
            {
                dgvTable.ClearSelection();
                // Returning here keeps Escape out of the later key branches.
                return;
            }

            //integer keys pressed - start edit register value
            if ((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
            {
                // A digit key opens EditRegister with selection off and the pressed digit, turned
                // into a number by Helpers.GetKeyValue, as the starting value.
                var edit = new EditRegister();
                if (_Registers != null)
                    edit.Register = GetCurrentRegister(dgvTable.CurrentRow.Index);

                edit.SelectText = false;
                edit.Value = Helpers.GetKeyValue(e.KeyValue);
                if (edit.ShowDialog() == DialogResult.OK)
                {
                    edit.Register.Value = edit.Value;
                    dgvTable.Rows[dgvTable.CurrentRow.Index].Cells[1].Value = edit.Register.NiceValue;
                }
                edit.Dispose();
            }

            if (e.KeyCode == Keys.Right) //right arrow - increment register value
            {
                var register = GetCurrentRegister(dgvTable.CurrentRow.Index);
                // Steps one unit of the last decimal place: Precision 0 adds 1, and Precision 2
                // adds 1 / (decimal)10^2 = 0.01.
                register.Value = register.Value + (register.Precision == 0 ? 1 : 1 / (decimal)Math.Pow(10, register.Precision));
            }
            if (e.KeyCode == Keys.Left) //left arrow - decrement register value
            {
                var register = GetCurrentRegister(dgvTable.CurrentRow.Index);
                register.Value = register.Value - (register.Precision == 0 ? 1 : 1 / (decimal)Math.Pow(10, register.Precision));
            }
        }

        /// <summary>
        /// Column 0 gets its content width, but at least half the form width, and column 1 takes
        /// the rest minus SizeOffset. For example, a form 300 wide with no scrollbar and titles
        /// needing 120 gives column 0 a width of 150 and column 1 a width of 300 - 150 - 20 = 130.
        /// </summary>
        private void ResizeCols()
        {
            var minsizeColumn0 = dgvTable.Columns[0].GetPreferredWidth(DataGridViewAutoSizeColumnMode.AllCells, false);
            if (minsizeColumn0 < Width / 2)
                minsizeColumn0 = Width / 2;
            dgvTable.Columns[0].Width = minsizeColumn0;
            dgvTable.Columns[1].Width = Size.Width - dgvTable.Columns[0].Width - SizeOffset;
        }

        private void dataGridView1_SizeChanged(object sender, EventArgs e)
        {
            ResizeCols();
        }

        /// <summary>
        /// The resize handler is attached only once the form is shown, so before that only the
        /// Registers setter's own ResizeCols call fits the columns.
        /// </summary>
        private void TableEditor_Shown(object sender, EventArgs e)
        {
            dgvTable.SizeChanged += dataGridView1_SizeChanged;
            FormatDGView();
        }

        /// <summary>
        /// A right click either toggles a two-option register's value or rebuilds the context menu
        /// from scratch for the clicked row.
        /// </summary>
        private void DataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            //context menu
            var register = GetCurrentRegister(e.RowIndex);
            if (e.Button == MouseButtons.Right)
            {
                //user clicked on digital register - select "other" value in options
                if (register.Options.Count == 2 && e.ColumnIndex == 1)
                {
                    // A value equal to the first option becomes the second option; any other
                    // value, including one matching neither option, becomes the first.
                    if (register.Options[0].Value == register.Value)
                        register.Value = register.Options[1].Value;
                    else
                        register.Value = register.Options[0].Value;
                    return;
                }
                registercontextMenu.Items.Clear();
                // The menu's Tag carries the clicked register for the handlers that act on a
                // single row.
                registercontextMenu.Tag = register;
                if (register.NumberFormat == NumberFormats.IPAddress & register.Name == "IPAddress")
                {
                    ToolStripMenuItem openurl = new ToolStripMenuItem("Open http://" + register.NiceValue);
                    openurl.Tag = register.NiceValue;
                    openurl.Click += (object s, EventArgs a) => { Process.Start("http://" + openurl.Tag.ToString()); };
                    registercontextMenu.Items.Add(openurl);
                }
                ToolStripLabel menuheader = new ToolStripLabel("Options for " + register.Name);
				menuheader.BackColor = Color.DarkGray;
				menuheader.Enabled = false;
				registercontextMenu.Items.Add(menuheader);
                registercontextMenu.Items.Add(new ToolStripSeparator());

                ToolStripMenuItem copycmd = new ToolStripMenuItem("Copy command to clipboard");
                copycmd.Tag = register;
                copycmd.Click += Copycmd_Click;
                registercontextMenu.Items.Add(copycmd);

                if (register.HasUserTitle)
                {
                    ToolStripMenuItem deletecaption = new ToolStripMenuItem("Restore original title");
                    deletecaption.Tag = register;
                    deletecaption.Click += Restoretitle_Click;
                    registercontextMenu.Items.Add(deletecaption);
                }

                List<RegisterItem.RegisterOption> options = register.Options;
                // && binds tighter than ||, so View chart appears for read-only registers without
                // options and for every register of an Information table.
                if (options.Count == 0 && register.Readonly || register.ParentTable.Type == TableTypes.Information)
                {
                    registercontextMenu.Items.Add(new ToolStripSeparator());
                    ToolStripMenuItem addchart = new ToolStripMenuItem("View chart");
                    addchart.Tag = register;
                    addchart.Click += Addchart_Click;
                    registercontextMenu.Items.Add(addchart);

                }
                if (register.ParentTable.Type == TableTypes.Information)
                {
                    ToolStripMenuItem addlog = new ToolStripMenuItem("Add to log");
                    addlog.Tag = register;
                    addlog.Click += Addlog_Click;
                    registercontextMenu.Items.Add(addlog);
                }
                registercontextMenu.ImageList = imageList1;
                // An option with an empty Name becomes a separator. The entry matching the current
                // value is checked and shows the arrow image, and the other entries show the
                // controller image. Each entry's Tag holds the option value for Menu_Click.
                if (!register.Readonly && options.Count > 0)
                {
                    registercontextMenu.Items.Add(new ToolStripSeparator());

                    foreach (RegisterItem.RegisterOption option in options)
                    {
                        if (option.Name != "")
                        {
                            ToolStripMenuItem menu = new ToolStripMenuItem(option.Name);
                            menu.ToolTipText = "Value: " + option.Value;
                            if (option.Tooltip != "")
                                menu.ToolTipText += Environment.NewLine + option.Tooltip;
                            menu.Tag = option.Value;
                            menu.Click += Menu_Click;
                            if (register.Value == option.Value)
                            {
                                menu.Checked = true;
                                menu.ImageKey = "arrow_right";
                            }
                            else
                                menu.ImageKey = "controller";
                            registercontextMenu.Items.Add(menu);
                        }
                        else
                            registercontextMenu.Items.Add(new ToolStripSeparator());

                    }
                }
                // Non-virtual tables list one Add to entry per virtual table, with that table in
                // the entry's Tag.
                if (_Table.Type != TableTypes.VirtualTable)
                {
                    registercontextMenu.Items.Add(new ToolStripSeparator());
                    foreach (var vtable in VirtualTables)
                    {
                        ToolStripMenuItem menu = new ToolStripMenuItem("Add to: " + vtable.TableRepresentation.UserTitle);
                        menu.Tag = vtable;
                        menu.Click += MenuAddConfigSet_Click;
                        registercontextMenu.Items.Add(menu);
                    }
                }
                // Opens the menu at the mouse pointer, in screen coordinates.
                registercontextMenu.Show(Cursor.Position.X, Cursor.Position.Y);
            }
        }

        /// <summary>
        /// With more than one row selected, every selected row is logged, walking SelectedRows from
        /// last to first. Otherwise only the right-clicked register is logged, whichever single row
        /// is selected.
        /// </summary>
        private void Addlog_Click(object sender, EventArgs e)
        {
            if (dgvTable.SelectedRows.Count > 1)
            {
                for (var i = dgvTable.SelectedRows.Count - 1; i >= 0; i--)
                {
                    var field = dgvTable.SelectedRows[i].Cells[0].Value as Field;
                    AddtoLogger?.Invoke(field.Register);
                }
            }
            else
            {
                var register = registercontextMenu.Tag as RegisterItem;
                AddtoLogger?.Invoke(register);
            }
        }

        /// <summary>
        /// Copies lines of the form UniqName=Value. A register with options also gets a preceding
        /// line of // followed by its title, a colon and its displayed value. Multi-row selections
        /// copy every selected row, and otherwise only the right-clicked register is copied.
        /// </summary>
        private void Copycmd_Click(object sender, EventArgs e)
        {
            if (dgvTable.SelectedRows.Count > 1)
            {
                var copied = new StringBuilder();
                for (var i = dgvTable.SelectedRows.Count - 1; i >= 0; i--)
                {
                    var field = dgvTable.SelectedRows[i].Cells[0].Value as Field;
                    if (field.Register.Options.Count > 0)
                        copied.AppendLine("//" + field.Register.Title + ": " + field.Register.NiceValue);
                    copied.AppendLine(field.Register.UniqName + "=" + field.Register.Value);
                }
                Clipboard.SetText(copied.ToString());
            }
            else
            {
                var register = registercontextMenu.Tag as RegisterItem;
                var copied = new StringBuilder();
                if (register.Options.Count > 0)
                    copied.AppendLine("//" + register.Title + ": " + register.NiceValue);
                copied.AppendLine(register.UniqName + "=" + register.Value);
                Clipboard.SetText(copied.ToString());

            }
        }

        /// <summary>
        /// Empties the right-clicked register's UserTitle; the menu offers this only when
        /// HasUserTitle is set.
        /// </summary>
        private void Restoretitle_Click(object sender, EventArgs e)
        {
            (registercontextMenu.Tag as RegisterItem).UserTitle = "";
        }

        /// <summary>
        /// Each click creates a new ChartForm, stores it on the register and shows it modelessly;
        /// closing it clears that reference.
        /// </summary>
        private void Addchart_Click(object sender, EventArgs e)
        {
            var register = registercontextMenu.Tag as RegisterItem;
            register.RegisterChart = new ChartForm();
            register.RegisterChart.Register = register;
            register.RegisterChart.FormClosed += RegisterChart_FormClosed;
            register.RegisterChart.Show();
        }

        private void RegisterChart_FormClosed(object sender, FormClosedEventArgs e)
        {
            (sender as ChartForm).Register.RegisterChart = null;
        }

        /// <summary>
        /// Ignores the right-clicked register and adds only the selected rows' registers to the
        /// virtual table held in the entry's Tag, then calls OnRegisterChanged on each. With
        /// nothing selected nothing is added.
        /// </summary>
        private void MenuAddConfigSet_Click(object sender, EventArgs e)
        {
            var vtab = ((sender as ToolStripMenuItem).Tag as VirtualTable);
            if (dgvTable.SelectedRows.Count > 0)
            {
                for (var i = dgvTable.SelectedRows.Count - 1; i >= 0; i--)
                {
                    var field = dgvTable.SelectedRows[i].Cells[0].Value as Field;
                    vtab.AddRegister(field.Register);
                    field.Register.OnRegisterChanged();
                }
            }
        }

        private void Menu_Click(object sender, EventArgs e)
        {
            // The option value comes back from the entry's Tag as text and is parsed as a ushort.
            // Registers of Information tables are not written.
            ushort value = ushort.Parse((sender as ToolStripMenuItem).Tag.ToString());
            RegisterItem register = registercontextMenu.Tag as RegisterItem;
            if (register.ParentTable.Type != TableTypes.Information)
                register.Value = value;
        }

        /// <summary>
        /// Title edits attach the parsing handler. Any edit of the value column is cancelled, so
        /// values change only through the dialog, keys and menu.
        /// </summary>
        private void DataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                InEditMode = true;
                dgvTable.CellParsing -= DataGridView1_CellParsing;
                dgvTable.CellParsing += DataGridView1_CellParsing;
            }
            if (e.ColumnIndex == 1)
                e.Cancel = true;
        }

        private void DataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Detaching here means only title edits, which attach it again, are parsed by this
            // handler.
            dgvTable.CellParsing -= DataGridView1_CellParsing;
            InEditMode = false;
        }

        /// <summary>
        /// Turns edited title text into the register's user title, taking the first bracketed part
        /// as the unit. For example, "Pump speed [rpm]" sets Unit to "rpm" and the title to "Pump
        /// speed " with the trailing space kept. Text without brackets leaves Unit unchanged.
        /// </summary>
        private void DataGridView1_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            string editedunit = "";
            Regex ItemRegex = new Regex(@"\[(.*?)\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Match ItemMatch = ItemRegex.Match(e.Value.ToString());
            if (ItemMatch.Success)
            {
                editedunit = ItemMatch.Value.Replace("[", "").Replace("]", "").Trim();
                e.Value = e.Value.ToString().Replace(ItemMatch.Value, "");
                GetCurrentRegister(e.RowIndex).Unit = editedunit;
            }
            var field = (Field)_Dt.Rows[e.RowIndex][0];
            field.Title = e.Value.ToString();
            GetCurrentRegister(e.RowIndex).UserTitle = field.Title;
            // The cell gets the same Field back, now updated, so column 0 keeps its type.
            // ParsingApplied stops the grid's own conversion of the text.
            e.Value = field;
            // Refreshes the value cell from the register after the title and unit change.
            _Dt.Rows[e.RowIndex][1] = field.Register.NiceValue;
            e.ParsingApplied = true;
        }

        private void DataGridView1_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            //editing caption
            if (e.ColumnIndex == 0)
            {
                dgvTable.CellParsing -= DataGridView1_CellParsing;
                dgvTable.CellParsing += DataGridView1_CellParsing;
                var c = dgvTable.Rows[e.RowIndex].Cells[0];
                c.ReadOnly = false;
                dgvTable.CurrentCell = c;
                dgvTable.BeginEdit(true);
            }

            // A middle-button double click on the value assigns the register's current value to
            // itself through the Value setter.
            if (e.ColumnIndex == 1 && e.Button == MouseButtons.Middle)
                GetCurrentRegister(e.RowIndex).Value = GetCurrentRegister(e.RowIndex).Value;
        }

        private void ToolTip1_Popup(object sender, PopupEventArgs e)
        {

        }

        private void DataGridView1_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The header row, index -1, is ignored. Any other row reports its register on every
            // mouse move over it.
            if (e.RowIndex == -1)
                return;
            var register = GetCurrentRegister(e.RowIndex);
            RowHoverEvent?.Invoke(register);
        }

        private void TableEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            //Unsubscribe from events
            _Registers.ForEach(r => r.RegisterChanged -= Register_RegisterChanged);
        }

        private void DataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {

        }

        private void DataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            if (dgvTable.CurrentRow == null)
                return;
            // Reports the current row through RowHoverEvent, the same event used for mouse
            // movement.
            var register = GetCurrentRegister(dgvTable.CurrentRow.Index);
            RowHoverEvent?.Invoke(register);
        }

        private void ContextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {

        }

        private void TableEditor_Activated(object sender, EventArgs e)
        {
            // The window title reads Group - UserTitle. It is refreshed on activation and click,
            // so a renamed table shows its new name the next time either happens.
            this.Text = _Table.Group + " - " + _Table.UserTitle;
        }

        private void TableEditor_Click(object sender, EventArgs e)
        {
            this.Text = _Table.Group + " - " + _Table.UserTitle;
        }

        private void DataGridView1_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {

        }

        private void TableEditor_Enter(object sender, EventArgs e)
        {
            // Entering the form triggers the table's PollOne.
            Table.PollOne();
        }

        private void DgvTable_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+Q copies UniqName=Value for every named register of the table, regardless of
            // selection and without the // option lines the copy menu adds.
            if (e.KeyCode == Keys.Q && e.Control)//CTRL+Q
            {
                var copied = new StringBuilder();
                foreach (var register in _Registers)
                    if (register.Name != "")
                        copied.AppendLine(register.UniqName + "=" + register.Value);
                Clipboard.SetText(copied.ToString());
            }
        }
    }
}
