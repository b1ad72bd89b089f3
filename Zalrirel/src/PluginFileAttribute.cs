/*
 * Class attribute, allowed several times per class and not inherited, that names a file with an
 * optional title and a PluginFileTypes kind. Content is settable and not filled by the
 * constructor. ToString gives, for example, "Notes changes.txt / Changelog", with a leading space
 * when Title is null.
 */
using System;

namespace Zalrirel
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class PluginFileAttribute : Attribute
    {
        public enum PluginFileTypes
        {
            Changelog = 0,
            License = 1,
            Readme = 2,
            Description = 3,
            Map = 4,
            Layout = 5,
            CommandBank = 6,
            Other = 7
        }

        public override string ToString()
        {
            return $"{Title} {FileName} / {PluginFileType}";
        }

        public string FileName { get; }
        public string Title { get; }
        public byte[] Content { get; set; }
        public PluginFileTypes PluginFileType { get; set; }

        public PluginFileAttribute(string fileName,
            string title = null,
            PluginFileTypes pluginFileType = PluginFileTypes.Other)
        {

            FileName = fileName;
            Title = title;
            PluginFileType = pluginFileType;
        }
    }

}
