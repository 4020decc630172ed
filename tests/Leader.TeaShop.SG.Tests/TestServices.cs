using Leader;
using Leader.Services;
using Microsoft.Extensions.DependencyInjection;
using SqliteAppSettings;

// The settings store and the databases live in one data folder per test; tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Leader.Tests;

/// <summary>
/// The program's services as Program.Main registers them, over a fresh temporary data folder.
/// </summary>
public static class TestServices
{
    /// <param name="dataPath">An earlier test program's data folder, to start the program again over
    /// it; a new folder when null.</param>
    public static IServiceCollection AddTo(IServiceCollection services, string dataPath = null)
    {
        SQLiteInit.DataPath = dataPath ?? Directory.CreateTempSubdirectory("leader-tests-").FullName;
        LogFiles.Folder = Path.Combine(SQLiteInit.DataPath, "Logs");
        var builder = LeaderWebApplication.CreateBuilder([], true, false);
        var b = builder.Services;
        b.AddSingleton<MainService>();
        b.AddSingleton<TeaShopDB>();
        b.AddSingleton<EversysApiService>();
        b.ViewLangBasePath("/TeaShopSG");

        // What the test host (bUnit) registers already stays its own.
        var present = services.Select(d => d.ServiceType).ToHashSet();
        foreach (var descriptor in b.Where(d => !present.Contains(d.ServiceType)))
            services.Add(descriptor);
        return services;
    }

    public static IServiceProvider Create(string dataPath = null) => AddTo(new ServiceCollection(), dataPath).BuildServiceProvider();
}
