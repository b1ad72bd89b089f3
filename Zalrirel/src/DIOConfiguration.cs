/*
 * Saves and loads a device configuration as XML through XmlSerializer, using short element and
 * attribute names. Save first calls CopyRegisters to copy the live device's registers, tables and
 * virtual tables into serializable lists, then writes the file as UTF-8. Open and OpenXML
 * deserialize a configuration and return null on any failure; RestoreRegisters then pushes the
 * loaded lists back onto the device. RestoreRegisters needs _Device to be set, either by the
 * WhoAmI setter during deserialization or through the Device property. FastReader reads a few
 * values straight from a saved file by XPath, without deserializing the whole configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace Zalrirel
{
    public class DIOConfiguration
    {
        /// <summary>
        /// The XPath strings here follow the serializer names below (aa/bb for registers, a for
        /// address, f for value), so renaming those attributes breaks these lookups.
        /// </summary>
        public class FastReader : XPathReader
        {
            public string LastConnection
            {
                get
                {
                    // The baud rate comes first, then the port: port P and baud 9600 give "9600
                    // bps @ P".
                    return string.Format("{1} bps @ {0}", GetValue("/DIOConfiguration/LastConnection/@Port")
                        , GetValue("/DIOConfiguration/LastConnection/@BaudRate"));
                }
            }

            public string ConfigName
            {
                get
                {
                    return string.Format("{0}", GetValue("/DIOConfiguration/MetaData/@ConfigName"));
                }
            }
            public string Note
            {
                get
                {
                    return string.Format("{0}", GetValue("/DIOConfiguration/MetaData/Note"));
                }
            }

            public string DeviceName
            {
                get
                {
                    return string.Format("{0}", GetValue("/DIOConfiguration/MetaData/@DeviceName"));
                }
            }
            public string ConfigID
            {
                get
                {
                    return string.Format("{0}", GetValue("/DIOConfiguration/MetaData/@ConfigID"));
                }
            }

            public string Serial
            {
                get
                {
                    // Register 105 is the high 16 bits and 106 the low 16 bits: 105=1 and 106=2
                    // give 1*65536+2=65538. The raw value of register 104 and a hyphen go in
                    // front, e.g. "7-65538".
                    int ser32 = GetValueAsInt("/DIOConfiguration/aa/bb[@a='105']/@f") * 65536
                        + GetValueAsInt("/DIOConfiguration/aa/bb[@a='106']/@f");

                    return string.Format("{0}-{1}", GetValue("/DIOConfiguration/aa/bb[@a='104']/@f"),
                        ser32);

                }
            }
            public FastReader(string filename) : base(filename) { }

        }

        /// <summary>
        /// The WhoAmI and Device setters keep _WhoAmI and _Device in step.
        /// </summary>
        int _WhoAmI = 0;
        DIODevice _Device;

        /// <summary>
        /// Serialized as &lt;aa&gt;&lt;bb a=.. f=.. b=../&gt;&lt;/aa&gt;, which FastReader.Serial
        /// reads directly.
        /// </summary>
        [XmlArray("aa"), XmlArrayItem("bb")]
        public List<RegisterValue> RegisterValues { get; set; }

        [XmlArray("t"), XmlArrayItem("ta")]
        public List<TableInfo> TableInfos { get; set; }
        /// <summary>
        /// There is no XmlIgnore here, so node states are saved and loaded along with the rest.
        /// </summary>
        List<DeviceBrowser.NodeState> _NodeStates = new List<DeviceBrowser.NodeState>();
        public List<DeviceBrowser.NodeState> NodeStates { get { return _NodeStates; } set { _NodeStates = value; } }


        public class TableInfo
        {
            [XmlAttribute("n")]
            public string Name { get; set; } = "";

            [XmlAttribute("p")]
            public int PollTime { get; set; }
            [XmlAttribute("c")]
            public string Title { get; set; } = "";
            public override string ToString()
            {
                return Name + " " + Title;
            }
        }
        public class RegisterValue
        {
            [XmlAttribute("a")]
            public uint Address { get; set; }

            [XmlAttribute("f")]
            public UInt16 Value { get; set; }

            [XmlAttribute("b")]
            public string Key { get; set; } = "";

            [XmlAttribute("c")]
            public string Title { get; set; } = "";

            [XmlAttribute("e")]
            public string Unit { get; set; } = "";
            [XmlAttribute("n")]
            public string Note { get; set; } = "";

            /// <summary>
            /// XmlSerializer calls these ShouldSerialize methods and leaves out empty Note, Title
            /// and Unit attributes. After loading, a missing attribute keeps its "" default.
            /// </summary>
            public bool ShouldSerializeNote() => Note != "";
            public bool ShouldSerializeTitle() => Title != "";
            public bool ShouldSerializeUnit() => Unit != "";

            public override string ToString()
            {
                return Key + ": " + Value.ToString();
            }
        }

        [XmlAttribute("WhoAmI")]
        public Int32 WhoAmI
        {
            get
            {
                return _WhoAmI;
            }
            // XmlSerializer runs this setter when it reads the WhoAmI attribute. It replaces any
            // existing device with a new DIODevice built from the value cast to WhoAmIs, so
            // changes made to the previous device are dropped.
            set
            {
                _WhoAmI = value;
                _Device = null;
                _Device = new DIODevice((DIODevice.WhoAmIs)value);
            }
        }

        [XmlAttribute("Serial")]
        public string Serial { get; set; } = "";

        [XmlIgnore]
        public DIODevice Device
        {
            get { return _Device; }
            // Takes the device's WhoAmI, sets its metadata ConfigName to the device name, and
            // replaces MetaData with a descriptor built from that metadata. A null value throws
            // when _Device.WhoAmI is read.
            set
            {
                _Device = value;
                _WhoAmI = (int)_Device.WhoAmI;
                _Device.Metadata.ConfigName = _Device.Name;
                MetaData = new MetaDataDescriptor(_Device.Metadata);
            }
        }

        public MetaDataDescriptor MetaData { get; set; }

        public List<FormData> Forms { get; set; } = new List<FormData>();

        public ConnectionConfig LastConnection { get; set; } = new ConnectionConfig();

        public DIOConfiguration() { }

        /// <summary>
        /// Returns null when the file is missing or cannot be deserialized. In the second case it
        /// writes the file name and the exception messages to the console.
        /// </summary>
        public static DIOConfiguration Open(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }

            try
            {
                var ser = new XmlSerializer(typeof(DIOConfiguration));

                using (TextReader reader = new StreamReader(filename))
                {
                    return (DIOConfiguration)ser.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("In " + filename + ":");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.InnerException?.Message);
                return null;
            }
        }

        /// <summary>
        /// Snapshots the current device into the serializable lists. It does nothing when no device
        /// is set.
        /// </summary>
        void CopyRegisters()
        {
            if (_Device != null)
            {
                RegisterValues?.Clear();
                RegisterValues = new List<RegisterValue>();
                foreach (DIODevice.RegisterItem r in _Device.Registers)
                {
                    RegisterValue rv = new RegisterValue
                    {
                        Address = r.Address,
                        Key = r.UniqName,
                        Value = r.PollValue,
                        Unit = r.Unit,
                        Note = r.Note
                    };
                    if (r.HasUserTitle)
                    {
                        rv.Title = r.UserTitle;
                    }
                    RegisterValues.Add(rv);
                }
                // After this call the saved order is the reverse of the device's register
                // enumeration order.
                RegisterValues.Reverse();

                TableInfos?.Clear();
                TableInfos = new List<TableInfo>();
                foreach (DIODevice.Table t in _Device.Tables)
                {
                    // Virtual tables are not stored as TableInfo. They go to VirtualTables below
                    // as a title plus the unique names of their registers.
                    if (t.Type == DIODevice.TableTypes.VirtualTable)
                        continue;

                    TableInfo ti = new TableInfo
                    {
                        Title = t.UserTitle,
                        PollTime = t.PollInterval,
                        Name = t.Name
                    };
                    TableInfos.Add(ti);
                }


                VirtualTables?.Clear();
                _Device.VirtualTables.ForEach(vt =>
                {
                    VirtualTableInfo vti = new VirtualTableInfo();
                    vti.Name = vt.TableRepresentation.UserTitle;
                    vti.Registers.AddRange(vt.TableRepresentation.Registers.Select(r => r.UniqName));
                    VirtualTables.Add(vti);
                });

                // The device's serial text overwrites whatever Serial held before.
                Serial = _Device.SerialText;
            }
        }

        /// <summary>
        /// Needs _Device, TableInfos, RegisterValues and VirtualTables to be non-null. Table titles
        /// and poll times are applied first, then register values, then virtual tables are rebuilt,
        /// and metadata is applied last.
        /// </summary>
        public void RestoreRegisters()
        {
            foreach (TableInfo table in TableInfos)
            {
                var foundInDevice = _Device.Tables.FirstOrDefault(r => r.Name == table.Name && r.Type != DIODevice.TableTypes.VirtualTable);
                // A saved table is skipped if no non-virtual device table has its name, or if the
                // matching table has zero length.
                if (foundInDevice != null && foundInDevice.Length != 0)
                {
                    if (foundInDevice.Title != table.Title)
                    {
                        foundInDevice.UserTitle = table.Title;
                    }
                    foundInDevice.PollInterval = table.PollTime;
                }
            }

            // Every virtual table is dropped from the device's table list. The ones in
            // VirtualTables are added back later by PullUpVirtualTables.
            _Device.Tables.RemoveAll(r => r.Type == DIODevice.TableTypes.VirtualTable);

            foreach (RegisterValue r in RegisterValues)
            {
                // Registers whose parent table is virtual are skipped. A register with no parent
                // table gets null from ?., which is not VirtualTable, so it is updated. Each
                // access uses the device indexer with the saved address.
                if(_Device[r.Address].ParentTable?.Type != DIODevice.TableTypes.VirtualTable)
                {
                    _Device[r.Address].UserTitle = r.Title;
                    _Device[r.Address].PollValue = r.Value;
                    _Device[r.Address].Unit = r.Unit;
                    _Device[r.Address].Note = r.Note;
                    _Device[r.Address].PollValue = r.Value;
                }
            }

            // If the configuration has no virtual tables, the device's existing VirtualTables list
            // is left unchanged.
            if(VirtualTables.Count > 0)
            {
                _Device.VirtualTables.Clear();
                VirtualTables.ForEach(v =>
                {
                    DIODevice.VirtualTable vt = new DIODevice.VirtualTable()
                    {
                        Name = v.Name,
                    };
                    vt.Registers.AddRange(v.Registers);
                    _Device.VirtualTables.Add(vt);
                });
                _Device.PullUpVirtualTables();
            }



            // The device gets a new MetaDataDescriptor built from MetaData rather than the same
            // object reference.
            _Device.Metadata = new MetaDataDescriptor(MetaData);
        }

        /// <summary>
        /// CopyRegisters runs first so the file matches the device's current state. Any existing
        /// file is overwritten.
        /// </summary>
        public void Save(string filename)
        {
            CopyRegisters();
            var ser = new XmlSerializer(typeof(DIOConfiguration));

            TextWriter writer = new StreamWriter(filename, false, Encoding.UTF8);
            ser.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// Serialized as &lt;cs&gt;&lt;csi n=..&gt;&lt;r&gt;&lt;n&gt;register
        /// name&lt;/n&gt;...&lt;/r&gt;&lt;/csi&gt;&lt;/cs&gt;, one entry per virtual table.
        /// </summary>
        [XmlArray("cs"), XmlArrayItem("csi")]
        public List<VirtualTableInfo> VirtualTables { get; set; } = new List<VirtualTableInfo>();

        public class VirtualTableInfo
        {
            [XmlAttribute("n")]
            public string Name { get; set; } = "";

            [XmlArray("r"), XmlArrayItem("n")]
            public List<string> Registers { get; set; } = new List<string>();

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Parses from a string instead of a file. On failure it writes the full exception text to
        /// exc.log in the current working directory and returns null.
        /// </summary>
        public static DIOConfiguration OpenXML(string xmlcontent)
        {
            try
            {
                var ser = new XmlSerializer(typeof(DIOConfiguration));
                TextReader reader = new StringReader(xmlcontent);
                DIOConfiguration conf = (DIOConfiguration)ser.Deserialize(reader);
                reader.Close();
                return conf;
            }
            catch (Exception e)
            {
                File.WriteAllText("exc.log", e.ToString());
                return null;
            }
        }
    }
}
