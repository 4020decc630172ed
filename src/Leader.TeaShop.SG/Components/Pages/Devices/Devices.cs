/*
 * Shows device test panels as an always-open accordion with four items, each hosting its own
 * component. The two Eversys wrappers both embed the same EversysApiTest component and capture a
 * reference to it. After each of their renders, they pass that instance the matching service from
 * MainService through SetApiService. SetApiService does nothing until the reference exists, and
 * assigns only when the service has changed.
 */
using BlazorBootstrap;
using Leader.Pages;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

#pragma warning disable BL0006

namespace Leader.Components.Pages.Devices;

[Route("/devices")]
public class Devices : ComponentBase
{
    [Inject]
    MainService main { get; set; } = default!;

    /// <summary>
    /// Does nothing on a null page, which is the case before the reference capture has run. It
    /// skips the assignment when the same service is already set.
    /// </summary>
    public static void SetApiService(EversysApiTest? page, EversysApiService? service)
    {
        if (page == null) return;
        if (page.eversysApi == service) return;

        page.eversysApi = service;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Accordion>(0);
        builder.AddComponentParameter(1, "AlwaysOpen", true);
        // Items start at sequence numbers 0, 10, 20 and 30, so the +1 to +3 offsets used in
        // AddItem never collide between items.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(items =>
        {
            AddItem<EversysApiTest1>(items, 0, "Eversys #1", false);
            AddItem<EversysApiTest2>(items, 10, "Eversys #2", false);
            AddItem<D800>(items, 20, "磅秤       ", false);
            // Only this last item passes true, so it alone receives the hidden parameter.
            AddItem<TA11622>(items, 30, "熱水器     ", true);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds one AccordionItem whose Content fragment renders a fresh TContent with no parameters.
    /// It uses seq through seq + 3.
    /// </summary>
    static void AddItem<TContent>(RenderTreeBuilder items, int seq, string title, bool hidden) where TContent : IComponent
    {
        items.OpenComponent<AccordionItem>(seq);
        items.AddComponentParameter(seq + 1, "Title", title);
        // The hidden parameter is added only when requested; seq + 2 is simply unused otherwise.
        if (hidden)
            items.AddComponentParameter(seq + 2, "hidden", true);
        items.AddComponentParameter(seq + 3, "Content", (RenderFragment)(content =>
        {
            content.OpenComponent<TContent>(0);
            content.CloseComponent();
        }));
        items.CloseComponent();
    }
}

[Route("/Devices/Eversys1")]
public class EversysApiTest1 : ComponentBase
{
    [Inject]
    MainService main { get; set; } = default!;

    EversysApiTest? _page1;
    /// <summary>
    /// Runs after every render, not just the first, so the captured page gets the service once the
    /// capture has happened and again whenever main.EversysApi1 changes.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        Devices.SetApiService(_page1, main.EversysApi1);
        base.OnAfterRender(firstRender);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EversysApiTest>(0);
        // Sets _page1 when the child component is attached, so OnAfterRender can find it.
        builder.AddComponentReferenceCapture(1, value => _page1 = (EversysApiTest)value);
        builder.CloseComponent();
    }
}

[Route("/Devices/Eversys2")]
public class EversysApiTest2 : ComponentBase
{
    [Inject]
    MainService main { get; set; } = default!;

    EversysApiTest? _page2;
    protected override void OnAfterRender(bool firstRender)
    {
        // Same flow as EversysApiTest1, but with the second service.
        Devices.SetApiService(_page2, main.EversysApi2);
        base.OnAfterRender(firstRender);

    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EversysApiTest>(0);
        builder.AddComponentReferenceCapture(1, value => _page2 = (EversysApiTest)value);
        builder.CloseComponent();
    }
}

#pragma warning restore BL0006
