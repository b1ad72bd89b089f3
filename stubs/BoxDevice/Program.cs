// Stand-in for the Box hardware, which is not here: a console program that answers as a Box does.
//   BoxDevice tcp <address> [register=value ...]   Modbus TCP slave on <address>:502
//     (register=value! presets a register that keeps its value when written, as a setting the Box
//     refuses)
//   BoxDevice rtu <serial device> [register=value ...]   Modbus RTU slave
//   BoxDevice boot <serial device> <image file>   bootloader; the received image goes to the file
//     (its info record is sent in two parts 300 ms apart)
//   BoxDevice text <serial device>   sends back each line it receives
// It prints what it is told to stdout ("W address=value" for each register written).
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Zalrirel;

namespace BoxDevice
{
    static class Program
    {
        static readonly ushort[] Registers = new ushort[65536];
        static readonly bool[] Fixed = new bool[65536];

        static void Main(string[] args)
        {
            for (int i = 2; i < args.Length; i++)
            {
                string[] pair = args[i].Split('=');
                if (pair.Length == 2)
                {
                    Registers[int.Parse(pair[0])] = ushort.Parse(pair[1].TrimEnd('!'));
                    Fixed[int.Parse(pair[0])] = pair[1].EndsWith("!");
                }
            }
            switch (args[0])
            {
                case "tcp":
                    ServeTcp(args[1]);
                    break;
                case "rtu":
                    ServeRtu(OpenPort(args[1]));
                    break;
                case "boot":
                    ServeBootloader(OpenPort(args[1]), args[2]);
                    break;
                case "text":
                    ServeText(OpenPort(args[1]));
                    break;
            }
        }

        static void Say(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }

        static SerialPort OpenPort(string name)
        {
            var port = new SerialPort(name, 115200) { ReadTimeout = SerialPort.InfiniteTimeout };
            port.Open();
            Say("listening on " + name);
            return port;
        }

        /// <summary>
        /// Answers a Modbus request PDU: function 3 reads and function 16 writes the holding
        /// registers; any other function gets exception 1, an address past the end exception 2.
        /// </summary>
        static byte[] Answer(byte[] pdu)
        {
            int start = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            if (pdu[0] != 3 && pdu[0] != 16)
                return new byte[] { (byte)(pdu[0] | 0x80), 1 };
            if (count < 1 || start + count > Registers.Length)
                return new byte[] { (byte)(pdu[0] | 0x80), 2 };
            if (pdu[0] == 3)
            {
                var reply = new byte[2 + count * 2];
                reply[0] = 3;
                reply[1] = (byte)(count * 2);
                for (int i = 0; i < count; i++)
                {
                    reply[2 + i * 2] = (byte)(Registers[start + i] >> 8);
                    reply[3 + i * 2] = (byte)Registers[start + i];
                }
                return reply;
            }
            for (int i = 0; i < count; i++)
            {
                if (Fixed[start + i])
                    continue;
                Registers[start + i] = (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                Say("W " + (start + i) + "=" + Registers[start + i]);
            }
            return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
        }

        static void ServeTcp(string address)
        {
            var listener = new TcpListener(IPAddress.Parse(address), 502);
            // A stand-in started again at once finds its port still in TIME_WAIT.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Say("listening on " + address + ":502");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => ServeTcpClient(client)) { IsBackground = true }.Start();
            }
        }

