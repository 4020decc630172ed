/*
 * Settings form whose two buttons control a Windows service named Service through net run
 * elevated. The first button runs net start and, if that exits non-zero, falls through to the
 * second button's path. That path runs net stop and then ends this process. Both handlers re-enter
 * themselves on the UI thread and wait for the command to finish.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using Leader.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;

namespace WebViewPage
{
    public sealed partial class ViewSettings : Form
    {
        private readonly ILogger? _logger;
        private IContainer?      components;
        private Panel            panel2;
        private GroupBox         groupBox1;
        private Button           button2;
        private Button           button3;


        [DefaultValue(NotifyPosition.BottomRight)]
        public NotifyPosition NotifyPosition { get; set; }

        public ViewSettings(IServiceProvider service)
        {
            _logger = service.GetService<ILogger<ViewSettings>>();
            InitializeComponent();
            button2.Click += (_, _) =>
            {
                _Restart();
            };
            
            button3.Click += (_, _) =>
            {
                _OpenWebView();
            };
        }

        private void _OpenWebView()
        {
            if (InvokeRequired)
            {
                Invoke(_OpenWebView);
                return;
            }

            // The stop result is not checked here: the process exits with code 0 whatever net stop
            // returned.
            _RestartService("stop");
            System.Environment.Exit(0);
        }


        private void _Restart()
        {
            if (InvokeRequired)
            {
                Invoke(_Restart);
                return;
            }

            _RestartService("start");
        }

        private void _RestartService(string command)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "cmd.exe";
                // Runs e.g. cmd.exe /C net start Service; the runas verb asks Windows for
                // elevation, which requires UseShellExecute to be true.
                startInfo.Arguments = $"/C net {command} Service";
                startInfo.Verb = "runas";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = true;

                using Process process = Process.Start(startInfo);
                // Blocks the calling UI thread until cmd exits.
                process.WaitForExit();
                // Only a failed start leads on to _OpenWebView; a failed stop is just logged, so
                // the stop-and-exit path never loops back here.
                if (!process.ExitCode.Equals(0))
                {
                    _logger?.LogWarning("Restart service failed.");
                    switch (command)
                    {
                        case "start":
                            _logger?.LogInformation("Start service failed, try run WebView.");
                            _OpenWebView();
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception exp)
            {
                // A declined elevation prompt or a failed launch ends up here and is only logged.
                _logger?.LogError(exp, exp.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
