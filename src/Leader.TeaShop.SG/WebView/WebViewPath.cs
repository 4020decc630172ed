namespace WebView
{
    public static class WebViewPath
    {
        /// <summary>
        /// The WebView2 user-data folder: a folder under this program's local application data.
        /// </summary>
        public static string GetPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AppDomain.CurrentDomain.FriendlyName, "WebView2");
        }
    }
}
