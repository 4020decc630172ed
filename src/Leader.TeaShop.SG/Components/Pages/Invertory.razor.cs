/*
 * Shows an authorized-only page with two stacked half-height data grids, one for stock levels and
 * one for dictionary-shaped rows with a two-way bound selection. OnInitialized fills rowsData
 * before the first render, and BuildRenderTree passes rowsData as the first grid's Data. The
 * reference capture then stores that grid in dataGrid, so the Expand All and Collapse All header
 * buttons can call it. Both grids take their culture from the injected lang service and share
 * pageSizeOptions.
 */
using Leader.Entity;
using Leader.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;
using Radzen;
using Radzen.Blazor;

namespace Leader.Components.Pages;

[Microsoft.AspNetCore.Authorization.Authorize]
[Route("/Invertory")]
public partial class Invertory : ComponentBaseEx
{
    [Inject]
    TeaShopDB db { get; set; }
     
    [Inject]
    MainService main { get; set; }
    
    [Inject]
    Microsoft.AspNetCore.Http.IHttpContextAccessor httpContext { get; set; }

    [Inject]
    RandomId id { get; set; }
    
    [Inject]
    System.Globalization.IViewLang lang { get; set; }
    
    [Inject]
    Microsoft.AspNetCore.Hosting.IWebHostEnvironment host { get; set; }

    public override double FPS { get; set; } = 2;

    /// <summary>
    /// Both grids use these page-size choices, and their starting PageSize of 50 is the first
    /// entry.
    /// </summary>
    IEnumerable<int> pageSizeOptions = new int[] { 50, 100, 150 };

    /// <summary>
    /// The reference capture in BuildRenderTree sets this field after the first grid renders. The
    /// header buttons that use it live inside that grid, so they only exist once the field has been
    /// set.
    /// </summary>
    RadzenDataGrid<Entity.Invertory> dataGrid;

    /// <summary>
    /// OnInitialized assigns this list once, and it becomes the first grid's Data. Expand All
    /// passes this whole list, so it expands rows on every page, not just the visible one.
    /// </summary>
    List<Entity.Invertory> rowsData;

    /// <summary>
    /// This field is two-way bound to the second grid: Value is read from it, and ValueChanged
    /// writes the grid's reported selection back to it, so it holds the selected rows after a
    /// click.
    /// </summary>
    IList<IDictionary<string, object>> RecipeItems;

    protected override void OnInitialized()
    { 
        // Both lists are built before base.OnInitialized and before the first render, so the first
        // grid never renders with a null rowsData.
        CreateFakeData();
        CreateFakeData_Invrtory();

        base.OnInitialized();
    }

    void CreateFakeData()
    {
        // Each row holds a current Value and two warning levels, and in all six rows Warning1 is
        // above Warning2. For example, Ice is at 985 with levels 1500 and 500, which puts it
        // between the two.
        rowsData = new List<Entity.Invertory>
        {
            new Entity.Invertory { RecipeId = 0, Name = "Ice", Value = 985, Warning1 = 1500, Warning2 = 500 },
            new Entity.Invertory { RecipeId = 1, Name = "Fructose", Value = 732, Warning1 = 500, Warning2 = 100 },
            new Entity.Invertory { RecipeId = 2, Name = "Chocolate powder", Value = 750, Warning1 = 500, Warning2 = 100 },
            new Entity.Invertory { RecipeId = 3, Name = "Tieguanyin Milk Tea", Value = 636, Warning1 = 500, Warning2 = 300 },
            new Entity.Invertory { RecipeId = 4, Name = "Job's tears water", Value = 456, Warning1 = 500, Warning2 = 300 },
            new Entity.Invertory { RecipeId = 5, Name = "Passion fruit syrup", Value = 525, Warning1 = 500, Warning2 = 100 }
        };
    }
    /// <summary>
    /// This property is public and not assigned in this class; whatever is set here becomes the
    /// second grid's rows.
    /// </summary>
    public IEnumerable<IDictionary<string, object>> data { get; set; }
    public IDictionary<string, Type> columns { get; set; }
    void CreateFakeData_Invrtory()
    {

    }

    /// <summary>
    /// The page is built by hand: a style block, then an outer flex column holding two divs of
    /// class h-50, each wrapping a grid. Sequence numbers run from 0 to 107 as literals. A new
    /// frame needs an unused number rather than a renumbering, or the renderer would mismatch
    /// frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    .lang_edit .rz-fieldset-content {\r\n        padding: 2px 5px;\r\n    }\r\n\r\n    .lang_edit .rz-form-field > div {\r\n        width: 100% !important;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex flex-column justify-content-start w-100 h-100");

