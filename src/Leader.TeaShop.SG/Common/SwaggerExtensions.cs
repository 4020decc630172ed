using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;

namespace Leader;

public static class SwaggerExtensions
{
    public const string DocumentName = "v1";
    /// <summary>
    /// Where the UI is served: MainLayout's Swagger item.
    /// </summary>
    public const string RoutePrefix = "_swagger";

    /// <summary>
    /// Describes the program's controller actions in one document with that title.
    /// </summary>
    public static IServiceCollection AddSwagger(this IServiceCollection services, string title)
    {
        services.AddEndpointsApiExplorer();
        services.AddSwaggerGen(options => options.SwaggerDoc(DocumentName, new OpenApiInfo { Title = title, Version = DocumentName }));
        return services;
    }

    /// <summary>
    /// Serves the Swagger UI at /_swagger over the document that UseSwagger serves. Declared on
    /// WebApplication in namespace Leader, so Program's App.UseSwaggerUI() comes here rather than to
    /// Swashbuckle's own UseSwaggerUI(IApplicationBuilder, Action = null).
    /// </summary>
    public static WebApplication UseSwaggerUI(this WebApplication app)
    {
        SwaggerUIBuilderExtensions.UseSwaggerUI(app, options =>
        {
            options.RoutePrefix = RoutePrefix;
            options.SwaggerEndpoint($"/swagger/{DocumentName}/swagger.json", DocumentName);
        });
        return app;
    }
}
