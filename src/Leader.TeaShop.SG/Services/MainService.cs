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
        PLC = new PLC_Process(this);
    }

    public T GetService<T>() => _service.GetService<T>();

    public TeaShopDB db => GetService<TeaShopDB>();

    public PLC_Process PLC { get; }

    [AppSetting(SectionName = "OrderSystem"), DefaultValue(true)]
    public bool IsDualPickupPort { get => _config.GetValue<bool>(); set => _config.SetValue(value); }
}
