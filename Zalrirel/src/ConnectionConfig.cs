/*
 * Holds the settings for one Modbus link, either a serial line or a TCP address plus a slave
 * address, and keeps a static list of them for the whole process. Attributes on the properties
 * shape two outputs at once: the XML written by XmlSerializer, where most settings become
 * attributes, and the property grid, where converters supply the choices. ComPortConverter offers
 * the serial ports found on the machine, and BaudRateConverter offers a fixed rate list. Open
 * reads back one XML element, while Load reads back the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO.Ports;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Management;
using System.Drawing.Design;

namespace Zalrirel
{
    /// <summary>
    /// One saved connection; Devices holds the list written by Save and read back by Load, and
    /// ToString and ConnectionConfigConverter share an eight-field, semicolon-separated text form.
    /// </summary>
    [Serializable]
    [TypeConverterAttribute(typeof(ConnectionConfigConverter))]
    public class ConnectionConfig
    {
        /// <summary>
        /// These are the only rates BaudRateConverter offers in the grid; DefaultBaudrate is one of
        /// them, so a new instance shows a valid choice.
        /// </summary>
        public static readonly List<uint> Baudrates = new List<uint>() { 4800, 9600, 14400, 19200, 38400, 57600, 115200, 256000 };
        public static readonly uint DefaultBaudrate = 115200;

        /// <summary>
        /// Static and shared by all code; Load assigns a new list, so a reference taken before Load
        /// keeps pointing at the old one.
        /// </summary>
        public static List<ConnectionConfig> Devices = new List<ConnectionConfig>();

        /// <summary>
        /// Built fresh on every get, running a WMI query each time; keys are port names and values
        /// are descriptions. For example, a caption of "USB Serial Port (COM3)" becomes "USB Serial
        /// Port ()" once the port name is removed, and then "USB Serial Port".
        /// </summary>
        public static Dictionary<string, string> ComPorts
        {
            get
            {
                bool success = false;
                // default init
                Dictionary<string, string> destList = new Dictionary<string, string>();
                // Sorted by the number after "COM", so COM10 follows COM9; a name not in the form
                // COMn makes Convert.ToInt32 throw.
                List<string> portList = SerialPort.GetPortNames().OrderBy(port => Convert.ToInt32(port.Replace("COM", string.Empty))).ToList();
                // add Friendlyname
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
                {
                    // Materialized once so that the loop below can scan the WMI rows for every
                    // port without querying again.
                    List<ManagementBaseObject> res = searcher.Get().Cast<ManagementBaseObject>().ToList();
                    foreach (string port in portList)
                    {
                        // Reset for each port, so a match found for an earlier port cannot
                        // suppress the fallback for this one.
                        success = false;
                        for (int i = 0; i < res.Count; i++)
                        {
                            if (port == res[i]["DeviceID"].ToString())
                            {
                                // Removes the port name and the empty "()" left behind from the
                                // WMI caption; ports WMI does not list keep their own name as the
                                // description.
                                string info = res[i]["Caption"].ToString().Replace(port, "").Replace("()", "").Trim();
                                destList[port] = info;
                                success = true;
                                break;
                            }
                        }

                        // The port name is used as its own description when no WMI row has a
                        // matching DeviceID.
                        if (success == false)
                            destList[port] = port;
                    }
                }
                // return
                return destList;
            }
        }

            #region Serializing
        /// <summary>
        /// FileMode.Create overwrites any existing file, and the whole static list is written every
        /// time.
        /// </summary>
        public static void Save(string file)
        {
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<ConnectionConfig>));
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                xs.Serialize(fs, Devices);
            }
        }

        public static void Load(string file)
        {
            if (File.Exists(file))
            {
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(System.Collections.Generic.List<ConnectionConfig>));
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    // Replaces the whole list; a missing file leaves Devices as it was.
                    Devices = (System.Collections.Generic.List<ConnectionConfig>)xs.Deserialize(fs);
                }
            }
        }


        /// <summary>
        /// Handshake, RtsEnable, DtrEnable, ReadTimeout and Description are not written, so a round
        /// trip through the converter resets them. With COM3, no IP address, 115200 baud, slave 1,
        /// 8 data bits, no parity, two stop bits and no hotlist entries, the result is
        /// "COM3;;115200;1;8;0;2;".
        /// </summary>
        public override string ToString()
        {
            // Field order must match ConnectionConfigConverter.ConvertFrom; the enums are written
            // as numbers, and the IP addresses are joined by '|', so no field may contain ';'.
            return String.Format("{0};{1};{2};{3};{4};{5};{6};{7}", this.Port, this.IPAddress.Trim(), this.BaudRate, this.SlaveAddress, (uint)this.DataBits, (uint)this.Parity, (uint)this.StopBits, String.Join("|", this.IPAddresses.ToArray()));
        }


        [Browsable(false)]
        public string Key { get { return (this.Port + this.IPAddress + this.SlaveAddress.ToString() + this.BaudRate.ToString()).Replace(" ", "").Replace(".", ""); } }

        /// <summary>
        /// The IP address is preferred over the port; a description adds a suffix, so COM3 with the
        /// description Pump shows as "COM3 - #Pump".
        /// </summary>
        [Browsable(false)]
        public string DisplayName { get { return (this.IPAddress == "" ? this.Port : this.IPAddress) + (this.Description == "" ? "" : " - #" + this.Description); } }

        [Browsable(false)]
        public string DisplayName2 { get { return (this.IPAddress == "" ? this.Port : this.IPAddress); } }

        /// <summary>
        /// Returns null on any deserialization failure instead of throwing.
        /// </summary>
        public static ConnectionConfig Open(string serialized)
        {
            try
            {
                // Expects a single ConnectionConfig element, not the list format that Save writes.
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ConnectionConfig));
                StringReader reader = new StringReader(serialized);
                ConnectionConfig result = (ConnectionConfig)serializer.Deserialize(reader);
                reader.Close();
                reader.Dispose();
                reader = null;
                return result;
            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion

        /// <summary>
        /// XmlIgnore keeps this flag out of saved files, so after Load or Open it is always false.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool Exists { get; set; } = false;

        /// <summary>
        /// ComPortConverter limits grid input to ports currently detected, but a loaded file can
        /// still hold a port that is no longer present.
        /// </summary>
        [Browsable(true)]
        [TypeConverterAttribute(typeof(ComPortConverter))]
        [DisplayName("Communication Port")]
        [XmlAttribute("Port")]
        public string Port { get; set; }


        [DisplayName("Parity")]
        [XmlAttribute("Parity")]
        public Parity Parity { get; set; }

        [DisplayName("RTS enable")]
        [XmlAttribute("RtsEnable")]
        public bool RtsEnable { get; set; }

        [DisplayName("DTR enable")]
        [XmlAttribute("DtrEnable")]
        public bool DtrEnable { get; set; }

        [DisplayName("Handshake")]
        [XmlAttribute("Handshake")]
        public Handshake Handshake{ get; set; }

        /// <summary>
        /// Not marked XmlAttribute, so the list is saved as child elements; the editor type is
        /// resolved by name at design time.
        /// </summary>
        [Description("Add IP addresses to hotlist")]
        [Editor("System.Windows.Forms.Design.StringCollectionEditor,System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("IP Addressess")]
        public List<string> IPAddresses { get; set; } = new List<string>();

        [Browsable(false)]
        public string Description { get; set; } = "";

        /// <summary>
        /// A non-empty value makes CommunicationHandler.Connect use TCP instead of the serial port.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Modbus TCP Device")]
        [XmlAttribute("IPAddress")]
        public string IPAddress { get; set; } = "";


        /// <summary>
        /// A byte, so the value is limited to 0 through 255.
        /// </summary>
        [DisplayName("Slave Address")]
        [XmlAttribute("SlaveAddress")]
        public byte SlaveAddress { get; set; } = 1;

        [Browsable(true)]
        [TypeConverterAttribute(typeof(BaudRateConverter))]
        [DisplayName("Baudrate")]
        [XmlAttribute("BaudRate")]
        public uint BaudRate { get; set; } = DefaultBaudrate;

        [DisplayName("Databits")]
        [XmlAttribute("DataBits")]
        public int DataBits { get; set; } = 8;

        [DisplayName("Stopbits")]
        [XmlAttribute("StopBits")]
        public StopBits StopBits { get; set; } = StopBits.Two;

        /// <summary>
        /// Milliseconds; CommunicationHandler applies it only to the serial port.
        /// </summary>
        [DisplayName("Readtimeout")]
        [XmlAttribute("ReadTimeout")]
        public int ReadTimeout { get; set; } = 1000;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances in Save, Load and
        /// Open.
        /// </summary>
        public ConnectionConfig() { }

        /// <summary>
        /// Copies only the serial line settings; port, IP address, slave address and baud rate keep
        /// their defaults.
        /// </summary>
        public ConnectionConfig(ConnectionConfig other)
        {
            this.DataBits = other.DataBits;
            this.Parity = other.Parity;
            this.StopBits = other.StopBits;
            this.Handshake = other.Handshake;
            this.RtsEnable = other.RtsEnable;
            this.DtrEnable = other.DtrEnable;
            this.ReadTimeout = other.ReadTimeout;
        }
    }

    /// <summary>
    /// Lets a string produced by ToString be turned back into a ConnectionConfig. For
    /// "COM3;;9600;2;8;2;1;" the result is port COM3, an empty IP address, 9600 baud, slave 2, 8
    /// data bits, Parity.Even and StopBits.One. IPAddresses becomes a list holding one empty
    /// string, because splitting "" yields one element.
    /// </summary>
    public class ConnectionConfigConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string s = value as string;
            // Any non-empty text with the wrong field count, or a field that fails to parse, gives
            // a default ConnectionConfig instead of an error.
            if (s != null && !String.IsNullOrWhiteSpace(s))
            {
                // Splitting on every ';' means a field that contains one changes the count, which
                // then falls through to the default instance.
                string[] split = s.Split(';');
                if (split.Length == 8)
                {
                    try
                    {
                        return new ConnectionConfig
                        {
                            Port = split[0],
                            IPAddress = split[1],
                            BaudRate = UInt32.Parse(split[2]),
                            SlaveAddress = Byte.Parse(split[3]),
                            DataBits = int.Parse(split[4]),
                            Parity = (Parity)UInt32.Parse(split[5]),
                            StopBits = (StopBits)UInt32.Parse(split[6]),
                            IPAddresses = split[7].Split('|').ToList(),
                        };
                    }
                    catch (Exception)
                    {
                        return new ConnectionConfig();
                    }
                }
                else
                {
                    return new ConnectionConfig();
                }
            }
            // Null, whitespace or non-string input reaches the base TypeConverter, which throws
            // NotSupportedException for values it cannot handle.
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Values come from the keys of ConnectionConfig.ComPorts, so each time the list is opened, the
    /// ports are enumerated and WMI is queried again.
    /// </summary>
    public class ComPortConverter : System.ComponentModel.StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive, so the property grid only offers the ports currently found and no typed name.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;

        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ConnectionConfig.ComPorts.Select(c => c.Key).ToList());
        }

    }

    /// <summary>
    /// Because the list is exclusive, only the eight rates in ConnectionConfig.Baudrates can be
    /// picked in the grid, though XML or converter text may still carry other values.
    /// </summary>
    public class BaudRateConverter : UInt32Converter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(ConnectionConfig.Baudrates);
        }
    }

}
