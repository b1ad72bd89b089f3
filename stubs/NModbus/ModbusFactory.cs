// Stand-in for the NModbus and NModbus.Serial packages, which the package registry here does not
// serve. It holds only what Zalrirel's CommunicationHandler calls, written from those calls: a
// Modbus master for function 3 (read holding registers) and function 16 (write multiple
// registers), over RTU on a serial port or over Modbus TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

// The device stand-in frames its replies with the same CRC.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("BoxDevice")]

namespace NModbus
{
    public enum LoggingLevel
    {
        Trace = 0,
        Debug = 1,
        Information = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    public interface IModbusLogger
    {
        void Log(LoggingLevel level, string message);
        bool ShouldLog(LoggingLevel level);
    }

    public interface IModbusMaster : IDisposable
    {
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class ModbusFactory
    {
        private readonly IModbusLogger _Logger;

        /// <summary>
        /// This stub ignores functionServices and includeBuiltIn and keeps only the logger. In
        /// NModbus, those arguments add function services and choose whether the built-in functions
        /// are included.
        /// </summary>
        public ModbusFactory(IEnumerable<object> functionServices = null, bool includeBuiltIn = true, IModbusLogger logger = null)
        {
            _Logger = logger;
        }

        public IModbusMaster CreateRtuMaster(Serial.SerialPortAdapter adapter)
        {
            return new RtuMaster(adapter.Port, _Logger);
        }

        public IModbusMaster CreateMaster(TcpClient tcpClient)
        {
            return new TcpMaster(tcpClient, _Logger);
        }
    }

    /// <summary>
    /// Builds the request PDUs and checks the reply PDUs; the transports add and check their own
    /// framing.
    /// </summary>
    internal abstract class ModbusMaster : IModbusMaster
    {
        private readonly IModbusLogger _Logger;

        protected ModbusMaster(IModbusLogger logger)
        {
            _Logger = logger;
        }

        /// <summary>
        /// This stub does not check numberOfPoints, unlike NModbus, which throws an
        /// ArgumentException before sending when the count is outside 1 to 125.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] pdu = Transact(slaveAddress, new byte[] { 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints });
            if (pdu.Length != 2 + numberOfPoints * 2 || pdu[1] != numberOfPoints * 2)
                throw Fail("byte count " + pdu[1] + " does not fit " + numberOfPoints + " registers");
            var values = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                values[i] = (ushort)((pdu[2 + i * 2] << 8) | pdu[3 + i * 2]);
            return values;
        }

        /// <summary>
        /// This stub does not check data, unlike NModbus, which rejects a null array and any count
        /// outside 1 to 123 before sending.
        /// </summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var request = new byte[6 + data.Length * 2];
            request[0] = 16;
            request[1] = (byte)(startAddress >> 8);
            request[2] = (byte)startAddress;
            request[3] = (byte)(data.Length >> 8);
            request[4] = (byte)data.Length;
            request[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                request[6 + i * 2] = (byte)(data[i] >> 8);
                request[7 + i * 2] = (byte)data[i];
            }
            byte[] pdu = Transact(slaveAddress, request);
            if (pdu.Length != 5 || pdu[1] != request[1] || pdu[2] != request[2] || pdu[3] != request[3] || pdu[4] != request[4])
                throw Fail("write reply does not echo the request");
        }

        private byte[] Transact(byte slave, byte[] request)
        {
            Log(LoggingLevel.Debug, "TX slave " + slave + ": " + BitConverter.ToString(request));
            byte[] pdu;
            try
            {
                pdu = Exchange(slave, request);
            }
            catch (Exception ex)
            {
                Log(LoggingLevel.Error, ex.GetType().Name + ": " + ex.Message);
                throw;
            }
            Log(LoggingLevel.Debug, "RX slave " + slave + ": " + BitConverter.ToString(pdu));
            // An exception reply gives an IOException in this stub, unlike NModbus, which throws a
            // SlaveException carrying the exception code.
            if (pdu[0] == (request[0] | 0x80))
                throw Fail("slave " + slave + " answered function " + request[0] + " with exception code " + (pdu.Length > 1 ? pdu[1] : 0));
            if (pdu[0] != request[0])
                throw Fail("reply function " + pdu[0] + " for request function " + request[0]);
            return pdu;
        }