        // stock levels
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "w-100 h-50");
        // The first grid pages at 50 rows with sorting and single-row selection, but filtering is
        // off. The style leaves 10px of the half-height div unused.
        builder.OpenComponent<RadzenDataGrid<Entity.Invertory>>(5);
        builder.AddComponentParameter(6, "FilterPopupRenderMode", PopupRenderMode.Initial);
        builder.AddComponentParameter(7, "FilterMode", FilterMode.Simple);
        builder.AddComponentParameter(8, "AllowPaging", true);
        builder.AddComponentParameter(9, "AllowSorting", true);
        builder.AddComponentParameter(10, "Culture", lang.Culture);
        builder.AddComponentParameter(11, "AllowFiltering", false);
        builder.AddComponentParameter(12, "Responsive", true);
        builder.AddComponentParameter(13, "AllowColumnResize", true);
        builder.AddComponentParameter(14, "AllowAlternatingRows", false);
        builder.AddComponentParameter(15, "PageSize", 50);
        builder.AddComponentParameter(16, "PageSizeOptions", pageSizeOptions);
        builder.AddComponentParameter(17, "PagerAlwaysVisible", true);
        builder.AddComponentParameter(18, "ShowPagingSummary", true);
        builder.AddComponentParameter(19, "SelectionMode", DataGridSelectionMode.Single);
        builder.AddComponentParameter(20, "Data", rowsData);
        builder.AddComponentParameter(21, "ColumnWidth", "400px");
        builder.AddComponentParameter(22, "LogicalFilterOperator", LogicalFilterOperator.Or);
        builder.AddComponentParameter(23, "Style", "height: calc(100% - 10px);");
        builder.AddComponentParameter(24, "ExpandMode", DataGridExpandMode.Multiple);
        // The header holds three text buttons in the order Expand All, Collapse All and Sync, each
        // with its own block of sequence numbers from 26 to 43.
        builder.AddComponentParameter(25, "HeaderTemplate", new RenderFragment(header =>
        {
            header.OpenComponent<RadzenButton>(26);
            header.AddComponentParameter(27, "Variant", Variant.Text);
            header.AddComponentParameter(28, "Icon", "arrow_drop_down");
            header.AddComponentParameter(29, "Text", "Expand All  ");
            // The lambda reads dataGrid when clicked, not when rendered, so it picks up the
            // instance the reference capture stored after the render.
            header.AddComponentParameter(30, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, e => dataGrid.ExpandRows(rowsData)));
            header.CloseComponent();
            header.AddMarkupContent(31, "\r\n                ");
            header.OpenComponent<RadzenButton>(32);
            header.AddComponentParameter(33, "Variant", Variant.Text);
            header.AddComponentParameter(34, "Icon", "arrow_right    ");
            header.AddComponentParameter(35, "Text", "Collapse All");
            header.AddComponentParameter(36, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, e => dataGrid.CollapseAll()));
            header.CloseComponent();
            header.AddMarkupContent(37, "\r\n                ");
            header.OpenComponent<RadzenButton>(38);
            header.AddComponentParameter(39, "Variant", Variant.Text);
            header.AddComponentParameter(40, "Icon", "sync           ");
            header.AddComponentParameter(41, "Text", "Sync        ");
            header.AddComponentParameter(42, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, e => { }));
            header.AddComponentParameter(43, "ButtonStyle", ButtonStyle.Info);
            header.CloseComponent();
        }));
        // Each AddStockColumn call takes five sequence numbers, n to n+4, and the whitespace frame
        // after it takes n+5. That is why the blocks start at 45, 51, 57, 63 and 69, and why 75 is
        // the next free number.
        builder.AddComponentParameter(44, "Columns", new RenderFragment(cols =>
        {
            AddStockColumn(cols, 45, "Recipe Id", "RecipeId", "090px");
            cols.AddMarkupContent(50, "\r\n                ");
            AddStockColumn(cols, 51, "Name     ", "Name", "240px");
            cols.AddMarkupContent(56, "\r\n                ");
            AddStockColumn(cols, 57, "Value    ", "Value", "120px");
            cols.AddMarkupContent(62, "\r\n                ");
            AddStockColumn(cols, 63, "Warning1 ", "Warning1", "120px");
            cols.AddMarkupContent(68, "\r\n                ");
            AddStockColumn(cols, 69, "Warning2 ", "Warning2", "120px");
            cols.AddMarkupContent(74, "\r\n                ");
            // This column has no property or title and uses an auto width, placed after the five
            // fixed columns, whose widths add up to 90+240+120×3 = 690px.
            cols.OpenComponent<RadzenDataGridColumn<Entity.Invertory>>(75);
            cols.AddComponentParameter(76, "Width", "auto");
            cols.CloseComponent();
        }));
        // The row detail template renders nothing for a row, so expanding a row with Expand All
        // shows an empty detail area.
        builder.AddComponentParameter(77, "Template", new RenderFragment<Entity.Invertory>(context => detail => { }));
        // After each render, this capture casts the component instance and stores it in dataGrid
        // for the header buttons.
        builder.AddComponentReferenceCapture(78, grid => dataGrid = (RadzenDataGrid<Entity.Invertory>)grid);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n    ");

        // stock usage
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "w-100 h-50");
        // The second grid copies the first grid's paging, sorting and layout settings but is typed
        // on string-keyed dictionaries, so each row's fields are looked up by key rather than by
        // property.
        builder.OpenComponent<RadzenDataGrid<IDictionary<string, object>>>(82);
        builder.AddComponentParameter(83, "FilterPopupRenderMode", PopupRenderMode.Initial);
        builder.AddComponentParameter(84, "FilterMode", FilterMode.Simple);
        builder.AddComponentParameter(85, "AllowPaging", true);
        builder.AddComponentParameter(86, "AllowSorting", true);
        builder.AddComponentParameter(87, "Culture", lang.Culture);
        builder.AddComponentParameter(88, "AllowFiltering", false);
        builder.AddComponentParameter(89, "Responsive", true);
        builder.AddComponentParameter(90, "AllowColumnResize", true);
        builder.AddComponentParameter(91, "AllowAlternatingRows", false);
        builder.AddComponentParameter(92, "PageSize", 50);
        builder.AddComponentParameter(93, "PageSizeOptions", pageSizeOptions);
        builder.AddComponentParameter(94, "PagerAlwaysVisible", true);
        builder.AddComponentParameter(95, "ShowPagingSummary", true);
        builder.AddComponentParameter(96, "SelectionMode", DataGridSelectionMode.Single);
        builder.AddComponentParameter(97, "Data", data);
        builder.AddComponentParameter(98, "ColumnWidth", "400px");
        builder.AddComponentParameter(99, "LogicalFilterOperator", LogicalFilterOperator.Or);
        builder.AddComponentParameter(100, "Style", "height: calc(100% - 10px);");
        builder.AddComponentParameter(101, "ExpandMode", DataGridExpandMode.Multiple);
        builder.AddComponentParameter(102, "Value", RecipeItems);
        // This writes the grid's new selection into RecipeItems. The same field feeds Value at
        // sequence 102 on the next render, so the selection survives re-rendering.
        builder.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<IList<IDictionary<string, object>>>(this, value => RecipeItems = value));
        builder.AddComponentParameter(104, "HeaderTemplate", new RenderFragment(header =>
        {
            header.AddMarkupContent(105, "\r\n                庫存使用紀錄，從歷史訂單帶出來\r\n            ");
        }));
        // The Columns fragment is empty, so this grid declares no columns of its own.
        builder.AddComponentParameter(106, "Columns", new RenderFragment(cols => { }));
        builder.AddComponentParameter(107, "Template", new RenderFragment<IDictionary<string, object>>(context => detail => { }));
        builder.CloseComponent();
        builder.CloseElement();

        // This closes the outer flex column opened at sequence 1, after both half-height divs have
        // been closed.
        builder.CloseElement();
    }

    /// <summary>
    /// Opens one column component at the given sequence and uses sequence+1 to sequence+4 for its
    /// four parameters, so callers must leave five numbers free; for example, sequence 45 uses 45
    /// to 49. The pt-0 and pb-0 classes remove the cells' top and bottom padding.
    /// </summary>
    static void AddStockColumn(RenderTreeBuilder builder, int sequence, string title, string property, string width)
    {
        builder.OpenComponent<RadzenDataGridColumn<Entity.Invertory>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Title", title);
        builder.AddComponentParameter(sequence + 2, "Property", property);
        builder.AddComponentParameter(sequence + 3, "Width", width);
        builder.AddComponentParameter(sequence + 4, "CssClass", "pt-0 pb-0");
        builder.CloseComponent();
    }
}
