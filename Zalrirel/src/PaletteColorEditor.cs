/*
 * Drop-down property-grid editor offering twelve colour swatches and a "More..." button that opens
 * a full ColorDialog, and it paints a colour preview beside the value. The selected field is
 * shared by EditValue and the click handlers. It starts as the current colour, or Black when the
 * value is not a Color. DropDownControl blocks until a handler calls CloseDropDown, and then
 * selected is returned. Closing without a click returns the starting colour.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Zalrirel
{
    public class PaletteColorEditor : UITypeEditor
    {
        Color selected = Color.Empty;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
                return value;

            // Any value that is not a Color starts the selection as Black.
            selected = (value is Color c) ? c : Color.Black;

            var panel = new FlowLayoutPanel
            {
                AutoSize = true,
                FlowDirection = FlowDirection.LeftToRight,
                WrapContents = true,
                Padding = new Padding(4)
            };

            Color[] palette =
            {
                Color.Transparent, Color.White, Color.LightGray, Color.Gray, Color.Black,
                Color.Red, Color.Orange, Color.Yellow, Color.Green,
                Color.Blue, Color.Purple,  Color.Brown
            };

            foreach (var pc in palette)
            {
                var b = new Button
                {
                    BackColor = pc,
                    Width = 26,
                    Height = 18,
                    Margin = new Padding(2),
                    FlatStyle = FlatStyle.Flat,
                    Tag = pc
                };

                b.FlatAppearance.BorderSize = 1;

                // A transparent background would show nothing, so this swatch is drawn as "Ø" on
                // the control colour. Its Tag still holds Transparent, which is what a click
                // selects.
                if (pc == Color.Transparent)
                {
                    b.Text = "Ø";
                    b.Font = new Font(b.Font.FontFamily, 6);
                    b.BackColor = SystemColors.Control;
                }

                b.Click += (s, e) =>
                {
                    selected = (Color)((Button)s).Tag;
                    editorService.CloseDropDown();
                };

                panel.Controls.Add(b);
            }

            var more = new Button
            {
                Text = "More...",
                Width = 80,
                Height = 22,
                Margin = new Padding(4)
            };

            // The colour dialog runs inside this handler, before DropDownControl returns, so its
            // choice is what EditValue returns; cancelling keeps the earlier selection.
            more.Click += (s, e) =>
            {
                editorService.CloseDropDown();
                using (var cd = new ColorDialog { Color = selected, FullOpen = true })
                {
                    if (cd.ShowDialog() == DialogResult.OK)
                        selected = cd.Color;
                }
            };

            panel.Controls.Add(more);

            editorService.DropDownControl(panel);
            // Disposing the panel also disposes the swatch buttons it contains.
            panel.Dispose();
            return selected;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context) => true;

        /// <summary>
        /// Fills the preview box with the colour and outlines it in black; a value that is not a
        /// Color is left blank.
        /// </summary>
        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value is Color c)
            {
                using (var b = new SolidBrush(c))
                {
                    e.Graphics.FillRectangle(b, e.Bounds);
                    e.Graphics.DrawRectangle(Pens.Black, e.Bounds);
                }
            }
        }
    }
}
