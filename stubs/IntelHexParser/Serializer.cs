// Stand-in for the IntelHexParser package, which the package registry here does not serve. It holds
// only what Zalrirel's BootloaderHandler calls, written from that call: Intel HEX text in, the
// memory image out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace IntelHexParser
{
    public class Serializer
    {
        /// <summary>
        /// Returns the image from the lowest to the highest address that a data record (00) fills;
        /// bytes no record fills are 0xFF. Records 02 and 04 set the segment and linear base, 01
        /// ends the file, and a record whose checksum does not add up throws.
        /// </summary>
        public byte[] Deserialize(string text)
        {
            var blocks = new List<KeyValuePair<long, byte[]>>();
            long baseAddress = 0;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0)
                    continue;
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    throw new InvalidDataException("Not an Intel HEX record: " + line);
                var record = new byte[(line.Length - 1) / 2];
                byte sum = 0;
                for (int i = 0; i < record.Length; i++)
                {
                    record[i] = byte.Parse(line.Substring(1 + i * 2, 2), NumberStyles.HexNumber);
                    sum += record[i];
                }
                if (sum != 0 || record.Length != record[0] + 5)
                    throw new InvalidDataException("Checksum or length error in record: " + line);

                var data = new byte[record[0]];
                Array.Copy(record, 4, data, 0, data.Length);
                int offset = (record[1] << 8) | record[2];
                switch (record[3])
                {
                    case 0:
                        blocks.Add(new KeyValuePair<long, byte[]>(baseAddress + offset, data));
                        break;
                    case 1:
                        return Image(blocks);
                    case 2:
                        baseAddress = ((data[0] << 8) | data[1]) * 16L;
                        break;
                    case 4:
                        baseAddress = (long)((data[0] << 8) | data[1]) << 16;
                        break;
                }
            }
            return Image(blocks);
        }

        private static byte[] Image(List<KeyValuePair<long, byte[]>> blocks)
        {
            if (blocks.Count == 0)
                return new byte[0];
            long start = long.MaxValue, end = 0;
            foreach (var b in blocks)
            {
                start = Math.Min(start, b.Key);
                end = Math.Max(end, b.Key + b.Value.Length);
            }
            var image = new byte[end - start];
            for (int i = 0; i < image.Length; i++)
                image[i] = 0xFF;
            foreach (var b in blocks)
                Array.Copy(b.Value, 0, image, b.Key - start, b.Value.Length);
            return image;
        }
    }
}
