using Microsoft.Extensions.DependencyInjection;

namespace Leader;

public static class DIActivatorUtilities
{
    /// <summary>
    /// Creates T, handing its constructor the services it asks for.
    /// </summary>
    public static T CreateInstance<T>(IServiceProvider provider) => ActivatorUtilities.CreateInstance<T>(provider);
}
