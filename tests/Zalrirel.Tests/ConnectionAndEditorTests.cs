/*
 * Checks how connection settings are saved, loaded and read back from text and XML, and how the
 * property-grid converters and editors behave. ConnectionConfig.Devices is a static list, so the
 * first test replaces it, saves it and clears it before loading, which proves that Load alone
 * refills it. TemplateConverter.DataList is also static and is cleared before use. The WiFi part
 * checks that UpdateVisibility changes which properties the converter reports when DHCP is
 * switched off and on.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Zalrirel.Tests
{
    public class ConnectionAndEditorTests
    {
        [Fact]
        public void ConnectionsAreSavedLoadedAndReadFromText()
        {
            var serial = new ConnectionConfig { Port = "/dev/ttyUSB0", BaudRate = 9600, SlaveAddress = 3, Parity = Parity.Even, StopBits = StopBits.One };
            var tcp = new ConnectionConfig { Port = "", IPAddress = "127.0.0.1", IPAddresses = { "127.0.0.1", "127.0.0.2" } };
            // Holds one serial and one TCP entry, so the round trip covers both kinds.
            ConnectionConfig.Devices = new System.Collections.Generic.List<ConnectionConfig> { serial, tcp };
            string file = Path.Combine(Path.GetTempPath(), "zalrirel-connections.xml");
            ConnectionConfig.Save(file);
            // Clearing the list means any entries seen afterwards can only have come from the
            // file.
            ConnectionConfig.Devices = null;
            ConnectionConfig.Load(file);
            // Keys compared in order show that Load keeps the saved order.
            Assert.Equal(new[] { serial.Key, tcp.Key }, ConnectionConfig.Devices.Select(d => d.Key));
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, ConnectionConfig.Devices[1].IPAddresses);

            var converter = TypeDescriptor.GetConverter(typeof(ConnectionConfig));
            // Converting a config to its text and back must keep every field, Parity included.
            var back = (ConnectionConfig)converter.ConvertFrom(serial.ToString());
            Assert.Equal(serial.ToString(), back.ToString());
            Assert.Equal(Parity.Even, back.Parity);
            // A text with an empty field is still accepted. Port comes back null and BaudRate
            // falls back to DefaultBaudrate instead of 9600.
            var fallback = (ConnectionConfig)converter.ConvertFrom("/dev/ttyUSB0;;9600");
            Assert.Null(fallback.Port);
            Assert.Equal(ConnectionConfig.DefaultBaudrate, fallback.BaudRate);

            var writer = new StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(ConnectionConfig)).Serialize(writer, tcp);
            // Open reads a single serialized config. For a TCP config the DisplayName is its IP
            // address.
            Assert.Equal("127.0.0.1", ConnectionConfig.Open(writer.ToString()).DisplayName);
            // Truncated XML makes Open return null instead of throwing.
            Assert.Null(ConnectionConfig.Open("<ConnectionConfig"));
        }

        [Fact]
        public void PropertyGridConvertersAndEditors()
        {
            var table = new DIODevice.Table();
            // EnablePoll's converter accepts "Yes" and "No" as well as "True".
            var poll = TypeDescriptor.GetProperties(table)["EnablePoll"].Converter;
            Assert.Equal(true, poll.ConvertFrom("Yes"));
            Assert.Equal(false, poll.ConvertFrom("No"));
            Assert.Equal(true, poll.ConvertFrom("True"));

            // DataList is shared across tests, so it is cleared before it is filled with known
            // values.
            TemplateConverter.DataList.Clear();
            TemplateConverter.DataList.AddRange(new[] { "gauge", "switch" });
            var template = TypeDescriptor.GetProperties(typeof(DIODevice.RegisterItem))["ClassName"].Converter;
            Assert.Equal(new[] { "gauge", "switch" }, template.GetStandardValues().Cast<string>());
            // The list is not exclusive, so the grid also accepts a class name that is not in it.
            Assert.False(template.GetStandardValuesExclusive());

            var wifi = new WifiConfiguration();
            var browsable = new Attribute[] { BrowsableAttribute.Yes };
            // With DHCP on by default, the four address properties are hidden.
            Assert.Equal(new[] { "Ssid", "UseDhcp", "Hostname", "Psk" },
                new WifiConfigConverter().GetProperties(null, wifi, browsable).Cast<PropertyDescriptor>().Select(p => p.Name));

            using (var grid = new PropertyGrid { SelectedObject = wifi })
            {
                wifi.UseDhcp = false;
                wifi.UpdateVisibility(grid);
                // After DHCP is turned off and UpdateVisibility runs, the address fields appear
                // between UseDhcp and Hostname.
                Assert.Equal(new[] { "Ssid", "UseDhcp", "IpAddress", "SubnetMask", "Gateway", "Dns", "Hostname", "Psk" },
                    new WifiConfigConverter().GetProperties(null, wifi, browsable).Cast<PropertyDescriptor>().Select(p => p.Name));
                wifi.UseDhcp = true;
                wifi.UpdateVisibility(grid);
                // Turning DHCP back on must hide IpAddress again for TypeDescriptor as well.
                Assert.DoesNotContain("IpAddress", TypeDescriptor.GetProperties(wifi, browsable).Cast<PropertyDescriptor>().Select(p => p.Name));
            }
        }
    }
}
