using System;
using System.IO;
using System.Windows.Forms;

namespace Zalrirel
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            PluginLoader.ListPlugins(Path.GetDirectoryName(Application.ExecutablePath));
            var form = new Form1();
            form.Device = new DIODevice(DIODevice.WhoAmIs.BoxPro);
            Application.Run(form);
        }
    }
}
