/*
 * Checks the Box Pro device plugin end to end: that it is registered and builds its device from
 * its map, that a plugin is still registered when one of its types cannot load, that its toolbar
 * buttons write control registers, and that the input type drives the endpoint unit. Each test
 * builds a fresh device from Plugins.NewBoxPro. The toolbar and unit tests call OnDeviceAdd first,
 * because the toolbar and the unit switching only act after it has run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using ZalrirelBox;

namespace Zalrirel.Tests
{
    public class BoxPluginTests
    {
        [Fact]
        public void PluginIsLoadedAndDeviceIsBuiltFromItsMap()
        {
            DIODevice device = Plugins.NewBoxPro();

            // Single also proves that only one registered plugin answers to WhoAmi 1000.
            var plugin = PluginLoader.DevicePlugins.Single(p => p.PluginInfo.WhoAmi == 1000);
            Assert.Equal(typeof(ZalrirelBoxDevice), plugin.PluginType);
            // Five of the plugin's files must carry bytes; a file with null or empty Content would
            // not count toward the five.
            Assert.Equal(5, plugin.PluginFiles.Count(f => f.Content != null && f.Content.Length > 0));
            // The changelog's version placeholder must have been replaced while the file was read.
            Assert.DoesNotContain("{$AssemblyFileVersion.Version}", Encoding.UTF8.GetString(plugin.PluginFiles.First(f => f.FileName == "Changelog.txt").Content));
            Assert.Contains("<CommandBank>", device.CommandBank);

            Assert.Equal(10, device.Tables.Count);
            Assert.Equal(DIODevice.TableTypes.Control, device["SystemControl.Epoh"].ParentTable.Type);
            Assert.Equal("Voltage", device["InputSettings.Input.AI0.Type"].NiceValue);
            Assert.Equal("https://cloud.zalrirel.invalid/", device.Options.Config["Web.CloudAddress"]["Address"]);
            Assert.Equal(4, device.VirtualTables[0].TableRepresentation.Registers.Count);

            // Ten words from address 100 fill the descriptor. FW 12 and HW 3 come from words 101
            // and 102. The serial joins word 104 (7) with the 32-bit number in 105 and 106 (0 ×
            // 65536 + 42 = 42), giving "7-42".
            device.Tables.First(t => t.Name == "SelfDescriptor").SetData(100, 10, new ushort[] { 1000, 12, 3, 1, 7, 0, 42, 0, 0, 0 });
            Assert.Equal("Device: Box Pro (ZB-1000) - WiFi I/O box with two analog inputs / Box Pro / FW: 12 / HW: 3 / Serial: 7-42", device.DeviceInfoText);
        }

        /// <summary>
        /// Compiles source with Mono's mcs into the library output.
        /// </summary>
        static void Compile(string output, string source, string options = "")
        {
            File.WriteAllText(output + ".cs", source);
            // Waits for mcs to exit and asserts exit code 0, so a compile error stops the test
            // here rather than at load time.
            Process mcs = StandIn.Run("mcs", "-target:library -out:" + output + " " + options + " " + output + ".cs");
            mcs.WaitForExit();
            Assert.Equal(0, mcs.ExitCode);
        }

        [Fact]
        public void PluginIsRegisteredBesideATypeThatCannotLoad()
        {
            // Missing.dll goes in its own directory so that it never lies beside OtherBox.dll.
            string elsewhere = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-missing-" + Guid.NewGuid().ToString("N"))).FullName;
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-plugin-" + Guid.NewGuid().ToString("N"))).FullName;
            Compile(Path.Combine(elsewhere, "Missing.dll"), "public class Base { }");
            // The map is embedded under the resource name OtherBox.I1001-Map.xml, and its Build
            // placeholder is filled from assembly metadata when the plugin is listed.
            File.WriteAllText(Path.Combine(elsewhere, "map.xml"), "<Device Build=\"{$AssemblyMetadata.Value}\" />");
            // Missing.dll is not beside the plugin, so its Broken type cannot load; the Build
            // metadata has no value.
            Compile(Path.Combine(dir, "OtherBox.dll"),
                "[assembly: System.Reflection.AssemblyMetadata(\"Build\", null)]\n" +
                "[Zalrirel.PluginFile(\"I1001-Map.xml\", \"Map\", Zalrirel.PluginFileAttribute.PluginFileTypes.Map)]\n" +
                "[Zalrirel.DevicePlugin(1001, \"Other box\", \"\", \"I1001-Map.xml\")]\n" +
                "public class OtherBox { }\n" +
                "public class Broken : Base { }\n",
                "-r:" + Path.Combine(elsewhere, "Missing.dll") + " -r:" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zalrirel.exe") +
                " -resource:" + Path.Combine(elsewhere, "map.xml") + ",OtherBox.I1001-Map.xml");

            // Registration must succeed even though the Broken type's base assembly cannot be
            // resolved from dir.
            PluginLoader.ListPlugins(dir);
            var plugin = PluginLoader.DevicePlugins.Single(p => p.PluginInfo.WhoAmi == 1001);
            // The null Build metadata turns the placeholder into an empty string rather than
            // leaving it in place.
            Assert.Equal("<Device Build=\"\" />", Encoding.UTF8.GetString(plugin.PluginFiles.Single().Content));
        }

        [Fact]
        public void ToolBarButtonsWriteTheirRegisters()
        {
            DIODevice device = Plugins.NewBoxPro();
            var plugin = new ZalrirelBoxDevice { Device = device };
            plugin.OnDeviceAdd();
            ToolStrip bar = plugin.ToolBarControlItems.Single();
            Assert.IsType<BoxTool>(plugin.ToolControl);

            // Reboot sets ResetProcessor to 1, and save-to-box sets Config to 2.
            bar.Items["tsReboot"].PerformClick();
            bar.Items["tsSavetoBox"].PerformClick();
            Assert.Equal(1, device["SystemControl.ResetProcessor"].Value);
            Assert.Equal(2, device["SystemControl.Config"].Value);
            bar.Items["tsSearchOW"].PerformClick();
            Assert.Equal(1, device["SystemControl.OneWireCommand"].Value);
            // Search and clear share OneWireCommand, so only the last value (3) remains.
            bar.Items["tsClearOW"].PerformClick();
            Assert.Equal(3, device["SystemControl.OneWireCommand"].Value);

            // Taken before the click, so the written epoch must fall within five seconds after it.
            long before = (long)DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            bar.Items["tsSetClock"].PerformClick();
            Assert.InRange((long)device["SystemControl.Epoh"].Value, before, before + 5);
            // Epoh spans two Modbus words, high word first. For example, 100000 is written as 1 ×
            // 65536 + 34464.
            Assert.Equal(device["SystemControl.Epoh"].Value, device["SystemControl.Epoh"].ModbusWriteValues[0] * 65536m + device["SystemControl.Epoh"].ModbusWriteValues[1]);

            // The web page opens only while WifiInfo.Connected reads 2. No web browser is here, so
            // an address that is opened comes back as Process.Start's Win32Exception.
            device.Tables.First(t => t.Name == "WifiInfo").SetData(200, 3, new ushort[] { 1, 0x7F00, 0x0001 });
            // Connected reads 1 here, so the click must return without throwing.
            bar.Items["tsOpenWebpage"].PerformClick();
            device.Tables.First(t => t.Name == "WifiInfo").SetData(200, 3, new ushort[] { 2, 0x7F00, 0x0001 });
            // Words 0x7F00 and 0x0001 give the address 127.0.0.1.
            Assert.Equal("http://127.0.0.1", device.UrlIndex);
            Assert.Throws<Win32Exception>(() => bar.Items["tsOpenWebpage"].PerformClick());
            Assert.Throws<Win32Exception>(() => bar.Items["toolStripButton1"].PerformClick());
            // Stop is called so the plugin stops reacting to later register changes.
            plugin.Stop();
        }

        [Fact]
        public void InputTypeSwitchesEndpointUnit()
        {
            DIODevice device = Plugins.NewBoxPro();
            var plugin = new ZalrirelBoxDevice { Device = device };
            plugin.OnDeviceAdd();

            // Type 1 switches only AI1's endpoint unit to mA; AI0 keeps V.
            device["InputSettings.Input.AI1.Type"].Value = 1;
            Assert.Equal("mA", device["Endpoint.AI1"].Unit);
            Assert.Equal("V", device["Endpoint.AI0"].Unit);
            device["InputSettings.Input.AI1.Type"].Value = 0;
            Assert.Equal("V", device["Endpoint.AI1"].Unit);

            plugin.Stop();
            // Once Stop has run, a type change no longer alters the unit, so AI0 stays V.
            device["InputSettings.Input.AI0.Type"].Value = 1;
            Assert.Equal("V", device["Endpoint.AI0"].Unit);
        }
    }
}
