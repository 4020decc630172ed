using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WebViewPage;

namespace ViewSettingsExample;

public static class Program
{
    /// <summary>
    /// Opens the service launcher's dialog: "start" runs net start Service, "stop and exit" runs
    /// net stop Service and exits; what they do is logged to the console.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        ApplicationConfiguration.Initialize();
        using var services = new ServiceCollection()
            .AddLogging(logging => logging.AddConsole())
            .BuildServiceProvider();
        Application.Run(new ViewSettings(services));
    }
}
