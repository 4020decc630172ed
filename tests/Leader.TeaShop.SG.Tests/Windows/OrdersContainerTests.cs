/*
 * Renders the orders container after storing a window width of 800 and checks that it frames the
 * Orders page at that width and a height of 768.
 */
using Bunit;
using Leader.Components.Pages;
using SqliteAppSettings;

namespace Leader.Tests.Windows;

public class OrdersContainerTests
{
    [Fact]
    public void The_kiosk_page_is_framed_at_the_windows_stored_size()
    {
        using var ctx = new BunitContext();
        TestServices.AddTo(ctx.Services);
        ConfigDb.Instance.UpdateRow("System", "WindowWidth", "800");

        var frame = ctx.Render<OrdersContainer>().Find("iframe");

        Assert.Equal("Orders", frame.GetAttribute("src"));
        var style = frame.GetAttribute("style");
        Assert.Contains("width: 800px", style);
        Assert.Contains("height: 768px", style);
    }
}
