using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalrirel
{
    /// <summary>
    /// What the program needs of a device plugin: it hands the device in, calls OnDeviceAdd, shows
    /// the tool bars and the tool control, and calls Stop when the window closes.
    /// </summary>
    public interface ISetup
    {
        DIODevice Device { get; set; }
        Control ToolControl { get; }
        List<ToolStrip> ToolBarControlItems { get; }
        void OnDeviceAdd();
        void Stop();
    }

    /// <summary>
    /// Base of device plugins: OnDeviceAdd subscribes Device_RegisterChanged to the device's
    /// register changes, and Stop removes it.
    /// </summary>
    public abstract class DevicePluginBase : ISetup
    {
        protected DIODevice _Device;
        protected Control _ToolControl;
        protected List<ToolStrip> _ToolBarControlItems = new List<ToolStrip>();

        public DIODevice Device { get { return _Device; } set { _Device = value; } }
        public Control ToolControl { get { return _ToolControl; } }
        public List<ToolStrip> ToolBarControlItems { get { return _ToolBarControlItems; } }

        public virtual void OnDeviceAdd()
        {
            _Device.RegisterChanged += Device_RegisterChanged;
        }

        public virtual void Device_RegisterChanged(object sender, DIODevice.RegisterChangedEventArgs e)
        {
        }

        public virtual void Stop()
        {
            if (_Device != null)
                _Device.RegisterChanged -= Device_RegisterChanged;
        }
    }
}
