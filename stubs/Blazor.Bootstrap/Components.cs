// Stand-in for the Blazor.Bootstrap components the program uses: Accordion, AccordionItem and
// Collapse, drawn with Bootstrap 5's classes, and AddBlazorBootstrap.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace BlazorBootstrap;

public static class BlazorBootstrapExtensions
{
    /// <summary>
    /// The components need no services; kept so that the program's registration chain stays.
    /// </summary>
    public static IServiceCollection AddBlazorBootstrap(this IServiceCollection services) => services;
}

/// <summary>
/// A list of items of which one is open at a time, or any number with AlwaysOpen.
/// </summary>
public class Accordion : ComponentBase
{
    readonly List<AccordionItem> _items = [];

    [Parameter] public bool AlwaysOpen { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    internal void Add(AccordionItem item) => _items.Add(item);

    internal void Opened(AccordionItem item)
    {
        if (AlwaysOpen)
            return;
        foreach (var other in _items.Where(other => other != item))
            other.Close();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", "accordion");
        builder.OpenComponent<CascadingValue<Accordion>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

/// <summary>
/// One item of an Accordion: its Title as a button that opens and closes its Content.
/// </summary>
public class AccordionItem : ComponentBase
{
    bool _open;

    [CascadingParameter] public Accordion Parent { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public RenderFragment Content { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void OnInitialized() => Parent?.Add(this);

    internal void Close()
    {
        _open = false;
        StateHasChanged();
    }

    void Toggle()
    {
        _open = !_open;
        if (_open)
            Parent?.Opened(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", "accordion-item");
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "accordion-header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", _open ? "accordion-button" : "accordion-button collapsed");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, Toggle));
        builder.AddContent(9, Title);
        builder.CloseElement();
        builder.CloseElement();
        if (_open)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "accordion-collapse collapse show");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "accordion-body");
            builder.AddContent(14, Content);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}

/// <summary>
/// Content that is shown or hidden.
/// </summary>
public class Collapse : ComponentBase
{
    bool _shown;

    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    public Task ShowAsync() => Set(true);
    public Task HideAsync() => Set(false);
    public Task ToggleAsync() => Set(!_shown);

    Task Set(bool shown)
    {
        _shown = shown;
        return InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", _shown ? "collapse show" : "collapse");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
