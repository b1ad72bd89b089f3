/*
 * Talks to a device bootloader over a serial port using single-byte commands, each sent with a
 * trailing checksum byte. 'c' asks for the device's firmware info, 'd' announces the image size,
 * 'e' heads each data block, and 'f' is sent by ResetDevice and after the last block. LoadFirmware
 * reads a .bin or Intel HEX image and finds a 39-byte info record in it, and StartUpload then
 * streams that image in blocks of up to 1024 bytes. ResetDevice, GetHostInfo and StartUpload each
 * call Connect to open a fresh port from ConnectionConfig, then close it again after fixed delays.
 * Replies arrive through the DataReceived handler, which updates HostFirmwareInfo and raises
 * OnData.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading.Tasks;

namespace Zalrirel
{ 
    public class BootloaderHandler
    {
        /// <summary>
        /// Replaced by every Connect call. The operations below write to it and close it, but leave
        /// the closed instance in place.
        /// </summary>
        private SerialPort _Port = null;

        /// <summary>
        /// Raised only when Connect fails to configure or open the port, and any exception from its
        /// handlers is swallowed.
        /// </summary>
        public virtual event StateChangedEventDelegate Onerror;
        public virtual event StateChangedEventDelegate OnData;
        /// <summary>
        /// Reports upload progress in whole percent: 0 for the first block and 100 after the last.
        /// </summary>
        public virtual event PercentChangedEventDelegate PercentChanged;
        public bool IsValid { get; private set; }
        public byte[] FirmwareBin { get; private set; } = null;
        /// <summary>
        /// Throws NullReferenceException until a firmware file has been loaded, and StartUpload
        /// reads it throughout.
        /// </summary>
        public int FirmwareSize { get => FirmwareBin.Length; }
       
        public ConnectionConfig ConnectionConfig { get; set; } = new ConnectionConfig();
        /// <summary>
        /// Filled from the device's reply to a 'c' command, and the default instance stays until
        /// such a reply arrives. Its Size is never set, so it stays 0.
        /// </summary>
        public FWInfo HostFirmwareInfo { get; private set; } = new FWInfo();
        /// <summary>
        /// Describes the loaded image. LoadFirmware sets it together with Size, which is the full
        /// image length.
        /// </summary>
        public FWInfo FirmwareInfo  { get;  private set; } = new FWInfo();

        public BootloaderHandler()
        {
         
        }
        
        /// <summary>
        /// Closes any open port first so that a new SerialPort built from the current
        /// ConnectionConfig can take the device. If any setting or Open throws, for example when
        /// the port is missing or in use, it raises Onerror and returns false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (_Port != null && _Port.IsOpen)
                {
                    _Port.Close();
                }
                _Port = null;
                _Port = new SerialPort(this.ConnectionConfig.Port);
                _Port.BaudRate = (int)ConnectionConfig.BaudRate;
                _Port.DataBits = ConnectionConfig.DataBits;
                _Port.Handshake = ConnectionConfig.Handshake;
                _Port.Parity = ConnectionConfig.Parity;
                _Port.StopBits = ConnectionConfig.StopBits;
                _Port.ReadTimeout = ConnectionConfig.ReadTimeout;
                _Port.RtsEnable = ConnectionConfig.RtsEnable;
                _Port.DtrEnable = ConnectionConfig.DtrEnable;

                // Replies are taken asynchronously through this handler, which runs on a
                // SerialPort thread rather than the caller's thread.
                _Port.DataReceived += _Port_DataReceived;
                _Port.Open();
                return true;
            }
            catch (Exception ewx)
            {
                if (Onerror != null)
                {
                    try
                    {
                        Onerror.Invoke();
                    }
                    catch
                    {
                    }
                }
                return false;
            }
        }

        private void _Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Each reply starts with a two-byte header: stuff[0] is the reply type and stuff[1] is
            // the number of payload bytes that follow, which are read into fwdata. A 'c' payload
            // is decoded with the same layout as the info record in the image.
            byte[] stuff = new byte[50];
            byte[] fwdata = new byte[50];
            // Read returns what has arrived so far, so each part is read until it is complete.
            for (int got = 0; got < 2; got += _Port.Read(stuff, got, 2 - got)) { }
            for (int got = 0; got < stuff[1]; got += _Port.Read(fwdata, got, stuff[1] - got)) { }
            if (stuff[0] == (byte)'c')
            {
                HostFirmwareInfo = ParseFWData(fwdata);
            }

            try
            {
                // OnData fires for every reply, whatever its type. Handler exceptions are
                // swallowed so they cannot escape into the SerialPort event thread.
                OnData?.Invoke();
            }
            catch(Exception exx)
            {
               
            }
        }

        private void SendData(byte[] senddata)
        {
            // Appends one byte to every command: the low byte of ComputeSTM32Checksum over the
            // command bytes. For the single byte 'c', the device receives two bytes: 'c' and that
            // checksum byte.
            int plusone = senddata.Length;
            byte[] newdata = new byte[plusone+1];
            System.Array.Copy(senddata, 0, newdata, 0, plusone);
            newdata[plusone] = (byte)(ComputeSTM32Checksum(senddata, 0, plusone) & 0xff);
            _Port.Write(newdata, 0, plusone + 1);
        }

        public async void ResetDevice()
        {
            if (Connect())
            {
                SendData(new[] { (byte)'f' });
                // The delay gives the device time to take the command before the port closes.
                // Because the method is async void, callers cannot await its completion.
                await Task.Delay(500);
                _Port.Close();
            }
        }

        public async void GetHostInfo()
        {
            if (Connect())
            {
                SendData(new[] { (byte)'c' });
                // The 500 ms wait keeps the port open long enough for the 'c' reply to reach
                // _Port_DataReceived and update HostFirmwareInfo. A reply arriving after the port
                // closes is not read.
                await Task.Delay(500);
                _Port.Close();
            }
        }

        /// <summary>
        /// Requires FirmwareBin from LoadFirmware, and IsValid is not checked here. For example, a
        /// 2500-byte image goes out as blocks of 1024, 1024 and 452 bytes at offsets 0, 1024 and
        /// 2048, reporting 0 and 40 percent and then 100.
        /// </summary>
        public async Task StartUpload()
        {
            int cnt = 0;
            int blocksize = 1024;
            
            if(FirmwareSize<blocksize)
            {
                blocksize = FirmwareSize;
            }
            
            if (Connect())
            {
                SendData(new[] { (byte)'c' });
                await Task.Delay(500);
                // The size follows 'd' as four big-endian bytes.
                SendData(new byte[] { (byte)'d' ,(byte)(FirmwareSize>>24),
                                                (byte)(FirmwareSize>>16),
                                                (byte)(FirmwareSize>> 8),
                                                (byte)(FirmwareSize&0xff)
                });
                await Task.Delay(500);
                // Block sequence number. It starts at 0 and, being a byte, wraps back to 0 after
                // 255.
                byte pcscounter = 0;
                while (cnt <= FirmwareSize)
                {
                    // Only the low byte of the block's checksum is used, and it travels in the
                    // header. The block itself is written raw, not through SendData, so no extra
                    // byte follows it.
                    byte cs = (byte)(ComputeSTM32Checksum(FirmwareBin, cnt, blocksize) & 0xff);
                    SendData(new byte[] { (byte)'e',
                        pcscounter++,
                        (byte)(blocksize >> 8 & 0xff),
                        (byte)(blocksize & 0xff),
                        cs
                    });

                    await Task.Delay(200);
                    _Port.Write(FirmwareBin, cnt, blocksize);

                    // The final block, full or partial, ends the loop after 'f'. An image of size
                    // 0 takes this path on the first pass with a zero-length block.
                    if (cnt + blocksize >= FirmwareSize)
                    {
                        await Task.Delay(200);
                        SendData(new[] { (byte)'f' });
                        PercentChanged?.Invoke(100);
                        break;
                    }
                    PercentChanged?.Invoke(cnt * 100 / FirmwareSize);
                    cnt += blocksize;
                    // Shrinks the last block to the remainder, e.g. 2500 - 2048 = 452, so the
                    // write never runs past the image.
                    if ((cnt + blocksize) > FirmwareSize)
                    {
                        blocksize = FirmwareSize - cnt;
                    }
                    await Task.Delay(100);
                }
                _Port.Close();
            }
        }

        /// <summary>
        /// Decodes the 39-byte info record. Bytes 0-5 hold an ASCII header, 6-15 hold little-endian
        /// 16-bit Type, Version, PCBVersion, Build and ConfigID, and 16-19 hold 32-bit Flags. Bytes
        /// 20-35 are text with NUL padding trimmed and 36-38 are a 3-character footer. For example,
        /// bytes 8 and 9 of 0x05 and 0x01 give Version 0x0105, which is 261.
        /// </summary>
        FWInfo ParseFWData(byte[] fwdata)
        {
            FWInfo fw = new FWInfo();
            fw.Header = Encoding.ASCII.GetString(fwdata, 0, 6);
            fw.Type = (DIODevice.WhoAmIs)((fwdata[7] << 8) | fwdata[6]);
            fw.Version = (UInt16)((fwdata[9] << 8) | fwdata[8]);
            fw.PCBVersion = (UInt16)((fwdata[11] << 8) | fwdata[10]);
            fw.Build = (UInt16)((fwdata[13] << 8) | fwdata[12]);
            fw.ConfigID = (UInt16)((fwdata[15] << 8) | fwdata[14]);
            fw.Flags = (FWInfo.FWFlags)((uint)((fwdata[19] << 24) | (fwdata[18] << 16) | (fwdata[17] << 8) | fwdata[16]));
            fw.Copy = Encoding.ASCII.GetString(fwdata, 20, 16).Trim('\0');
            fw.Footer = Encoding.ASCII.GetString(fwdata, 36, 3);
            return fw;
        }

        /// <summary>
        /// Files not ending in ".bin", in any case, are read as Intel HEX text; the marker search
        /// then locates the info record inside the image.
        /// </summary>
        public bool LoadFirmware(string firmwarefile)
        {
            IsValid = false;
            if (!firmwarefile.EndsWith(".bin", StringComparison.OrdinalIgnoreCase))
            {
                IntelHexParser.Serializer si = new IntelHexParser.Serializer();
                FirmwareBin = si.Deserialize(System.IO.File.ReadAllText(firmwarefile));
            }
            else
            {
                FirmwareBin = System.IO.File.ReadAllBytes(firmwarefile);
            }

            // The six marker bytes are also the record's first six bytes, so Header equals this
            // marker whenever parsing succeeds. A negative result is taken to mean the marker is
            // absent.
            int startaddr = Helpers.Search(FirmwareBin,new byte[] { (byte)'-', (byte)'=', (byte)'[', (byte)'D', (byte)'I', (byte)'O' });

            if (startaddr <0)
            {

                // FirmwareBin still holds the file contents on this path, with IsValid left false.
                System.Windows.Forms.MessageBox.Show("This file is not Digital firmware", "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }

            byte[] fwdata = new byte[39];
            // Array.Copy throws if fewer than 39 bytes follow the marker.
            System.Array.Copy(FirmwareBin, startaddr, fwdata, 0, 39);
            FirmwareInfo = ParseFWData(fwdata);
            FirmwareInfo.Size = FirmwareBin.Length;
            IsValid = true;
            return true;
        }

        /// <summary>
        /// Runs a CRC-32 shift register, most significant bit first, with polynomial 0x04C11DB7,
        /// start value 0xFFFFFFFF, no reflection and no final XOR. Each byte is XORed into the low
        /// bits and then shifted 32 times, so it counts as a whole 32-bit word. With length 0 the
        /// start value comes back, and its low byte, 0xFF, is what callers would send.
        /// </summary>
        public static UInt32 ComputeSTM32Checksum( byte[] inputData,int start, int length, uint initial = 0xffffffffu, uint polynomial = 0x04c11db7)
        {

            UInt32 value = initial;

            for (int i = start; i < start + length; i++)
            {
                byte inByte = inputData[i];
                value ^= inByte;

                for (UInt32 b = 0; b < 32; b++)
                {
                    if ((value & 0x80000000) != 0)
                        value = (value << 1) ^ polynomial;
                    else
                        value <<= 1;
                }
            }
            return value;
        }

        public class FWInfo
        {
            public int Size { get; set; }
            public DIODevice.WhoAmIs Type { get; set; }
            public UInt16 Version { get; set; }
            public UInt16 PCBVersion { get; set; }
            public UInt16 Build { get; set; }
            public UInt16 ConfigID { get; set; }
            [Flags]
            public enum FWFlags : uint
            {
                None = 0,
                WithBootloader = 1,
                ForBootloader = 2,
                All = 0xffffffffu
            }
            public FWFlags Flags { get; set; }
            public string Header { get; set; } = "";
            public string Copy { get; set; } = "";
            public string Footer { get; set; } = "";
        }

        public delegate void PercentChangedEventDelegate(int percent);
        public delegate void StateChangedEventDelegate();

    }
}
