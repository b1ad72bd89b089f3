using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Zalrirel.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// Records every reply and every missing reply. ReponseReceived returns true (reply taken)
        /// only once more than Rejected replies have come, so with Rejected = 1 the first returns
        /// false and the second true.
        /// </summary>
        class Responses : SerialCommunication.ISerialResponse
        {
            public readonly List<Tuple<byte[], int>> Replies = new List<Tuple<byte[], int>>();
            public readonly List<int> Missing = new List<int>();
            /// <summary>
            /// How many of the first replies are turned down.
            /// </summary>
            public int Rejected;

            public bool ReponseReceived(byte[] msg, int startaddress)
            {
                lock (Replies)
                {
                    Replies.Add(Tuple.Create(msg, startaddress));
                    return Replies.Count > Rejected;
                }
            }

            public int Count { get { lock (Replies) return Replies.Count; } }

            public void NoReponse(int slaveID)
            {
                lock (Missing) Missing.Add(slaveID);
            }
        }

        /// <summary>
        /// Read holding register 300 of slave 1, with its CRC.
        /// </summary>
        static readonly byte[] ReadRegister300 = { 1, 3, 1, 0x2C, 0, 1, 0x44, 0x3F };

        [Fact]
        public void ByteAndTextRequestsAreAnswered()
        {
            // Each handler turns down the first reply, so each request is sent and read again.
            var modbusReplies = new Responses { Rejected = 1 };
            var textReplies = new Responses { Rejected = 1 };
            using (var modbusPty = new PtyPair())
            using (var textPty = new PtyPair())
            using (new StandIn("rtu", modbusPty.B, "300=1234"))
            using (new StandIn("text", textPty.B))
            {
                // The two instances are configured both ways, through the constructor and through
                // the ConnectionConfig property, and each stops reading after 300 ms.
                var modbus = new SerialCommunication(new ConnectionConfig { Port = modbusPty.A, ReadTimeout = 300 });
                var text = new SerialCommunication { ConnectionConfig = new ConnectionConfig { Port = textPty.A, ReadTimeout = 300 } };
                modbus.Start();
                text.Start();
                modbus.AddReadQ(new SerialCommunication.CommItem(ReadRegister300, 7, 10, modbusReplies));
                text.AddWriteQ(new SerialCommunication.CommItem("hello\n", "\n", textReplies));

                // Each side needs two replies: the turned-down one and the repeat that is taken.
                Assert.True(StandIn.Until(() => modbusReplies.Count == 2 && textReplies.Count == 2));
                modbus.Close();
                text.Close();
                // After Close the port field is null.
                Assert.Null(text._Port);
            }
            // Only the first five bytes are compared: slave 1, function 3, byte count 2, then
            // 0x04D2 = 1234; the CRC is left out.
            Assert.All(modbusReplies.Replies, r => Assert.Equal(new byte[] { 1, 3, 2, 0x04, 0xD2 }, r.Item1.Take(5)));
            Assert.All(textReplies.Replies, r => Assert.StartsWith("hello\n", Encoding.ASCII.GetString(r.Item1)));
            Assert.Empty(modbusReplies.Missing);
            Assert.Empty(textReplies.Missing);
        }

        [Fact]
        public void SilentPortEndsInNoResponse()
        {
            // Nothing runs on the far end of this pty, so the request goes unanswered and ends in
            // NoReponse, with no reply recorded.
            var responses = new Responses();
            using (var pty = new PtyPair())
            {
                var comm = new SerialCommunication(new ConnectionConfig { Port = pty.A, ReadTimeout = 100 });
                comm.Start();
                comm.AddReadQ(new SerialCommunication.CommItem(ReadRegister300, 7, 10, responses));
                Assert.True(StandIn.Until(() => { lock (responses.Missing) return responses.Missing.Count > 0; }));
                comm.Close();
            }
            // The missing reply is reported with slave ID 1, the first byte of the request.
            Assert.Equal(1, responses.Missing[0]);
            Assert.Empty(responses.Replies);
        }

        /// <summary>
        /// A firmware image with the "-=[DIO" info record at 0x100: Box Pro, version 0x0102, PCB 3,
        /// build 44, config 9.
        /// </summary>
        static byte[] Firmware(int size)
        {
            // Each byte is i × 7 cut to a byte, so offsets hold varying values and a shifted or
            // dropped chunk shows up in the byte comparison.
            var image = new byte[size];
            for (int i = 0; i < size; i++)
                image[i] = (byte)(i * 7);
            var record = new byte[39];
            Encoding.ASCII.GetBytes("-=[DIO").CopyTo(record, 0);
            new byte[] { 0xE8, 0x03, 0x02, 0x01, 3, 0, 44, 0, 9, 0, 1, 0, 0, 0 }.CopyTo(record, 6);
            Encoding.ASCII.GetBytes("(c) Box").CopyTo(record, 20);
            Encoding.ASCII.GetBytes("]=-").CopyTo(record, 36);
            record.CopyTo(image, 0x100);
            return image;
        }

        /// <summary>
        /// Intel HEX of the image at 0x08000000: an extended linear address record, 16-byte data
        /// records and the end record.
        /// </summary>
        static string Hex(byte[] image)
        {
            // Each HEX line is a colon, the record bytes in upper-case hex, then a checksum. The
            // checksum is the negated byte sum cut to one byte, so all bytes of a line add up to 0
            // modulo 256.
            Func<byte[], string> line = r => ":" + BitConverter.ToString(r).Replace("-", "") + ((byte)-r.Sum(b => b)).ToString("X2");
            // A type 4 record with data 0x0800 sets the upper 16 address bits, placing the image
            // at 0x08000000.
            var text = new StringBuilder(line(new byte[] { 2, 0, 0, 4, 0x08, 0x00 }) + "\n");
            for (int a = 0; a < image.Length; a += 16)
            {
                byte[] data = image.Skip(a).Take(16).ToArray();
                // Each data record holds up to 16 bytes with the low 16 bits of the offset, high
                // byte first. For 2500 bytes that is 156 full records and one of 4 bytes.
                text.Append(line(new byte[] { (byte)data.Length, (byte)(a >> 8), (byte)a, 0 }.Concat(data).ToArray()) + "\n");
            }
            // The end-of-file record closes the text.
            return text + ":00000001FF\n";
        }

        [Fact]
        public void FirmwareIsLoadedAndUploadedThroughTheBootloader()
        {
            byte[] image = Firmware(2500);
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrirel-fw")).FullName;
            File.WriteAllBytes(Path.Combine(dir, "box.bin"), image);
            File.WriteAllText(Path.Combine(dir, "box.hex"), Hex(image));
            string received = Path.Combine(dir, "received.bin");
            File.Delete(received);

            var boot = new BootloaderHandler();
            // The HEX file loads into exactly the binary's bytes, so the loader takes the
            // 0x08000000 base off.
            Assert.True(boot.LoadFirmware(Path.Combine(dir, "box.hex")));
            Assert.Equal(image, boot.FirmwareBin);
            // Loading the binary reads the info record at 0x100 into FirmwareInfo; Size matches
            // the file length of 2500.
            Assert.True(boot.LoadFirmware(Path.Combine(dir, "box.bin")));
            Assert.Equal(DIODevice.WhoAmIs.BoxPro, boot.FirmwareInfo.Type);
            Assert.Equal(0x0102, boot.FirmwareInfo.Version);
            Assert.Equal(44, boot.FirmwareInfo.Build);
            Assert.Equal("(c) Box", boot.FirmwareInfo.Copy);
            Assert.Equal(2500, boot.FirmwareInfo.Size);

            var percents = new List<int>();
            boot.PercentChanged += p => percents.Add(p);
            using (var pty = new PtyPair())
            using (var box = new StandIn("boot", pty.B, received))
            {
                boot.ConnectionConfig.Port = pty.A;
                // Mono's SerialPort raises no DataReceived; the test raises it while the port is open,
                // when the first part of the info record has come and the rest has not.
                boot.GetHostInfo();
                Assert.True(box.WaitFor(l => l == "c"));
                typeof(BootloaderHandler).GetMethod("_Port_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boot, new object[] { null, null });
                Assert.Equal("-=[DIO", boot.HostFirmwareInfo.Header);
                Assert.Equal(0x0203, boot.HostFirmwareInfo.Version);
                Assert.Equal("Box bootloader", boot.HostFirmwareInfo.Copy);

                Thread.Sleep(600);
                boot.StartUpload().Wait();
                Assert.True(box.WaitFor(l => l.StartsWith("f ")));
                // Skip(1) drops the "listening" line. The 2500 bytes go as chunks 0 to 2 of 1024,
                // 1024 and 452, between a "d" line with the size and an "f" line with the total.
                Assert.Equal(new[] { "c", "c", "d 2500", "e 0 1024", "e 1 1024", "e 2 452", "f 2500" }, box.Lines.Skip(1).ToArray());
                Assert.Equal(image, File.ReadAllBytes(received));
                Assert.Equal(new[] { 0, 40, 100 }, percents);

                boot.ResetDevice();
                // The reset shows up as a second line starting with "f ".
                Assert.True(StandIn.Until(() => box.Lines.Count(l => l.StartsWith("f ")) == 2), "no reset");
            }
        }

        [Fact]
        public void FileWithoutInfoRecordIsRefused()
        {
            string file = Path.Combine(Path.GetTempPath(), "not-firmware.bin");
            // 600 zero bytes hold no "-=[DIO" record.
            File.WriteAllBytes(file, new byte[600]);
            bool loaded = true;
            // loaded starts as true, so the assert shows the call itself returned false.
            Ui.ClosingMessageBoxes(() => loaded = new BootloaderHandler().LoadFirmware(file));
            Assert.False(loaded);
        }
    }
}
