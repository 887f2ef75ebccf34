/*
 * Reads the tray icon from the assembly's manifest resources. Each get opens the stream anew and
 * returns a new Icon, which the caller then owns.
 */
using System.Drawing;

namespace WpfMissMaggie.Properties
{
    /// <summary>
    /// 程序内嵌的资源。office_girl.ico 是托盘图标的空白占位图。
    /// </summary>
    internal static class Resources
    {
        internal static Icon office_girl
        {
            get
            {
                // The name must match the embedded resource exactly; otherwise the stream is null
                // and the Icon constructor throws.
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("WpfMissMaggie.Properties.office_girl.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