        static void ServeTcpClient(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] header = ReadExactly(stream, 7);
                    byte[] pdu = ReadExactly(stream, ((header[4] << 8) | header[5]) - 1);
                    if (header[6] == 0)
                        continue;
                    byte[] reply = Answer(pdu);
                    var frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    frame[6] = header[6];
                    reply.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (IOException)
            {
                client.Close();
            }
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new IOException("closed");
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// A frame ends when the line has been quiet for 20 ms; frames with a wrong CRC are dropped.
        /// </summary>
        static void ServeRtu(SerialPort port)
        {
            while (true)
            {
                var frame = new MemoryStream();
                port.ReadTimeout = SerialPort.InfiniteTimeout;
                frame.WriteByte((byte)port.ReadByte());
                port.ReadTimeout = 20;
                try
                {
                    while (true)
                        frame.WriteByte((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                }
                byte[] request = frame.ToArray();
                if (request.Length < 4 || NModbus.RtuMaster.Crc16(request, request.Length - 2) != (request[request.Length - 2] | (request[request.Length - 1] << 8)))
                {
                    Say("bad frame " + BitConverter.ToString(request));
                    continue;
                }
                if (request[0] == 0)
                    continue;
                var pdu = new byte[request.Length - 3];
                Array.Copy(request, 1, pdu, 0, pdu.Length);
                byte[] reply = Answer(pdu);
                var answer = new byte[reply.Length + 3];
                answer[0] = request[0];
                reply.CopyTo(answer, 1);
                ushort crc = NModbus.RtuMaster.Crc16(answer, answer.Length - 2);
                answer[answer.Length - 2] = (byte)crc;
                answer[answer.Length - 1] = (byte)(crc >> 8);
                port.Write(answer, 0, answer.Length);
            }
        }

        /// <summary>
        /// Reads one command: its bytes, then the checksum byte BootloaderHandler appends.
        /// </summary>
        static byte[] ReadCommand(SerialPort port, byte first, int length)
        {
            var command = new byte[length];
            command[0] = first;
            for (int i = 1; i < length; i++)
                command[i] = (byte)port.ReadByte();
            byte sum = (byte)port.ReadByte();
            if (sum != (byte)BootloaderHandler.ComputeSTM32Checksum(command, 0, length))
                Say("bad checksum on '" + (char)first + "'");
            return command;
        }

        static void ServeBootloader(SerialPort port, string imageFile)
        {
            var image = new MemoryStream();
            while (true)
            {
                byte first = (byte)port.ReadByte();
                switch ((char)first)
                {
                    case 'c':
                        ReadCommand(port, first, 1);
                        var record = new byte[41];
                        record[0] = (byte)'c';
                        record[1] = 39;
                        Encoding.ASCII.GetBytes("-=[DIO").CopyTo(record, 2);
                        BitConverter.GetBytes((ushort)DIODevice.WhoAmIs.BoxPro).CopyTo(record, 8);
                        BitConverter.GetBytes((ushort)0x0203).CopyTo(record, 10);
                        BitConverter.GetBytes((ushort)2).CopyTo(record, 12);
                        BitConverter.GetBytes((ushort)77).CopyTo(record, 14);
                        BitConverter.GetBytes((ushort)5).CopyTo(record, 16);
                        BitConverter.GetBytes((uint)BootloaderHandler.FWInfo.FWFlags.WithBootloader).CopyTo(record, 18);
                        Encoding.ASCII.GetBytes("Box bootloader").CopyTo(record, 22);
                        Encoding.ASCII.GetBytes("]=-").CopyTo(record, 38);
                        // The info record comes in two parts, as a serial link may deliver it.
                        port.Write(record, 0, 12);
                        Say("c");
                        Thread.Sleep(300);
                        port.Write(record, 12, record.Length - 12);
                        break;
                    case 'd':
                        byte[] size = ReadCommand(port, first, 5);
                        image.SetLength(0);
                        Say("d " + ((size[1] << 24) | (size[2] << 16) | (size[3] << 8) | size[4]));
                        break;
                    case 'e':
                        byte[] header = ReadCommand(port, first, 5);
                        int length = (header[2] << 8) | header[3];
                        var block = new byte[length];
                        for (int i = 0; i < length; i++)
                            block[i] = (byte)port.ReadByte();
                        if ((byte)BootloaderHandler.ComputeSTM32Checksum(block, 0, length) == header[4])
                        {
                            image.Write(block, 0, length);
                            Say("e " + header[1] + " " + length);
                        }
                        else
                            Say("e " + header[1] + " refused: checksum");
                        break;
                    case 'f':
                        ReadCommand(port, first, 1);
                        File.WriteAllBytes(imageFile, image.ToArray());
                        Say("f " + image.Length);
                        break;
                    default:
                        Say("unknown command " + first);
                        break;
                }
            }
        }

        static void ServeText(SerialPort port)
        {
            port.NewLine = "\n";
            while (true)
            {
                string line = port.ReadLine();
                port.Write(line + "\n");
                Say("T " + line);
            }
        }
    }
}
