/*
 * One step of the order flow. It renders its child content and reaches the Orders screen through a
 * cascading parameter. Show makes this step the current one and refreshes the display. css_visible
 * gives "d-none" for every step except the current one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Leader.Components.Pages.Orders;

public class OrderPage : ComponentBaseEx
{
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [CascadingParameter]
    public Orders Parent { get; set; } = default!;

    [Parameter]
    public string? desc { get; set; }


    public virtual void Show()
    {
        // Setting CurrentStep first lets the Update calls that follow see the new step.
        Parent.CurrentStep = this;
        Update();
        // The parent is refreshed as well, so every other step recomputes css_visible and hides
        // itself.
        if ((object)this != Parent)
            Parent.Update();
    }

    public string css_visible => (Parent.CurrentStep != this ? Orders.d_none : "");

    public override bool IsPage { get; set; } = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ChildContent);
    }
}
