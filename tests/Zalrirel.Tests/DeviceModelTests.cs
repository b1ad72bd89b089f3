/*
 * Checks the device model built from a small XML map. It covers saving and reopening with user
 * titles, units and key-value options, reading a saved configuration's summary without loading it
 * all, and the enum and baud-rate converters. Both tests read the same Map constant, so each gets
 * a fresh device with the same two tables.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;

namespace Zalrirel.Tests
{
    public class DeviceModelTests
    {
        /// <summary>
        /// The register at 106 has no name, and SerialNumber is Unsigned32 from 105, so it covers
        /// both 105 and 106.
        /// </summary>
        const string Map = @"<?xml version=""1.0""?>
<Device WhoAmI=""BoxPro"" Name=""Small"">
  <Tables>
    <Table Name=""DeviceSettings"" Address=""10"" Length=""2"" Type=""Configuration"">
      <Register Name=""ConfigID"" Address=""10"" />
      <Register Name=""Count"" Address=""11"" NumberFormat=""Signed16"" Unit=""pcs"" />
    </Table>
    <Table Name=""SelfDescriptor"" Address=""104"" Length=""3"" Type=""Information"">
      <Register Name=""SerialNumberPrefix"" Address=""104"" />
      <Register Name=""SerialNumber"" Address=""105"" NumberFormat=""Unsigned32"" />
      <Register Address=""106"" />
    </Table>
  </Tables>
  <KeyValues>
    <Section Name=""Web.CloudAddress""><Item Key=""Address"" Value=""http://localhost/cloud"" /></Section>
  </KeyValues>
</Device>";

        [Fact]
        public void DeviceFromMapIsSavedAndReadBack()
        {
            DIODevice device = DIODevice.Open(Map);
            Assert.Equal("http://localhost/cloud", device.Options.Config["Web.CloudAddress"]["Address"]);
            // Exists takes the section and key joined by a dot and returns false for an unknown
            // section.
            Assert.True(device.Options.Exists("Web.CloudAddress.Address"));
            Assert.False(device.Options.Exists("Web.Missing.Address"));
            device["DeviceSettings.Count"].UserTitle = "Pieces";

            // SaveText and Open must round-trip the options, the user title and the unit from the
            // map.
            DIODevice back = DIODevice.Open(device.SaveText());

            Assert.Equal("http://localhost/cloud", back.Options["Web.CloudAddress.Address"]);
            Assert.Equal("Pieces", back["DeviceSettings.Count"].UserTitle);
            Assert.Equal("pcs", back["DeviceSettings.Count"].Unit);
            // Five counts every register, including the unnamed one at 106.
            Assert.Equal(5, back.Registers.Count);
        }

        [Fact]
        public void FastReaderReadsSavedConfiguration()
        {
            DIODevice device = DIODevice.Open(Map);
            // The serial becomes 7 and 2 × 65536 + 5 = 131077, which is "7-131077".
            device.Tables[1].SetData(104, 3, new ushort[] { 7, 2, 5 });
            var config = new DIOConfiguration { Device = device };
            config.MetaData.ConfigName = "Line 1";
            config.MetaData.Note = "spare unit";
            config.LastConnection.Port = "/dev/ttyS1";
            string file = Path.Combine(Path.GetTempPath(), "fastreader-test.box");
            config.Save(file);

            // FastReader reads the summary fields straight from the saved file.
            var reader = new DIOConfiguration.FastReader(file);

            Assert.Equal("7-131077", reader.Serial);
            Assert.Equal("Line 1", reader.ConfigName);
            Assert.Equal("spare unit", reader.Note);
            // The baud rate shows as 115200 although none was set on LastConnection.
            Assert.Equal("115200 bps @ /dev/ttyS1", reader.LastConnection);
            // A missing path yields an empty string, not null or an exception.
            Assert.Equal("", new DIOConfiguration.FastReader(file).GetValue("/DIOConfiguration/Missing"));
        }

        [Fact]
        public void ConvertersShowDescriptionsAndBaudRates()
        {
            var formats = TypeDescriptor.GetConverter(typeof(DIODevice.NumberFormats));
            // Conversion goes through the enum's descriptions in both directions.
            Assert.Equal("Signed 16 bit", formats.ConvertToString(DIODevice.NumberFormats.Signed16));
            Assert.Equal(DIODevice.NumberFormats.IPAddress, formats.ConvertFromString("IP address"));
            Assert.Equal("Box Pro", EnumDescriptionTypeConverter.GetEnumDescription(DIODevice.WhoAmIs.BoxPro));

            var baud = TypeDescriptor.GetProperties(typeof(ConnectionConfig))["BaudRate"].Converter;
            Assert.True(baud.GetStandardValuesSupported());
            // Baud rates are offered as a list of uint values, and typed text converts to uint.
            Assert.Contains(115200u, baud.GetStandardValues().Cast<uint>());
            Assert.Equal(9600u, baud.ConvertFromString("9600"));
        }
    }
}
