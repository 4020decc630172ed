using System.ComponentModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Leader.Services;

/// <summary>
/// The program's devices and stores, for the pages and the window.
/// </summary>
public class MainService
{
    readonly IServiceProvider _service;
    readonly IConfiguration<MainService> _config;

    public MainService(IServiceProvider service)
    {
        _service = service;
        _config = service.GetService<IConfiguration<MainService>>();
        EversysApi1 = new EversysApiService(service.GetService<IConfiguration>(), "ComPort1");
        EversysApi2 = new EversysApiService(service.GetService<IConfiguration>(), "ComPort2");
    }

    public T GetService<T>() => _service.GetService<T>();

    public TeaShopDB db => GetService<TeaShopDB>();

    /// <summary>The two coffee machines, each with its own COM port setting.</summary>
    public EversysApiService EversysApi1 { get; }
    public EversysApiService EversysApi2 { get; }

    [AppSetting(SectionName = "OrderSystem"), DefaultValue(true)]
    public bool IsDualPickupPort { get => _config.GetValue<bool>(); set => _config.SetValue(value); }
}
