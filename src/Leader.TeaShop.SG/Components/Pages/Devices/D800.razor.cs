/*
 * Renders the /devices/d800 page, which edits the serial settings of the shared main.D800 object,
 * controls a test run, sets two station ids, and gives each station buttons to read or zero its
 * scale. The render tree is built by hand, with no Razor markup. Each control reads its value from
 * main.D800 while rendering and writes the new value straight back to it through its ValueChanged
 * or onchange callback. The page therefore keeps no state of its own. Every row reflects main.D800
 * as it is at the moment of rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System.Globalization;
using System.IO.Ports;
using System.Linq.Expressions;
using Leader.Services;
using System.Collections.Frozen;

namespace Leader.Components.Pages.Devices;

[Route("/devices/d800")]
public class D800 : ComponentBaseEx
{
    /// <summary>
    /// Shared service whose D800 member is read on every render and written by every callback
    /// below.
    /// </summary>
    [Inject] MainService main { get; set; }
    public override double FPS { get; set; } = 10;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Captured once per render for display only. The callbacks name main.D800 instead, so they
        // act on whatever object it holds when they fire.
        var port = main.D800;

        // Sequence numbers are constant literals so Blazor's diff can match frames between
        // renders. New frames need new numbers and must not reuse existing ones.
        builder.AddMarkupContent(0, "<style>\r\n    td {\r\n        vertical-align: top;\r\n    }\r\n    .pre {\r\n        white-space: pre;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenElement(1, "table");

        // Serial port settings
        builder.OpenElement(2, "tr");
        builder.OpenElement(3, "td");
        builder.AddAttribute(4, "colspan", "3");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "input-group");

        builder.OpenComponent<RadzenButton>(7);
        // This button has no Click handler, so it only acts as a label. Its style switches from
        // Text to Flat when port.ComPort is non-zero.
        builder.AddComponentParameter(8, "Variant", port.ComPort == 0 ? Variant.Text : Variant.Flat);
        builder.AddComponentParameter(9, "Text", "ComPort");
        builder.CloseComponent();

        builder.OpenComponent<RadzenDropDown<string>>(10);
        builder.AddComponentParameter(11, "Style", "width: 100px;");
        builder.AddComponentParameter(12, "Data", SerialPortBase.ComPorts);
        builder.AddComponentParameter(13, "Value", port.ComPortName);
        builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => main.D800.ComPortName = value));
        // Value, ValueChanged and ValueExpression together form the manual version of @bind-Value.
        // The expression lets Radzen identify the bound member for forms and validation.
        builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<string>>)(() => main.D800.ComPortName));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDropDown<int>>(16);
        builder.AddComponentParameter(17, "Style", "width: 100px;");
        builder.AddComponentParameter(18, "Data", SerialPortBase.BaudRates);
        builder.AddComponentParameter(19, "Value", port.BaudRate);
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<int>(this, value => main.D800.BaudRate = value));
        builder.AddComponentParameter(21, "ValueExpression", (Expression<Func<int>>)(() => main.D800.BaudRate));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDropDown<Parity>>(22);
        builder.AddComponentParameter(23, "Style", "width: 100px;");
        // Lists every member of the Parity enum as an option, and StopBits is listed the same way
        // below.
        builder.AddComponentParameter(24, "Data", Enum.GetValues<Parity>());
        builder.AddComponentParameter(25, "Value", port.Parity);
        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<Parity>(this, value => main.D800.Parity = value));
        builder.AddComponentParameter(27, "ValueExpression", (Expression<Func<Parity>>)(() => main.D800.Parity));
        builder.CloseComponent();

        builder.OpenComponent<RadzenNumeric<int>>(28);
        builder.AddComponentParameter(29, "Style", "width: 60px;");
        // Passed as decimal? to match the type of RadzenNumeric's Min and Max parameters. The
        // input is limited to 5 through 8 data bits.
        builder.AddComponentParameter(30, "Min", (decimal?)5);
        builder.AddComponentParameter(31, "Max", (decimal?)8);
        builder.AddComponentParameter(32, "Value", port.DataBits);
        builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<int>(this, value => main.D800.DataBits = value));
        builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<int>>)(() => main.D800.DataBits));
        builder.CloseComponent();

        builder.OpenComponent<RadzenDropDown<StopBits>>(35);
        builder.AddComponentParameter(36, "Style", "width: 100px;");
        builder.AddComponentParameter(37, "Data", Enum.GetValues<StopBits>());
        builder.AddComponentParameter(38, "Value", port.StopBits);
        builder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<StopBits>(this, value => main.D800.StopBits = value));
        builder.AddComponentParameter(40, "ValueExpression", (Expression<Func<StopBits>>)(() => main.D800.StopBits));
        builder.CloseComponent();

        // Closes div, td and tr in the reverse of the order they were opened.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Test run and station addresses
        builder.OpenElement(41, "tr");
        builder.OpenElement(42, "td");
        builder.AddAttribute(43, "colspan", "3");
        builder.AddAttribute(44, "class", "pt-1");
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "input-group");

        builder.OpenComponent<RadzenToggleButton>(47);
        builder.AddComponentParameter(48, "Text", "Test");
        builder.AddComponentParameter(49, "Value", main.D800.EnableTest);
        builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => main.D800.EnableTest = value));
        builder.CloseComponent();

        builder.OpenElement(51, "span");
        builder.AddAttribute(52, "class", "input-group-text");
        // Shows TestCount as it was at this render, so the number does not change until the page
        // renders again.
        builder.AddContent(53, main.D800.TestCount.Value);
        builder.CloseElement();

        builder.OpenElement(54, "input");
        builder.AddAttribute(55, "class", "form-control");
        builder.AddAttribute(56, "type", "number");
        builder.AddAttribute(57, "style", "width: 70px");
        // Together with the binder and SetUpdatesAttributeName below, this is the hand-written
        // form of @bind on a number input. The value is formatted and parsed with the invariant
        // culture, so "1.5" style separators do not depend on the server locale.
        builder.AddAttribute(58, "value", BindConverter.FormatValue(main.D800.TestReset, CultureInfo.InvariantCulture));
        // The third argument is the fallback used when the typed text does not parse as an int, so
        // bad input keeps the current TestReset.
        builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => main.D800.TestReset = value, main.D800.TestReset, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        // An empty span that stretches to push the SiteId fields to the right end of the group.
        builder.AddMarkupContent(60, "<span class=\"input-group-text flex-fill\"></span>");
        builder.AddMarkupContent(61, "<span class=\"input-group-text\">SiteId 1</span>");

        builder.OpenElement(62, "input");
        builder.AddAttribute(63, "class", "form-control");
        builder.AddAttribute(64, "type", "number");
        builder.AddAttribute(65, "style", "width: 70px");
        builder.AddAttribute(66, "value", BindConverter.FormatValue(port.SiteId1, CultureInfo.InvariantCulture));
        builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => main.D800.SiteId1 = value, port.SiteId1, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.AddMarkupContent(68, "<span class=\"input-group-text\">SiteId 2</span>");

        builder.OpenElement(69, "input");
        builder.AddAttribute(70, "class", "form-control");
        builder.AddAttribute(71, "type", "number");
        builder.AddAttribute(72, "style", "width: 70px");
        builder.AddAttribute(73, "value", BindConverter.FormatValue(port.SiteId2, CultureInfo.InvariantCulture));
        builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => main.D800.SiteId2 = value, port.SiteId2, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Read the scale of each station
        foreach (var siteId in main.D800.GetSiteIds())
        {
            // One row per id returned by GetSiteIds at this render. The sequence numbers repeat on
            // each pass of the loop, which Blazor allows for loop bodies.
            builder.OpenElement(75, "tr");

            builder.OpenElement(76, "td");
            builder.OpenComponent<RadzenButton>(77);
            builder.AddComponentParameter(78, "Text", $"ReadScale {siteId}");
            // The foreach variable is new for each pass, so each button's lambda captures its own
            // siteId.
            builder.AddComponentParameter(79, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // The out value is discarded. The middle column shows main.D800.Scales instead.
                main.D800.ReadScale(siteId, out double scale);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(80, "td");
            // An id with no entry in Scales shows the default value of the dictionary's value
            // type.
            builder.AddContent(81, main.D800.Scales.GetValueOrDefault(siteId));
            builder.CloseElement();

            builder.OpenElement(82, "td");
            builder.AddAttribute(83, "class", "pre");
            // A missing reply is null, which AddContent renders as nothing.
            builder.AddContent(84, port.GetMsg(siteId, "ReadScale"));
            builder.CloseElement();

            builder.CloseElement();
        }

        // Zero the scale of each station
        foreach (var siteId in main.D800.GetSiteIds())
        {
            builder.OpenElement(85, "tr");

            builder.OpenElement(86, "td");
            builder.OpenComponent<RadzenButton>(87);
            builder.AddComponentParameter(88, "Text", $"Clear {siteId}");
            // Each Clear button zeroes only its own station, through the per-iteration siteId
            // capture.
            builder.AddComponentParameter(89, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => main.D800.Clear(siteId)));
            builder.CloseComponent();
            builder.CloseElement();

            // An empty cell keeps Clear rows in the same three columns as the ReadScale rows, with
            // the reply text last.
            builder.AddMarkupContent(90, "<td></td>");

            builder.OpenElement(91, "td");
            builder.AddAttribute(92, "class", "pre");
            // Shows the last reply stored under the "Clear" key for this station, kept apart from
            // the ReadScale reply.
            builder.AddContent(93, port.GetMsg(siteId, "Clear"));
            builder.CloseElement();

            builder.CloseElement();
        }

        // Closes the table opened at the top, after all the station rows.
        builder.CloseElement();
    }
}
