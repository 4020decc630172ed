/*
 * Holds the injected services and data for the InvertoryPanel Razor component. These are the
 * database, the dialog service, the JS runtime and the shared TeaShopContext, plus the stock list
 * and a remaining-count list read live from the context.
 */
using BlazorBootstrap;
using Leader.Robotic.Common;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;

namespace Leader.Components.Pages.Invertorys;

public class Utility
{
    /// <summary>
    /// Forwards to the IsNumber extension on string.
    /// </summary>
    public static bool IsNumber(string value)
    {
        return value.IsNumber();
    }
}

public partial class InvertoryPanel
{
    [Inject] public ILogger<InvertoryPanel> _logger { get; set; }

    [Inject] public IJSRuntime _js { get; set; }
    [Inject] public TeaShopDB db { get; set; }

    [Inject] public DialogService dialog { get; set; }

    [Inject] public TeaShopContext context { get; set; }

    public List<StockInfo>           StockInfos { get; set; }
    /// <summary>
    /// Read from the context on every access; when SyncRemainQuery is null a new empty list is
    /// returned, so the markup can enumerate it without a null check.
    /// </summary>
    public IList<DeviceRemainStatus> RemainCounter => context.SyncRemainQuery ?? [];
}
