/*
 * Hosts the app's Blazor pages in a WebView2 window that points at the local ASP.NET Core server.
 * The constructor reads the window settings from _config and decides whether the window starts
 * invisible. It then moves the window to a configured screen, sizes or maximizes it, and navigates
 * to /Orders on the address BaseUrl finds. A handler on WebView2 initialization turns off browser
 * features and applies the zoom. The show, hide, switch, top-most and startup-screen methods may
 * be called from any thread and re-enter themselves on the UI thread through Invoke.
 */
using System.ComponentModel;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using Leader.Services;
using WebView;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using SqliteAppSettings;
using WebViewPage;

namespace Leader
{
    public partial class MainWindow : Form
    {
        private readonly IServiceProvider   _service;
        /// <summary>
        /// Settings store for this window; every setting property below reads and writes through
        /// it, so it must be assigned before any of them is read.
        /// </summary>
        private readonly IConfiguration     _config;
        private readonly ILogger?            _logger;

        /// <summary>
        /// Each setting is persisted through _config. Its attributes name the section (and, for
        /// ShowOnStartup, the key) and give the default value.
        /// </summary>
        [AppSetting(SectionName = "System")]
        [DefaultValue(true)]
        public bool FullScreenOnStart
        {
            get => _config.GetValue<bool>();
            set => _config.SetValue<bool>(value);
        }
        
        
        [AppSetting(SectionName = "OrderSystem", Key = "ShowOnStartup")]
        [DefaultValue(false)]
        public bool ShowOnStartup
        {
            get => _config.GetValue<bool>();
            set => _config.SetValue<bool>(value);
        }

        /// <summary>
        /// Read-only and without a section name; together with ShowOnStartup it decides whether the
        /// window starts visible and in the taskbar.
        /// </summary>
        [AppSetting]
        [DefaultValue(true)]
        public bool OrderSystemVisible
        {
            get => _config.GetValue<bool>();
        }
        
