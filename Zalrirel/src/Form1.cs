/*
 * Shows a device's registers in a grid. Setting Device binds each register with a non-empty Name
 * through a BindingSource and adds text columns only for RegisterItem properties listed in field.
 * The Refresh button rebuilds the list from the stored device.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
namespace Zalrirel
{
    public partial class Form1 : Form
    {
        BindingSource bs = new BindingSource();




        public DIODevice Device
        {
            set
            {
                bs.DataSource = typeof(DIODevice.RegisterItem);
                // Registers with an empty Name are left out, both here and on refresh.
                value.Registers.ForEach(r => { if (r.Name != "") { bs.Add(r); } });
                _Device = value;
                dataGridView1.AutoGenerateColumns = false;
                
                foreach (var c in typeof(DIODevice.RegisterItem).GetProperties())
                {                  
                    // AutoGenerateColumns is off, so only the properties named in field get a
                    // column.
                    if (field.Contains(c.Name))
                        dataGridView1.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = c.Name, DataPropertyName = c.Name });                     
                }

                dataGridView1.DataSource = bs;
            }
        }
        List<string> field = new List<string> { "Name","Description","ClassName","Title","UserTitle","Address", "UniqueName" };
        


        

        private DIODevice _Device = null;

        public Form1()
        {
            InitializeComponent();
        }

        private void ToolStripButton1_Click(object sender, EventArgs e)
        {
            // Clearing first keeps each register from appearing twice, and Device must have been
            // set before this runs.
            bs.Clear();
            _Device.Registers.ForEach(r => { if (r.Name != "") { bs.Add(r); } });
        }
    }
}
