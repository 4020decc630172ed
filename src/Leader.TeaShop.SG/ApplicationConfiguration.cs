/*
 * Sets the WinForms process defaults: visual styles, GDI+ text rendering off and system-aware DPI.
 * Program calls it before any window exists, because the text-rendering default must be set before
 * a window is created.
 */
namespace Leader
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
        }
    }
}
