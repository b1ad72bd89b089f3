/*
 * Scans a folder of DLLs for classes marked with DevicePluginAttribute and records one PluginData
 * for each such attribute in the static DevicePlugins list. ListPlugins first loads every assembly
 * it can, then walks each assembly's concrete types. For each marked type it copies the attribute,
 * the type, the assembly name and any PluginFileAttribute entries into the record. For each plugin
 * file it reads the embedded resource of the same name, fills in placeholders from the assembly's
 * own attributes, and stores the result as UTF-8 bytes on the file attribute. Nothing here creates
 * instances of the plugin types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zalrirel
{
    /// <summary>
    /// AllowMultiple lets one class carry several of these attributes, and ListPlugins then makes a
    /// separate PluginData for each one.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
    public sealed class DevicePluginAttribute : Attribute
    {
        /// <summary>
        /// PluginName becomes empty, while WhoAmi stays 0 and Description stays null, as with the
        /// one-argument form.
        /// </summary>
        public DevicePluginAttribute() : this(string.Empty)
        {
        }

        public DevicePluginAttribute( string name )
        {
            PluginName = name;
        }

        public DevicePluginAttribute( ushort whoAmi, string name, string description )
        {
            WhoAmi = whoAmi;
            PluginName = name;
            Description = description;
        }
        
        public DevicePluginAttribute( ushort whoAmi, string name, string description, string mapFilename )
        {
            WhoAmi = whoAmi;
            PluginName = name;
            Description = description;
            MapFile = mapFilename;
        }

        /// <summary>
        /// A null Description concatenates as empty, which leaves a trailing space after the name.
        /// </summary>
        public override string ToString()
        {
            return PluginName + " " + Description;
        }

        public ushort WhoAmi { get; private set; }
        /// <summary>
        /// False for both null and empty, so the three-argument constructor, which keeps the
        /// initial empty string, reports no map file.
        /// </summary>
        public bool HasMapFile { get { return !string.IsNullOrEmpty( MapFile ); } }
        public string PluginName { get; private set; }
        public string Description { get; private set; }
        public string MapFile { get; private set; } = string.Empty;
    }

    public static class PluginLoader
    {
        /// <summary>
        /// Only ListPlugins adds to this list, and only by appending. Nothing shown clears it, so
        /// each call adds to what earlier calls found.
        /// </summary>
        public static List<PluginData> DevicePlugins { get; private set; } = new List<PluginData>();

        public static void ListPlugins( string path )
        {
            string text = "";

            // A missing directory leaves DevicePlugins untouched. Only the top level of the
            // directory is searched for .dll files.
            if( Directory.Exists( path ) )
            {
                string[] files = Directory.GetFiles( path, "*.dll" );

                // Files that fail to load are left out, so this list can end up shorter than
                // files.
                ICollection<Assembly> assemblies = new List<Assembly>( files.Length );
                foreach( string filename in files )
                {
                    try
                    {
                        AssemblyName assemblyName = AssemblyName.GetAssemblyName( filename );
                        Assembly assembly = Assembly.Load( assemblyName );
                        assemblies.Add( assembly );
                    }
                    catch( Exception )
                    {
                        // 32bit code trying to load 64bit DLL and vice-versa.
                    }
                }

                foreach( Assembly assembly in assemblies )
                {
                    if( assembly != null )
                    {
                        // GetTypes throws ReflectionTypeLoadException if any type cannot load; the
                        // types that did load are scanned.
                        Type[] types;
                        try
                        {
                            types = assembly.GetTypes();
                        }
                        catch( ReflectionTypeLoadException e )
                        {
                            types = e.Types.Where( t => t != null ).ToArray();
                        }
                        foreach( Type type in types )
                        {
                            // Only concrete classes are considered.
                            if( type.IsInterface || type.IsAbstract )
                            {
                                continue;
                            }
                            else
                            {
                                // Because inherit is false, an attribute declared only on a base
                                // class is not picked up for a derived class.
                                object[] pluginAttributes = type.GetCustomAttributes( typeof( DevicePluginAttribute ), false );

                                if( pluginAttributes.Length > 0 )
                                {
                                    for( int j = 0; j < pluginAttributes.Length; j++ )
                                    {
                                        PluginData data = new PluginData( ( DevicePluginAttribute )pluginAttributes[j] );
                                        data.AssyInfo = new AssemblyInfo( assembly );

                                        data.PluginType = type;
                                        data.PluginAssemblyName = assembly.GetName().Name;

                                        data.PluginFiles.AddRange( type.GetCustomAttributes<PluginFileAttribute>() );

                                        foreach( PluginFileAttribute pluginFile in data.PluginFiles )
                                        {
                                            // The resource name is the assembly's simple name, a
                                            // dot, and the file name, so assembly Foo and file
                                            // map.xml give Foo.map.xml. When no such resource
                                            // exists, the file is skipped and its Content is left
                                            // as it was.
                                            string resourcename = data.PluginAssemblyName + "." + pluginFile.FileName;
                                            using( Stream stream = assembly.GetManifestResourceStream( resourcename ) )
                                            {
                                                if( stream == null )
                                                    continue;

                                                using( StreamReader reader = new StreamReader( stream ) )
                                                {
                                                    // text is shared across files and plugins, but it is
                                                    // overwritten here before each substitution pass, so
                                                    // nothing carries over from one file to the next.
                                                    text = reader.ReadToEnd();
                                                }
                                            }

                                            // Every public instance property of every
                                            // assembly-level attribute is tried. For example, the
                                            // Title property of AssemblyTitleAttribute fills
                                            // {$AssemblyTitle.Title}.
                                            foreach( Attribute att in assembly.GetCustomAttributes() )
                                            {
                                                Type attT = att.GetType();
                                                foreach( PropertyInfo prop in attT.GetProperties( BindingFlags.Instance | BindingFlags.Public ) )
                                                {
                                                    string value = prop.GetValue( att )?.ToString();
                                                    // Each "{$Name.Property}" placeholder is replaced
                                                    // with that property of an assembly-level attribute,
                                                    // where Name is the attribute type name with
                                                    // "Attribute" removed wherever it occurs. A null
                                                    // property value removes the placeholder.
                                                    text = text.Replace( "{$" + attT.Name.Replace( "Attribute", "" ) + "." + prop.Name + "}", value );
                                                }
                                            }

                                            // The result is stored on the attribute instance held
                                            // in data.PluginFiles, so later code reads the
                                            // processed text from there.
                                            pluginFile.Content = System.Text.Encoding.UTF8.GetBytes( text );
                                        }

                                        DevicePlugins.Add( data );
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public class PluginData
        {
            public AssemblyInfo AssyInfo { get; set; }
            public string PluginAssemblyName { get; set; }
            public Type PluginType { get; set; }
            public DevicePluginAttribute PluginInfo { get; set; }
            public List<PluginFileAttribute> PluginFiles { get; set; } = new List<PluginFileAttribute>();
            /// <summary>
            /// ListPlugins leaves this unset.
            /// </summary>
            public ISetup Instance { get; set; }

            public override string ToString()
            {
                return PluginAssemblyName;
            }

            /// <summary>
            /// ListPlugins fills in the other properties after construction.
            /// </summary>
            public PluginData( DevicePluginAttribute devicePlugin )
            {
                PluginInfo = devicePlugin;
            }
        }
    }
}
