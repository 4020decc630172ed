/*
 * Tests the PLC polling in MainService.PLC and the PLC, PLCStatus, OrderStatus and PickupStatus
 * pages against the PLC that the whole test run shares. Values are written through
 * MainService.PLC's setters or the pages. They are read back either by waiting in Until for the
 * polled values to catch up, or directly through ReadD, which opens its own ActControl connection.
 * Each test uses its own M, D and station addresses, because written values outlive the test.
 */
using ActUtlTypeLib;
using AngleSharp.Dom;
using Bunit;
using Leader.Components.Pages.PLC;
using Leader.PLC;
using Leader.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Radzen;

namespace Leader.Tests.PLC;

/// <summary>
/// The PLC is the in-memory stand-in shared by the whole test run, so each test uses its own devices.
/// </summary>
public class PLCTests
{
    /// <summary>
    /// Checks every 50 ms up to 200 times, about ten seconds, then asserts once more so that a
    /// timeout fails.
    /// </summary>
    static async Task Until(Func<bool> ok)
    {
        for (var i = 0; i < 200 && !ok(); i++)
            await Task.Delay(50);
        Assert.True(ok());
    }

    /// <summary>
    /// Opens a connection to the given logical station, reads one word at D&lt;index&gt; and closes
    /// it again; the station defaults to 1.
    /// </summary>
    static int ReadD(int index, int station = 1)
    {
        Assert.True(ActControl.Open(out var act, station, NullLogger.Instance));
        var data = new int[1];
        Assert.Equal(ErrorCode.Success, ActControl.ReadDeviceBlock(act, $"D{index}", data, out _));
        act.Close();
        return data[0];
    }

