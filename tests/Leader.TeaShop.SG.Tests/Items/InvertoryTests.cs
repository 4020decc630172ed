/*
 * Renders the Invertory page as an Admin, checks the second data cell of the first six stock grid
 * rows, then presses Expand All and Collapse All.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Web;

namespace Leader.Tests.Items;

public class InvertoryTests : PageContext
{
    [Fact]
    public void The_stock_grid_lists_the_sample_rows_and_expands_and_collapses_them_all()
    {
        User.SignIn("Admin");
        var cut = Render<Components.Pages.Invertory>();
        Assert.Equal(["Ice", "Fructose", "Chocolate powder", "Tieguanyin Milk Tea", "Job's tears water", "Passion fruit syrup"],
            cut.FindAll("tr.rz-data-row").Take(6).Select(r => r.QuerySelectorAll("td .rz-cell-data")[1].TextContent));

        // The lookup and the click both run inside InvokeAsync on the renderer, and Wait blocks
        // until the handler ends, so the next FindAll sees the grid as it was redrawn.
        void Press(string text) => cut.InvokeAsync(() => cut.FindAll("button")
            .First(b => b.TextContent.Contains(text)).ClickAsync(new MouseEventArgs())).Wait();
        Press("Expand All");
        Assert.Equal(6, cut.FindAll("tr.rz-expanded-row-content").Count);
        Press("Collapse All");
        Assert.Empty(cut.FindAll("tr.rz-expanded-row-content"));
    }
}
