/*
 * Runs serial request/reply traffic on one dedicated worker thread. Callers enqueue copies of
 * CommItem on a write queue or a read queue, both guarded by _QueueMutex and capped near 100
 * items, and each enqueue sets an auto-reset event that wakes the worker. The worker opens the
 * port itself, always takes write items before read items, and hands each to ByteMessageHandler or
 * TextMessageHandler. Those handlers send the message, collect a reply by byte count or by
 * delimiter, and retry up to four times, reporting results through each item's ISerialResponse.
 * ConnectionConfig must be set before Start, and Close stops the thread before closing the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace Zalrirel
{
    public class SerialCommunication
    {
        #region QueueSizeChanged Changed
        public delegate void QueueSizeChangedDelegate(int readqsize, int writeqsize);

        /// <summary>
        /// Raised with the read and write queue lengths after each enqueue, and with 0, 0 by Close.
        /// Enqueue raises it inside the queue lock, on the caller's thread.
        /// </summary>
        public event QueueSizeChangedDelegate QueueSizeChanged;

        #endregion QueueSizeChanged Changed

        #region RAW COMMUNICATION CHANGED
        public delegate void RAWCommunicationEventDelegate(byte[] data);

        /// <summary>
        /// Out carries each byte message as written and In carries each complete byte reply. Text
        /// messages raise neither.
        /// </summary>
        public virtual event RAWCommunicationEventDelegate RAWCommunicationOut;
        public virtual event RAWCommunicationEventDelegate RAWCommunicationIn;
        #endregion RAW COMMUNICATION CHANGED

        #region Communication

        /// <summary>
        /// Bounds the polling rounds while waiting for a reply. Each round ends with a wait of
        /// about 2 ms, but a round can last longer because ReadByte blocks until a byte arrives or
        /// ReadTimeout expires.
        /// </summary>
        private int _ResponseTimeout = 2000;
        private int _SendCounter = 0;
        /// <summary>
        /// Number of sends per item, counting the first. _SendCounter counts the attempts and is
        /// reset for each item.
        /// </summary>
        private int _MaxTryCount = 4;
        /// <summary>
        /// Becomes true when the item needs no reply or when its ReponseReceived handler returns
        /// true. If it is still false after an attempt, the message is sent again.
        /// </summary>
        private bool _MessageSent = false;

        /// <summary>
        /// The worker drains _WriteQueue before taking anything from _ReadQueue, so read items wait
        /// while any write is pending.
        /// </summary>
        private Queue<CommItem> _ReadQueue = new Queue<CommItem>();
        private Queue<CommItem> _WriteQueue = new Queue<CommItem>();

        private object _QueueMutex = new object();
        /// <summary>
        /// Read by the worker loop and set only through Enable, so it is false until Start and
        /// after Close.
        /// </summary>
        private bool ThreadRunAllowed = false;

        /// <summary>
        /// Starts as true, so items can be queued before Start and will wait until the worker runs.
        /// </summary>
        private bool _CommunicationEnabled = true;

        private Thread _CommThread = null;

        /// <summary>
        /// Auto-reset, so several Set calls made while the worker is busy collapse into one signal.
        /// That is why the worker checks the queue counts before waiting instead of counting
        /// signals.
        /// </summary>
        EventWaitHandle QueueSemaphore = null;

        /// <summary>
        /// Created by the worker thread in OpenComPort. Close discards its buffers, closes it and
        /// nulls it.
        /// </summary>
        public SerialPort _Port { get; private set; } = null;

        public int WriteQCount
        {
            get
            {
                // Read without taking _QueueMutex, so the value can already be out of date when
                // the caller uses it.
                return (_WriteQueue.Count);
            }
        }

        public int ReadQCount
        {
            get
            {
                return (_ReadQueue.Count);
            }
        }

        public SerialCommunication()
        {
            // This constructor leaves ConnectionConfig null. It must be assigned before Start,
            // because ThreadMaker and OpenComPort read it.
            QueueSemaphore = new EventWaitHandle(false, EventResetMode.AutoReset);
        }
        /// <summary>
        /// Both constructors create the semaphore that enqueue and Close signal; this one also
        /// takes the port settings.
        /// </summary>
        public SerialCommunication(ConnectionConfig serialportConfig)
        {
            try
            {
                _ConnectionConfig = serialportConfig;
                QueueSemaphore = new EventWaitHandle(false, EventResetMode.AutoReset);
            }
            catch (Exception ex)
            {

               
            }
        }
        /// <summary>
        /// Közvetlen a háttérkomunikáció engedélyezése, beleértve a szálat is.
        /// </summary>
        public bool Enable
        {
            get
            {
                return _CommunicationEnabled;
            }
            set
            {
                // Turning communication off drops every pending item in both queues without
                // calling their response handlers. A worker blocked on QueueSemaphore notices the
                // lowered flag only once the event is set, as Close does.
                if (value == false)
                {
                    ClearQueue();
                }
                ThreadRunAllowed = value;
                _CommunicationEnabled = value;
            }
        }

        private ConnectionConfig _ConnectionConfig = null;

        public ConnectionConfig ConnectionConfig { get => _ConnectionConfig;
            set => _ConnectionConfig = value;
        }

        #endregion Communication


        private void ThreadMaker()
        {
            // Enable is set before the thread starts, so the worker's loop condition already holds
            // on its first check.
            Enable = true;
            _CommThread = new Thread(WorkingThreadMethod);
            _CommThread.Priority = ThreadPriority.Highest;
            _CommThread.Name = _ConnectionConfig.Port+" Serial Port Worker Thread";
            _CommThread.Start();
        }

        /// <summary>
        /// Applies the ConnectionConfig settings. No DataReceived handler is attached because the
        /// handlers read replies synchronously. It returns false on any exception, and the worker
        /// thread then exits at once without sending queued items.
        /// </summary>
        public bool OpenComPort()
        {
            try
            {
                if(_Port != null && _Port.IsOpen)
                {
                    _Port.Close();
                }
                _Port = null;
                _Port = new SerialPort(_ConnectionConfig.Port);
                _Port.BaudRate = (int)_ConnectionConfig.BaudRate;
                _Port.DataBits = _ConnectionConfig.DataBits;
                _Port.Handshake = _ConnectionConfig.Handshake;
                _Port.Parity = _ConnectionConfig.Parity;
                _Port.StopBits = _ConnectionConfig.StopBits;
                _Port.ReadTimeout = _ConnectionConfig.ReadTimeout;
                _Port.RtsEnable = _ConnectionConfig.RtsEnable;
                _Port.DtrEnable = _ConnectionConfig.DtrEnable;
                _Port.Open();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public void Start()
        {
            ThreadMaker();
        }

        public void Close()
        {
            try
            {

                // Order matters here. Disabling first clears the queues and lowers
                // ThreadRunAllowed, and only then does Set wake a worker blocked in WaitOne, so
                // that it sees the flag and leaves its loop.
                Enable = false;
                QueueSizeChanged?.Invoke(0, 0);

                QueueSemaphore.Set();
                if (_CommThread != null)
                {

                    // Waits up to 20 rounds of 100 ms, about 2 s, for the worker to finish a
                    // message in progress, then aborts it on the last round.
                    for (int l = 0; l < 20; l++)
                    {
                        Thread.Sleep(100);
                        if (!_CommThread.IsAlive)
                            break;
                        if (l == 19)
                            _CommThread.Abort();
                    }
                    _CommThread = null;
                }


                // The port is nulled only if it was open; a closed instance stays in _Port.
                if (_Port != null)
                {
                    if (_Port.IsOpen)
                    {
                        _Port.DiscardInBuffer();
                        _Port.DiscardOutBuffer();
                        _Port.Close();
                        _Port = null;
                    }
                }
            }
            catch (Exception)
            {


            }

        }

        public void AddReadQ(CommItem ci)
        {
            try
            {

                // While communication is disabled, items are dropped silently and no response
                // callback runs.
                if (!_CommunicationEnabled)
                {
                    return;
                }

                lock (_QueueMutex)
                {

                    if (_ReadQueue != null)
                    {
                        // A queue holding more than 100 items is emptied before the new item is
                        // added, so at most 101 are queued. The 102nd call discards the 101
                        // pending items.
                        if (_ReadQueue.Count > 100)
                        {
                            _ReadQueue.Clear();
                        }

                        // The queue stores a copy, so later property changes on the caller's
                        // CommItem do not reach it. The byte array and the response object are
                        // shared, not copied.
                        _ReadQueue.Enqueue(new CommItem(ci));
                        QueueSizeChanged?.Invoke(this.ReadQCount, this.WriteQCount);

                    }
                }
                // Set after the lock is released; the worker re-checks both queues under the lock
                // before dequeuing.
                QueueSemaphore.Set();
            }
            catch (System.Exception qex)
            {
               
            }

        }

        public void AddWriteQ(CommItem ci)
        {
            try
            {

                if (!_CommunicationEnabled)
                {
                    return;
                }

                lock (_QueueMutex)
                {

                    if (_WriteQueue != null)
                    {

                        if (_WriteQueue.Count > 100)
                        {
                            _WriteQueue.Clear();
                        }
                        _WriteQueue.Enqueue(new CommItem(ci));
                        QueueSizeChanged?.Invoke(this.ReadQCount, this.WriteQCount);
                    }
                }
                QueueSemaphore.Set(); // release the thread
            }
            catch (System.Exception qex)
            {
               
            }

        }

        /// <summary>
        /// Handle messages in interval-payload format
        /// </summary>
        /// <param name="comm"></param>
        private void ByteMessageHandler(CommItem comm)
        {
            // This event is never set, so every WaitOne on it is just a timed pause of the given
            // number of milliseconds.
            ManualResetEvent mre = new ManualResetEvent(false);

            int tmcntr = 0;
            bool received = false;
            byte[] reply = new byte[1024];
            int replylength = 0;
            bool responsereceived = false;
            int readbyte = 0;


            // Attempt state is per item and reset here. Each failed attempt calls NoReponse with
            // the message's first byte, so one item can report no reply up to four times.
            _SendCounter = 0;
            _MessageSent = false;

            while (!_MessageSent && _SendCounter < _MaxTryCount)
            {
                // The check runs before the increment, so the log starts at the third attempt and
                // prints RESEND: 2, then RESEND: 3.
                if (_SendCounter > 1)
                {
                    Console.WriteLine("RESEND: " + _SendCounter + " - " + _Port.PortName + ": " + comm.ToString());
                }

                try
                {
                    _SendCounter++;
                    // Stale input is discarded before each send so that left-over bytes from an
                    // earlier exchange are not taken as this reply.
                    _Port?.DiscardInBuffer();
                    _Port?.Write(comm.Bytemessage, 0, comm.Bytemessage.Length);
                    this.RAWCommunicationOut?.Invoke(comm.Bytemessage);
                    replylength = 0;
                    received = false;
                    responsereceived = false;
                    // A fresh buffer is made for each attempt, sized exactly to the expected reply
                    // length.
                    reply = new byte[comm.Responselength];

                }
                catch (Exception wex)
                {

                    // A closed port ends the whole item and empties both queues. A write failure
                    // on a port that is still open falls through and still waits for a reply.
                    if (!_Port.IsOpen)
                    {
                        ClearQueue();
                        comm.ReponseInterface.NoReponse(comm.Bytemessage[0]);
                        break;
                    }

                }

                if (comm.WaitForResponse)
                {
                    tmcntr = 0;

                    try
                    {
                       

                        while (tmcntr++ < _ResponseTimeout && !responsereceived)
                        {
                            // This inner loop ends only when Responselength bytes are in or
                            // ReadByte throws, for example a TimeoutException once ReadTimeout
                            // passes. The catch below then leaves the wait with received still
                            // false.
                            while ((readbyte = _Port.ReadByte()) > -1)
                            {

                                reply[replylength++] = (byte)readbyte;
                                if (replylength >= (comm.Responselength))
                                {
                                    received = true;
                                    responsereceived = true;
                                    break;
                                }
                            }
                            mre.WaitOne(2);
                        }
                    }
                    catch (Exception ex)
                    {
                    
                    
                    
                    
                    }
                    if (!received)
                    {
                        comm.ReponseInterface.NoReponse(comm.Bytemessage[0]);
                    }
                    else
                    {
                        // The handler decides whether the reply is accepted; returning false sends
                        // the same message again if attempts remain. It also receives
                        // StartAddress, read big-endian from bytes 2 and 3 of the message.
                        _MessageSent = comm.ReponseInterface.ReponseReceived(reply, comm.StartAddress);
                        this.RAWCommunicationIn?.Invoke(reply);
                    }
                    // A 30 ms pause follows every attempt, which also spaces consecutive items.
                    mre.WaitOne(30);
                }
                else
                {
                    _MessageSent = true;
                    mre.WaitOne(30);
                }
            }
            mre.Dispose();

        }


        /// <summary>
        /// A szálban lévő feldolgozómetódus
        /// </summary>
        private void WorkingThreadMethod()
        {
            CommItem comm = null;

            try
            {
               

                // The port is opened on this thread. If that fails, the thread ends and nothing
                // reports it to the code that called Start.
                if (!OpenComPort())
                {
                    return;
                }

                while (ThreadRunAllowed)
                {
                    try
                    {

                        // Blocks only when both queues are empty. The flag check after waking is
                        // what lets Close end the thread.
                        if (_ReadQueue.Count == 0 && _WriteQueue.Count == 0)
                        {
                            QueueSemaphore.WaitOne(); //block thread until data needs to be sent.
                            if (ThreadRunAllowed == false)
                            {
                                break;
                            }
                        }
                        lock (_QueueMutex)
                        {   //dequeue the next message and send it to the port
                            // Re-checked under the lock because a wake-up can find the queues
                            // already emptied, for example by Enable = false. The continue returns
                            // to the loop test.
                            if (_ReadQueue.Count == 0 && _WriteQueue.Count == 0)
                            {
                                continue;
                            }

                            // Write items always go first; read items are served only when no
                            // write is pending.
                            if (_WriteQueue.Count > 0)
                            {
                                comm = _WriteQueue.Dequeue();

                            }
                            else
                            {
                                comm = _ReadQueue.Dequeue();
                            }
                        }

                        if (_Port != null)
                        {

                            // Items with a byte array use the byte protocol, and all others are
                            // sent as text.
                            if (comm.IsByteMessage)
                            {
                                ByteMessageHandler(comm);
                            }
                            else
                            {
                                TextMessageHandler(comm);
                            }
                        }
                    }
                    catch(System.Threading.ThreadAbortException)
                    {
                        // An abort ends the loop. Any other exception from an item is only logged
                        // below, and the loop moves on to the next item.
                        break;
                    }
                    catch (Exception ex)
                    {

                        Console.WriteLine(ex);

                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
              
            }
            catch (Exception ex)
            {

                Console.WriteLine(ex);

                try
                {
                    // The last dequeued item, if any, is told that no reply came.
                    if (comm != null)
                        comm.ReponseInterface.NoReponse(comm.Bytemessage[0]);
                }
                catch (Exception exx)
                {
                    
                }

            }

            return;
        }



        /// <summary>
        /// Text counterpart of ByteMessageHandler: it writes StringMessage with the port's encoding
        /// and collects bytes into a 128-byte buffer until the first byte of Delimiter, which stays
        /// in the reply. Replies are passed with start address 0, failures report NoReponse(0), and
        /// no RAW events are raised. A write failure is swallowed and the attempt still waits for a
        /// reply.
        /// </summary>
        private void TextMessageHandler(CommItem comm)
        {
            int tmcntr = 0;
            bool received = false;
            byte[] reply = new byte[128];
            int replylength = 0;
            bool responsereceived = false;
            int readbyte = 0;
            ManualResetEvent mre = new ManualResetEvent(false);

            _SendCounter = 0;
            _MessageSent = false;

            while (!_MessageSent && _SendCounter < _MaxTryCount)
            {
                if (_SendCounter > 1)
                {
                    {
                        Console.WriteLine("RESEND ( " + comm.StringMessage.Trim() + " ) : " + _SendCounter);
                    }
                }

                try
                {
                    _SendCounter++;
                    _Port.DiscardInBuffer();
                    _Port.Write(comm.StringMessage);

                    received = false;
                    responsereceived = false;
                    replylength = 0;
                    reply = new byte[128];

                }
                catch (Exception)
                {
                }


                if (comm.WaitForResponse)
                {
                    tmcntr = 0;

                    try
                    {
                        // Only the first character of Delimiter counts. An empty Delimiter makes
                        // this index throw, so every attempt ends with no reply.
                        byte b = System.Text.Encoding.ASCII.GetBytes(comm.Delimiter)[0];

                        while (tmcntr++ < _ResponseTimeout && !responsereceived)
                        {

                            while ((readbyte = _Port.ReadByte()) > -1)
                            {
                                reply[replylength++] = (byte)readbyte;
                                if (readbyte == b)
                                {
                                    received = true;
                                    responsereceived = true;
                                    break;
                                }
                            }
                            mre.WaitOne(2);
                        }
                    }
                    catch (Exception)
                    {


                    }
                    if (!received)
                    {
                        comm.ReponseInterface.NoReponse(0);
                    }
                    else
                    {
                        _MessageSent = comm.ReponseInterface.ReponseReceived(reply, 0);
                    }

                }
                else
                {
                    _MessageSent = true;
                    // Items that need no reply are sent once, followed by a 50 ms pause.
                    Thread.Sleep(50);
                }
            }
            mre.Dispose();
        }

        /// <summary>
        /// Callback contract for queued items, called on the worker thread. ReponseReceived returns
        /// true to accept a reply and false to have the message sent again. NoReponse is called
        /// once per failed attempt with the first byte of a byte message, or 0 for a text message.
        /// </summary>
        public interface ISerialResponse
        {
            /// <summary>
            /// A válaszüzenet visszadolgozó- metódusa
            /// </summary>
            /// <param name="byte[] mgs"></param>
            /// <returns></returns>
            bool ReponseReceived(byte[] msg, int startaddress);
            void NoReponse(int slaveID);
        }

        #region Queue Item

        /// <summary>
        /// Describes one queued exchange; whether Bytemessage is null decides between the byte
        /// handler and the text handler.
        /// </summary>
        public class CommItem
        {

            /// <summary>
            /// Lists every byte in decimal, then adds the first byte and the big-endian value of
            /// bytes 2 and 3 in parentheses, so it needs at least four bytes. For { 1, 3, 0, 16, 0,
            /// 2 } it gives " 1 3 0 16 0 2(1 16)".
            /// </summary>
            public override string ToString()
            {
                string s = "";
                foreach (byte item in this.Bytemessage)
                {
                    s += " " + item.ToString();
                }
                s += "(" + this.Bytemessage[0] + " " + ((this.Bytemessage[2] << 8) + this.Bytemessage[3]) + ")";

                return s;
            }

            public bool IsByteMessage { get { return (Bytemessage != null); } }
            public string StringMessage { get; set; }
            public byte[] Bytemessage { get; set; } = null;

            public int StartAddress
            {
                get
                {
                    if (Bytemessage == null) return 0;

                    // Big-endian from bytes 2 and 3: 0x01 and 0x2C give 300.
                    return (Bytemessage[2] * 256) + Bytemessage[3];
                }
            }

            /// <summary>
            /// Exact number of reply bytes the byte handler waits for.
            /// </summary>
            public int Responselength { get; set; } = 0;
            public string Delimiter { get; set; } = "\n";

            public ISerialResponse ReponseInterface { get; set; } = null;
            public bool WaitForResponse { get; set; } = true;
            public int GapTime { get; set; } = 10;

            /// <summary>
            /// Constructs a new message queue item for byte message
            /// </summary>
            public CommItem()
            {
                WaitForResponse = true;
                ReponseInterface = null;
            }
            /// <summary>
            /// Constructs a new message queue item for byte message
            /// </summary>
            /// <param name="message"></param>
            /// <returns></returns>
            public CommItem(byte[] message, int replylength, int gap, ISerialResponse resp)
            {
                Bytemessage = message;
                WaitForResponse = true;
                GapTime = gap;
                ReponseInterface = resp;
                Responselength = replylength;
            }
            /// <summary>
            /// Leaves Responselength at 0.
            /// </summary>
            public CommItem(byte[] message, ISerialResponse resp)
            {
                Bytemessage = message;
                WaitForResponse = true;
                ReponseInterface = resp;
            }


            /// <param name="message"></param>
            /// <returns></returns>
            public CommItem(string message, string delimiter, ISerialResponse resp)
            {
                StringMessage = message;
                WaitForResponse = true;
                Delimiter = delimiter;
                ReponseInterface = resp;
            }
            /// <summary>
            /// Copies every property; Bytemessage and ReponseInterface stay shared references.
            /// </summary>
            public CommItem(CommItem other)
            {
                Bytemessage = other.Bytemessage;
                WaitForResponse = other.WaitForResponse;
                GapTime = other.GapTime;
                ReponseInterface = other.ReponseInterface;
                Responselength = other.Responselength;
                Delimiter = other.Delimiter;
                StringMessage = other.StringMessage;
            }
        }
        #endregion Queue Item

        public void ClearQueue()
        {
            // Uses the same lock as the enqueue and worker paths. Dropped items get no response
            // callback.
            lock (_QueueMutex)
            {
                if (_ReadQueue != null)
                {
                    _ReadQueue.Clear();
                }

                if (_WriteQueue != null)
                {
                    _WriteQueue.Clear();
                }
            }
        }

        /// <summary>
        /// Throws NullReferenceException whenever _Port is null, as it is before the worker opens
        /// the port.
        /// </summary>
        public bool IsOpen { get => _Port.IsOpen; }
    }
}
