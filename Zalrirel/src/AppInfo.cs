using System.Reflection;

namespace Zalrirel
{
    /// <summary>
    /// Name and versions of a loaded assembly, as PluginLoader keeps them for each plugin.
    /// </summary>
    public class AssemblyInfo
    {
        public string Name { get; }
        public string Version { get; }
        public string FileVersion { get; }

        public AssemblyInfo(Assembly assembly)
        {
            Name = assembly.GetName().Name;
            Version = assembly.GetName().Version.ToString();
            FileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? Version;
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// File version of this program.
        /// </summary>
        public static string AssemblyFileVersion { get { return new AssemblyInfo(typeof(AppInfo).Assembly).FileVersion; } }
    }
}