        [AppSetting(SectionName = "System")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string WindowTitle
        {
            get => _config.GetValue<string?>();
            set => _config.SetValue(value);
        }
        /// <summary>
        /// Used both to size the window in Development and as the WebView2 zoom factor.
        /// </summary>
        [AppSetting(SectionName = "System")]
        [DefaultValue(1.0)]
        public double WindowScale
        {
            get => _config.GetValue<double>();
            set => _config.SetValue(value);
        }

        /// <summary>
        /// Width and height are only used in Development when no startup screen applies, multiplied
        /// by WindowScale: 1024 x 768 at a scale of 1.25 gives a 1280 x 960 client area.
        /// </summary>
        [AppSetting(SectionName = "System")]
        [DefaultValue(1024.0)]
        public double WindowWidth
        {
            get => _config.GetValue<double>();
            set => _config.SetValue(value);
        }
        
        [AppSetting(SectionName = "System")]
        [DefaultValue(768.0)]
        public double WindowHeight
        {
            get => _config.GetValue<double>();
            set => _config.SetValue(value);
        }
        
        /// <summary>
        /// Matched as a case-insensitive substring of a screen's device name; null or empty leaves
        /// the window where the designer's CenterScreen puts it.
        /// </summary>
        [AppSetting(SectionName = "System")]
        [DefaultValue(null)]
        public string? StartupScreen
        {
            get => _config.GetValue<string?>();
            set => _config.SetValue(value);
        }
        
        /// <summary>
        /// Form properties may only be touched on the thread that created the form, so calls from
        /// other threads are marshalled with Invoke. ShowWindow, HideWindow, SwitchWindow and
        /// SetStartupScreen follow the same pattern.
        /// </summary>
        public void SetTopMost(bool topMost)
        {
            if (InvokeRequired)
            {
                Invoke(SetTopMost, topMost);
                return;
            }
            TopMost = topMost;
        }
        
        public MainWindow(IServiceProvider service)
        {
            // Read once; its length decides both the startup-screen move and the Development
            // sizing below.
            var screens = Screen.AllScreens ?? [];
            _service = service;
            _config = _service.GetService<IConfiguration<MainWindow>>();
            _logger = service.GetService<ILogger<MainWindow>>();
            
            InitializeComponent();
            Text = WindowTitle;
            webView.Bounds = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
            // The window stays out of the taskbar and fully transparent only when both flags are
            // false. ShowWindow restores both later.
            ShowInTaskbar = ShowOnStartup || OrderSystemVisible;
            if (!ShowOnStartup && !OrderSystemVisible)
            {
                Opacity = 0;
            }
            
            // The move only happens with more than one screen, and the first screen whose device
            // name contains the text wins, e.g. DISPLAY2 matches the device name \\.\DISPLAY2.
            if (!string.IsNullOrEmpty(StartupScreen) && screens.Length > 1)
            {
                // has startup screen.
                foreach (var screen in screens)
                {
                    if (screen.DeviceName.Contains(StartupScreen,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        // At this point the window state is still Normal, so SetStartupScreen only
                        // changes the location and shows the form.
                        SetStartupScreen(screen);
                        break;
                    }
                }
            }

            var scale = WindowScale;
            var env = service.GetService<IHostEnvironment>();
            // In Development with several screens and a startup screen, the window is maximized
            // and zoom is fixed at 1.0. Otherwise in Development, the window gets the scaled width
            // and height. Outside Development it is always maximized, and WindowScale only sets
            // the zoom.
            if (env.IsDevelopment())
            {
                if(screens.Length > 1 && !string.IsNullOrEmpty(StartupScreen))
                {
                    _Init_WindowState();
                    scale = 1.0;
                }
                else
                {
                    ClientSize = new Size((int)(WindowWidth * scale), (int)(WindowHeight * scale));
                }
            }
            else
            {
                _Init_WindowState();
            }
            
            try
            {
                // Check if the operating system is older than Windows 10 version 1809
                if (Environment.OSVersion.Version.Major < 10 || 
                    (Environment.OSVersion.Version.Major == 10 && Environment.OSVersion.Version.Build < 17763))
                {
                    // The environment is created with an explicit user data folder when the
                    // Source below starts it; waiting for it here would block the message loop
                    // that completes the creation.
                    string userDataFolder = WebViewPath.GetPath();
                    webView.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = userDataFolder };
                    _logger.LogInformation("WebView init..." + userDataFolder);
                }
            }
            catch (Exception e)
            {
                _logger?.LogError(e, e.Message);
            }
            
            try
            {
                // Setting Source starts WebView2 creation, which is why CreationProperties is
                // assigned above and not after this line.
                webView.Source = new Uri(BaseUrl.CombineUri("/Orders"), UriKind.Absolute);
                // The settings below need a live CoreWebView2, so they are applied when creation
                // finishes rather than in the constructor; creation errors inside the handler are
                // only logged.
                webView.CoreWebView2InitializationCompleted += (sender, e) =>
                {
                    try
                    {
                        if (sender is WebView2 view && view.CoreWebView2 != null)
                        {
                            view.CoreWebView2.Settings.IsZoomControlEnabled = false;
                            view.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                            view.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                            view.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                            // Version 6.3 and up is Windows 8.1 or later; older systems skip these
                            // two settings.
                            if (Environment.OSVersion.Version >= new Version(6, 3))
                            {
                                view.CoreWebView2.Settings.IsReputationCheckingRequired = false;
                                view.CoreWebView2.Settings.IsNonClientRegionSupportEnabled = false;
                            }
                            // The zoom chosen above: 1.0 in the multi-screen Development case,
                            // otherwise WindowScale.
                            view.ZoomFactor = scale;
                        }
                    }
                    catch (Exception exp)
                    {
                        _logger?.LogError(exp, exp.Message);
                    }
                };
            }
            catch (Exception exp)
            {
                _logger?.LogError(exp, exp.Message);
            }
        }
        
        public string BaseUrl 
        {
            get
            {
                try
                {
                    var server = _service.GetService<IServer>()!;
                    var feature = server.Features.Get<IServerAddressesFeature>()!;
                    foreach (var u in feature.Addresses)
                    {
                        var index = u.LastIndexOf(':');
                        if (index >= 0)
                        {
                            var port = u.Substring(index + 1);
                            if (port.ToInt32(out var p))
                            {
                                return $"http://localhost:{p}";
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger?.LogError(e, e.Message);
                }
                return null;
            }
        }
        /// <summary>
        /// Maximizes in every case; FullScreenOnStart only decides whether the border is removed as
        /// well.
        /// </summary>
        private void _Init_WindowState()
        {
            if (FullScreenOnStart)
            {
                FormBorderStyle = FormBorderStyle.None;
            }
            WindowState = FormWindowState.Maximized;
        }
        /// <summary>
        /// Undoes the invisible start from the constructor: opacity and the taskbar entry are
        /// restored before the form is shown.
        /// </summary>
        public void ShowWindow()
        {
            if (InvokeRequired)
            {
                Invoke(ShowWindow);
                return;
            }
            
            Opacity = 1;
            ShowInTaskbar = true;
            Show();
        }

        /// <summary>
        /// Only hides the form; opacity and the taskbar flag are left as they are.
        /// </summary>
        public void HideWindow()
        {
            if (InvokeRequired)
            {
                Invoke(HideWindow);
                return;
            }
            Hide();
        }
        
        /// <summary>
        /// Toggles the border. None becomes Sizable, and any other style, fixed ones included,
        /// becomes None; going borderless also hides and re-shows the form.
        /// </summary>
        public void SwitchWindow()
        {
            if (InvokeRequired)
            {
                Invoke(SwitchWindow);
                return;
            }

            if (FormBorderStyle == FormBorderStyle.None)
            {
                FormBorderStyle = FormBorderStyle.Sizable;
            }
            else
            {
                FormBorderStyle = FormBorderStyle.None;
                Hide();
                Show();
            }
        }

        /// <summary>
        /// Moves the window to the top-left corner of the given screen and keeps its maximized or
        /// normal state.
        /// </summary>
        public void SetStartupScreen(Screen screen)
        {
            if (InvokeRequired)
            {
                Invoke(SetStartupScreen, screen);
                return;
            }
            // A maximized window is restored first so the new Location applies; assigning the
            // saved state afterwards maximizes it again, now on the target screen.
            var state = WindowState;
            if (state == FormWindowState.Maximized)
            {
                WindowState = FormWindowState.Normal;
            }
            HideWindow();
            // Manual start position keeps the designer's CenterScreen from overriding Location
            // when the form is first shown.
            StartPosition = FormStartPosition.Manual;
            Location = screen.Bounds.Location;
            WindowState = state;
            // Show alone: the window keeps the opacity and taskbar entry the constructor gave it.
            Show();
        }
    }
}
