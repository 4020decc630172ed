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
        EversysApi1 = new EversysApiService(service.GetService<IConfiguration>(), "ComPort1");
        EversysApi2 = new EversysApiService(service.GetService<IConfiguration>(), "ComPort2");
    }

    public T GetService<T>() => _service.GetService<T>();

    public TeaShopDB db => GetService<TeaShopDB>();

    public PLC_Process PLC { get; }
    ModBus_RTUService _d800;
    public ModBus_RTUService D800 => LazyInitializer.EnsureInitialized(ref _d800, () => new(this));
    Taiyinuo.TA11622Service _hotWater;
    public Taiyinuo.TA11622Service HotWater => LazyInitializer.EnsureInitialized(ref _hotWater, () => new(this));
    /// <summary>The two coffee machines, each with its own COM port setting.</summary>
    public EversysApiService EversysApi1 { get; }
    public EversysApiService EversysApi2 { get; }
    // The kiosk window, made when first asked, so that what runs without Windows Forms never touches it.
    public MainWindow MainWindow => GetService<MainWindow>();

    [AppSetting(SectionName = "OrderSystem"), DefaultValue(true)]
    public bool IsDualPickupPort { get => _config.GetValue<bool>(); set => _config.SetValue(value); }
}
