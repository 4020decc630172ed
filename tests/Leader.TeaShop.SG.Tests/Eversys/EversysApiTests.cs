/*
 * Drives the EversysApiTest and EversysApiTest2 pages through bUnit the way a user would. Open
 * renders a page and types a port number, Row finds the table row that holds a named button, Input
 * changes a field in that row, and Call clicks the button and reads the row's pre text as the
 * result. Each test picks a different port, and the checks on state carried from one call to the
 * next (counters, screens, selector products) rely on that port. Most assertions match the JSON
 * text the page shows, so they depend on its property names, order and indentation.
 */
using AngleSharp.Dom;
using Bunit;
using Leader.Components.Pages.Devices;
using DevicesPage = Leader.Components.Pages.Devices.Devices;
using Leader.Pages;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Leader.Tests.Eversys;

/// <summary>The Eversys test page through its buttons; each test uses its own COM port, so its own machine.</summary>
public class EversysApiTests : BunitContext
{
    public EversysApiTests()
    {
        // Must run before any Render, because rendering resolves the page's injected services from
        // this container.
        TestServices.AddTo(Services);
        // Loose mode lets JS interop calls that no test has planned return default values instead
        // of throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    IRenderedComponent<EversysApiTest> Open(int port)
    {
        var page = Render<EversysApiTest>();
        // Changing the number box sets the port that every later call on this page uses; without
        // it the calls fail, as the no-port test shows.
        page.Find("input[type=number]").Change(port.ToString());
        return page;
    }

    /// <summary>
    /// Matches the trimmed button text exactly, so "DoProduct" does not pick the
    /// "DoProduct_WaterTest" row. First throws when no row matches.
    /// </summary>
    static IElement Row<T>(IRenderedComponent<T> page, string button) where T : IComponent =>
        page.FindAll("tr").First(r => r.QuerySelectorAll("button").Any(b => b.TextContent.Trim() == button));

    /// <summary>
    /// Only the first element in the row that matches the selector is changed; the ! lets a missing
    /// element throw rather than be skipped.
    /// </summary>
    static void Input<T>(IRenderedComponent<T> page, string button, string selector, string value) where T : IComponent =>
        Row(page, button).QuerySelector(selector)!.Change(value);

    /// <summary>Clicks the call's button and gives the result shown in its row.</summary>
    static string Call<T>(IRenderedComponent<T> page, string button) where T : IComponent
    {
        // Row is found again after the click because the click re-renders the page, and an element
        // found before it may no longer be current.
        Row(page, button).QuerySelectorAll("button").First(b => b.TextContent.Trim() == button).Click();
        // Null when the row shows no pre element yet.
        return Row(page, button).QuerySelector("pre")?.TextContent;
    }

    [Fact]
    public void A_product_runs_is_counted_and_stops()
    {
        var page = Open(8101);
        Assert.Contains("\"Api\": \"1.6.15\"", Call(page, "GetVersion"));
        Input(page, "DoProduct_WaterTest", "select", "Right");
        Input(page, "DoProduct_WaterTest", "input", "50");
        Assert.Equal("OK", Call(page, "DoProduct_WaterTest"));
        // A second start on the same side while the first product still runs answers Busy, not OK.
        Assert.Equal("Busy", Call(page, "DoProduct_WaterTest"));

        var status = Call(page, "GetStatus");
        // The \s* parts let the regex match whatever whitespace and line breaks the indented JSON
        // has between properties.
        Assert.Matches("\"Right\": \\{\\s*\"Process\": \"Product\",\\s*\"ProductType\": \"WATER_08\"", status);
        // ReplaceLineEndings on both sides makes the \r\n in the literal match the newline the
        // JSON text really uses.
        Assert.Contains("\"Left\": {\r\n    \"Process\": \"Idle\"".ReplaceLineEndings(), status.ReplaceLineEndings());
        var counters = Call(page, "GetMachineCounters");
        Assert.Contains("\"ProductsRight\": 1", counters);
        Assert.Contains("\"WaterQnty\": 250", counters);

        Input(page, "DoStop", "select", "Right");
        Assert.Equal("OK", Call(page, "DoStop"));
        // Stopping a side that is no longer running answers NotRunning, so a repeated DoStop can
        // be told apart from the first.
        Assert.Equal("NotRunning", Call(page, "DoStop"));
        Assert.DoesNotContain("\"Process\": \"Product\"", Call(page, "GetStatus"));
        Assert.Contains("\"Stopped\": true", Call(page, "GetProductDump"));
    }

    [Fact]
    public void Blocked_and_custom_screens_show_and_hide()
    {
        var page = Open(8102);
        Input(page, "ShowBlockedScreen", "select", "LD_BLUE.JPG");
        Assert.Equal("OK", Call(page, "ShowBlockedScreen"));
        // The state text names the image that was chosen in the select.
        Assert.Equal("Shown LD_BLUE.JPG", Call(page, "GetBlockedScreenState"));
        Assert.Equal("OK", Call(page, "HideBlockedScreen"));
        Assert.Equal("Hidden", Call(page, "GetBlockedScreenState"));

        Input(page, "ShowCustomScreen", "select", "Right");
        Assert.Equal("OK", Call(page, "ShowCustomScreen"));
        Assert.Matches("\"Right\": \\{\\s*\"Shown\": true,\\s*\"FullScreen\": false,\\s*\"BackGroundImage\": \"logo_image01.jpg\"", Call(page, "GetCustomScreenState"));
        // No side is chosen for this call, and the next check finds the full screen on Left.
        Assert.Equal("OK", Call(page, "ShowCustomFullScreen"));
        Assert.Matches("\"Left\": \\{\\s*\"Shown\": true,\\s*\"FullScreen\": true,[^}]*\"123456789\"", Call(page, "GetCustomScreenState"));
        Input(page, "HideCustomScreen", "select", "Right");
        Assert.Equal("OK", Call(page, "HideCustomScreen"));
        // Hiding Right removes its background image name from the state text.
        Assert.DoesNotContain("logo_image01.jpg", Call(page, "GetCustomScreenState"));
    }

    [Fact]
    public void The_json_text_boxes_reach_the_machine()
    {
        var page = Open(8103);
        Input(page, "DoSelectorProduct2", "select", "Right");
        // The textarea holds the request body as JSON text, which goes to the machine with the
        // call.
        Input(page, "DoSelectorProduct2", "textarea", "{ \"ProductId\": 2 }");
        Assert.Equal("OK", Call(page, "DoSelectorProduct2"));
        // GetSelectorProduct's row has its own side select, set apart from DoSelectorProduct2's.
        Input(page, "GetSelectorProduct", "select", "Right");
        Assert.Contains("\"ProductId\": 2", Call(page, "GetSelectorProduct"));
        // DoSelectorProduct1 with its row left as rendered does not change what GetSelectorProduct
        // reads back for Right.
        Assert.Equal("OK", Call(page, "DoSelectorProduct1"));
        Assert.Contains("\"ProductId\": 2", Call(page, "GetSelectorProduct"));

        Input(page, "SetDateTime", "textarea", "{ \"Year\": 2031, \"Month\": 2, \"Day\": 3, \"Hour\": 4, \"Minute\": 5, \"Second\": 6 }");
        // SetDateTime shows the date it set as its result.
        Assert.Contains("\"Year\": 2031", Call(page, "SetDateTime"));
        Assert.Matches("\"Year\": 2031,\\s*\"Month\": 2,\\s*\"Day\": 3,\\s*\"Hour\": 4", Call(page, "GetDateTime"));
    }

    [Fact]
    public void The_port_and_the_images_are_kept_in_the_eversys_settings()
    {
        Open(8104);
        // The port typed on the page is stored in EversysApiService and not in MainService's
        // EversysApi1, which stays at 0.
        Assert.Equal(8104, Services.GetRequiredService<EversysApiService>().ComPort);
        Assert.Equal(0, Services.GetRequiredService<MainService>().EversysApi1.ComPort);

        // A fresh render reads the stored port back, so the setting outlives the component.
        var page = Render<EversysApiTest>();
        Assert.Equal("8104", page.Find("input[type=number]").GetAttribute("value"));
        // SetImage 2 stores a picture path, and a new render uses it as the page's img src.
        Input(page, "SetImage 2", "input", "images/Eversys.png");
        Call(page, "SetImage 2");
        Assert.Equal("images/Eversys.png", Render<EversysApiTest>().Find("img").GetAttribute("src"));
    }

    [Fact]
    public void With_no_port_or_malformed_json_a_call_fails_and_the_page_goes_on()
    {
        var page = Render<EversysApiTest>();
        // With no port, each failure becomes text in the call's row and no exception leaves the
        // page.
        Assert.Equal("<Error>", Call(page, "GetVersion"));
        Assert.Equal("NoConnection", Call(page, "DoRinse"));

        page.Find("input[type=number]").Change("8105");
        // Truncated JSON makes the call show the parser's error message, and the next call still
        // answers OK.
        Input(page, "DoProduct", "textarea", "{ \"WaterQnty\": ");
        Assert.Contains("Unexpected end", Call(page, "DoProduct"));
        Assert.Equal("OK", Call(page, "DoRinse"));
    }

    [Fact]
    public void Devices_lists_both_machines_and_the_scale_and_hides_the_hot_water_unit()
    {
        var items = Render<DevicesPage>().FindAll(".accordion-item");
        Assert.Equal(["Eversys #1", "Eversys #2", "磅秤", "熱水器"], items.Select(i => i.TextContent.Trim()));
        // Only the fourth item, 熱水器, carries the hidden attribute.
        Assert.Equal([false, false, false, true], items.Select(i => i.HasAttribute("hidden")));
    }

    [Fact]
    public void Devices_Eversys2_talks_to_the_second_machine_whose_state_is_its_own()
    {
        var main = Services.GetRequiredService<MainService>();
        // EversysApi1's port is set on the service directly, while the number box on
        // EversysApiTest2 writes EversysApi2. The tuple shows each port reaches only its own
        // object.
        main.EversysApi1.ComPort = 8106;
        var page = Render<EversysApiTest2>();
        page.Find("input[type=number]").Change("8107");
        Assert.Equal((8106, 8107, 0), (main.EversysApi1.ComPort, main.EversysApi2.ComPort, Services.GetRequiredService<EversysApiService>().ComPort));

        Assert.Equal("OK", Call(page, "DoProduct_WaterTest"));
        Assert.Contains("\"Products\": 1", Call(page, "GetMachineCounters"));
        // The first machine's counters still read zero, so the product run on the second machine
        // did not touch them.
        Assert.True(main.EversysApi1.GetMachineCounters(out var first));
        Assert.Equal(0, first.Products);
    }
}
