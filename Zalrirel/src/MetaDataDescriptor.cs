using System.Xml.Serialization;

namespace Zalrirel
{
    /// <summary>
    /// Names and note of a device and its configuration; DIOConfiguration.FastReader reads
    /// MetaData/@DeviceName, @ConfigName, @ConfigID and MetaData/Note from a saved file.
    /// </summary>
    public class MetaDataDescriptor
    {
        [XmlAttribute("DeviceName")]
        public string DeviceName { get; set; } = "";

        [XmlAttribute("ConfigName")]
        public string ConfigName { get; set; } = "";

        [XmlAttribute("ConfigID")]
        public ushort ConfigID { get; set; }

        public string Note { get; set; } = "";

        public MetaDataDescriptor()
        {
        }

        public MetaDataDescriptor(MetaDataDescriptor other)
        {
            DeviceName = other.DeviceName;
            ConfigName = other.ConfigName;
            ConfigID = other.ConfigID;
            Note = other.Note;
        }
    }
}
