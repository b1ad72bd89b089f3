using System;

namespace Zalrirel.Tests
{
    /// <summary>
    /// Loads the plugins beside the tests once, as the program does from its own folder.
    /// </summary>
    static class Plugins
    {
        static Plugins()
        {
            PluginLoader.ListPlugins(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static DIODevice NewBoxPro()
        {
            return new DIODevice(DIODevice.WhoAmIs.BoxPro);
        }
    }
}
