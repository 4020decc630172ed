using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Radzen.Blazor;

/// <summary>
/// A button that shows a bool, filled when true, and flips it when clicked.
/// </summary>
public class RadzenSwitchButton : ComponentBase
{
    [Parameter] public string Text { get; set; }
    [Parameter] public bool Value { get; set; }
    [Parameter] public EventCallback<bool> ValueChanged { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenButton>(0);
        builder.AddComponentParameter(1, "Text", Text);
        builder.AddComponentParameter(2, "Variant", Value ? Variant.Flat : Variant.Outlined);
        builder.AddComponentParameter(3, "ButtonStyle", ButtonStyle.Success);
        builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.CloseComponent();
    }

    async Task OnClick(MouseEventArgs args)
    {
        Value = !Value;
        await ValueChanged.InvokeAsync(Value);
        await Click.InvokeAsync(args);
    }
}
