// Stand-in for the maker's telemetry client. The telemetry server cannot be had, so this client
// reports nothing; it only says so in the log when the program starts it.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Leader;

public class TelemetryClient(ILogger<TelemetryClient> logger)
{
    public void Start() => logger.LogInformation("Telemetry server not available: nothing is reported.");
}

public static class TelemetryClientExtensions
{
    public static IServiceCollection AddTelemetryClient<T>(this IServiceCollection services) where T : TelemetryClient
        => services.AddSingleton<TelemetryClient, T>();

    public static WebApplication StartTelemetryClient(this WebApplication app)
    {
        app.Services.GetService<TelemetryClient>()?.Start();
        return app;
    }
}
