using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SqliteAppSettings;

namespace Leader;

/// <summary>
/// Builds the program's WebApplicationBuilder with what Program does not register but the pages
/// inject.
/// </summary>
public static class LeaderWebApplication
{
    /// <param name="interactiveServer">Razor components run interactively on the server (else they
    /// only render statically).</param>
    /// <param name="detailedErrors">Circuits send the details of their exceptions to the browser.</param>
    public static WebApplicationBuilder CreateBuilder(string[] args, bool interactiveServer, bool detailedErrors)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The settings store comes last, so its values win over appsettings and the environment.
        builder.Configuration.Sources.Add(new SqliteConfigurationSource());
        builder.Services.AddSingleton(typeof(IConfiguration<>), typeof(AppConfiguration<>));
        builder.Logging.AddFile();

        var components = builder.Services.AddRazorComponents();
        if (interactiveServer)
            components.AddInteractiveServerComponents(options => options.DetailedErrors = detailedErrors);
        builder.Services.AddControllers();
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddCascadingAuthenticationState();
        builder.Services.AddSingleton<RandomId>();
        return builder;
    }
}
