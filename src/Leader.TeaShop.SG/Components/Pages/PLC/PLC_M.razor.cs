/*
 * Shows one M register as an outlined button holding an LED driven by the register's value and
 * then its name, and flips that register on the cascaded PLC process when clicked.
 */
using Leader.PLC;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace Leader.Components.Pages.PLC
{
    public class PLC_M : ComponentBase
    {
        [CascadingParameter]
        public PLC_Process? PLC { get; set; }
        [Parameter]
        public M_Value? Reg { get; set; }
        [Parameter]
        public int? Width { get; set; }
        /// <summary>
        /// Gives an inline style only when Width is set, e.g. Width 120 yields "width: 120px;";
        /// with no Width the button gets no style.
        /// </summary>
        string? WidthStr => Width != null ? $"width: {Width}px;" : null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenButton>(0);
            builder.AddComponentParameter(1, "ButtonStyle", ButtonStyle.Success);
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "class", "ms-1 mb-1 text-start");
            builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
            builder.AddComponentParameter(5, "Style", WidthStr);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<LED>(7);
                content.AddComponentParameter(8, "Value", Reg?.Value);
                content.CloseComponent();
                content.AddContent(9, Reg?.Name);
            }));
            builder.CloseComponent();
        }

        async Task Toggle()
        {
            if (Reg == null) return;
            // Holds the process's Busy scope until the method returns, so this write does not run
            // alongside other holders of it.
            using var a = await PLC!.Busy.EnterAsync();
            // A value of 1 is written as 0, and any other value is written as 1.
            PLC.SetDevice(Reg.Name, Reg.Value == 1 ? 0 : 1);
        }
    }

}