    static BunitContext Context(out MainService main)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // AddTo returns the service collection, so Radzen's services are chained onto it.
        TestServices.AddTo(ctx.Services).AddRadzenComponents();
        main = ctx.Services.GetRequiredService<MainService>();
        return ctx;
    }

    [Fact]
    public async Task Polling_reads_the_bits_registers_and_stations_until_disabled()
    {
        var plc = TestServices.Create().GetRequiredService<MainService>().PLC;
        // Station 19, entry 49 maps to register D3999.
        Assert.Equal(3999, PLCStation.GetD_Index(19, 49));
        Assert.Equal(ErrorCode.Success, plc.SetM(200, 1));
        plc.SetDevice("S", 630, 1);
        plc.SetD(101, 7);
        plc.SetD(PLCStation.GetD_Index(19, 49), 1234);
        // A 32-bit value is written as its low and high words.
        Assert.Equal(ErrorCode.Success, plc.SetD32(110, -70000));
        // Joins the two words: the high word shifted left 16 bits, ORed with the low word.
        Assert.Equal(-70000, ReadD(111) << 16 | ReadD(110));
        // Waits until polling shows every written value: M200 and S630 in their dictionaries, D101
        // as index 1 of the block that starts at D100, and the station register at
        // Stations[19][49].
        await Until(() => plc.M_Values.GetValueOrDefault(200)?.Value == 1 && plc.S_Values.GetValueOrDefault(630)?.Value == 1
            && plc.data_D0100[1] == 7 && plc.Stations[19][49] == 1234);
        // M199 is present with 0, so polling reads a range of bits and not only the set ones.
        Assert.Equal(0, plc.M_Values[199].Value);
        // BlockReadTimes is keyed by the start device of each block read, one of which is D3950.
        Assert.Contains("D3950", plc.BlockReadTimes.Keys);

        // Once polling is disabled and IsActive is false, writes return Error.
        plc.Enabled = false;
        await Until(() => !plc.IsActive);
        Assert.Equal(ErrorCode.Error, plc.SetM(200, 0));
    }

    [Fact]
    public void Bit_devices_read_as_words_give_the_bits_read_one_by_one()
    {
        Assert.True(ActControl.Open(out var act, 1, NullLogger.Instance));
        act.SetDevice("M79", 1);
        act.SetDevice("M80", 1);
        Dictionary<int, M_Value> words = [], bits = [];
        // ReadM's last argument chooses reading words or reading bit by bit; for the 20 bits from
        // M70 both must give the same keys, names and values.
        Assert.Equal(ErrorCode.Success, ActControl.ReadM(act, 70, 20, words, out _, true));
        Assert.Equal(ErrorCode.Success, ActControl.ReadM(act, 70, 20, bits, out _, false));
        Assert.Equal(bits.Select(b => (b.Key, b.Value.Name, b.Value.Value)), words.Select(w => (w.Key, w.Value.Name, w.Value.Value)));
        // Value is nullable, and -1 would mark a missing one; M79 and M80 are set while their
        // neighbours M78 and M81 stay 0.
        Assert.Equal([0, 1, 1, 0], new[] { 78, 79, 80, 81 }.Select(i => words[i].Value ?? -1));
    }

    [Fact]
    public async Task A_busy_lock_skips_the_station_reads_and_keeps_the_last_values()
    {
        var plc = TestServices.Create().GetRequiredService<MainService>().PLC;
        plc.SetD(PLCStation.GetD_Index(5, 7), 11);
        await Until(() => plc.Stations[5][7] == 11);
        // While Busy is held, ReadPLC still returns Success but skips the station reads, so
        // Stations keeps 11. After release, polling picks up 22.
        using (await plc.Busy.EnterAsync())
        {
            plc.SetD(PLCStation.GetD_Index(5, 7), 22);
            Assert.Equal(ErrorCode.Success, plc.ReadPLC());
            Assert.Equal(11, plc.Stations[5][7]);
        }
        await Until(() => plc.Stations[5][7] == 22);
    }

    [Fact]
    public async Task A_changed_station_number_reopens_and_a_refused_one_leaves_the_PLC_inactive()
    {
        // Sets the logical station numbers ActUtlType accepts; the 9 entered later is not among
        // them.
        ActUtlType.Stations = [1, 2];
        using var ctx = Context(out var main);
        main.PLC.SetM(300, 1);
        await Until(() => main.PLC.M_Values.GetValueOrDefault(300)?.Value == 1);
        main.PLC.ActLogicalStationNumber = 2;
        // The PLC reopens on station 2, where M300 was never set, so its polled value drops to 0.
        await Until(() => main.PLC.M_Values[300].Value == 0);
        Assert.True(main.PLC.IsActive);

        var status = ctx.Render<PLCStatus>();
        // PLCStatus's numeric input writes ActLogicalStationNumber. Station 9 is refused, so
        // IsActive turns false, writes return Error and the status lamp turns red.
        await status.InvokeAsync(() => status.Find("input.rz-numeric-input").Change("9"));
        Assert.Equal(9, main.PLC.ActLogicalStationNumber);
        await Until(() => !main.PLC.IsActive);
        Assert.Equal(ErrorCode.Error, main.PLC.SetM(300, 0));
        status.WaitForAssertion(() => Assert.Equal("images/plc_red.png", status.Find("img").GetAttribute("src")), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task PLC_page_flips_a_bit_when_its_lamp_is_clicked()
    {
        using var ctx = Context(out var main);
        var page = ctx.Render<Leader.Components.Pages.PLC.PLC>();
        IElement Lamp() => page.FindAll("button").First(b => b.TextContent.Trim() == "M170");
        // The lamp starts red with M170 off; WaitForAssertion retries for up to ten seconds while
        // polling fills it in.
        page.WaitForAssertion(() => Assert.Contains("plc_red", Lamp().InnerHtml), TimeSpan.FromSeconds(10));
        await page.InvokeAsync(() => Lamp().Click());
        await Until(() => main.PLC.M_Values[170].Value == 1);
        page.WaitForAssertion(() => Assert.Contains("plc_green", Lamp().InnerHtml), TimeSpan.FromSeconds(5));
        Assert.Contains("M1", page.Find("table").TextContent);
    }

    [Fact]
    public async Task OrderStatus_sets_a_register_typed_or_keyed_in_grams_and_flips_M160()
    {
        using var ctx = Context(out var main);
        var page = ctx.Render<OrderStatus>();
        await Until(() => main.PLC.IsActive);
        // Clears M160 so the click at the end can be seen to set it.
        main.PLC.SetM(160, 0);

        // Clicking the sixth row's sixth cell opens the editor for that register, whose name D3155
        // is in the span before the number box.
        await page.InvokeAsync(() => page.FindAll("tbody tr")[5].QuerySelectorAll("td")[5].Click());
        Assert.Equal("D3155", page.Find("span.input-group-text + input[type=number]").PreviousElementSibling!.TextContent);
        await page.InvokeAsync(() => page.Find("input[type=number]").Change("4321"));
        await page.InvokeAsync(() => page.Find("input[type=number] ~ button").Click());
        await Until(() => ReadD(3155) == 4321);
        page.WaitForAssertion(() => Assert.EndsWith(" 4321", page.FindAll("tbody tr")[5].QuerySelectorAll("td")[5].TextContent.Trim()), TimeSpan.FromSeconds(5));

        // Keypad buttons 7 then 5 enter 75, and the button just before the read-only display sends
        // it.
        foreach (var key in new[] { "7", "5" })
            await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == key).Click());
        await page.InvokeAsync(() => page.Find("input[readonly]").PreviousElementSibling!.Click());
        await Until(() => ReadD(3155) == 75);
        // Set with nothing typed writes the value shown, the register's own.
        await page.InvokeAsync(() => page.Find("input[type=number] ~ button").Click());
        // The read happens while Busy is held, so no poll runs alongside it.
        using (await main.PLC.Busy.EnterAsync())
            Assert.Equal(75, ReadD(3155));

        // In the 17th row's third cell, 30 is typed and its last button is pressed; D3016 then
        // holds 200, not the 30 typed.
        await page.InvokeAsync(() => page.FindAll("tbody tr")[16].QuerySelectorAll("td")[2].QuerySelector("input")!.Change("30"));
        await page.InvokeAsync(() => page.FindAll("tbody tr")[16].QuerySelectorAll("td")[2].QuerySelectorAll("button").Last().Click());
        await Until(() => ReadD(3016) == 200);

        await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == "M160").Click());
        await Until(() => main.PLC.M_Values[160].Value == 1);
    }

    [Fact]
    public async Task PickupStatus_switches_dual_and_triple_ports_and_sets_a_register()
    {
        using var ctx = Context(out var main);
        var page = ctx.Render<PickupStatus>();
        // The page starts in dual-port mode, listing up to #16. The 三取餐口 button switches to triple
        // ports, clears IsDualPickupPort and adds rows up to #19.
        Assert.Contains("#16 ", page.Markup);
        Assert.DoesNotContain("#17 ", page.Markup);
        await page.InvokeAsync(() => page.FindAll("button").First(b => b.TextContent.Trim() == "三取餐口").Click());
        Assert.False(main.IsDualPickupPort);
        page.WaitForAssertion(() => Assert.Contains("#19 ", page.Markup));

        await Until(() => main.PLC.IsActive);
        await page.InvokeAsync(() => page.FindAll("tbody tr")[3].QuerySelectorAll("td")[3].Click());
        await page.InvokeAsync(() => page.Find("input[type=number]").Change("606"));
        await page.InvokeAsync(() => page.Find("input[type=number] ~ button").Click());
        // The fourth row's fourth cell edits the register for station 12, entry 3.
        await Until(() => ReadD(PLCStation.GetD_Index(12, 3)) == 606);
    }
}
