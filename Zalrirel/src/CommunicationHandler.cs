/*
 * Drives Modbus traffic for one attached DIODevice over either a TCP link or a serial RTU link.
 * The device's poll and register-set events reach AddReadQ and AddWriteQ, which push requests into
 * two capped queues under one lock and signal an auto-reset event. One worker thread waits on that
 * event, takes any pending write before a read, and runs it through the NModbus master; read
 * results go back into the table. When a request fails, the handler raises the error state, calls
 * Stop and starts a two-second timer whose callback calls Start again, so AddDevice must have run
 * before Start.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using NModbus;
using NModbus.Serial;

namespace Zalrirel
{
    public class CommunicationHandler
    {
        #region Delegates

        /// <summary>
        /// The argument is true when a request has failed, and false when a request succeeds after
        /// an earlier failure.
        /// </summary>
        public delegate void CommunicationStateDelegate(bool error);

        /// <summary>
        /// Raised with both queue lengths after each enqueue, and with (0, 0) when Stop empties the
        /// queues.
        /// </summary>
        public delegate void QueueSizeChangedDelegate(int readqsize, int writeqsize);

        #endregion

        #region Fields

        private TcpClient _TCPClient;

        private SerialPort _SerialPort;

        /// <summary>
        /// Fires every 2000 ms while running; the callback restarts it whenever Start throws, so
        /// reconnect attempts repeat until one succeeds.
        /// </summary>
        protected System.Timers.Timer _ReconnectTimer;

        /// <summary>
        /// Set by OnError and cleared by ErrorCheck, so the recovered event fires once per failure
        /// period rather than after every successful request.
        /// </summary>
        private bool _CommunicationError;

        /// <summary>
        /// Capped at 101 entries by AddReadQ, which drops the whole queue when it overflows;
        /// guarded by _QueueMutex.
        /// </summary>
        private Queue<DIODevice.TablePollEventArgs> _ReadQueue = new Queue<DIODevice.TablePollEventArgs>();

        private Queue<DIODevice.RegisterChangedEventArgs> _WriteQueue = new Queue<DIODevice.RegisterChangedEventArgs>();

        /// <summary>
        /// One lock covers both queues, and the worker holds it for the whole Modbus request.
        /// </summary>
        private object _QueueMutex = new object();

        /// <summary>
        /// Loop condition for the worker; the Enabled setter changes it together with
        /// _CommunicationEnabled.
        /// </summary>
        private bool ThreadRunAllowed;

        private Thread _CommThread;

        /// <summary>
        /// Auto-reset, so each Set releases at most one WaitOne; the worker checks the queue counts
        /// before it waits, so extra signals sent while it is busy are not needed.
        /// </summary>
        private EventWaitHandle QueueSemaphore;

        /// <summary>
        /// While false, AddReadQ and AddWriteQ drop new requests.
        /// </summary>
        private bool _CommunicationEnabled = true;

        private IModbusMaster _IModbusMaster;

        private ModbusFactory _ModbusFactory;

        #endregion

        private DIODevice _Device;

        #region Constructors

        /// <summary>
        /// Opens no port or socket here; that happens in Connect, and the reconnect timer is only
        /// wired up, not started.
        /// </summary>
        public CommunicationHandler(ConnectionConfig connection)
        {
            ConnectionConfig = connection;

            this.QueueSemaphore = new EventWaitHandle(false, EventResetMode.AutoReset);
            this.ModbusLogger = new NModbus.Logging.WithEventsModbusLogger(LoggingLevel.Error);
            this._ModbusFactory = new ModbusFactory(null, true, this.ModbusLogger);

            this._ReconnectTimer = new System.Timers.Timer(2000);
            this._ReconnectTimer.Elapsed += this.ReconnectTimerCallback;
        }

        #endregion
        #region Events

        public event QueueSizeChangedDelegate QueueSizeChanged;

        public int ComErrorCount { get; set; } = 0;

        public virtual event CommunicationStateDelegate CommunicationStateChanged;

        #endregion

        #region Properties

        public ConnectionConfig ConnectionConfig { get; set; }

        public NModbus.Logging.WithEventsModbusLogger ModbusLogger { get; set; }

        #endregion

        /// <summary>
        /// Replaces any earlier port, then wraps the new port in an RTU master; if Open throws, the
        /// exception reaches Connect and Start, and through them the reconnect callback.
        /// </summary>
        private void StartModbusRTU()
        {
            if (_SerialPort != null)
            {
                _SerialPort.Close();
                _SerialPort = null;
            }

            _SerialPort = new SerialPort(this.ConnectionConfig.Port);
            _SerialPort.ReadTimeout = this.ConnectionConfig.ReadTimeout;
            _SerialPort.BaudRate = (int)this.ConnectionConfig.BaudRate;
            _SerialPort.DataBits = this.ConnectionConfig.DataBits;
            _SerialPort.Parity = this.ConnectionConfig.Parity;
            _SerialPort.StopBits = this.ConnectionConfig.StopBits;
            _SerialPort.Open();

            // The old master is disposed only after the new port has opened.
            this._IModbusMaster?.Dispose();
            this._IModbusMaster = null;

            _IModbusMaster = this._ModbusFactory.CreateRtuMaster(new SerialPortAdapter(_SerialPort));

        }

        /// <summary>
        /// The TcpClient constructor connects synchronously to Modbus port 502 and throws if the
        /// connection fails; reads time out after 500 ms.
        /// </summary>
        private void StartModbusTCP()
        {
            this._IModbusMaster?.Dispose();
            this._IModbusMaster = null;

            this._TCPClient = new TcpClient(this.ConnectionConfig.IPAddress, 502);
            this._TCPClient.ReceiveTimeout = 500;

            _IModbusMaster = this._ModbusFactory.CreateMaster(_TCPClient);
        }

        /// <summary>
        /// Re-enables queueing and starts a new worker thread; the thread name is built from the
        /// serial port setting whatever the link type.
        /// </summary>
        private void ThreadMaker()
        {

            Enabled = true;
            _CommThread = new Thread(WorkingThreadMethod);
            _CommThread.Priority = ThreadPriority.Highest;
            _CommThread.Name = this.ConnectionConfig.Port + " Serial Port Worker Thread";
            _CommThread.Start();

        }

        /// <summary>
        /// Stops the timer first so it cannot fire again during a slow Start; a failed Start
        /// re-arms it for another try in 2000 ms.
        /// </summary>
        protected void ReconnectTimerCallback(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                this._ReconnectTimer.Stop();
                this.Start();
            }
            catch (Exception)
            {
                this._ReconnectTimer.Start();
            }
        }

        /// <summary>
        /// Counts every failure and reports it, even if the error state is already set.
        /// </summary>
        private void OnError()
        {
            this._CommunicationError = true;
            ComErrorCount++;
            CommunicationStateChanged?.Invoke(true);
        }

        private void ErrorCheck()
        {
            if (this._CommunicationError)
            {
                this._CommunicationError = false;
                CommunicationStateChanged?.Invoke(false);
            }
        }

        #region Public methods

        /// <summary>
        /// An IP address takes precedence over a serial port; if both are empty, no link is opened
        /// but the worker thread still starts.
        /// </summary>
        public void Connect()
        {
            if (this.ConnectionConfig.IPAddress != "")
            {
                //TCP
                StartModbusTCP();
            }
            else if (this.ConnectionConfig.Port != "")
            {
                //RTU
                StartModbusRTU();
            }
            ThreadMaker();
        }

        /// <summary>
        /// Dereferences _Device without a null check, so AddDevice must come first.
        /// </summary>
        public void Start()
        {
            Connect();
            _Device.StartTablePoll();
            _Device.Connect();
        }

        /// <summary>
        /// Disables queueing before clearing, so no new request is accepted while the queues empty;
        /// the Set then wakes a worker blocked in WaitOne so it can see that ThreadRunAllowed is
        /// false and exit.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.Enabled = false;
                ClearQueue();
                QueueSizeChanged?.Invoke(0, 0);
                QueueSemaphore.Set();

                if (_CommThread != null)
                {
                    // Waits up to about 2 seconds, in 100 ms steps, for the worker to finish, then
                    // aborts it, unless Stop runs on the worker itself.
                    for (int cnt = 0; cnt < 20; cnt++)
                    {
                        Thread.Sleep(100);
                        if (!_CommThread.IsAlive)
                            break;
                        if (cnt == 19 && _CommThread != Thread.CurrentThread)
                            _CommThread.Abort();
                    }
                    _CommThread = null;
                }

                _IModbusMaster?.Dispose();

                this._ReconnectTimer.Stop();

                // Null-checked here, unlike in Start, because Stop also runs after RemoveDevice.
                _Device?.StopTablePoll();
                _Device?.Disconnect();


                // The link objects are released after the worker has finished or timed out, so no
                // request is in progress when they close.
                if (_SerialPort != null)
                {
                    _SerialPort.Close();
                    _SerialPort.Dispose();
                    _SerialPort = null;
                }

                if (_TCPClient != null)
                {
                    _TCPClient.Close();
                    _TCPClient.Dispose();
                    _TCPClient = null;
                }
            }
            catch (Exception)
            {

            }
        }

        #region Device Handling

        public void AddDevice(DIODevice device)
        {
            _Device = device;
            _Device.OnTablePollEvent += AddReadQ;
            _Device.RegisterSetted += AddWriteQ;

        }

        /// <summary>
        /// Asks each table to poll once; the reads arrive through the device's poll event and the
        /// read queue.
        /// </summary>
        public void RefreshAll()
        {
            _Device.Tables.ForEach(r => r.PollOne());
        }

        /// <summary>
        /// Builds one contiguous block from table.Address over table.Length. For example, a table
        /// at 10 with length 3 and registers at 10 and 12 gives [value10, 0, value12]; an address
        /// that matches no register, or more than one, is sent as 0.
        /// </summary>
        public void WriteTable(DIODevice.Table table)
        {
            if (table == null)
                return;

            var data = new List<ushort>();
            for (uint a = table.Address; a < table.Address + table.Length; a++)
            {
                if (table.Registers.Count(r => r.Address == a) == 1)
                    data.Add(table[a].PollValue);
                else
                    data.Add(0);

            }

            // Routed through the write queue with a null sender, so the worker thread carries out
            // the write.
            this.AddWriteQ(null, new DIODevice.RegisterChangedEventArgs(table.TableWriteFunction, table.SlaveID, (ushort)table.Address, data.ToArray()));


        }

        /// <summary>
        /// Handles only WriteMultipleRegisters; other functions are silently ignored. A failure to
        /// slave ID 0, the Modbus broadcast address, does not count as an error.
        /// </summary>
        private void WriteTable(DIODevice.TableHandleFunctions tableHandleFunction, byte slaveID, ushort startaddress, ushort[] values)
        {
            if (tableHandleFunction == DIODevice.TableHandleFunctions.WriteMultipleRegisters)
            {
                try
                {
                    _IModbusMaster.WriteMultipleRegisters(slaveID, startaddress, values);
                    ErrorCheck();
                }
                catch (Exception)
                {
                    if (slaveID != 0)
                    {
                        this.OnError();
                        // When this runs on the worker, Stop waits its full two seconds because
                        // this thread is still alive, skips the abort, and clears ThreadRunAllowed
                        // so the loop ends after this request.
                        Stop();
                        _ReconnectTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Takes the function, slave ID and address from e.Register and the payload from
        /// e.ModbusWriteValues.
        /// </summary>
        public void RegisterSettedEvent(DIODevice.RegisterChangedEventArgs e)
        {
            WriteTable(e.Register.RegisterWriteFunction, e.Register.SlaveID, (ushort)e.Register.Address, e.ModbusWriteValues);
        }

        /// <summary>
        /// Handles only ReadHoldingRegister; the values read are stored in the table at the
        /// requested address and length.
        /// </summary>
        private void TablePollEvent(DIODevice.TablePollEventArgs e)
        {
            if (e.TableReadFunction == DIODevice.TableHandleFunctions.ReadHoldingRegister)
            {
                try
                {
                    ushort[] readvalues = _IModbusMaster.ReadHoldingRegisters(e.SlaveID, (ushort)e.Address, e.Length);
                    e.Table.SetData((ushort)e.Address, e.Length, readvalues);
                    ErrorCheck();
                }
                catch (Exception)
                {
                    this.OnError();
                    Stop();
                    _ReconnectTimer.Start();
                }
            }
        }

        /// <summary>
        /// Unsubscribes the same handlers that AddDevice attached, so a later AddDevice does not
        /// receive doubled events.
        /// </summary>
        public void RemoveDevice()
        {
            if (_Device == null)
                return;

            _Device.OnTablePollEvent -= AddReadQ;
            _Device.RegisterSetted -= AddWriteQ;
            _Device = null;
        }

        public void Halt()
        {
            Stop();
        }

        #endregion
        #region Communication methods

        /// <summary>
        /// Read without taking the lock, so the value can already be out of date.
        /// </summary>
        public int WriteQCount
        {
            get
            {
                return _WriteQueue.Count;
            }
        }

        public int ReadQCount
        {
            get
            {
                return _ReadQueue.Count;
            }

        }

        /// <summary>
        /// When more than 100 requests are pending, all of them are dropped before the new one is
        /// added. QueueSizeChanged is raised while the lock is held, so its handlers must not wait
        /// on the worker.
        /// </summary>
        public void AddReadQ(object sender, DIODevice.TablePollEventArgs ci)
        {
            try
            {
                if (this._CommunicationEnabled == false)
                    return;
                lock (_QueueMutex)
                {
                    if (_ReadQueue != null)
                    {
                        if (_ReadQueue.Count > 100)
                            _ReadQueue.Clear();
                        _ReadQueue.Enqueue(ci);
                        QueueSizeChanged?.Invoke(ReadQCount, WriteQCount);
                    }
                }
                // Signals outside the lock so the worker wakes without contending for it.
                QueueSemaphore.Set();
            }
            catch (Exception)
            {

            }
        }

        public void AddWriteQ(object sender, DIODevice.RegisterChangedEventArgs e)
        {
            try
            {
                if (this._CommunicationEnabled == false)
                    return;
                lock (_QueueMutex)
                {
                    if (_WriteQueue != null)
                    {
                        if (_WriteQueue.Count > 100)
                            _WriteQueue.Clear();
                        _WriteQueue.Enqueue(e);
                        QueueSizeChanged?.Invoke(ReadQCount, WriteQCount);
                    }
                }
                QueueSemaphore.Set();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs until ThreadRunAllowed is cleared. Exceptions inside one pass are logged and the
        /// loop continues, so one bad request does not end the thread.
        /// </summary>
        private void WorkingThreadMethod()
        {
            try
            {
                while (ThreadRunAllowed)
                {
                    try
                    {
                        // A check without the lock, used only to decide whether to block; the
                        // counts are checked again under the lock.
                        if (_ReadQueue.Count == 0 && _WriteQueue.Count == 0)
                        {
                            QueueSemaphore.WaitOne();
                            if (ThreadRunAllowed == false)
                                break;
                        }

                        lock (_QueueMutex)
                        {
                            // Needed because Stop or ClearQueue may have emptied the queues
                            // between the wake-up and taking the lock.
                            if (_ReadQueue.Count == 0 && _WriteQueue.Count == 0)
                                continue;
                            // The request stays queued, and the loop goes round again without the
                            // 10 ms pause until the socket reports as connected.
                            if (_TCPClient != null && !_TCPClient.Connected)
                                continue;

                            if (_WriteQueue.Count != 0)
                            {
                                DIODevice.RegisterChangedEventArgs row = _WriteQueue.Dequeue();
                                RegisterSettedEvent(row);
                            }
                            else
                            {
                                DIODevice.TablePollEventArgs row = _ReadQueue.Dequeue();
                                // Reads for slave ID 0 are dequeued and discarded.
                                if (row.SlaveID != 0)
                                    TablePollEvent(row);
                            }
                        }
                        // Spaces consecutive requests at least 10 ms apart.
                        Thread.Sleep(10);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception t)
                    {
                        Console.WriteLine(t);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception t)
            {
                Console.WriteLine(t);
            }

        }

        public void ClearQueue()
        {
            lock (_QueueMutex)
            {
                this._ReadQueue?.Clear();
                this._WriteQueue?.Clear();
            }
        }

        /// <summary>
        /// Setting false clears both queues and ends the worker loop; setting true only re-allows
        /// queueing and does not start a thread, which ThreadMaker does.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _CommunicationEnabled;
            }
            set
            {
                if (!value)
                {
                    ClearQueue();
                }
                this.ThreadRunAllowed = value;
                this._CommunicationEnabled = value;
            }
        }

        #endregion

        #endregion
    }
}
