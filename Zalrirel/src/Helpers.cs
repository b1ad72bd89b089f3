/*
 * General static helpers for the WinForms side of the program: list and dictionary copying, enum
 * descriptions, hiding the property grid's help pane, 32-bit float packing into two 16-bit words,
 * colour parsing, resource text with assembly-attribute placeholders, byte searching, digit-key
 * mapping, IPv4 conversion, an XElement comparer and a message filter that turns pointer messages
 * into mouse callbacks. The helpers share no state; each works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Zalrirel
{
    public static class Helpers
    {
        /// <summary>
        /// Returns a new List whose elements are each element's own Clone() result, so changes to
        /// the copies do not touch the source items.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Copies every pair of source into target; a key already in target takes the source's value.
        /// </summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            foreach (var pair in source)
                target[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Returns the DescriptionAttribute text of the enum member, or its name when there is
        /// none. A combined flags value such as "A, B" has no single field, so GetField returns
        /// null and the name is returned. Any exception gives an empty string.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            try
            {
                FieldInfo fi = value.GetType().GetField(value.ToString());
                if (fi == null) return value.ToString();
                DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                return (attributes.Length > 0) ? attributes[0].Description : value.ToString();
            }
            catch (Exception ex)
            { System.Diagnostics.Debug.WriteLine("GetDescription Failed:" + ex.ToString()); return ""; }
        }

        /// <summary>
        /// Finds the first child control whose type is named DocComment and hides it. First it sets
        /// the non-public userSized field declared on that control's base class, then it stops at
        /// that first match.
        /// </summary>
        public static void HidePGComment(PropertyGrid item)
        {
            //DocComment Hide comment part - https://stackoverflow.com/a/1255642
            foreach (Control ctl in item.Controls)
            {
                if (ctl.GetType().Name == "DocComment")
                {
                    var userSized = ctl.GetType().BaseType.GetField("userSized", BindingFlags.Instance | BindingFlags.NonPublic);
                    userSized.SetValue(ctl, true);
                    ctl.Visible = false;
                    break;
                }
            }//end foreach
        }


        /// <summary>
        /// Treats highvalue as the upper 16 bits of a big-endian IEEE 754 single. For example, high
        /// 0x3F80 and low 0x0000 give bytes 3F 80 00 00, which is 1.0f.
        /// </summary>
        public static float ConvertIEEE754(ushort highvalue, ushort lowvalue)
        {
            byte[] bytes = new byte[4]
           {
              (byte)(highvalue >> 8),
              (byte)(highvalue & 0xFF),
              (byte)(lowvalue >> 8),
              (byte)(lowvalue & 0xFF)
           };

            // BitConverter reads in machine order, so the big-endian bytes are reversed on
            // little-endian hosts.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            return BitConverter.ToSingle(bytes, 0);
        }

        /// <summary>
        /// Word order is swapped relative to ConvertIEEE754: lowvalue supplies the upper 16 bits.
        /// High 0x0000 and low 0x3F80 give 0x3F800000, which is 1.0. GetBytes and ToSingle both use
        /// machine order, so no reversal is needed.
        /// </summary>
        public static double ConvertIEEE754_2(ushort highvalue, ushort lowvalue, int precision)
        {
            int i = (lowvalue << 16) + highvalue;
            byte[] bytes = BitConverter.GetBytes(i);

            double a = BitConverter.ToSingle(bytes, 0);
            // Math.Round accepts precision 0 to 15 only; other values throw
            // ArgumentOutOfRangeException.
            return Math.Round(a, precision);
        }


        /// <summary>
        /// Returns the raw bit pattern of the value narrowed to float, most significant byte first.
        /// For example, 1.0m gives 0x3F800000, which ConvertIEEE754 reads back from its upper and
        /// lower 16 bits. The narrowing can lose digits.
        /// </summary>
        public static uint GetIEEE754Bytes(decimal value)
        {
            Byte[] Byte4 = BitConverter.GetBytes((float)value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(Byte4);
            return (((UInt32)Byte4[0]) << 24) + (((UInt32)Byte4[1]) << 16) + (((UInt32)Byte4[2]) << 8) + ((UInt32)Byte4[3]);
        }

        /// <summary>
        /// Parses "r,g,b" such as "255, 0, 0" into red. Parts after the third are ignored. Fewer
        /// than three parts, or a part that will not parse, gives white. Numbers outside 0 to 255
        /// make FromArgb throw.
        /// </summary>
        public static Color GetColor(string rgb)
        {
            int r = 255, g = 255, b = 255;
            string[] parts = rgb.Split(',');
            if (parts.Length > 2 &&
                Int32.TryParse(parts[0], out r) &&
                Int32.TryParse(parts[1], out g) &&
                Int32.TryParse(parts[2], out b))
            { return Color.FromArgb(r, g, b); }
            return Color.FromArgb(255, 255, 255);
        }

        /// <summary>
        /// A drop-down menu item has no Owner until its strip is shown, so this climbs OwnerItem
        /// links until an item has an Owner strip. It then returns the form holding that strip, or
        /// null.
        /// </summary>
        public static Form GetParentForm(ToolStripMenuItem item)
        {
            if (item == null) return null;

            ToolStrip owner = item.Owner;
            while (owner == null && item.OwnerItem != null)
            {
                item = item.OwnerItem as ToolStripMenuItem;
                owner = item?.Owner;
            }
            if (owner != null)
            {
                return owner.FindForm();
            }

            return null;
        }

        public static string GetResourceTextFile(string filename)
        {
            string result = string.Empty;

            // The name must match the manifest resource name after the "Zalrirel." prefix. A
            // missing resource gives an empty string.
            using (Stream stream = Assembly.GetExecutingAssembly().
                       GetManifestResourceStream("Zalrirel." + filename))
            {
                if (stream == null) return "";
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                }
            }

            // After loading, placeholders built from each assembly attribute are replaced. For
            // example, AssemblyTitleAttribute's Title property fills "{$AssemblyTitle.Title}".
            // Every public instance property of every attribute is substituted in this way.
            foreach (Attribute attribute in Assembly.GetExecutingAssembly().GetCustomAttributes())
            {
                // Get the Type object.
                Type attType = attribute.GetType();
                // Get all properties with public access defined on this type.
                PropertyInfo[] props = attType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (PropertyInfo prop in props)
                {
                    string value = prop.GetValue(attribute).ToString();

                    result = result.Replace("{$" + attType.Name.Replace("Attribute", "") + "." + prop.Name + "}", value);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the index of the first occurrence of pattern in src, or -1. If pattern is longer
        /// than src the loop never runs and -1 is returned.
        /// </summary>
        public static int Search(byte[] src, byte[] pattern)
        {
            int maxFirstCharSlot = src.Length - pattern.Length + 1;
            for (int i = 0; i < maxFirstCharSlot; i++)
            {
                if (src[i] != pattern[0]) // compare only first byte
                    continue;

                // found a match on first byte, now try to match rest of the pattern
                int j = pattern.Length - 1;
                // Checks the rest of the pattern from its last byte down to index 1. For src
                // {1,2,3,2,3} and pattern {2,3}, i=1 passes at j=1, reaches j=0 and returns 1. A
                // one-byte pattern matches as soon as its first byte does.
                while (j >= 1 && src[i + j] == pattern[j])
                    j--;
                if (j == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// Maps a Keys code to its digit, so Keys.D7 gives 7 and Keys.NumPad3 gives 3; any other
        /// key gives -1.
        /// </summary>
        public static int GetKeyValue(this int keyValue)
        {
            if (keyValue >= (int)Keys.D0 &&
                keyValue <= (int)Keys.D9)
            {
                //Keyboard keys
                return keyValue - (int)Keys.D0;
            }
            else if (keyValue >= (int)Keys.NumPad0 &&
                     keyValue <= (int)Keys.NumPad9)
            {
                //Numeric keypad keys
                return keyValue - (int)Keys.NumPad0;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Message filter for one control: pointer-down and pointer-up messages aimed at that
        /// control's handle are passed to the supplied handlers as left-button MouseEventArgs.
        /// Messages for other windows pass through untouched.
        /// </summary>
        public class TouchMessageFilter : IMessageFilter
        {
            public Control _Control;

            public TouchMessageFilter(Control c, MouseEventHandler mousedown, MouseEventHandler mouseup)
            {
                _Control = c;
                MouseDown = mousedown;
                MouseUp = mouseup;
            }

            public MouseEventHandler MouseDown;
            public MouseEventHandler MouseUp;

            public bool PreFilterMessage(ref Message m)
            {
                // A disposed control is skipped before its Handle is read.
                if (!_Control.IsDisposed && m.HWnd == _Control.Handle)
                {
                    switch (m.Msg)
                    {
                        case 15:
                            {
                                //PAINT
                                break;
                            }
                        case 0x0118:
                            {
                                //Display change
                                break;
                            }

                        case 0x0200:
                            {
                                //Mouse move
                                break;
                            }

                        case 0x0247:
                            {
                                //POINTER UP
                                if (MouseUp != null)
                                {
                                    // The x coordinate comes from the low 16 bits of LParam and y
                                    // from the high 16 bits, passed on without converting
                                    // coordinates.
                                    var mea = new MouseEventArgs(MouseButtons.Left, 1, unchecked((int)m.LParam.ToInt64()) & 0xFFFF, unchecked((int)m.LParam.ToInt64()) >> 0x10, 0);
                                    MouseUp.Invoke(this._Control, mea);
                                }
                                break;
                            }
                        case 0x0246:
                            {
                                //POINTER DOWN
                                if (MouseDown != null)
                                {
                                    var mea = new MouseEventArgs(MouseButtons.Left, 1, unchecked((int)m.LParam.ToInt64()) & 0xFFFF, unchecked((int)m.LParam.ToInt64()) >> 0x10, 0);
                                    MouseDown.Invoke(this._Control, mea);
                                }
                                break;
                            }

                        default:
                                break;
                    }
                }

                // Always false, so every message still goes on to normal dispatch after the
                // callbacks run.
                return false;
            }
        }

        public static uint ToInt(string addr)
        {
            var bytes = IPAddress.Parse(addr).GetAddressBytes();

            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            return BitConverter.ToUInt32(bytes, 0);
        }

        public static String ToAddr(uint address)
        {
            var bytes = BitConverter.GetBytes(address);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return new IPAddress(bytes).ToString();
        }

        /// <summary>
        /// Treats XElements as equal when a chosen attribute, "Name" unless another is given, has
        /// the same value, e.g. for Distinct. Every compared element must carry that attribute.
        /// </summary>
        public class ClassComparer : IEqualityComparer<XElement>
        {
            private string _Key = "Name";

            public ClassComparer()
            {
            }
            public ClassComparer(string key)
            {
                _Key = key;
            }

            public bool Equals(XElement x, XElement y)
            {
                return x.Attribute(_Key).Value == y.Attribute(_Key).Value;
            }

            public int GetHashCode(XElement obj)
            {
                return obj.Attribute(_Key).Value.GetHashCode();
            }
        }

    }//end class
}
