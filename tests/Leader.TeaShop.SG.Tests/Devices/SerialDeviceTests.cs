using Bunit;
using Leader.Components.Pages.Devices;
using Leader.Services;
using Microsoft.Extensions.DependencyInjection;
using Radzen.Blazor;

namespace Leader.Tests.Devices;

/// <summary>The D800 and TA11622 pages with the program's MainService, against the stand-in on a socat pair.</summary>
public sealed class SerialDeviceTests : IDisposable
{
    readonly BunitContext _ctx = new();
    readonly DeviceLine _line = new();
    readonly MainService _main;

    public SerialDeviceTests()
    {
        TestServices.AddTo(_ctx.Services);
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        _main = _ctx.Services.GetRequiredService<MainService>();
    }

    public void Dispose()
    {
        // Clears EnableTest, which the test run leaves set until it ends, before the context and
        // the line are disposed.
        _main.D800.EnableTest = false;
        _ctx.Dispose();
        _line.Dispose();
    }

    // Found and clicked in one step on the renderer: the page redraws ten times a second.
    static void Click<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent
        => cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click()).Wait();

    [Fact]
    public async Task D800_PortChosenOnThePage_ReadsAndClearsTheScale()
    {
        var cut = _ctx.Render<D800>();
        var portName = cut.FindComponents<RadzenDropDown<string>>()[0];
        await cut.InvokeAsync(() => portName.Instance.ValueChanged.InvokeAsync(_line.A));
        // Kept as a setting of the scale's own section.
        Assert.Equal(_line.A, new ModBus_RTUService(_main).ComPortName);
        Assert.Equal("", _main.HotWater.ComPortName);

        Click(cut, "ReadScale 1");
        cut.WaitForAssertion(() => Assert.Contains("125.4", cut.Markup));
        // The reply is 01 03 04, then registers 0x0000 and 0x04E6: 0x04E6 is 1254 tenths of a
        // gram, the 125.4 g load, and 79 79 is the CRC.
        Assert.Contains("RX: 010304000004E67979", cut.Markup);

        Click(cut, "Clear 1");
        // Clear writes 1 to register 0x0010, which sets the zero to the present load, so the net
        // is 0; 12.5 g more then reads as 12.5.
        Assert.Equal(0, _main.D800.Scales[1]);
        _line.Devices.Scales[1].Load += 12.5;
        Click(cut, "ReadScale 1");
        Assert.Equal(12.5, _main.D800.Scales[1], 3);
    }

    [Fact]
    public void D800_TestRun_CountsReadsUntilTestReset()
    {
        _main.D800.ComPortName = _line.A;
        var cut = _ctx.Render<D800>();
        // With 6 in the first number field the run ends by itself and clears EnableTest, leaving
        // TestCount at 6 and scale 2 read as well.
        cut.InvokeAsync(() => cut.FindAll("input[type=number]")[0].Change("6")).Wait();
        Click(cut, "Test");
        cut.WaitForAssertion(() => Assert.False(_main.D800.EnableTest), TimeSpan.FromSeconds(5));
        Assert.Equal(6, _main.D800.TestCount.Value);
        Assert.Equal(80, _main.D800.Scales[2]);
    }

    [Fact]
    public async Task TA11622_RowsFollowHotWaterIds_GetSetIdAndIOState()
    {
        _main.HotWater.ComPortName = _line.A;
        var cut = _ctx.Render<TA11622>();
        // SiteId 1 of the hot-water unit only; the scale's ids stay 1 and 2.
        cut.InvokeAsync(() => cut.FindAll("input[type=number]")[0].Change("3")).Wait();
        Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Trim() == "GetSiteId 1");

        Click(cut, "GetSiteId 3");
        Assert.Equal(3, _main.HotWater.SiteIdValue[3]);
        // The reply is 03 03 02, then register 0x0003 (the unit's id) and CRC 81 85; newlines are
        // removed from the markup before matching.
        Assert.Contains("RX: 03030200038185", cut.Markup.Replace("\n", ""));

        var newId = cut.FindComponents<RadzenNumeric<int>>()[1];
        await cut.InvokeAsync(() => newId.Instance.ValueChanged.InvokeAsync(7));
        Click(cut, "SetSiteId 3");
        Assert.Equal(7, _line.Devices.HotWater.SiteId);
        Assert.False(_main.HotWater.GetSiteId(3, out _));
        Assert.True(_main.HotWater.GetSiteId(7, out var id));
        Assert.Equal(7, id);

        cut.InvokeAsync(() => cut.FindAll("input[type=number]")[0].Change("7")).Wait();
        Click(cut, "GetIOState 7");
        // Inputs 5 appears as its 16 bits, 0000000000000101.
        Assert.Equal(5, _main.HotWater.IOStateValue[7].Inputs);
        cut.WaitForAssertion(() => Assert.Contains("In 0000000000000101", cut.Markup));
    }

    [Fact]
    public async Task Errors_NoPort_SilentStation_BadChecksum()
    {
        var cut = _ctx.Render<D800>();
        Click(cut, "ReadScale 1");
        cut.WaitForAssertion(() => Assert.Contains("No port chosen", cut.Markup));

        _main.D800.ComPortName = _line.A;
        _main.D800.SiteId2 = 9;
        Assert.False(_main.D800.ReadScale(9, out _));
        Assert.Contains("Station 9 does not answer", _main.D800.GetMsg(9, "ReadScale"));

        // A device whose reply has a bad checksum: the test answers on B of a pair of its own.
        using var line = new DeviceLine(standIn: false);
        _main.HotWater.ComPortName = line.A;
        // Reads the 8-byte request, then sends the same reply as station 3 above but with CRC 81
        // 84 instead of 81 85.
        var device = Task.Run(() =>
        {
            var request = new byte[8];
            for (int n = 0; n < 8;)
                n += line.PortB.Read(request, n, 8 - n);
            line.PortB.Write([3, 3, 2, 0, 3, 0x81, 0x84], 0, 7);
        });
        Assert.False(_main.HotWater.GetSiteId(3, out _));
        Assert.EndsWith("\nCRC error", _main.HotWater.GetMsg(3, "GetSiteId"));
        Assert.False(_main.HotWater.SiteIdValue.ContainsKey(3));
        // Awaiting the task surfaces any exception from the device side.
        await device;
    }
}
