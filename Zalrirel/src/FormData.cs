/*
 * Holds one table window's saved layout and settings for XML serialization. The serializer skips
 * Location and Size and carries them instead as "x;y" strings through LocationData and SizeData.
 * The remaining properties map straight to attributes.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
namespace Zalrirel
   {
      [Serializable]
      public class FormData
      {

         /// <summary>
         /// Gives a readable label, for example "Inputs X: 10 Y: 20".
         /// </summary>
         public override string ToString()
         {

            return TableName + " X: " + Location.X.ToString() + " Y: " + Location.Y.ToString();
         }


         [XmlAttribute("Location")]
         public string LocationData
         {
            get { return Location.X.ToString() + ";" + Location.Y.ToString(); }
            // Parses "10;20" into Point(10, 20), and if either part fails to parse, Location keeps
            // its previous value.
            set
            {
               int x = 0, y = 0;

               if (int.TryParse(value.Split(';')[0], out x) && int.TryParse(value.Split(';')[1], out y))
                  Location = new Point(x, y);
            }
         }

         [XmlAttribute("Size")]
         public string SizeData
         {
            get { return Size.Width.ToString() + ";" + Size.Height.ToString(); }
            // Uses the same scheme as LocationData, with width before height.
            set
            {
               int x = 0, y = 0;

               if (int.TryParse(value.Split(';')[0], out x) && int.TryParse(value.Split(';')[1], out y))
                  Size = new Size(x, y);
            }
         }

         [XmlIgnore]
         public Point Location { get; set; }

         [XmlIgnore]
         public Size Size { get; set; }

         /// <summary>
         /// The attribute name is spelled "With", so changing it changes which XML attribute is
         /// read.
         /// </summary>
         [XmlAttribute("DescriptionColumnWith")]
         public int DescriptionColumnWidth { get; set; }

         [XmlAttribute("ValueColumnWith")]
         public int ValueColumnWidth { get; set; }

         [XmlAttribute("PollInterval")]
         public int PollInterval { get; set; }

         [XmlAttribute("TableType")]
         public DIODevice.TableTypes TableType { get; set; }

         /// <summary>
         /// These initial values stay when the attribute is absent from the XML.
         /// </summary>
         [XmlAttribute("DescriptionColumnVisible")]
         public bool DescriptionColumnVisible { get; set; } = true;

         [XmlAttribute("Guid")]
         public string Guid { get; set; } = "";

         [XmlAttribute("Color")]
         public string ColorString { get; set; } = "";

         [XmlAttribute("TableName")]
         public string TableName { get; set; } = "";

      }

   }