        /// <summary>
        /// Sends the request PDU to the slave and returns the reply PDU (function code first).
        /// </summary>
        protected abstract byte[] Exchange(byte slave, byte[] request);

        protected IOException Fail(string message)
        {
            Log(LoggingLevel.Error, message);
            return new IOException(message);
        }

        private void Log(LoggingLevel level, string message)
        {
            if (_Logger != null && _Logger.ShouldLog(level))
                _Logger.Log(level, message);
        }

        /// <summary>
        /// Reads exactly count bytes; the stream's own timeout ends a reply that stops short.
        /// </summary>
        protected static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new IOException("connection closed after " + read + " of " + count + " bytes");
                read += n;
            }
            return buffer;
        }

        public abstract void Dispose();
    }

    internal class RtuMaster : ModbusMaster
    {
        private readonly SerialPort _Port;

        public RtuMaster(SerialPort port, IModbusLogger logger) : base(logger)
        {
            _Port = port;
        }

        protected override byte[] Exchange(byte slave, byte[] request)
        {
            var frame = new byte[request.Length + 3];
            frame[0] = slave;
            Array.Copy(request, 0, frame, 1, request.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            _Port.DiscardInBuffer();
            _Port.Write(frame, 0, frame.Length);

            // Slave, function and one more byte tell how long the rest of the reply is.
            byte[] head = ReadExactly(_Port.BaseStream, 3);
            int rest;
            if ((head[1] & 0x80) != 0)
                rest = 2;
            else if (head[1] == 3)
                rest = head[2] + 2;
            else
                rest = 5;
            byte[] tail = ReadExactly(_Port.BaseStream, rest);
            var reply = new byte[3 + rest];
            head.CopyTo(reply, 0);
            tail.CopyTo(reply, 3);

            ushort got = (ushort)(reply[reply.Length - 2] | (reply[reply.Length - 1] << 8));
            if (got != Crc16(reply, reply.Length - 2))
                throw Fail("CRC error in reply from slave " + reply[0]);
            if (reply[0] != slave)
                throw Fail("reply from slave " + reply[0] + " to a request for slave " + slave);
            var pdu = new byte[reply.Length - 3];
            Array.Copy(reply, 1, pdu, 0, pdu.Length);
            return pdu;
        }

        /// <summary>
        /// Modbus CRC-16 (polynomial 0xA001 reflected, initial 0xFFFF), sent low byte first.
        /// </summary>
        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// This stub's Dispose does nothing, so the serial port stays open. In NModbus, disposing
        /// the master also disposes its transport and the port behind it.
        /// </summary>
        public override void Dispose()
        {
        }
    }

    internal class TcpMaster : ModbusMaster
    {
        private readonly TcpClient _Client;
        private ushort _TransactionId;

        public TcpMaster(TcpClient client, IModbusLogger logger) : base(logger)
        {
            _Client = client;
        }

        protected override byte[] Exchange(byte slave, byte[] request)
        {
            NetworkStream stream = _Client.GetStream();
            stream.ReadTimeout = _Client.ReceiveTimeout > 0 ? _Client.ReceiveTimeout : System.Threading.Timeout.Infinite;
            ushort id = ++_TransactionId;
            var frame = new byte[7 + request.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((request.Length + 1) >> 8);
            frame[5] = (byte)(request.Length + 1);
            frame[6] = slave;
            request.CopyTo(frame, 7);
            stream.Write(frame, 0, frame.Length);

            byte[] header = ReadExactly(stream, 7);
            int length = (header[4] << 8) | header[5];
            if (((header[0] << 8) | header[1]) != id || header[2] != 0 || header[3] != 0 || length < 2)
                throw Fail("bad MBAP header " + BitConverter.ToString(header));
            if (header[6] != slave)
                throw Fail("reply from unit " + header[6] + " to a request for unit " + slave);
            return ReadExactly(stream, length - 1);
        }

        /// <summary>
        /// This stub's Dispose does nothing, so the TcpClient stays open. In NModbus, disposing the
        /// master also disposes its transport and the client behind it.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}

namespace NModbus.Serial
{
    public class SerialPortAdapter
    {
        public SerialPort Port { get; }

        public SerialPortAdapter(SerialPort serialPort)
        {
            Port = serialPort;
        }
    }
}
