/*
 * Holds the WiFi and network settings shown in a PropertyGrid. The grid groups them by Category
 * and edits the address fields through IpAddressEditor, which opens a text box in a drop-down and
 * accepts only dotted IPv4 text. The four static-address fields start hidden to match UseDhcp =
 * true. UpdateVisibility, called after UseDhcp changes, shows or hides them by setting each
 * field's BrowsableAttribute through reflection and then refreshing the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Zalrirel
{
    public class IpAddressEditor : UITypeEditor
    {
        private static bool IsValidIPv4(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            var parts = text.Split('.');
            if (parts.Length != 4)
                return false;

            foreach (var p in parts)
            {
                if (!int.TryParse(p, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int n))
                    return false;
                if (n < 0 || n > 255)
                    return false;

                if (p.Length > 1 && p.StartsWith("0"))
                    return false;
            }

            return true;
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context,
                                         IServiceProvider provider,
                                         object value)
        {
            // Without the grid's editor service there is no drop-down to show, so the value comes
            // back unchanged.
            var editorService = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService == null)
                return value;

            var tb = new TextBox
            {
                BorderStyle = BorderStyle.None,
                Text = value?.ToString() ?? "",
                Width = 150
            };

            // Return closes the drop-down with the typed text. Escape first puts back the starting
            // text, so the value passed in is what gets checked and returned.
            tb.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Return)
                {
                    if (e.KeyCode == Keys.Return)
                    {
                        editorService.CloseDropDown();
                        e.Handled = true;
                    }
                }
                else if (e.KeyCode == Keys.Escape)
                {
                    tb.Text = value?.ToString() ?? "";
                    editorService.CloseDropDown();
                    e.Handled = true;
                }

            };

            // DropDownControl blocks until the drop-down closes, so the text is read only
            // afterwards. Closing by clicking elsewhere keeps whatever was typed.
            editorService.DropDownControl(tb);
            string text = tb.Text;
            tb.Dispose();

            // Valid text is returned as a string whatever the type of the value passed in.
            if (IsValidIPv4(text))
                return text;

            MessageBox.Show("Invalid IP address format",
                            "Invalid value",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);

            // After the warning, the previous value is kept.
            return value;
        }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public int Order { get; }

        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }
    }
    public class WifiConfiguration
    {
        [Category("WiFi")]
        [DisplayName("SSID")]
        [Description("Wireless network name")]
        [PropertyOrder(1)]
        public string Ssid { get; set; } = "";

        [Category("WiFi")]
        [DisplayName("Security")]
        [Description("WPA2/WPA3 pre-shared key")]
        public string Psk { get; set; } = "";

        [Category("Network")]
        [DisplayName("Use DHCP")]
        [Description("Enable automatic IP configuration (DHCP)")]
        [PropertyOrder(3)]
        public bool UseDhcp { get; set; } = true;

        /// <summary>
        /// This field starts hidden because UseDhcp starts as true. UpdateVisibility changes that
        /// at run time.
        /// </summary>
        [Category("Network")]
        [DisplayName("IP Address")]
        [Description("Static IP address")]
        [PropertyOrder(4)]
        [Browsable(false)]
        [Editor(typeof(IpAddressEditor), typeof(UITypeEditor))]
        public string IpAddress { get; set; } = "192.168.1.100";

        [Category("Network")]
        [DisplayName("Subnet Mask")]
        [Description("Subnet mask")]
        [PropertyOrder(5)]
        [Browsable(false)]
        [Editor(typeof(IpAddressEditor), typeof(UITypeEditor))]
        public string SubnetMask { get; set; } = "255.255.255.0";

        [Category("Network")]
        [DisplayName("Gateway")]
        [Description("Default gateway")]
        [PropertyOrder(6)]
        [Browsable(false)]
        [Editor(typeof(IpAddressEditor), typeof(UITypeEditor))]
        public string Gateway { get; set; } = "192.168.1.1";

        [Category("Network")]
        [DisplayName("DNS Server")]
        [Description("Primary DNS server")]
        [PropertyOrder(7)]
        [Browsable(false)]
        [Editor(typeof(IpAddressEditor), typeof(UITypeEditor))]
        public string Dns { get; set; } = "8.8.8.8";

        [Category("Advanced")]
        [DisplayName("Hostname")]
        [Description("Device hostname on the network")]
        [PropertyOrder(7)]
        public string Hostname { get; set; } = "device";

        /// <summary>
        /// The grid does not change by itself when UseDhcp changes, so this must be called after
        /// each change. Refresh makes the grid read the altered attributes again.
        /// </summary>
        public void UpdateVisibility(PropertyGrid grid)
        {
            bool showStatic = !UseDhcp;

            SetBrowsable("IpAddress", showStatic);
            SetBrowsable("SubnetMask", showStatic);
            SetBrowsable("Gateway", showStatic);
            SetBrowsable("Dns", showStatic);

            grid.Refresh();
        }

        /// <summary>
        /// The flag is changed on the attribute object that TypeDescriptor returns for the
        /// property. propertyName must name a property of this class: an unknown name makes the
        /// indexer return null, and reading Attributes then throws. If neither field exists, the ?.
        /// skips SetValue and visibility stays as it was.
        /// </summary>
        private void SetBrowsable(string propertyName, bool visible)
        {
            var attr = (BrowsableAttribute)TypeDescriptor
                .GetProperties(this)[propertyName]
                .Attributes[typeof(BrowsableAttribute)];

            // .NET Framework keeps the flag in "browsable", Mono in the property's backing field.
            (typeof(BrowsableAttribute)
                .GetField("browsable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                ?? typeof(BrowsableAttribute).GetField("<Browsable>k__BackingField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                ?.SetValue(attr, visible);
        }
    }

}
