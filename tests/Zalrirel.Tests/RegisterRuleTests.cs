/*
 * Checks how a Box Pro device from Plugins.NewBoxPro turns raw 16-bit register words into typed
 * values and display text, and turns values back into words. Polls go in through SetData on a
 * named table and come out through the device indexer's Value and NiceValue. Edits go the other
 * way, into ModbusWriteValues and the RegisterSetted event. Text properties, bulk register loads,
 * generated documentation and the JSON import and export are checked on the same device model.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Zalrirel.Tests
{
    /// <summary>
    /// The register value rules of a Box Pro device, as polls and edits reach them.
    /// </summary>
    public class RegisterRuleTests
    {
        /// <summary>
        /// Finds a table by name; Single throws when no table, or more than one, has that name, so
        /// a renamed table fails the test here.
        /// </summary>
        static DIODevice.Table Table(DIODevice device, string name)
        {
            return device.Tables.Single(t => t.Name == name);
        }

        [Fact]
        public void DocumentationListsTablesAndRegisters()
        {
            // GenerateDoc writes an HTML page to this path, which is read back and searched for
            // the device title, the build revision, a table, a register, an enum choice and a data
            // format.
            string file = Path.Combine(Path.GetTempPath(), "zalrirel-doc.html");
            Plugins.NewBoxPro().GenerateDoc(file);
            string page = File.ReadAllText(file);
            Assert.Contains("<h1>Box Pro</h1>", page);
            Assert.Contains("revision " + AppInfo.AssemblyFileVersion, page);
            Assert.Contains("Inputs (Endpoint)", page);
            Assert.Contains("<td>InputSettings.Input.AI0.Type</td>", page);
            Assert.Contains("1: Current", page);
            Assert.Contains("<td>Float32BigEndian</td>", page);
        }

        [Fact]
        public void PollsCombineWordsInEveryFormat()
        {
            DIODevice device = Plugins.NewBoxPro();
            // The asserts read these fourteen words as follows: 65531 as signed 16-bit gives -5,
            // and 0xC148 0 as a big-endian float gives -12.5. 0xFFFF 0xFFFE as 32-bit gives -2,
            // 0x8000 0 0 1 gives 2^63 + 1, and 1 24525 gives 1 × 65536 + 24525 = 90061 seconds,
            // shown as 1 day 01:01:01.
            Table(device, "Endpoint").SetData(300, 14, new ushort[] { 65535, 0, 65531, 0xC148, 0, 0xFFFF, 0xFFFE, 0x8000, 0, 0, 1, 1, 24525, 6 });
            Table(device, "WifiInfo").SetData(200, 3, new ushort[] { 7, 0xC0A8, 0x0001 });

            Assert.Equal(65535, device["Endpoint.AI0"].Value);
            Assert.Equal(-5, device["Endpoint.Temperature"].Value);
            Assert.Equal(-12.5m, device["Endpoint.Power"].Value);
            Assert.Equal(-2, device["Endpoint.Balance"].Value);
            Assert.Equal(9223372036854775809m, device["Endpoint.PulseCount"].Value);
            Assert.Equal("192.168.0.1", device["WifiInfo.IPAddress"].NiceValue);
            Assert.Equal("192.168.0.1", device.CurrentIPAddress);
            Assert.Equal("Overtemperature, Sensor fault", device["Endpoint.Alarms"].NiceValue);
            Assert.Equal("7", device["WifiInfo.Connected"].NiceValue);
            Assert.Equal("-5 °C", device["Endpoint.Temperature"].NiceValue);
            Assert.Equal("1.01:01:01", device["Endpoint.Uptime"].NiceValue);
            Assert.Equal("-12.5 W", device["Endpoint.Power"].NiceValue.Replace(",", "."));
        }

        [Fact]
        public void SetValuesSplitIntoTheirWordsAndOnlyWritableOnesAreWritten()
        {
            DIODevice device = Plugins.NewBoxPro();
            var written = new List<DIODevice.RegisterChangedEventArgs>();
            // Every RegisterSetted event is kept in order, so written[0] and written[1] are the
            // first and second writes that raised one.
            device.RegisterSetted += (s, e) => written.Add(e);

            // 100000 = 1 × 65536 + 34464, so the value splits into the words 1 and 34464, high
            // word first.
            device["SystemControl.Epoh"].Value = 100000;
            // Each octet becomes one byte, two per word: 10.1 gives 0x0A01 and 2.3 gives 0x0203.
            device.IPAddress = "10.1.2.3";
            device["Endpoint.Balance"].Value = -2;

            Assert.Equal(new ushort[] { 1, 34464 }, written[0].ModbusWriteValues);
            Assert.Equal(new ushort[] { 0x0A01, 0x0203 }, written[1].ModbusWriteValues);
            Assert.Equal("10.1.2.3", device.IPAddress);
            // The three writes raised only two events, because the Endpoint.Balance write raised
            // none. Its words are still worked out below, as the 32-bit two's complement of -2.
            Assert.Equal(2, written.Count);
            Assert.Equal(new ushort[] { 0xFFFF, 0xFFFE }, device["Endpoint.Balance"].ModbusWriteValues);

            // 4294967298 = 2^32 + 2, so as four words, high word first, it is 0, 1, 0, 2.
            device["Endpoint.PulseCount"].Value = 4294967298m;
            Assert.Equal(new ushort[] { 0, 1, 0, 2 }, device["Endpoint.PulseCount"].ModbusWriteValues);
            // 1.0 as a 32-bit float is 0x3F800000, which splits into 0x3F80 and 0.
            device["Endpoint.Power"].Value = 1.0m;
            Assert.Equal(new ushort[] { 0x3F80, 0 }, device["Endpoint.Power"].ModbusWriteValues);
        }

        [Fact]
        public void TextRegistersAndCommands()
        {
            DIODevice device = Plugins.NewBoxPro();
            device.DeviceName = "Pump";
            // The name is packed two ASCII characters per word, with the first character in the
            // high byte. "Pu" is 0x5075, "mp" is 0x6D70, and the next word is 0.
            Assert.Equal(new decimal[] { 0x5075, 0x6D70, 0 }, Enumerable.Range(0, 3).Select(i => device["DeviceName.Name" + i].Value));
            Assert.Equal("Pump", device.DeviceName);
            device.SSID = "Plant WiFi";
            Assert.Equal("Plant WiFi", device.SSID);

            // Writes raw values by address: 400 carries the config ID and 601 the AI1 input type.
            // 65000 is no register of the device, so the indexer returns a placeholder for it.
            device.SetRegisters(new Dictionary<int, int> { { 400, 12 }, { 601, 1 }, { 65000, 5 } });
            Assert.False(device[(uint)65000].SampleTimerEnabled, "the placeholder of an unknown address runs a sample timer");
            Assert.Equal(12, device.ConfigID);
            Assert.Equal(12, device.Metadata.ConfigID);
            // TextCommands lists settings as name=value lines, with the value's enum name on a //
            // line above, here type 1 shown as Current.
            Assert.Contains("//Current" + System.Environment.NewLine + "InputSettings.Input.AI1.Type=1", device.TextCommands);

            string json = device.RegistersJSON.ToJSON();
            Assert.Contains("{\"name\":\"Endpoint.AI0\",\"title\":\"Analog input 0\",\"addr\":300,", json);
            // A "value" key gives an item of type Value, and a "rawvalue" key gives one of type
            // RawValue.
            var items = DataHelpers.ItemFromJSON("[{\"key\":\"Endpoint.AI0\",\"value\":12.5},{\"key\":\"Endpoint.AI1\",\"rawvalue\":3}]");
            Assert.Equal(DataHelpers.Item.DataTypes.Value, items[0].DataType);
            Assert.Equal(12.5m, items[0].Value);
            Assert.Equal(DataHelpers.Item.DataTypes.RawValue, items[1].DataType);
        }
    }
}
