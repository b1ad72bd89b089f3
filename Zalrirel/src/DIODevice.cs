/*
 * Models a bus device as tables of 16-bit registers, loaded from a map XML with XmlSerializer and
 * saved back to XML the same way. The WhoAmI constructor deserializes the map chosen by plugin or
 * custom file and copies its option lists, tables and virtual tables into this device. It then
 * resolves the register names held by each virtual table and pushes the slave ID down to every
 * table and register. Each Table polls on its own timer by raising OnTablePollEvent with its
 * address, length and read function. SetData turns the words that come back into PollValue
 * updates, which decode into Value and raise RegisterChanged; the device relays that event.
 * Setting Value encodes into ModbusValue words and raises RegisterSetted, and the string
 * properties pack text two bytes per register, high byte first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Timers;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Zalrirel
{
    /// <summary>
    /// These are DIO box and expander device classes.
    /// It can hold VirtualTables, which are just fake tables with no data of their own but contains registers from Tables.
    /// </summary>
    [Serializable]
    [XmlRoot("Device")]
    public class DIODevice
    {
        /// <summary>
        /// Signature shared by OnConnect and OnDisconnect; handlers get no arguments, so they must
        /// read any device state they need from the device itself.
        /// </summary>
        public delegate void ConnectionEventDelegate();
        /// <summary>
        /// Chosen per table in TableReadFunction and TableWriteFunction and copied onto each
        /// register by the table's add handler; poll and change event arguments carry these values
        /// so a handler can pick the bus operation. None (0) is also the value a register holds
        /// when no table has stamped it.
        /// </summary>
        public enum TableHandleFunctions
        {
            None = 0,
            ReadCoils = 1,
            ReadHoldingRegister = 2,
            ReadInputRegister = 3,
            WriteSingleCoil = 4,
            WriteSingleRegister = 5,
            WriteMultipleRegisters = 6,    
            ReadDiscreteInputs = 7,
            CustomWriteFunction = 8
        }

        /// <summary>
        /// Read-only DataContract projection of one RegisterItem. With EmitDefaultValue false, null
        /// strings and zero numbers are left out, so address 0 and the Unsigned16 format (0) are
        /// never emitted. The empty setters let the serializer accept the members while dropping
        /// any incoming value.
        /// </summary>
        [Serializable]
        [DataContract]
        public class JSONItem
        {
            /// <summary>
            /// Stays null when the parameterless constructor is used, and then every projected
            /// getter throws NullReferenceException.
            /// </summary>
            public RegisterItem Register { get; private set; }
            [DataMember(EmitDefaultValue = false, Order = 1, Name = "name")]
            public string JSONName { get { return Register.JSONName; } set { } }
            [DataMember(EmitDefaultValue = false, Order = 2, Name = "title")]
            public string Title { get { return (Register.UserTitle == "" ? Register.Name : Register.UserTitle); } set { } }
            [DataMember(EmitDefaultValue = false, Order = 3, Name = "addr")]
            public uint Address { get { return Register.Address; } set { } }
            [DataMember(EmitDefaultValue = false, Order = 4, Name = "fmt")]
            public uint NumberFormat { get { return (uint)Register.NumberFormat; } set { } }
            [DataMember(EmitDefaultValue = false, Order = 5, Name = "cls")]
            public string ClassName { get { return (Register.ClassName == "" ? null : Register.ClassName); } set { } }
            [DataMember(EmitDefaultValue = false, Order = 6, Name = "unit")]
            public string Unit { get { return (Register.Unit == "" ? null : Register.Unit); } set { } }

            public JSONItem(RegisterItem register)
            {
                Register = register;
            }

            /// <summary>
            /// Leaves Register null; such an instance cannot be serialized without throwing.
            /// </summary>
            public JSONItem() { }
        }

        /// <summary>
        /// Helper class to run datalogging tasks.
        /// </summary>
        public class DataLogger
        {
            /// <summary>
            /// Each tick reads every added register, rounds its Value to the register's Precision,
            /// keys it by UniqName, and hands that one dictionary to each target in turn. A target
            /// that throws is skipped so the remaining targets still get the data.
            /// </summary>
            public List<ILoggerTarget> Loggers { get; private set; }
            public string Name { get; set; } = "No Name";
            /// <summary>
            /// Held unique by UniqName through AddRegister; because UniqName reads ParentTable,
            /// only registers attached to a table can be added.
            /// </summary>
            private List<RegisterItem> Registers { get; set; } = new List<RegisterItem>();
            /// <summary>
            /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread; target writes happen
            /// off the caller's thread and can overlap if one tick takes longer than the interval.
            /// </summary>
            private Timer _TickTimer;

            public int Interval
            {
                // The cast applies to the millisecond Interval before the integer division, so
                // 2500 ms reads back as 2 seconds.
                get { return (int)_TickTimer.Interval / 1000; }
                // Seconds are turned into milliseconds; the timer rejects an interval of 0 or less
                // with ArgumentException.
                set { _TickTimer.Interval = value * 1000; }
            }

            public bool Enabled
            {
                get { return _TickTimer.Enabled; }
                // Enabling starts the timer and then calls Connect on every target; disabling
                // stops it and calls Close. Target failures are swallowed, so Enabled reads true
                // even if a target did not connect.
                set
                {
                    _TickTimer.Enabled = value;
                    if (value) Connect(); else Close();
                }
            }

            /// <summary>
            /// Triggered when data is being written using a logger
            /// </summary>
            /// <param name="loggername">Name of the logger transport</param>
            /// <param name="data">Data</param>
            public delegate void WriteEventDelegate(string loggername, Dictionary<string, decimal> data);

            /// <summary>
            /// Raised once per target, after that target's Write returned without throwing, with
            /// the target's Name. The bool result of Write is ignored, and a throwing handler is
            /// caught by the same catch, so later targets still run.
            /// </summary>
            public event WriteEventDelegate WriteEvent;

            /// <summary>
            /// Starts at 2000 ms, which Interval reports as 2; nothing runs until Enabled is set to
            /// true.
            /// </summary>
            public DataLogger()
            {
                Loggers = new List<ILoggerTarget>();
                _TickTimer = new Timer();
                _TickTimer.Interval = 2000;
                _TickTimer.Elapsed += _TickTimer_Elapsed;
            }

            /// <summary>
            /// Builds a fresh dictionary on every tick. Math.Round on decimal rounds half to even,
            /// so a Value of 12.345 with Precision 2 is logged as 12.34.
            /// </summary>
            private void _TickTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                var data = new Dictionary<string, decimal>();
                Registers.ForEach(r =>
                {
                    // Dictionary.Add throws on a repeated key. AddRegister keeps the keys unique
                    // when it is called, but UniqName is computed on every read, so renaming a
                    // table or register after it was added changes the key.
                    data.Add(r.UniqName, Math.Round(r.Value, r.Precision));
                });

                // Every target, and every WriteEvent handler, receives the same dictionary
                // instance.
                Loggers.ForEach(l =>
                {
                    try
                    {
                        l.Write(data);
                        if (WriteEvent != null) WriteEvent(l.Name, data);
                    }
                    catch (Exception)
                    {

                    }
                });
                // The dictionary is cleared after all targets ran, so a target or handler that
                // kept a reference to it sees it empty from then on.
                data.Clear();
                data = null;
            }

            /// <summary>
            /// Return values are ignored and exceptions swallowed, so one failing target does not
            /// stop the others from connecting.
            /// </summary>
            private void Connect()
            {
                Loggers.ForEach(l =>
                {
                    try
                    {
                        l.Connect();
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            private void Close()
            {
                Loggers.ForEach(l =>
                {
                    try
                    {
                        l.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            /// <summary>
            /// Adds a ILoggerTarget target
            /// </summary>
            /// <param name="loggertarget">Target to add</param>
            public void AddLogger(ILoggerTarget loggertarget)
            {
                // No duplicate check: a target added twice is written twice per tick. Targets
                // added while the logger is already enabled are not connected, because Connect
                // runs only when Enabled is set to true.
                Loggers.Add(loggertarget);
            }

            public void RemoveLogger(ILoggerTarget loggertarget)
            {
                // Removal does not call Close on the target.
                Loggers.Remove(loggertarget);
            }

            public void AddRegister(RegisterItem register)
            {
                // Rejects a register whose UniqName is already present; the check is a linear
                // scan.
                if (Registers.Count(r => r.UniqName == register.UniqName) == 0) Registers.Add(register);
            }


            /// <summary>
            /// DataLogger calls Connect when it is enabled, Write once per tick with name-to-value
            /// pairs, and Close when it is disabled. It ignores the bool results and swallows
            /// exceptions from all three.
            /// </summary>
            public interface ILoggerTarget
            {
                string Name { get; set; }
                bool Connect();
                bool Write(Dictionary<string, decimal> data);
                bool Close();
            }


            /// <summary>
            /// Writes either one file per register or one shared file with a header row, using
            /// semicolons as field separators.
            /// </summary>
            public class CSVLogger : ILoggerTarget
            {
                public string Name { get; set; } = "";
                public string TargetDirectory { get; set; } = "";
                public string Filename { get; set; } = "";
                /// <summary>
                /// When true, each key gets its own file named after the key, and Filename is not
                /// used.
                /// </summary>
                public bool Separate { get; set; }
                public bool DateDir { get; set; }


                public bool Connect()
                {

                    // CreateDirectory also creates any missing parent directories.
                    if (!Directory.Exists(TargetDirectory))
                    {
                        Directory.CreateDirectory(TargetDirectory);
                    }
                    return true;
                }

                public bool Write(Dictionary<string, decimal> data)
                {
                    // Local time with a 24-hour clock and whole seconds.
                    string date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    if (Separate)
                    {
                        foreach (var item in data)
                        {
                            // One line per register: time, this target's Name (not the
                            // register's), and the value. A key "Inputs.Temp" goes to
                            // "Inputs.Temp.csv". The value uses the current culture, so the
                            // decimal separator may be a comma, which does not clash with the
                            // semicolon separator.
                            File.AppendAllText(TargetDirectory + "\\" + item.Key + ".csv", date + ";" + Name + ";" + item.Value.ToString() + Environment.NewLine);
                        }
                    }
                    else
                    {
                        // The header is written only when the file is new, so it lists the keys of
                        // the first tick. A file created earlier keeps its first header even if
                        // the register set changes later.
                        if (!File.Exists(TargetDirectory + "\\" + Filename))
                        {
                            // The header and the row below enumerate the same unchanged
                            // dictionary, so the columns of this tick line up with the header
                            // written in this tick.
                            File.WriteAllText(TargetDirectory + "\\" + Filename, "Time;Name;" + string.Join(";", data.Select(d => (d.Key) ?? "")) + Environment.NewLine);
                        }

                        // Formatting with "{0}" gives the same culture-dependent text as ToString.
                        File.AppendAllText(TargetDirectory + "\\" + Filename, date + ";" + Name + ";" + string.Join(";", data.Select(d => string.Format("{0}",d.Value))) + Environment.NewLine);
                    }

                    return true;
                }

                /// <summary>
                /// Nothing is held open, because every write opens and closes the file through the
                /// File helper methods.
                /// </summary>
                public bool Close()
                {
                    return true;
                }
            }

        }

        public event ConnectionEventDelegate OnConnect;
        public event ConnectionEventDelegate OnDisconnect;
        /// <summary>
        /// Only raises OnConnect, synchronously on the caller's thread; no other connection state
        /// is kept here.
        /// </summary>
        public void Connect()
        {
            if (OnConnect != null) OnConnect();
        }

        public void Disconnect()
        {
            if (OnDisconnect != null) OnDisconnect();
        }

        /// <summary>
        /// A contiguous block of registers starting at Address and spanning Length words. Its add
        /// handler stamps each added register with this table's slave ID, parent reference and read
        /// and write functions. A private timer raises OnTablePollEvent every PollInterval ms while
        /// polling is on.
        /// </summary>
        [Serializable]
        public class Table
        {
            public override string ToString()
            {
                return Name + " @" + Address + " #" + Length;
            }

            [XmlIgnore]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public byte SlaveID { 
                // The setter pushes the value to the registers present now; registers added later
                // get it from the add handler. The value is not serialized; the device-level
                // SlaveID setter supplies it.
                get { return _SlaveID; } 
                set { _SlaveID = value; 
                    this.Registers.ForEach(f=>f.SlaveID = value);
                } 
            }

            /// <summary>
            /// ReadOnly(true) only blocks editing in a property grid. ReorderRegs numbers registers
            /// from this address upward.
            /// </summary>
            [XmlAttribute("Address")]
            [ReadOnly(true)]
            public uint Address { get; set; }

            /// <summary>
            /// Number of words reported to poll handlers; a table whose Length is 0 never raises a
            /// poll.
            /// </summary>
            [XmlAttribute("Length")]
            [ReadOnly(true)]
            public ushort Length { get; set; }

            [XmlAttribute("Name")]
            [ReadOnly(true)]
            public string Name { get; set; }

            /// <summary>
            /// Falls back to Title when no user title was set; ShouldSerializeUserTitle writes it
            /// only when it differs from Title.
            /// </summary>
            [XmlAttribute("UserTitle")]
            [DisplayName("Table title")]
            [Description("User title")]
            public string UserTitle { get {return _UserTitle==""? _Title: _UserTitle; } set { _UserTitle = value; } }
            
            [XmlAttribute("Title")]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public string Title { get { return _Title; } set { _Title = value; } }

            private string _UserTitle = "";
            private string _Title = "";

            [XmlAttribute("ClassName")]
            public string ClassName { get; set; } = "";

            [XmlIgnore]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public System.Drawing.Color TableColor { get { return (_CustomColorString != "") ? CustomColor : _TableColor; }  }
            /// <summary>
            /// White until a Color attribute is read.
            /// </summary>
            private System.Drawing.Color _TableColor = System.Drawing.Color.FromArgb(255, 255, 255);

            [XmlIgnore]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public System.Drawing.Color DefaultTableColor { get; private set; } = System.Drawing.Color.FromArgb(255, 255, 255);

            /// <summary>
            /// Light gray; RegisterItem.BackColor uses it for read-only registers.
            /// </summary>
            [XmlIgnore]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public System.Drawing.Color ROTableColor { get; private set; } = System.Drawing.Color.FromArgb(234, 234, 234);

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlAttribute("Color")]
            public string Color { 
                // Written as decimal "R,G,B" with alpha dropped, for example white gives
                // "255,255,255".
                get { return _TableColor.R.ToString() + "," + _TableColor.G.ToString() + "," + _TableColor.B.ToString(); } 
                // Keeps the raw text in _XMLColor, so ShouldSerializeColor writes the attribute
                // back only when it was supplied.
                set { _XMLColor = value; _TableColor = Helpers.GetColor(value); }
            }
            /// <summary>
            /// Stays empty until the Color setter runs.
            /// </summary>
            private string _XMLColor = "";

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlAttribute("ROColor")]
            public string ROColor
            {
                get { return ROTableColor.R.ToString() + "," + ROTableColor.G.ToString() + "," + ROTableColor.B.ToString(); }
                // Can be read from XML, but ShouldSerializeROColor returns false, so it is never
                // written back.
                set { ROTableColor = Helpers.GetColor(value); }
            }

            [XmlIgnore]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public System.Drawing.Color CustomColor {
                get { return _CustomColor; }
                // Records the color and its "R,G,B" text, then raises TableColorChange with the
                // table as both sender and argument. A color with alpha 0, such as
                // Color.Transparent, clears the text, and TableColor falls back to the table
                // color.
                set { 
                    _CustomColor = value;
                    _CustomColorString = CustomColor.R.ToString() + "," + CustomColor.G.ToString() + "," + CustomColor.B.ToString();
                    if (_CustomColor.A == 0) _CustomColorString = "";
                    if (onTableColorChange != null) onTableColorChange(this, this); 
                }
            }

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlAttribute("CustomColor")]
            public string CustomColorString { 
                get { return _CustomColorString; } 
                // An empty string clears the text but leaves _CustomColor as it was; a non-empty
                // string is parsed and routed through CustomColor, which rewrites the text in
                // "R,G,B" form and raises the change event.
                set { 
                    _CustomColorString = value;
                    if (!string.IsNullOrEmpty(_CustomColorString)) CustomColor = Helpers.GetColor(_CustomColorString);
                }
            }
            private string _CustomColorString = "";
            private System.Drawing.Color _CustomColor = System.Drawing.Color.FromArgb(255,255,255);

            /// <summary>
            /// Plain add and remove around the private delegate; handlers receive the table itself
            /// as the event argument.
            /// </summary>
            public event EventHandler<Table> TableColorChange
            {
                add
                {
                    onTableColorChange += value;
                }

                remove
                {
                    onTableColorChange -= value;
                }
            }
            private EventHandler<Table> onTableColorChange;



            /// <summary>
            /// PullUpVirtualTables sets this to "Virtual table" on virtual table representations.
            /// </summary>
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlAttribute("Group")]
            public string Group { get; set; } = "";

            [XmlElement("Description")]
            public string Description { get { return _Description; } set { _Description = value?.Trim(); } }
            
            private string _Description = "";

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlAttribute("Readonly")]
            public bool Readonly
            {
                // An explicit setting wins. While the value is NotSet, it is derived from Type:
                // Configuration and Control are writable and Information is read-only.
                // VirtualTable matches no case and falls to the final comparison, which is false,
                // so it counts as writable.
                get
                {
                    if (_Readonly == ReadonlyStates.NotSet)
                    {
                        switch (_Type)
                        {
                            case TableTypes.Configuration: return false;
                            case TableTypes.Information: return true;
                            case TableTypes.Control: return false;
                        } 
                    }
                    return (_Readonly == ReadonlyStates.Readonly); 
                }
                // Any assignment, including one from the XML attribute, fixes the state
                // explicitly; ShouldSerializeReadonly writes it back only then.
                set { _Readonly = (value ? ReadonlyStates.Readonly : ReadonlyStates.ReadWrite); }
            }
            /// <summary>
            /// Defaults to NotSet (0), so the Readonly getter derives the value from Type.
            /// </summary>
            private ReadonlyStates _Readonly;

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlAttribute("Type")]
            public TableTypes Type { get { return _Type; } set { _Type = value; } }

            /// <summary>
            /// Defaults to Information, so a table with no Type and no Readonly attribute is
            /// read-only.
            /// </summary>
            private TableTypes _Type = TableTypes.Information;

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [ReadOnly(true)]
            [XmlAttribute("TableReadFunction")]
            public TableHandleFunctions TableReadFunction { get; set; } = TableHandleFunctions.ReadHoldingRegister;

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [ReadOnly(true)]
            [XmlAttribute("TableWriteFunction")]
            public TableHandleFunctions TableWriteFunction { get; set; } = TableHandleFunctions.WriteMultipleRegisters;

            [XmlAttribute("PollInterval")]
            [DisplayName("Poll Interval")]
            [Description("Set up the poll interval")]
            public int PollInterval
            {
                get { return _PollInterval; }
                // Milliseconds. A value of 0 stops polling and keeps the previous interval, so
                // this setter never stores 0; VirtualTable uses this to switch its table off. The
                // setter needs _Timer, which the constructor creates before any property can be
                // set.
                set
                {
                    if (value == 0)
                    {
                        StopPoll();
                        return;
                    }
                    _PollInterval = value;
                    _Timer.Interval = _PollInterval;
                }
            }
            
            /// <summary>
            /// Not serialized, so a loaded table starts with polling off; StartPoll does nothing
            /// until this is set true. Setting it starts or stops the timer at once.
            /// </summary>
            [XmlIgnore]
            [DisplayName("Enable Poll")]
            [Description("Enable or disable table poll")]
            [TypeConverter(typeof(YesNoConverter))]
            public bool EnablePoll { get { return _EnablePoll; } set { _EnablePoll = value; if (value) StartPoll(); else StopPoll(); } }
            private bool _EnablePoll;

            /// <summary>
            /// Returns register by its address
            /// </summary>
            /// <param name="address">Address of register</param>
            /// <returns></returns>
            public RegisterItem this[uint address]
            {
                // A linear scan of the table's registers, run twice on a hit. Multi-word formats
                // use this indexer to reach their neighbor words; anything written to the returned
                // placeholder is not stored anywhere.
                get
                {
                    // No duplication of address allowed in a table, so count here must never return >1
                    if (Registers.Where(r => r.Address == address).Count() == 1)
                    {
                        return Registers.Where(r => r.Address == address).First();
                    }

                    // The returned placeholder has no ParentTable. Members that read ParentTable,
                    // such as UniqName, will throw on it. Its sample timer is stopped.
                    return new RegisterItem() { SampleTimerEnabled = false };
                }
            }

            /// <summary>
            /// Each register is a repeated Register element under the table.
            /// </summary>
            [XmlElement("Register")]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public ListWithEvents<RegisterItem> Registers { get { return _Registers; } set { _Registers = value; } }

            /// <summary>
            /// The constructor hooks the add handler onto this instance only; a list assigned
            /// through the Registers setter does not have the handler unless AddEvents is called
            /// again.
            /// </summary>
            private ListWithEvents<RegisterItem> _Registers = new ListWithEvents<RegisterItem>();
            private System.Timers.Timer _Timer;
            /// <summary>
            /// Tells the Elapsed handler whether to restart the timer after a poll.
            /// </summary>
            private bool _Polling = false;
            private byte _SlaveID;
            /// <summary>
            /// Default poll interval of 1000 ms.
            /// </summary>
            private int _PollInterval = 1000;
            public Table()
            {
                // Name starts empty rather than null, so ToString and UniqName concatenate
                // cleanly.
                this.Name = "";
                this.AddEvents();
                // The timer must exist before any object initializer sets PollInterval, because
                // that setter writes to it.
                this.InitTimer();
            }

            /// <summary>
            /// Calling this twice subscribes the handler twice. VirtualTable calls RemoveEvents so
            /// that borrowed registers keep their own parent table and slave ID.
            /// </summary>
            public void AddEvents()
            {
                this._Registers.OnAddEvent += _Registers_OnAddEvent;
            }

            public void RemoveEvents()
            {
                this._Registers.OnAddEvent -= _Registers_OnAddEvent;
            }

            /// <summary>
            /// Raises one poll at once on the caller's thread, whatever EnablePoll and the timer
            /// state; the Length and subscriber checks in OnTablePoll still apply.
            /// </summary>
            public void PollOne()
            {
                OnTablePoll();
            }

            void _Registers_OnAddEvent(object sender, ListWithEvents<RegisterItem>.ListAddEventArgs e)
            {
                // Takes the values the table holds when the register arrives; later changes to the
                // read or write functions are not copied.
                e.Item.SlaveID = this.SlaveID;
                e.Item.ParentTable = this;
                e.Item.RegisterReadFunction = this.TableReadFunction;
                e.Item.RegisterWriteFunction = this.TableWriteFunction;
            }


            /// <summary>
            /// The timer is created stopped; AutoReset is on, but the Elapsed handler stops and
            /// restarts it itself.
            /// </summary>
            public void InitTimer()
            {
                this._Timer = new System.Timers.Timer();
                this._Timer.AutoReset = true;
                this._Timer.Interval = this.PollInterval;
                this._Timer.Elapsed += _Timer_Elapsed;

            }
            /// <summary>
            /// Starts only if EnablePoll is on, the timer is not already running and the interval
            /// is non-zero; the interval is applied again so a changed PollInterval takes effect.
            /// </summary>
            public void StartPoll()
            {
                if (!this.EnablePoll) return;
                if (this._Timer.Enabled) return; // This only happens when this Table is being manually canceled and restarted several times in 1 sec.
                if (this.PollInterval == 0) return; // Table is disabled to poll from programatically!
                this._Polling = true;
                this._Timer.Interval = this.PollInterval;
                this._Timer.Start();
            }
            public void StopPoll()
            {
                // _Polling is cleared before the timer stops, so a poll running at that moment
                // does not restart the timer when it finishes.
                this._Polling = false;
                this._Timer.Stop();
            }

            void _Timer_Elapsed(object sender, ElapsedEventArgs e)
            {
                // Stopping first means the next interval counts from the end of this poll: with
                // 1000 ms and a handler taking 300 ms, polls start about 1300 ms apart and never
                // overlap.
                this._Timer.Stop();
                // Virtual tables keep the timer cycle but never raise a poll, since their
                // registers belong to real tables.
                if (this.Type != TableTypes.VirtualTable)
                {
                    this.OnTablePoll();
                }
                if (this._Polling) this._Timer.Start();

            }

            /// <summary>
            /// XmlSerializer calls ShouldSerializeX to decide whether to write member X; a user
            /// title equal to the title is left out.
            /// </summary>
            public bool ShouldSerializeUserTitle()
            {
                return (UserTitle != Title);
            }

            /// <summary>
            /// Writes values[i] to the register at address + i, going from the last word to the
            /// first. Multi-word formats decode in the first word's PollValue setter by reading
            /// their neighbors, so for an Unsigned32 at 10, word 11 is stored first and then word
            /// 10 combines both new words. values must hold at least length items; addresses with
            /// no register land on a throwaway placeholder.
            /// </summary>
            public void SetData(ushort address, ushort length, ushort[] values)
            {
                for (int i = length-1; i>=0 ;i--)
                {
                    this[(ushort)(address+i)].PollValue = values[i];
                }
            }

            /// <summary>
            /// Defaults are left out of the XML; each compared value must match its property's
            /// initializer, or a load and save would change the table.
            /// </summary>
            public bool ShouldSerializeTableReadFunction() { return TableReadFunction != TableHandleFunctions.ReadHoldingRegister; }
            public bool ShouldSerializeTableWriteFunction() { return TableWriteFunction != TableHandleFunctions.WriteMultipleRegisters; }
            public bool ShouldSerializeDescription() { return Description != ""; }
            public bool ShouldSerializeClassName() { return ClassName != ""; }
            /// <summary>
            /// Writes Readonly only when it was set explicitly, so a state derived from Type is not
            /// frozen into the file.
            /// </summary>
            public bool ShouldSerializeReadonly() { return _Readonly != ReadonlyStates.NotSet; }
            /// <summary>
            /// Writes Color only when it came from the XML.
            /// </summary>
            public bool ShouldSerializeColor() { return _XMLColor != ""; }
            /// <summary>
            /// ROColor is never written.
            /// </summary>
            public bool ShouldSerializeROColor() { return false; }
            public bool ShouldSerializeCustomColorString() { return _CustomColorString != ""; }

            private EventHandler<TablePollEventArgs> onTablePoll;

            public event EventHandler<TablePollEventArgs> OnTablePollEvent
            {
                add
                {
                    onTablePoll += value;
                }

                remove
                {
                    onTablePoll -= value;
                }
            }

            protected virtual void OnTablePoll()
            {
                // Builds fresh arguments for each poll; handlers run on the timer thread when the
                // timer triggered the poll.
                if ((onTablePoll != null)&&(this.Length > 0)) onTablePoll(this, new TablePollEventArgs(this));
            }

            protected virtual void RegisterPoll(RegisterItem register)
            {
            }
        }

        /// <summary>
        /// A display-only grouping of registers that belong to real tables. It wraps a Table of
        /// type VirtualTable with polling off and the add handler removed, so borrowed registers
        /// keep their own ParentTable and slave ID. Only register UniqName strings are serialized;
        /// PullUpVirtualTables turns them back into references after loading.
        /// </summary>
        [Serializable]
        public class VirtualTable
        {
            public override string ToString()
            {
                return Name;
            }

            [XmlAttribute("Id")]
            public string Id { get; set; }

            /// <summary>
            /// Stored as both Name and UserTitle of the representation. PullUpVirtualTables later
            /// renames the representation to "VirtualTable" plus its index, but UserTitle keeps
            /// this name, so the getter still returns it.
            /// </summary>
            [DisplayName("Name")]
            [Description("Name")]
            public string Name { get { return TableRepresentation.UserTitle; } set { TableRepresentation.Name = value; TableRepresentation.UserTitle = value; } }

            /// <summary>
            /// Not serialized; the constructor creates it and PullUpVirtualTables fills it.
            /// </summary>
            [XmlIgnore]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public Table TableRepresentation { get; set; }

            /// <summary>
            /// Column and Row entries hold strings only; nothing here resolves them to registers.
            /// </summary>
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            [XmlArray("Columns")]
            [XmlArrayItem("Column")]
            public List<Column> Columns { get; set; } = new List<Column>();



            [XmlArray("Rows")]
            [XmlArrayItem("Row")]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public List<Row> Rows { get; set; } = new List<Row>();

            [DisplayName("HelpText")]
            [Description("HelpText")]
            public string HelpText { get; set; } = "";

            [XmlArray("Registers")]
            [XmlArrayItem("Register")]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public List<string> Registers { get; set; } = new List<string>();

            public VirtualTable()
            {
                // The object initializer runs after the Table constructor: Type makes the table
                // skip polls, and PollInterval 0 stops the timer while the stored interval stays
                // 1000.
                TableRepresentation = new Table { Type = TableTypes.VirtualTable, PollInterval = 0 };
                // Removes the stamping add handler so that added registers are not given this
                // table as their parent.
                TableRepresentation.RemoveEvents();
            }

            /// <summary>
            /// The register must already belong to a table, because UniqName reads ParentTable; the
            /// stored name is then the real table's name plus the register name.
            /// </summary>
            public void AddRegister(RegisterItem register)
            {
                TableRepresentation.Registers.Add(register);
                Registers.Add(register.UniqName);
            }

            public class Column
            {
                public override string ToString()
                {
                    return Name;
                }
                [XmlAttribute("Name")]
                public string Name { get; set; }
                public Column() { }
            }

            public class Row
            {
                public override string ToString()
                {
                    // Gives text such as "Totals with 3 registers".
                    return Title + " with " + Registers.Count.ToString() + " registers";
                }

                [XmlAttribute("Title")]
                public string Title { get; set; }

                [XmlArray("Registers")]
                [XmlArrayItem("Register")]
                [Browsable(false)]
                [EditorBrowsable(EditorBrowsableState.Never)]
                public List<string> Registers { get; set; } = new List<string>();

                public Row()
                {

                }
            }
        }

        /// <summary>
        /// The class which contains value and attributes of device register
        /// </summary>
        [Serializable]
        public class RegisterItem
        {
            /// <summary>
            /// A register holds one word of a table. Values move two ways: PollValue takes a raw
            /// word and decodes it into Value, raising RegisterChanged, while setting Value encodes
            /// it into ModbusValue and raises RegisterSetted and RegisterChanged when the register
            /// is writable. Formats wider than 16 bits keep their extra words in the registers at
            /// Address + 1 to + 3 of the same table. This delegate backs SampleArrived.
            /// </summary>
            private EventHandler<RegisterChangedEventArgs> onSampleArrived;

            /// <summary>
            /// Triggered when sampling on intervals occurs - see SampleTime and SampleTimer and SampleTimerEnabled
            /// </summary>
            public event EventHandler<RegisterChangedEventArgs> SampleArrived
            {
                add
                {
                    onSampleArrived += value;
                }

                remove
                {
                    onSampleArrived -= value;
                }
            }

            /// <summary>
            /// Raised by the sample timer every SampleTime ms on a thread-pool thread, whether or
            /// not the value changed; exceptions from handlers are not caught here.
            /// </summary>
            public virtual void OnSampleArrived()
            {
                if (onSampleArrived != null) onSampleArrived(this, new RegisterChangedEventArgs(this));
            }


            private EventHandler<RegisterChangedEventArgs> onRegisterChanged;

            /// <summary>
            /// Triggered when PollValue or Value is changed. Calls on poll
            /// </summary>
            public event EventHandler<RegisterChangedEventArgs> RegisterChanged
            {
                add
                {
                    onRegisterChanged += value;
                }

                remove
                {
                    onRegisterChanged -= value;
                }
            }

            /// <summary>
            /// Internal event trigger method. Called when PollValue is changed (received all data). 
            /// </summary>
            public virtual void OnRegisterChanged()
            {
                // Handler exceptions are swallowed. A multicast delegate stops at the first
                // throwing handler, so later subscribers miss that change. Building the arguments
                // reads ModbusWriteValues, which for multi-word formats goes through ParentTable;
                // a failure there is also swallowed.
                if (onRegisterChanged != null)
                {
                    try
                    {
                        onRegisterChanged(this, new RegisterChangedEventArgs(this));
                    }
                    catch
                    {

                    }
                }
            }


            private EventHandler<RegisterChangedEventArgs> onRegisterSetted;

            /// <summary>
            /// Triggered when Value is set from the outside. Used to write data to slave
            /// </summary>
            public event EventHandler<RegisterChangedEventArgs> RegisterSetted
            {
                add
                {
                    onRegisterSetted += value;
                }

                remove
                {
                    onRegisterSetted -= value;
                }
            }

            /// <summary>
            /// Exceptions are not caught here, so they reach the caller of the Value setter, and
            /// the RegisterChanged that normally follows is skipped.
            /// </summary>
            protected virtual void OnRegisterSetted()
            {
                if (onRegisterSetted != null) onRegisterSetted(this, new RegisterChangedEventArgs(this));
            }


            public override string ToString()
            {
                // Gives text such as "Temp[12] = 21.5".
                return Name + "[" + Address + "] = " + Value;
            }

            [XmlAttribute("Name")]
            public string Name { get; set; } = "";

            [XmlAttribute("Address")]
            [ReadOnly(true)]
            public uint Address { get; set; }

            /// <summary>
            /// Enable publish (send) on every event data is polled.
            /// </summary>
            [XmlAttribute("Publish")]
            [Description("Publish on datasend")]
            [DisplayName("Publish")]
            public bool Publish { get; set; }

            /// <summary>
            /// Enable serialization of the Value attribute
            /// </summary>
            [XmlIgnore]
            public bool SerializeValue { get; set; }

            /// <summary>
            /// Full name of the register with table name. TableName.RegisterName
            /// </summary>
            [XmlIgnore]
            [Description("Access string to this register.")]
            [DisplayName("Full name")]
            public string UniqName {
                get
                {
                    // For table "Inputs", a register named "Temp" gives "Inputs.Temp" and an
                    // unnamed one at 105 gives "Inputs.Register105". It is computed on every read
                    // and throws NullReferenceException without a ParentTable.
                    if (Name != "") return (ParentTable.Name + "." + Name);
                    return (ParentTable.Name + ".Register" + Address);
                }
            }

            [XmlIgnore]
            [Browsable(false)]
            public ChartForm RegisterChart { get; set; }

            [XmlIgnore]
            [Browsable(false)]
            public JSONItem JSONData { get; set; }

            [XmlAttribute("NumberFormat")]
            public NumberFormats NumberFormat { get; set; }

            [Browsable(false)]
            [XmlIgnore]
            public TableHandleFunctions RegisterReadFunction { get; set; }

            [Browsable(false)]
            [XmlIgnore]
            public TableHandleFunctions RegisterWriteFunction { get; set; }

            [XmlIgnore]
            [Browsable(false)]
            public string JSONName { get { return UniqName; }  }

            [XmlIgnore]
            [Browsable(false)]
            public string XPath { get { return JSONName + ";/Device/Tables/Table[@Name='" + ParentTable.Name + "']/Register[@Name='" + Name + "']/Value"; } }

            /// <summary>
            /// Reference to Table, where this register is List
            /// </summary>
            [XmlIgnore]
            [Browsable(false)]
            public Table ParentTable { get; set; }

            /// <summary>
            /// The title stored without any fallback; ShouldSerializeTitle writes it only when
            /// non-empty.
            /// </summary>
            private string _Title = "";

            [XmlAttribute("Title")]
            public string Title { get { if (_Title == "") return UniqName; return _Title; } set { _Title = value.Trim(); } }

            private string _UserTitle = "";

            [XmlAttribute("UserTitle")]
            [Description("Add custom name for this field. Use [ ] to add unit. For eg.: [°C].")]
            [DisplayName("User title")]
            public string UserTitle { get { if (_UserTitle == "") return _Title; return _UserTitle; } set { _UserTitle = value.Trim(); OnRegisterChanged(); } }

            [Browsable(false)]
            public bool HasUserTitle { get { return _UserTitle != ""; } }

            /// <summary>
            /// This returns the title, which is used in browsing. If there is no title, return UniqName
            /// </summary>
            [XmlIgnore]
            [Browsable(false)]
            public string ViewTitle { get { if (UserTitle == "") return UniqName; return UserTitle; } }

            /// <summary>
            /// Describe the details
            /// </summary>
            [Description("Describe the details")]
            [DisplayName("Description")]
            public string Description { get; set; } = "";

            /// <summary>
            /// User note. Plugins can use this for storing custom data.
            /// </summary>
            [Description("User note")]
            [DisplayName("Note")]
            [XmlAttribute("Note")]
            public string Note { get; set; } = "";

            /// <summary>
            /// When Minimum equals Maximum the register has no range: NormalizeValue does not clamp
            /// and InfoText shows no range.
            /// </summary>
            [XmlAttribute("Minimum")]
            public decimal Minimum { get; set; }

            [XmlAttribute("Maximum")]
            public decimal Maximum { get; set; }

            /// <summary>
            /// Number of decimals DataLogger keeps when rounding Value.
            /// </summary>
            [XmlAttribute("Precision")]
            public byte Precision { get; set; }

            [XmlArray("Options")]
            [XmlArrayItem("Item")]
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public List<RegisterOption> Options = new List<RegisterOption>();

            [XmlAttribute("OptionsKey")]
            [Browsable(false)]
            public string OptionsKey { get; set; } = "";

            [XmlAttribute("Unit")]
            public string Unit { get; set; } = "";

            [XmlAttribute("Scale")]
            [ReadOnly(true)]
            public decimal Scale { get; set; } = 1.0M;
            
            [XmlAttribute("DisplayFormat")]
            public string DisplayFormat { get; set; } = "{0:N0}";

            [XmlAttribute("SampleTime")]
            public uint SampleTime { get { return _SampleTime; } set { if (value > 0) { _SampleTime = value; _SampleTimer.Interval = value; } } }
            private uint _SampleTime = 1000;
            private System.Timers.Timer _SampleTimer;
            [XmlIgnore]
            [Browsable(false)]
            public bool SampleTimerEnabled { get { return this._SampleTimer.Enabled; } set { this._SampleTimer.Enabled = value; } }

            /// <summary>
            /// Class name. Required for Wifi HMI
            /// </summary>
            [XmlAttribute("ClassName")]
            [Description("Class name. Required for Wifi HMI")]
            [DisplayName("Class name")]
            [TypeConverter(typeof(TemplateConverter))]
            public string ClassName { get { return _ClassName; } set { _ClassName = value; OnRegisterChanged(); } }
            private string _ClassName = "";

            [XmlIgnore]
            [Browsable(false)]
            public byte SlaveID { get; set; }

            /// <summary>
            /// This is used in the overall device configuration. It overrides the readonly attribute of the whole table definition.
            /// </summary>
            [XmlAttribute("Readonly")]
            [ReadOnly(true)]
            public bool Readonly
            {
                // A register follows its table's read-only state unless the Readonly attribute was
                // set on the register itself. Setting it here, including during deserialization,
                // makes the register's own value take over from then on. A register without a
                // table, such as the placeholder of a failed lookup, is read-only.
                get {
                    return (!_CustomReadonly ? (ParentTable?.Readonly ?? _Readonly) : _Readonly); 
                }
                set { _CustomReadonly = true; _Readonly = value; }
            }
            private bool _Readonly = true;
            /// <summary>
            /// Set by any Readonly assignment; ShouldSerializeReadonly writes the attribute only
            /// when it is true.
            /// </summary>
            private bool _CustomReadonly;
            private bool _ValueChanged = true;

            [XmlIgnore]
            [Browsable(false)]
            public ushort ModbusValue { get { return _ModbusValue; } private set { _ModbusValue = value; } }
            private ushort _ModbusValue;

            [Browsable(false)]
            [XmlIgnore]
            public ushort[] ModbusWriteValues
            {
                // Orders words from the highest first, as the Value setter stores them. An
                // Unsigned32 value of 70000 (0x00011170) gives [1, 4464]. Neighbor words are read
                // through ParentTable, so a register without a table throws here for 32- and
                // 64-bit formats.
                get
                {
                    ushort[] ret;
                    switch (NumberFormat)
                    {
                        case NumberFormats.Float32BigEndian:
                        case NumberFormats.IPAddress:
                        case NumberFormats.Unsigned32:
                        case NumberFormats.Signed32:
                            ret = new ushort[] { ModbusValue, ParentTable[Address + 1].ModbusValue };
                            break;
                        case NumberFormats.Unsigned64:
                            ret = new ushort[] { ModbusValue, ParentTable[Address + 1].ModbusValue, ParentTable[Address + 2].ModbusValue, ParentTable[Address + 3].ModbusValue };
                            break;
                        default:
                            ret = new ushort[] { ModbusValue };
                            break;
                    }
                    return ret;
                }
            }

            [Browsable(false)]
            [ReadOnly(true)]
            [Description("The Value")]
            [XmlAttribute("Value")]
            public decimal Value
            {
                get
                {
                    return this._Value;
                }
                set
                {
                    // The Float32 branch keeps the upper 16 bits of the helper's result here and
                    // puts the lower 16 bits at Address + 1, matching the high-word-first order of
                    // ModbusWriteValues.
                    switch (NumberFormat)
                    {
                        case NumberFormats.Float32BigEndian:
                            uint data = Helpers.GetIEEE754Bytes(value);

                            ParentTable[Address + 1].ModbusValue = (ushort)(data & 0xFFFF);
                            ModbusValue = (ushort)(data >> 16);
                            break;
                                    

                        case NumberFormats.IPAddress:
                        case NumberFormats.Unsigned32:
                            // Explicit decimal to uint conversion drops fractions and throws
                            // OverflowException for negative or oversized values, before _Value is
                            // changed.
                            ParentTable[Address + 1].ModbusValue = (ushort)(((uint)value & 0xFFFF));
                            ModbusValue = (ushort)((uint)value >> 16);
                            break;
                        case NumberFormats.Signed32:
                            // The arithmetic shift keeps the sign: -2 is 0xFFFFFFFE, giving 0xFFFF
                            // here and 0xFFFE at Address + 1.
                            ParentTable[Address + 1].ModbusValue = (ushort)(((int)value & 0xFFFF));
                            ModbusValue = (ushort)((int)value >> 16);
                            break;
                        // The four words go from the highest here to the lowest at Address + 3,
                        // as ModbusWriteValues reads them.
                        case NumberFormats.Unsigned64:
                            ParentTable[Address + 3].ModbusValue = (ushort)(((ulong)value & 0xFFFF));
                            ParentTable[Address + 2].ModbusValue = (ushort)(((ulong)value >> 16) & 0xFFFF);
                            ParentTable[Address + 1].ModbusValue = (ushort)(((ulong)value >> 32) & 0xFFFF);
                            ModbusValue = (ushort)((ulong)value >> 48);
                            break;
                        // The int cast wraps into 16 bits, so -5 is stored as 65531.
                        case NumberFormats.Signed16:
                            ModbusValue = (ushort)((int)value);
                            break;
                        case NumberFormats.Unsigned16:
                            // A negative value throws OverflowException in the uint cast; values
                            // above 65535 wrap, for example 70000 is stored as 4464.
                            ModbusValue = (ushort)((uint)value);
                            break;
                        default:
                            ModbusValue = (ushort)((int)value);
                            break;
                    }
                    // The value is kept even for read-only registers, but no events are raised for
                    // them, so no write is requested.
                    this._Value = value;

                    // Readonly follows the register's own setting, then its table; without either,
                    // it is read-only.
                    if (!Readonly) {
                        this.OnRegisterSetted();
                        this.OnRegisterChanged();
                    }
                }
            }

            [Browsable(false)]
            public string NiceValue
            {
                get
                {
                    return GetNiceValue(this);
                }
            }

            private decimal _Value;

            [XmlIgnore]
            [Browsable(false)]
            public ushort PollValue 
            { 
                get { return _PollValue; } 
                // Stores the raw word and decodes the value using the neighbors' raw words. The
                // first word must be set last, which SetData ensures, so that the neighbors
                // already hold the same poll's data.
                set {
                    _PollValue = value;
                    decimal svalue = 0;
                    
                    try
                    {
                        switch (NumberFormat)
                        {
                            case NumberFormats.Float32BigEndian:
                                svalue = (decimal)Helpers.ConvertIEEE754(value, ParentTable[Address + 1].PollValue);
                                break;
                            case NumberFormats.IPAddress:
                                // High word shifted up: a word of 1 with a neighbor of 4464
                                // decodes to 70000.
                                svalue = (decimal)((((uint)value << 16) | ParentTable[Address + 1].PollValue));
                                break;
                            case NumberFormats.Unsigned32:
                                svalue = (decimal)((((uint)value << 16) | ParentTable[Address + 1].PollValue));
                                break;
                            case NumberFormats.Signed32:
                                // The ushort is promoted to int before the shift, so 0xFFFF with a
                                // neighbor of 0xFFFE becomes 0xFFFFFFFE, that is -2.
                                svalue = (decimal)(((value << 16) | ParentTable[Address + 1].PollValue));
                                break;
                            case NumberFormats.Unsigned64:
                                svalue = Convert.ToDecimal(
                                    (((ulong)value << 48) | 
                                    ((ulong)ParentTable[Address + 1].PollValue << 32) |
                                    ((ulong)ParentTable[Address + 2].PollValue << 16) |
                                    (ulong)ParentTable[Address + 3].PollValue));
                                break;
                            case NumberFormats.Signed16:
                                // Reinterprets the bits as signed: 65531 becomes -5.
                                svalue = (decimal)(short)value;
                                break;
                            default:
                                svalue = (decimal)value;
                                break;
                        }

                    }
                    catch (Exception)
                    {
                    }

                    // RegisterChanged is raised only when the decoded value differs, except on the
                    // first poll: a first read of 0 equals the default 0, but _Init still forces
                    // the event.
                    this._ValueChanged = !(_Value == svalue);
                    _Value = svalue;
                    if ((_ValueChanged)||(_Init)) this.OnRegisterChanged();
                    this._Init = false;
                } 
            }

            private ushort _PollValue;
            /// <summary>
            /// Cleared by the first PollValue assignment; the Value setter leaves it set.
            /// </summary>
            private bool _Init = true;

            /// <summary>
            /// Every register starts its own sample timer at 1000 ms as soon as it is constructed.
            /// The placeholder registers returned by failed lookups stop theirs.
            /// </summary>
            public RegisterItem()
            {
                // The timer starts during construction, so object initializers such as
                // SampleTimerEnabled = false stop it only afterwards. An interval from the
                // SampleTime attribute later changes the running timer.
                _SampleTimer = new System.Timers.Timer();
                _SampleTimer.Interval = SampleTime;
                _SampleTimer.Elapsed += _SampleTimer_Elapsed;
                _SampleTimer.Start();
                // JSONData keeps a reference to this register, so it always reflects the current
                // state.
                JSONData = new JSONItem(this);
            }

            private void _SampleTimer_Elapsed(object sender, ElapsedEventArgs e)
            {
                OnSampleArrived();
            }

            /// <summary>
            /// XmlSerializer asks each ShouldSerializeX before writing member X; these checks keep
            /// defaults and derived values out of the file.
            /// </summary>
            public bool ShouldSerializeRegisterSnapshots() { return RegisterSnapshots.Count > 0; }
            public bool ShouldSerializeOptions() { return Options.Count > 0 && OptionsKey == ""; }
            public bool ShouldSerializePublish() { return Publish; }
            public bool ShouldSerializeDescription() { return Description.Length > 0; }
            public bool ShouldSerializeNumberFormat() { return NumberFormat != 0; }
            /// <summary>
            /// Minimum is written only for named registers with a real range and a non-zero
            /// minimum: 0..100 writes only Maximum, and 0 returns as the default on load.
            /// </summary>
            public bool ShouldSerializeMinimum() { return Name != "" && Minimum != Maximum && Minimum != 0; }
            public bool ShouldSerializeMaximum() { return Name != "" && Minimum < Maximum && Maximum != 0; }
            public bool ShouldSerializeName() { return Name != ""; }
            /// <summary>
            /// Skips user titles that merely repeat Title or UniqName, as the fallback chain
            /// produces.
            /// </summary>
            public bool ShouldSerializeUserTitle() { return UserTitle != "" && UserTitle != Title && UserTitle != UniqName && Name != ""; }
            public bool ShouldSerializeTitle() { return _Title != ""; }
            public bool ShouldSerializeOptionsKey() { return OptionsKey != ""; }
            public bool ShouldSerializeNote() { return Note != ""; }
            public bool ShouldSerializeUnit() { return Unit != ""; }
            public bool ShouldSerializeScale() { return Scale != 1; }
            /// <summary>
            /// SampleTime is never written.
            /// </summary>
            public bool ShouldSerializeSampleTime() { return false; }
            public bool ShouldSerializeClassName() { return ClassName != ""; }

            public bool ShouldSerializeReadonly() { return _CustomReadonly; }
            /// <summary>
            /// The device-level SerializeValue pushes this flag to all current registers.
            /// </summary>
            public bool ShouldSerializeValue() { return SerializeValue; }
            public bool ShouldSerializePrecision() { return Precision != 0; }
            public bool ShouldSerializeDisplayFormat() { return DisplayFormat!= "{0:N0}" && Name != ""; }

            [Browsable(false)]
            public string InfoText
            {
                get
                {
                    // Builds a multi-line description; the first line reads UniqName, so a
                    // register without a table throws here.
                    StringBuilder infostr = new StringBuilder();

                    infostr.AppendLine(UniqName + "=" + Value.ToString());
                    if (UserTitle != "")
                        infostr.AppendLine("User title: " + UserTitle);
                    infostr.AppendLine("Formatted value: " + GetNiceValue(this));

                    
                    if (this.Scale != 1)
                    {
                        infostr.AppendLine("Scale: " + this.Scale + ". " + this.Value + " is actually " + (this.Value / this.Scale));
                    }
                    // The address appears in decimal and as four hex digits, for example 300 gives
                    // "0x012C".
                    infostr.AppendLine("Address: " + this.Address + " [ 0x" + this.Address.ToString("X4") + " ] " + (this.Readonly? "RO" : "RW"));
                    infostr.AppendLine("Raw value: " + Value);
                    if (Minimum != Maximum)
                        infostr.AppendLine("Range: " + Minimum + "-" + Maximum);
                    infostr.AppendLine("Data format: " + Helpers.GetDescription(NumberFormat));
                    if (Description != "")
                    {
                        infostr.AppendLine("Description ----------------------");
                        infostr.AppendLine(Description);
                    }

                    if (Options.Count > 0)
                    {
                        infostr.AppendLine("Options ----------------------");
                        foreach (RegisterOption o in Options)
                        {
                            // Options with an empty name are not listed.
                            if (o.Name != "")
                                infostr.AppendLine(o.Value + ": " + o.Name + (o.Tooltip != "" ? " (" + o.Tooltip + ")" : ""));
                        }
                    }
                    return infostr.ToString();
                }
            }

            [XmlIgnore]
            [Browsable(false)]
            public ushort ReadLength
            {
                get
                {
                    // Number of words the value spans: two for the 32-bit formats, four for
                    // Unsigned64 and one otherwise.
                    switch (NumberFormat)
                    {
                        case NumberFormats.Float32BigEndian:
                        case NumberFormats.Unsigned32:
                        case NumberFormats.IPAddress:
                        case NumberFormats.Signed32:
                            return 2;
                        case NumberFormats.Unsigned64:
                            return 4;
                        case NumberFormats.Signed16:
                            return 1;
                        default:
                            return 1;
                    }
                }
            }

            [Browsable(false)]
            public System.Drawing.Color BackColor { get { return (!this.Readonly ? ParentTable.TableColor : ParentTable.ROTableColor); } }

            /// <summary>
            /// Written only when non-empty.
            /// </summary>
            [XmlArray("Snapshots")]
            [XmlArrayItem("Snapshot")]
            public List<RegisterSnapshot> RegisterSnapshots = new List<RegisterSnapshot>();

            public void NormalizeValue()
            {
                // Clamps only when Maximum is above Minimum, for example 120 becomes 100 for a
                // range of 0..100. The assignment goes through the Value setter, so it re-encodes
                // the words and may raise write events.
                if (Maximum != Minimum && Maximum > Minimum)
                {
                    if (Value > Maximum) Value = Maximum;
                    if (Value < Minimum) Value = Minimum;
                }
            }

            public void Snapshot(string key)
            {
                // Records the current Value under the given key with the local time.
                RegisterSnapshots.Add(new RegisterSnapshot(key, Value));
            }

            public void ClearSnapshot()
            {
                RegisterSnapshots.Clear();
            }

            [Serializable]
            public class RegisterSnapshot
            {

                [XmlAttribute("Time")]
                public DateTime EventTime { get; set; }

                [XmlAttribute("Value")]
                public decimal Value { get; set; }

                [XmlAttribute("Key")]
                public string Key { get; set; } = "";

                /// <summary>
                /// Stamps the current time; XmlSerializer then overwrites it from the Time
                /// attribute when one is present.
                /// </summary>
                public RegisterSnapshot()
                {
                    EventTime = DateTime.Now;
                }
                public RegisterSnapshot(decimal value)
                {
                    EventTime = DateTime.Now;
                    Value = value;
                }
                public RegisterSnapshot(string key, decimal value)
                {
                    EventTime = DateTime.Now;
                    Value = value;
                    Key = key;
                }
                public bool ShouldSerializeKey()
                {
                    return Key != "";
                }
                public override string ToString()
                {
                    // Uses the current culture for the date and the number.
                    return EventTime.ToString() + " = " + Value.ToString();
                }
            }

            /// <summary>
            /// One value-to-name mapping. When the first option of a list has Flag set,
            /// GetNiceValue treats all options as bit masks.
            /// </summary>
            public class RegisterOption
            {
                [XmlAttribute("Value")]
                public int Value { get; set; }
                [XmlAttribute("Name")]
                public string Name { get; set; } = "";
                [XmlAttribute("Flag")]
                public bool Flag { get; set; }
                [XmlAttribute("Tooltip")]
                public string Tooltip { get; set; } = "";
                public bool ShouldSerializeFlag() { return Flag; }
                public bool ShouldSerializeTooltip() { return Tooltip != ""; }

                public override string ToString()
                {
                    return Name + " = " + Value;
                }
            }
        }

        /// <summary>
        /// The setter value and the write words are captured at construction, while Value and
        /// UniqName are read live from the register when accessed.
        /// </summary>
        public class RegisterChangedEventArgs : EventArgs
        {
            public override string ToString()
            {
                return UniqName + " = " + Value;
            }
            /// <summary>
            /// Builds a text command
            /// </summary>
            public string TextCommand { get { return UniqName + "=" + ValueString; } }

            /// <summary>
            /// Returns value of register as a clear string value - not formatted
            /// </summary>
            public string ValueString { get { return Register.Value.ToString(); } }

            /// <summary>
            /// The full internal name of the register - TableName.[RegisterName or Register+Address
            /// </summary>
            public string UniqName { get { return Register.UniqName; } }

            /// <summary>
            /// Value from register
            /// </summary>
            public decimal Value { get { return Register.Value; } }
            /// <summary>
            /// New value of register
            /// </summary>
            public decimal SetValue { get; private set; }

            /// <summary>
            /// Address of Register
            /// </summary>
            public uint Address { get { return Register.Address; } }

            /// <summary>
            /// SlaveID of bus to which register belongs
            /// </summary>
            public byte SlaveID { get { return Register.SlaveID; } }

            /// <summary>
            /// Reference to RegisterItem changed
            /// </summary>
            public RegisterItem Register { get; private set; }

            /// <summary>
            /// ushort array to write to modbus slave if needed
            /// </summary>
            public ushort[] ModbusWriteValues { get; private set; }

            public RegisterChangedEventArgs(RegisterItem register)
            {
                Register = register;
                // For multi-word formats this reads neighbor words through ParentTable.
                ModbusWriteValues = Register.ModbusWriteValues;
                SetValue = Register.Value;
            }

            public RegisterChangedEventArgs(TableHandleFunctions tableHandleFunction, byte slaveID, ushort startaddress, ushort[] values)
            {
                // Describes a raw block write with no real register behind it: the new register
                // has no ParentTable, so UniqName, ToString and TextCommand throw, and SetValue
                // stays 0.
                Register = new RegisterItem() { RegisterWriteFunction = tableHandleFunction, SlaveID = slaveID, Address = startaddress };
                ModbusWriteValues = values;
            }
        }

        public class TablePollEventArgs : EventArgs
        {
            /// <summary>
            /// Every other member reads this table live, so the values reflect the table at the
            /// moment they are read.
            /// </summary>
            public Table Table { get; set; }

            /// <summary>
            /// Name of the polled Table
            /// </summary>
            public string Name { get { return Table.Name; } }

            /// <summary>
            /// SlaveID of bus of polled Table
            /// </summary>
            public byte SlaveID { get { return Table.SlaveID; } }
            /// <summary>
            /// Address in the bus of polled Table
            /// </summary>
            public uint Address { get { return Table.Address; } }

            /// <summary>
            /// Length of Table in words.
            /// </summary>
            public ushort Length { get { return Table.Length; } }
            public TableHandleFunctions TableReadFunction { get { return Table.TableReadFunction; } }

            public TablePollEventArgs(Table table)
            {
                this.Table = table;
            }

            public TableHandleFunctions TableWriteFunction { get { return Table.TableWriteFunction; } }
        }

        /// <summary>
        /// Field class is used to display register data in datagridview
        /// </summary>
        [Serializable]
        public class Field
        {
            /// <summary>
            /// Wraps one register for grid display; every member reads or writes that register
            /// directly.
            /// </summary>
            public RegisterItem Register { get; private set; }
            /// <summary>
            /// Register internal name
            /// </summary>
            public string UniqName { get { return Register.UniqName; } }

            public string Name { get { return Register.Name; } }

            /// <summary>
            /// Writing assigns UserTitle, which raises the register's RegisterChanged.
            /// </summary>
            public string Title { get { return Register.UserTitle; } set { Register.UserTitle = value; } }

            public string HelpText { get { return Register.Description; } }

            /// <summary>
            /// Register address used in bus
            /// </summary>
            public uint Address { get { return Register.Address; } }

            public bool ShowTableName { get; set; }
            public bool AppendInfo { get; set; }

            public Field(RegisterItem register)
            {
                this.Register = register;
            }

            public Field()
            {

            }

            public class ValueField
            {
                public override string ToString()
                {
                    // Shows the formatted value from GetNiceValue.
                    return Register.NiceValue;
                }

                public RegisterItem Register { get; private set; }

                public ValueField()
                {

                }

                public ValueField(RegisterItem register)
                {
                    this.Register = register;
                }
            }

            public override string ToString()
            {
                string result = "";
                // Title reads UserTitle with its fallback; only when both titles are empty is the
                // name used, with dots replaced, so "Motor.Speed" shows as "Motor Speed".
                if (ShowTableName) result = UniqName;
                else
                    if (Title == "") result = Name.Replace(".", " ");
                    else
                        result = Title;

                // Appends details in fixed order; UserTitle "Speed", ClassName "gauge" and Publish
                // off give "Speed (gauge) (Speed) (NoPub)".
                if (AppendInfo)
                {
                    if (Register.ClassName != "") result = result + " (" + Register.ClassName + ")";
                    if (Register.UserTitle != "") result = result + " (" + Register.UserTitle + ")";
                    result = result + " (" + (Register.Publish ? "Pub": "NoPub") + ")";
                }

                return result;
            }
        }

        public enum ReadonlyStates
        {
            /// <summary>
            /// NotSet (0) is the default, under which Table.Readonly derives from the table Type.
            /// </summary>
            [XmlEnum("Notset")] NotSet = 0,
            [XmlEnum("True")] Readonly = 1,
            [XmlEnum("False")] ReadWrite = 2
        }

        public enum TableTypes
        {
            Configuration = 0,
            Information = 1,
            Control = 2,
            /// <summary>
            /// Tables of this type keep their timer cycle but never raise a poll.
            /// </summary>
            VirtualTable = 3
        }

        /// <summary>
        /// Enum type which store device types of known DIO devices
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionTypeConverter))]
        public enum WhoAmIs
        {
            [Description("Box Pro")]
            BoxPro = 1000,
            [Description("Box Simple")]
            BoxSimple = 2000,
            [Description("Box Simple 2")]
            BoxSimple2 = 2100
        };

        /// <summary>
        /// Enum type which store the number formats of register values
        /// </summary>
        [TypeConverter(typeof(EnumDescriptionTypeConverter))]
        public enum NumberFormats
        {
            /// <summary>
            /// Words per format come from ReadLength: Unsigned16 and Signed16 use one, IPAddress,
            /// Float32BigEndian, Unsigned32 and Signed32 use two, Unsigned64 uses four.
            /// </summary>
            [Description("Unsigned 16 bit")]
            Unsigned16 = 0,
            [Description("Signed 16 bit")]
            Signed16 = 1,
            [Description("IP address")]
            IPAddress = 2,
            [Description("32 bit float big endian")]
            Float32BigEndian = 3,
            [Description("Unsigned 32 bit")]
            Unsigned32 = 4,
            [Description("Signed 32 bit")]
            Signed32 = 5,
            [Description("Unsigned 64 bit")]
            Unsigned64 = 6
        };


        /// <summary>
        /// Enable serialization of value data
        /// </summary>
        [XmlIgnore]
        public bool SerializeValue
        {
            get { return _SerializeValue; }
            set
            {
                // Pushed only to registers present now; registers added later keep their own flag.
                _SerializeValue = value;
                this.Registers.ForEach(r => r.SerializeValue = value);
            }
        }
        private bool _SerializeValue;

        /// <summary>
        /// List of Options. This stores all KeyValue pairs between ConfigTable.
        /// </summary>
        [XmlArray("OptionsList")]
        [XmlArrayItem("Option")]
        public List<OptionsList> OptionList { get { return _OptionsList; } set { _OptionsList = value; } }
        /// <summary>
        /// Keyed lists that registers reference through OptionsKey; the table-added handler copies
        /// them into each register's Options.
        /// </summary>
        protected List<OptionsList> _OptionsList = new List<OptionsList>();

        [Serializable]
        public class OptionsList
        {
            [XmlAttribute("Key")]
            public string Key { get; set; } = "";

            [XmlElement("Item")]
            public List<RegisterItem.RegisterOption> Options { get; set; } = new List<RegisterItem.RegisterOption>();
        }

        /// <summary>
        /// List of tables
        /// </summary>
        [XmlArray("Tables")]
        [XmlArrayItem("Table")]
        public ListWithEvents<Table> Tables { get { return _Tables; } set { _Tables = value; } }

        /// <summary>
        /// List of registers. It is collected from each tables' registers.
        /// </summary>
        [XmlIgnore] // Not required for Xml export
        public List<RegisterItem> Registers { 
            get {
                // Builds a new list on every access, in table order and excluding virtual tables,
                // so each lookup by the indexers rebuilds it.
                if (_Tables == null) return new List<RegisterItem>();
                return _Tables.SelectMany(t => t.Registers).ToList();
            } 
        }

        /// <summary>
        /// Convert RegisterItem to JSON.
        /// </summary>
        [XmlIgnore]
        public List<JSONItem> RegistersJSON { get { return Registers.Select(t => t.JSONData).ToList(); } }

        /// <summary>
        /// Metadata inside Xml
        /// </summary>
        public MetaDataDescriptor Metadata { get { _Metadata.DeviceName = DeviceName; return _Metadata; } set { _Metadata = value; } }
        /// <summary>
        /// The Metadata getter copies DeviceName in on every read, which decodes up to 12 registers
        /// each time.
        /// </summary>
        private MetaDataDescriptor _Metadata = new MetaDataDescriptor();

        protected ListWithEvents<Table> _Tables = new ListWithEvents<Table>();
        /// <summary>
        /// Default slave ID 1, which Init also applies to every table and register.
        /// </summary>
        private byte _SlaveID = 1;

        /// <summary>
        /// Default modbus address of device, or first device. In comm buses more than 1 devices are present,
        /// and this allow assignments without copy-pasting xmls.
        /// </summary>
        [XmlAttribute("SlaveID")]
        public byte SlaveID { 
            get { return _SlaveID; } 
            set { 
                _SlaveID = value;
                // Virtual table representations go first and pass the ID to their borrowed
                // registers, then each real table and finally every register, so all end with the
                // same value.
                this.VirtualTables.ForEach(f => f.TableRepresentation.SlaveID = value);
                this.Tables.ForEach(f => f.SlaveID = value);
                this.Registers.ForEach(f => f.SlaveID = value);
            } 
        }

        [XmlArray("VirtualTables")]
        [XmlArrayItem("VirtualTable")]
        public ListWithEvents<VirtualTable> VirtualTables { get { return _VirtualTables; } set { _VirtualTables = value; } }
        protected ListWithEvents<VirtualTable> _VirtualTables = new ListWithEvents<VirtualTable>();

        /// <summary>
        /// Used by XmlSerializer; it only hooks the table-added handler and loads no map.
        /// </summary>
        public DIODevice()
        {
            this._Tables.OnAddEvent += _Tables_OnAddEvent;
        }

        public void Refresh()
        {
            // Asks each real table for one immediate poll; virtual tables are skipped.
            Tables.ForEach(t => { t.PollOne(); });
        }

        [XmlAttribute("Name")]
        public string Name { get; set; } = "";

        /// <summary>
        /// The device type of the device.
        /// </summary>
        [XmlAttribute("WhoAmI")]
        public WhoAmIs WhoAmI { get; set; }
        private KeyValues _Options = new KeyValues();
        /// <summary>
        /// Stores all option data from MAP.XML
        /// </summary>
        [XmlElement("KeyValues")]
        public KeyValues Options {  get{ return _Options; } set{ _Options = value; } }
        public DIODevice(WhoAmIs whoami)
        {
            // The handler is hooked before Init adds the map's tables.
            _Tables.OnAddEvent += _Tables_OnAddEvent;
            WhoAmI = whoami;
            
            Init();
        }

        private void Init()
        {
            // If the map text cannot be deserialized, Open returns null and the next line throws,
            // so the constructor fails.
            DIODevice mapDevice = Open(MapXML);
            // Option lists come first because the table-added handler resolves OptionsKey against
            // OptionList.
            this.OptionList.AddRange(mapDevice.OptionList);
            Options.Config.AddRange<string, NameValueCollection>(mapDevice.Options.Config);
            this.Tables.AddRange(mapDevice.Tables);
            this.VirtualTables.AddRange(mapDevice.VirtualTables);
            // Runs after the tables are in place so the register names can be resolved; SlaveID
            // then pushes ID 1 to everything loaded.
            this.PullUpVirtualTables();
            SlaveID = 1;
        }

        /// <summary>
        /// Restore Table and Register positions according to their startaddress
        /// </summary>
        public void ReorderRegs()
        {
            // Renumbers each table's registers in list order from the table's Address: a table at
            // 100 with three registers gives 100, 101 and 102. Length is not changed.
            foreach (Table t in Tables)
            {
                uint addr = 0;
                foreach (RegisterItem r in t.Registers)
                {
                    r.Address = (uint)(t.Address + addr);
                    addr++;
                }
            }
        }

        public void PullUpVirtualTables()
        {
            // Pairs each virtual table with its index for the generated name.
            foreach (var item in VirtualTables.Select((value, i) => new {i, value}))
            {
                foreach (var regname in item.value.Registers)
                {
                    // A name that matches no register, or more than one, is skipped without
                    // notice. The representation is not cleared first, so calling this again adds
                    // the same registers again.
                    if (Registers.Count(r => r.UniqName == regname) == 1)
                    {
                        item.value.TableRepresentation.Registers.Add(Registers.First(r => r.UniqName == regname));
                    }
                }
                // The visible name stays in UserTitle, so VirtualTable.Name is unaffected by this
                // rename.
                item.value.TableRepresentation.Name = "VirtualTable" + item.i;
                item.value.TableRepresentation.Group = "Virtual table";
            }
        }

        void _Tables_OnAddEvent(object sender, ListWithEvents<Table>.ListAddEventArgs e)
        {
            // Registers added to the table after this runs are neither given options nor relayed.
            e.Item.Registers.ForEach(r =>
            {
                // Copies references to the shared option objects; First throws
                // InvalidOperationException when no list has the key.
                if ((r.OptionsKey != "") && (r.Options.Count == 0)) r.Options.AddRange(this.OptionList.First(o => o.Key == r.OptionsKey).Options);
                r.RegisterChanged += r_RegisterChanged;
            });
        }

        protected void r_RegisterChanged(object sender, RegisterChangedEventArgs e)
        {
            // Keeps Metadata.ConfigID in step with that register, using the value captured when
            // the event arguments were built.
            if (e.UniqName == "DeviceSettings.ConfigID")
            {
                Metadata.ConfigID = (ushort)e.SetValue;
            }
            OnRegisterChanged(e);
        }

        /// <summary>
        /// File dialog filter in "description|pattern" form.
        /// </summary>
        public static string DIOBoxExtensionFilter { get { return "Box Config file (.box)|*.box"; } }

        private EventHandler<RegisterChangedEventArgs> onRegisterChanged;

        /// <summary>
        /// Triggered when PollValue or Value is changed. Calls on poll
        /// </summary>
        public event EventHandler<RegisterChangedEventArgs> RegisterChanged
        {
            add
            {
                onRegisterChanged += value;
            }

            remove
            {
                onRegisterChanged -= value;
            }
        }

        /// <summary>
        /// Internal event trigger method. Called when PollValue is changed (received all data). 
        /// </summary>
        /// <param name="register"></param>
        public virtual void OnRegisterChanged(RegisterChangedEventArgs register)
        {
            // Handler exceptions are swallowed; the first throwing handler stops the rest of the
            // invocation list.
            if (onRegisterChanged != null)
            {
                try
                {
                    onRegisterChanged(this, register);
                }
                catch (Exception)
                {

                }
            }
        }

        private EventHandler<TablePollEventArgs> onTablePoll;

        public event EventHandler<TablePollEventArgs> OnTablePollEvent
        {
            // Attaches the handler to every table and virtual table present now; tables added
            // later do not get it.
            add
            {
                onTablePoll += value;
                this.VirtualTables.ForEach(t => { t.TableRepresentation.OnTablePollEvent += value; });
                this.Tables.ForEach(t => { t.OnTablePollEvent += value; });
            }

            remove
            {
                onTablePoll -= value;
                this.VirtualTables.ForEach(t => { t.TableRepresentation.OnTablePollEvent -= value; });
                this.Tables.ForEach(t => { t.OnTablePollEvent -= value; });
            }
        }

        private EventHandler<RegisterChangedEventArgs> onRegisterSetted;

        /// <summary>
        /// Triggered when PollValue or Value is changed. Calls on poll
        /// </summary>
        public event EventHandler<RegisterChangedEventArgs> RegisterSetted
        {
            // Attaches the handler to every current register, so it fires on Value assignments to
            // writable registers; registers added later are not covered.
            add
            {
                onRegisterSetted += value;
                this.Registers.ForEach(r => { r.RegisterSetted += value; });
            }

            remove
            {
                onRegisterSetted -= value;
                this.Registers.ForEach(r => { r.RegisterSetted -= value; });
            }
        }
        /// <summary>
        /// GUI function to return a nice formatted string with units, format etc.
        /// </summary>
        /// <param name="register"></param>
        /// <returns></returns>
        public static string GetNiceValue(RegisterItem register)
        {
            // Options take priority over the number format and the unit.
            string value = "";
            if (register.Options.Count > 0)
            {
                // Bit-mask mode: each option with a non-zero value whose bits are all set in the
                // value is listed. With options None=0 (Flag), Run=1 and Alarm=4, a Value of 5
                // gives "Run, Alarm" and 0 gives "None".
                if (register.Options[0].Flag)
                {
                    List<string> flags = new List<string>();
                    for (int i = 0; i < register.Options.Count; i++)
                    {
                        if (((int)register.Value & register.Options[i].Value) == register.Options[i].Value && register.Options[i].Value != 0) flags.Add(register.Options[i].Name);
                    }
                    if (flags.Count > 0)
                        value = string.Join(", ", flags.ToArray());
                    else
                        value = register.Options[0].Name;
                }
                else if (register.Options.Where(c => c.Value == register.Value).Count() > 0)
                    value = register.Options.Where(c => c.Value == register.Value).First().Name;
                else
                    value = register.Value.ToString();
            }
            else
            {
                switch (register.NumberFormat)
                {
                    case NumberFormats.IPAddress:
                        uint ip = (uint)register.Value;
                        value = (ip >> 24).ToString() + "." + ((ip >> 16) & 255).ToString() + "." + ((ip >> 8) & 255).ToString() + "." + (ip & 255).ToString();
                        break;
                    case NumberFormats.Float32BigEndian:
                        value = string.Format(register.DisplayFormat, register.Value);
                        break;
                    case NumberFormats.Unsigned16:
                        // Explicit decimal casts throw OverflowException when the value does not
                        // fit, for example a negative Unsigned16 value.
                        value = string.Format(register.DisplayFormat, (ushort)register.Value);
                        break;
                    case NumberFormats.Unsigned32:
                        value = string.Format(register.DisplayFormat, (uint)register.Value);
                        break;
                    case NumberFormats.Unsigned64:
                        value = string.Format(register.DisplayFormat, (ulong)register.Value);
                        break;
                    case NumberFormats.Signed16:
                        value = string.Format(register.DisplayFormat, register.Value);
                        break;
                    case NumberFormats.Signed32:
                        value = string.Format(register.DisplayFormat, (int)register.Value);
                        break;
                    default:
                        break;
                }

                if (register.Unit != "")
                {
                    // The formatted number is replaced by a TimeSpan of whole seconds, so
                    // DisplayFormat must be a TimeSpan format; "{0}" turns 3725 into "01:02:05".
                    if (register.Unit == "s")
                    {
                        TimeSpan t = TimeSpan.FromSeconds((int)register.Value);
                        value = string.Format(register.DisplayFormat, t);
                    }
                    else
                    {
                        // Other units follow after a space, for example "215 V".
                        value = value+" "+register.Unit;
                    }
                }
            }
            return value;
        }

        public int GetPollInterval(string tablename)
        {
            // Gives 0 when no table has that name and the first match when several do.
            if (Tables.Count(rr => rr.Name == tablename) == 0)
            {
                return 0;
            }
            else
            {
                return Tables.Where(rr => rr.Name == tablename).First().PollInterval;
            }
        }

        /// <summary>
        /// Save Device to an Xml file
        /// </summary>
        /// <param name="filename">Filename to write to</param>
        public void Save(string filename)
        {
            XmlWriterSettings xmlsettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };

            using (XmlWriter writer = XmlWriter.Create(filename, xmlsettings))
            {
                // Places a stylesheet instruction ahead of the root element so a viewer can apply
                // device.xsl.
                writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"device.xsl\"");
                // The ShouldSerialize methods on tables and registers decide which attributes are
                // written.
                XmlSerializer xs = new XmlSerializer(typeof(DIODevice));
                xs.Serialize(writer, this);
            }
        }

        public string SaveText()
        {
            XmlWriterSettings xmlsettings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };

            string ret = "";
            using (var stringWriter = new StringWriter())
            {
                // When writing to a TextWriter, XmlWriter uses that writer's encoding, so the UTF8
                // setting does not apply to this string.
                using (XmlWriter writer = XmlWriter.Create(stringWriter, xmlsettings))
                {
                    writer.WriteProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"device.xsl\"");
                    XmlSerializer xs = new XmlSerializer(typeof(DIODevice));
                    xs.Serialize(writer, this);
                }
                ret = stringWriter.ToString();
            }
            return ret;
        }

        /// <summary>
        /// Deserializes an Xml string to a new object
        /// </summary>
        /// <param name="xml">Xml content</param>
        /// <returns>new device object</returns>
        public static DIODevice Open(string xml)
        {
            // Takes XML text, not a file name; any failure prints the exception to the console and
            // returns null.
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(DIODevice));
                TextReader reader = new StringReader(xml);
                DIODevice d = (DIODevice)xs.Deserialize(reader);
                reader.Close();
                return d;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// Sets register values specified in a dictionary
        /// </summary>
        /// <param name="registers">Dictionary contains address and values pair to set</param>
        public void SetRegisters(Dictionary<int, int> registers)
        {
            foreach (var r in registers)
            {
                // Keys are bus addresses that must be unique across all tables; other addresses
                // reach a placeholder and are dropped. The ushort cast wraps first, so 70000
                // becomes 4464 and -1 becomes 65535, before the Value setter encodes it and may
                // raise a write.
                this[(uint)r.Key].Value = (ushort)r.Value;
            }
        }

        public void StartTablePoll(bool enable)
        {
            // Setting EnablePoll already starts or stops each real table; the call below then
            // finds timers running and returns early.
            this.Tables.ForEach(t => { t.EnablePoll = enable; });
            this.StartTablePoll();
        }

        /// <summary>
        /// Starts all tables on their polling defined by their times PollInterval attribute
        /// </summary>
        public void StartTablePoll()
        {
            // A table starts only if its EnablePoll is on and its timer is not already running;
            // virtual table representations stay idle unless their EnablePoll was set.
            this.VirtualTables.ForEach(t => { t.TableRepresentation.StartPoll(); });
            this.Tables.ForEach(t => { t.StartPoll(); });
        }

        /// <summary>
        /// Stops all tables from polling
        /// </summary>
        public void StopTablePoll()
        {
            // EnablePoll stays as it was, so a later StartTablePoll() restarts the same tables.
            this.VirtualTables.ForEach(t => { t.TableRepresentation.StopPoll(); });
            this.Tables.ForEach(t => { t.StopPoll(); });
        }

        public void GenerateDoc(string outputfile, string template = "DeviceViewer")
        {
            // Passing true enables XSLT debugging; the stylesheet is loaded from the text that
            // Helpers returns for the template name.
            var xslt = new XslCompiledTransform(true);
            using (StringReader sw = new StringReader(Helpers.GetResourceTextFile(template + ".xslt")))
            {
                using (XmlReader xr = XmlReader.Create(sw))
                {
                    xslt.Load(xr);
                }
            }
            var args = new XsltArgumentList();
            // Local time at generation, with a 24-hour clock.
            args.AddParam("generatedAt", "", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            args.AddParam("generatorRevision", "", AppInfo.AssemblyFileVersion);


            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "     ";
            settings.OmitXmlDeclaration = true;
            
            using (XmlWriter wr = XmlWriter.Create(outputfile, settings))
            {
                // Transforms the map definition from MapXML, not the device's current values.
                using (StringReader sr = new StringReader(this.MapXML))
                {
                    using (XmlReader xr = XmlReader.Create(sr))
                    {
                        xslt.Transform(xr, args, wr);
                    }
                }
            }
        }

        public void ClearSnapshot()
        {
            Registers.ForEach(r => { r.ClearSnapshot(); });
        }

        /// <summary>
        /// Has the separator on both sides, for example "/Zalrirel/" on Unix.
        /// </summary>
        public static string BoxDirectoryName { get { return Path.DirectorySeparatorChar + "Zalrirel" + Path.DirectorySeparatorChar; } }

        /// <summary>
        /// Gets or sets Device config ID
        /// </summary>
        public ushort ConfigID
        {
            // An absent register yields the placeholder, whose Value is 0.
            get { return (ushort)this["DeviceSettings.ConfigID"].Value; }
            set {
                // Assigning only on change avoids raising a write event for an unchanged ID.
                if (this["DeviceSettings.ConfigID"].Value != value) this["DeviceSettings.ConfigID"].Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the device name - a 24 byte long ansi string. 
        /// </summary>
        public string DeviceName
        {
            get
            {
                // Up to 12 words DeviceName.Name0 to Name11, two bytes each with the high byte
                // first, read until the first zero word. Words 0x4142 and 0x4300 give bytes 41 42
                // 43 00, which decode as "ABC" once trailing NULs are trimmed.
                byte[] b = new byte[24];
                int i = 0;
                ushort c = 0;
                for (i = 0; i < 12; i++)
                {

                    c = (ushort)this["DeviceName.Name" + i].Value;
                    if (c == 0) break;

                    b[i * 2] = (byte)(c >> 8);
                    b[i * 2 + 1] = (byte)(c & 255);
                }

                return Encoding.UTF8.GetString(b).Trim('\0');
            }
            set
            {
                ushort c = 0;
                // Returns early when the name is unchanged, so no writes are raised.
                if (DeviceName == value) return;
                // A NUL is appended and the bytes are packed in pairs, with an odd last byte
                // placed high: "AB" gives 0x4142 and then 0x0000, and the loop stops after writing
                // a zero word. Non-ASCII characters take two to four UTF-8 bytes each. Words past
                // Name11 target names the string indexer cannot match unless such registers exist,
                // and then they are not stored.
                byte[] namebytes = Encoding.UTF8.GetBytes(value + "\0");
                for (int i = 0; i <= namebytes.Length - 1; i += 2)
                {

                    if (i + 1 >= namebytes.Length)
                    {
                        c = (ushort)(namebytes[i] << 8);
                    }
                    else
                    {
                        c = (ushort)((namebytes[i] << 8) + namebytes[i + 1]);
                    }

                    this["DeviceName.Name" + (i / 2)].Value = c;
                    if (c == 0) break;
                }
                
            }
        }

        /// <summary>
        /// Gets or sets the session name - a 16 byte long ansi string. 
        /// </summary>
        public string SessionName
        {
            get
            {
                // Same layout as DeviceName with eight words, SessionName.Name0 to Name7.
                byte[] b = new byte[16]; 
                int i = 0;
                ushort c = 0;
                for (i = 0; i < 8; i++)
                {

                    c = (ushort)this["SessionName.Name" + i].Value;
                    if (c == 0) break;

                    b[i * 2] = (byte)(c >> 8); 
                    b[i * 2 + 1] = (byte)(c & 255);
                }

                return Encoding.UTF8.GetString(b).Trim('\0');
            }
            set
            {
                ushort c = 0;
                // Unlike DeviceName, there is no unchanged check, so every assignment writes the
                // words again.
                byte[] namebytes = Encoding.UTF8.GetBytes(value + "\0");
                for (int i = 0; i <= namebytes.Length - 1; i += 2)
                {

                    if (i + 1 >= namebytes.Length)
                    {
                        c = (ushort)(namebytes[i] << 8);
                    }
                    else
                    {
                        c = (ushort)((namebytes[i] << 8) + namebytes[i + 1]);
                    }

                    this["SessionName.Name" + (i / 2)].Value = c;
                    if (c == 0) break;
                }

            }
        }

        public string SSID
        {
            get
            {
                // Same layout with 16 words, WifiAccess.SSID0 to SSID15.
                byte[] b = new byte[32];
                int i = 0;
                ushort c = 0;
                for (i = 0; i < 16; i++)
                {

                    c = (ushort)this["WifiAccess.SSID" + i].Value;
                    if (c == 0) break;

                    b[i * 2] = (byte)(c >> 8);
                    b[i * 2 + 1] = (byte)(c & 255);
                }

                return Encoding.UTF8.GetString(b).Trim('\0');
            }
            set
            {
                ushort c = 0;
                byte[] namebytes = Encoding.UTF8.GetBytes(value + "\0");
                for (int i = 0; i <= namebytes.Length - 1; i += 2)
                {

                    if (i + 1 >= namebytes.Length)
                    {
                        c = (ushort)(namebytes[i] << 8);
                    }
                    else
                    {
                        c = (ushort)((namebytes[i] << 8) + namebytes[i + 1]);
                    }

                    this["WifiAccess.SSID" + (i / 2)].Value = c;
                    if (c == 0) break;
                }

            }
        }

        public string PSK
        {
            get
            {
                // Same layout with 32 words, WifiAccess.PSK0 to PSK31.
                byte[] b = new byte[64];
                int i = 0;
                ushort c = 0;
                for (i = 0; i < 32; i++)
                {

                    c = (ushort)this["WifiAccess.PSK" + i].Value;
                    if (c == 0) break;

                    b[i * 2] = (byte)(c >> 8);
                    b[i * 2 + 1] = (byte)(c & 255);
                }

                return Encoding.UTF8.GetString(b).Trim('\0');
            }
            set
            {
                ushort c = 0;
                byte[] namebytes = Encoding.UTF8.GetBytes(value + "\0");
                for (int i = 0; i <= namebytes.Length - 1; i += 2)
                {

                    if (i + 1 >= namebytes.Length)
                    {
                        c = (ushort)(namebytes[i] << 8);
                    }
                    else
                    {
                        c = (ushort)((namebytes[i] << 8) + namebytes[i + 1]);
                    }

                    this["WifiAccess.PSK" + (i / 2)].Value = c;
                    if (c == 0) break;
                }

            }
        }

        /// <summary>
        /// Converts 32 bit unsigned integer ip address value to human readable format
        /// </summary>
        public string CurrentIPAddress { get { return Helpers.ToAddr((uint)this["WifiInfo.IPAddress"].Value); } }
        /// <summary>
        /// Converts 32 bit unsigned integer netmask value to human readable format
        /// </summary>
        public string CurrentNetmask { get { return Helpers.ToAddr((uint)this["WifiInfo.Netmask"].Value); } }
        /// <summary>
        /// Converts 32 bit unsigned integer gateway value to human readable format
        /// </summary>
        public string CurrentGateway { get { return Helpers.ToAddr((uint)this["WifiInfo.Gateway"].Value); } }

        /// <summary>
        /// Wifi IPv4 address
        /// </summary>
        public string IPAddress { get { return Helpers.ToAddr((uint)this["IPSettings.WifiAddress"].Value); } set { this["IPSettings.WifiAddress"].Value = Helpers.ToInt(value); } }
        /// <summary>
        /// Wifi IPv4 netmask
        /// </summary>
        public string IPNetmask { get { return Helpers.ToAddr((uint)this["IPSettings.WifiNetmask"].Value); } set { this["IPSettings.WifiNetmask"].Value = Helpers.ToInt(value); } }
        /// <summary>
        /// Wifi IPv4 Gateway
        /// </summary>
        public string IPGateway { get { return Helpers.ToAddr((uint)this["IPSettings.WifiGateway"].Value); } set { this["IPSettings.WifiGateway"].Value = Helpers.ToInt(value); } }
        /// <summary>
        /// Wifi IPv4 DNS server (1)
        /// </summary>
        public string IPDNS { get { return Helpers.ToAddr((uint)this["IPSettings.WifiDNS"].Value); } set { this["IPSettings.WifiDNS"].Value = Helpers.ToInt(value); } }
        /// <summary>
        /// Wifi IP addressing mode (DHCP/static)
        /// </summary>
        public int IPType { get { return (int)this["IPSettings.WifiIPType"].Value; } set { this["IPSettings.WifiIPType"].Value = value; } }

        /// <summary>
        /// Returns URL address of the device's Wifi port
        /// </summary>
        public string UrlIndex { get { return "http://" + this["WifiInfo.IPAddress"].NiceValue; } }
        /// <summary>
        /// Returns URL address of the device's Wifi setup page
        /// </summary>
        public string UrlSetup { get { return UrlIndex + "/setup.html"; } }

        /// <summary>
        /// Returns device's firmware version code
        /// </summary>
        [XmlIgnore]
        public ushort FirmwareVersion { get { return (ushort)this["SelfDescriptor.FirmwareVersion"].Value; } }

        /// <summary>
        /// Return device type text for WhoAmI property
        /// </summary>
        [XmlIgnore]
        public string WhoAmIText { get { return EnumDescriptionTypeConverter.GetEnumDescription((WhoAmIs)(int)this["SelfDescriptor.WhoAmI"].Value); } }

        [XmlIgnore]
        public string UUIDText { get { return ((uint)this["SelfDescriptor.UUID0"].Value).ToString("x4") + "-" + ((uint)this["SelfDescriptor.UUID1"].Value).ToString("x4") + "-" + ((uint)this["SelfDescriptor.UUID2"].Value).ToString("x4"); } }

        [XmlIgnore]
        public string SerialText { get { return this["SelfDescriptor.SerialNumberPrefix"].Value.ToString() + "-" + this["SelfDescriptor.SerialNumber"].Value.ToString(); } }

        /// <summary>
        /// Good formatted string to contain main data about this device
        /// </summary>
        [XmlIgnore]
        public string DeviceInfoText
        {
            get
            {
                string devicetype = "Unknown/custom device.";
                // The product type value selects the option keys; product type 3 reads
                // "ProductType3.Value", ".ArticleNumber" and ".Description" from Options.
                string optionkey = "ProductType" + this["SelfDescriptor.ProductType"].Value;
                if (Options.Exists(optionkey + ".Value")) devicetype = Options[optionkey + ".Value"] + " (" + Options[optionkey + ".ArticleNumber"] + ") - " + Options[optionkey + ".Description"];

                return "Device: " + devicetype + " / " +
                        WhoAmIText + " / FW: " + this["SelfDescriptor.FirmwareVersion"].Value +
                        " / HW: " + this["SelfDescriptor.HardwareVersion"].Value +
                        " / Serial: " + SerialText;
            }
        }

        /// <summary>
        /// Filename created automatically for config save - using whoiam, serialno and current time
        /// </summary>
        [XmlIgnore]
        public string FileName { get { return WhoAmI.ToString() + "-" + SerialText + "-" + DateTime.Now.ToString("yyyyMMddHHmmss"); } }

        /// <summary>
        /// Returns a RegisterItem from Registers by its UniqName, which is Table.Name + "." + RegisterName or Register+Address
        /// </summary>
        /// <param name="key">UniqName of RegisterItem</param>
        /// <returns></returns>
        public RegisterItem this[string key]
        {
            get
            {
                // Matches on UniqName and requires exactly one match. The placeholder has a
                // detached Information table, so UniqName works ("Empty Table.Empty"), its
                // Readonly is true, and assignments to it raise no events.
                if (Registers.Count(r => r.UniqName == key) == 1)
                {
                    return Registers.First(r => r.UniqName == key);
                }

                return new RegisterItem() { ParentTable = new Table { Name = "Empty Table" }, Name = "Empty", SampleTimerEnabled = false };
            }
        }

        /// <summary>
        /// Returns a register from all register registered to this device
        /// </summary>
        /// <param name="address">Address of RegisterItem</param>
        /// <returns></returns>
        public RegisterItem this[uint address]
        {
            get
            {
                // Matches on address across all tables and requires exactly one match. The
                // placeholder has no ParentTable, so it counts as read-only and its UniqName
                // throws.
                if (Registers.Count(r => r.Address == address) == 1)
                {
                    return Registers.Where(r => r.Address == address).First();
                }

                return new RegisterItem() { SampleTimerEnabled = false };
            }
        }

        /// <summary>
        /// For BoxPro this gives "I1000-Map.xml".
        /// </summary>
        public string MapXMLFileName { get { return "I" + (int)this.WhoAmI + "-Map.xml"; } }

        [Browsable(false)]
        public string MapXMLName { get 
        { 
            // Takes the first device plugin with a matching WhoAmi that has a map file; empty when
            // there is none.
            foreach (PluginLoader.PluginData plugin in PluginLoader.DevicePlugins)
            {
                if (plugin.PluginInfo.WhoAmi == (int)this.WhoAmI && plugin.PluginInfo.HasMapFile) return plugin.PluginAssemblyName + "." + plugin.PluginInfo.MapFile;
            }
            return "";
        } }

        [Browsable(false)]
        public PluginLoader.PluginData MapProvider
        {
            get
            {
                foreach (PluginLoader.PluginData plugin in PluginLoader.DevicePlugins)
                {
                    if (plugin.PluginInfo.WhoAmi == (int)this.WhoAmI && plugin.PluginInfo.HasMapFile) return plugin;
                }
                return null;
            }
        }

        [Browsable(false)]
        public string MapXML { get 
        {
            // The custom map file is used only when no plugin provides a map, and is looked up
            // relative to the current directory.
            string customFileName = "Custom.I" + (int)this.WhoAmI + "-Map.xml";
            if (MapXMLName == "")
            {
                if (File.Exists(customFileName))
                {
                    return File.ReadAllText(customFileName);
                }
                return "";
            }
            else
            {
                // Decodes the plugin's map file as UTF-8; First throws when the plugin has no map
                // file under the declared name.
                return Encoding.UTF8.GetString(MapProvider.PluginFiles.First(f => f.PluginFileType == PluginFileAttribute.PluginFileTypes.Map && f.FileName == MapProvider.PluginInfo.MapFile).Content);
            }
        } 
        }

        [Browsable(false)]
        public string MapLayoutXML
        {
            get
            {
                // MapProvider is null when no plugin matches, and then this throws
                // NullReferenceException.
                return Encoding.UTF8.GetString(MapProvider.PluginFiles.First(f => f.PluginFileType == PluginFileAttribute.PluginFileTypes.Layout).Content);
            }
        }

        public string CommandBank
        {
            get
            {
                return Encoding.UTF8.GetString(MapProvider.PluginFiles.First(f => f.PluginFileType == PluginFileAttribute.PluginFileTypes.CommandBank).Content);
            }
        }

        [Browsable(false)]
        public string TextCommands
        {
            get
            {
                string result = "";

                // Only named registers are listed, each as "UniqName=Value"; registers with
                // options get a "//" line holding the option text before them. The setter ignores
                // what it is given.
                foreach (RegisterItem r in Registers.Where(r => r.Name != ""))
                {
                    if (r.Options.Count > 0)
                        result = result + "//" + r.NiceValue + Environment.NewLine;
                    result = result + r.UniqName + "=" + r.Value + Environment.NewLine;
                }

                return result;
            }
            set
            {

            }
        }

        /// <summary>
        /// Loads a saved configuration from a file or a string into an XPathDocument with DTDs
        /// ignored, then answers address-based queries against it. Filename or XMLContent must be
        /// set before any query, or the navigator is null and the query throws.
        /// </summary>
        [Serializable]
        public class Restore
        {
            private string _Filename = "";
            private string _XML = "";
            private XPathDocument _Doc = null;
            private XPathNavigator _Nav = null;
            
            public string Filename
            {
                get
                {
                    return _Filename;
                }
                set
                {
                    // A file that does not exist is ignored and the previous document is kept.
                    if (!File.Exists(value)) return;
                    _Filename = value;
                    
                    using (XmlReader reader = XmlReader.Create(_Filename, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    {
                        _Doc = new XPathDocument(reader);
                    }
                    _Nav = _Doc.CreateNavigator();
                }
            }
            public string XMLContent
            {
                get { return _XML; }
                set {
                    _XML = value;
                    using (XmlReader reader = XmlReader.Create(new StringReader(_XML), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    {
                        _Doc = new XPathDocument(reader);
                    }
                    _Nav = _Doc.CreateNavigator();
                }
            }


            public Restore()
            {

            }

            public Restore(string filename)
            {
                this.Filename = filename;
            }

            public decimal GetValue(ushort address)
            {
                // Takes the first register with that address across all tables and returns 0 when
                // none matches. The value passes through double, so digits beyond about 15
                // significant figures are lost, and non-numeric text throws FormatException.
                XPathNavigator navi = _Nav.SelectSingleNode("/DIOConfiguration/Device/Tables/Table/Register[@Address=\"" + address.ToString() + "\"]/@Value");
                if (navi == null) return 0;
                return ((decimal)navi.ValueAsDouble);
            }

            public string GetTitle(ushort address)
            {
                // Gives an empty string when no register with that address has a Title attribute.
                XPathNavigator navi = _Nav.SelectSingleNode("/DIOConfiguration/Device/Tables/Table/Register[@Address=\"" + address.ToString() + "\"]/@Title");
                if (navi == null) return "";
                return navi.Value;
            }

            public UInt16 GetPollValue(ushort startaddress)
            {
                // Gives 1000 ms when no range starts at that address.
                XPathNavigator navi = _Nav.SelectSingleNode("/DeviceConfiguration/Device/LTCDevice/RegisterRanges/Range[@Start=\"" + startaddress.ToString() + "\"]/@PollInterval");
                if (navi == null) return 1000;
                return (ushort)navi.ValueAsInt;
            }

            public bool PropertyExists(UInt16 address)
            {
                // True when a register with that address has a Value attribute.
                XPathNavigator navi = _Nav.SelectSingleNode("/DeviceConfiguration/Device/LTCDevice/Registers/Register[@Address=\"" + address.ToString() + "\"]/@Value");
                if (navi == null) return false;
                return true;
            }

        }
    }
}
