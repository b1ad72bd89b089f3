namespace ZalrirelBox.Properties
{
    /// <summary>
    /// Typed access to the images in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager _ResourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (_ResourceManager == null)
                    _ResourceManager = new System.Resources.ResourceManager("ZalrirelBox.Properties.Resources", typeof(Resources).Assembly);
                return _ResourceManager;
            }
        }

        internal static System.Drawing.Bitmap disk_light { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("disk_light"); } }
        internal static System.Drawing.Bitmap brick_delete_light { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("brick_delete_light"); } }
        internal static System.Drawing.Bitmap find_light { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("find_light"); } }
        internal static System.Drawing.Bitmap clock_edit_light { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("clock_edit_light"); } }
        internal static System.Drawing.Bitmap world_go_light { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("world_go_light"); } }
    }
}
