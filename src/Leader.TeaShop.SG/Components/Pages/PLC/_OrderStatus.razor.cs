/*
 * Lays out PLC station data as a grid. Each row is an offset inside a station, and each column
 * from Start up to but excluding End is one station; every cell shows its D address and the value
 * held in the main service's PLC. Clicking a station cell selects and highlights it and reveals a
 * footer editor, while clicking it again or clicking a fixed column clears the selection. The
 * footer writes the selected D register either from a numeric input or from a digit keypad, and
 * both paths end in SetD.
 */
using System.Globalization;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;

namespace Leader.Components.Pages.PLC
{
    public class _OrderStatus : ComponentBaseEx
    {
        [Inject]
        MainService main { get; set; } = default!;
        [Parameter]
        public RenderFragment? PLC_Status { get; set; }
        [Parameter]
        public int Start { get; set; }
        [Parameter]
        public int End { get; set; }
        [Parameter]
        public Func<int, bool>? ColumnVisible { get; set; }
        public override bool IsPage { get; set; } = false;
        public override double FPS { get; set; } = 2;
        RadzenDataGrid<int>? dataGrid;
        DataGridCellMouseEventArgs<int>? select_Cell;
        /// <summary>
        /// Row keys for the grid, which are offsets 0 to PLCStation.Size - 1.
        /// </summary>
        List<int> rowsData = [];
        /// <summary>
        /// A value of -1 in either field means no cell is selected; OnCellClick sets both from the
        /// clicked column's station number and the row offset.
        /// </summary>
        int select_site = -1, select_offset = -1;
        bool IsSelected => select_site != -1 && select_offset != -1;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column justify-content-between w-100 h-100");
            builder.OpenComponent<RadzenDataGrid<int>>(2);
            builder.AddComponentParameter(3, "Responsive", true);
            builder.AddComponentParameter(4, "AllowColumnResize", true);
            builder.AddComponentParameter(5, "AllowAlternatingRows", false);
            builder.AddComponentParameter(6, "CellClick", EventCallback.Factory.Create<DataGridCellMouseEventArgs<int>>(this, OnCellClick));
            builder.AddComponentParameter(7, "CellDoubleClick", EventCallback.Factory.Create<DataGridCellMouseEventArgs<int>>(this, OnCellClick));
            // Runs for each cell so that the selected one can be given a highlight style.
            builder.AddComponentParameter(8, "CellRender", new Action<DataGridCellRenderEventArgs<int>>(OnCellRender));
            builder.AddComponentParameter(9, "SelectionMode", DataGridSelectionMode.Single);
            builder.AddComponentParameter(10, "Data", rowsData);
            builder.AddComponentParameter(11, "Style", "height: 100%;");
            builder.AddAttribute(12, "HeaderTemplate", (RenderFragment)RenderHeader);
            builder.AddAttribute(13, "FooterTemplate", (RenderFragment)RenderFooter);
            builder.AddAttribute(14, "Columns", (RenderFragment)RenderColumns);
            builder.AddComponentReferenceCapture(15, value => dataGrid = (RadzenDataGrid<int>)value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PLCStatus>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, PLC_Status)));
            builder.CloseComponent();
        }

        void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex justify-content-between flex-nowrap pt-1 pb-1");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-inline-block");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "input-group");
            if (IsSelected)
            {
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "input-group-text");
                // Labels the editor with the D address of the selected cell, computed from station
                // and offset by PLCStation.GetD_Index.
                builder.AddContent(8, $"D{PLCStation.GetD_Index(select_site, select_offset)}");
                builder.CloseElement();
                builder.AddMarkupContent(9, " ");
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "class", "form-control");
                builder.AddAttribute(12, "type", "number");
                builder.AddAttribute(13, "min", "0");
                builder.AddAttribute(14, "max", "65535");
                builder.AddAttribute(15, "style", "width: 80px;");
                // Shows SetD_Value1, which follows the live register until the user types; min and
                // max are only browser attributes, and the binder below writes any parsed integer.
                builder.AddAttribute(16, "value", BindConverter.FormatValue(SetD_Value1, CultureInfo.InvariantCulture));
                // Writing through the setter stores the typed number in setD_Value1, so the input
                // stops following the live value until SetD resets it to -1.
                builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => SetD_Value1 = value, SetD_Value1, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(18, " ");
                builder.OpenComponent<RadzenButton>(19);
                builder.AddComponentParameter(20, "Text", "Set");
                builder.AddComponentParameter(21, "ButtonStyle", ButtonStyle.Success);
                builder.AddComponentParameter(22, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SetD));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, " ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "d-flex flex-nowrap");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-inline-block");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "input-group");
            builder.OpenComponent<RadzenButton>(30);
            builder.AddComponentParameter(31, "ButtonStyle", ButtonStyle.Success);
            // The keypad value can be built up without a selection, but this Set button stays
            // disabled until a cell is selected, because SetD2 writes to the selected site and
            // offset.
            builder.AddComponentParameter(32, "Disabled", !IsSelected);
            builder.AddComponentParameter(33, "Text", "Set");
            builder.AddComponentParameter(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SetD2));
            builder.CloseComponent();
            builder.AddMarkupContent(35, " ");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "class", "form-control p-1 ps-2 fw-semibold");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "readonly");
            builder.AddAttribute(40, "style", "font-size: 1.2rem; width: 80px;");
            builder.AddAttribute(41, "value", BindConverter.FormatValue(SetD_Value2));
            builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => SetD_Value2 = value, SetD_Value2));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(43, " ");
            builder.OpenComponent<RadzenButton>(44);
            builder.AddComponentParameter(45, "ButtonStyle", ButtonStyle.Warning);
            builder.AddComponentParameter(46, "Variant", Variant.Outlined);
            builder.AddComponentParameter(47, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetD_Value2 = 0));
            builder.AddComponentParameter(48, "Icon", "close_small");
            builder.CloseComponent();
            builder.AddMarkupContent(49, " ");
            builder.OpenComponent<RadzenButton>(50);
            builder.AddComponentParameter(51, "ButtonStyle", ButtonStyle.Success);
            builder.AddComponentParameter(52, "Variant", Variant.Outlined);
            builder.AddComponentParameter(53, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SetD_Value2_Sub));
            builder.AddComponentParameter(54, "Icon", "keyboard_backspace");
            builder.AddComponentParameter(55, "class", "ms-1");
            builder.CloseComponent();
            // Digit buttons 0 to 9; n is copied inside the loop so that each lambda captures its
            // own digit rather than the loop variable's final value.
            for (int i = 0; i < 10; i++)
            {
                int n = i;
                builder.OpenComponent<RadzenButton>(56);
                builder.AddComponentParameter(57, "ButtonStyle", ButtonStyle.Success);
                builder.AddComponentParameter(58, "Variant", Variant.Outlined);
                builder.AddComponentParameter(59, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetD_Value2_Add(n)));
                builder.AddComponentParameter(60, "Text", $"{n}");
                builder.AddComponentParameter(61, "class", "ms-1");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        void RenderColumns(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenDataGridColumn<int>>(0);
            // Property "-1" marks the row number and description columns as not selectable;
            // OnCellClick clears the selection when one of them is clicked.
            builder.AddComponentParameter(1, "Property", "-1");
            builder.AddComponentParameter(2, "Width", "040px");
            // Shows the row offset as two digits, e.g. offset 7 shows "07".
            builder.AddComponentParameter(3, "Template", (RenderFragment<int>)(context => content => content.AddContent(4, $"{context:00}")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenDataGridColumn<int>>(5);
            builder.AddComponentParameter(6, "Property", "-1");
            builder.AddComponentParameter(7, "Width", "160px");
            builder.AddComponentParameter(8, "Template", (RenderFragment<int>)(context => content => content.AddContent(9, PLCStation.GetDescription(context))));
            builder.CloseComponent();

            // Builds one column per station from Start to End - 1; an empty range leaves only the
            // fixed columns and the trailing auto-width column.
            for (int c = Start; c < End; c++)
            {
                int site = c;
                string title = $"#{c} {PLCStation.StationName[c]}";
                builder.OpenComponent<RadzenDataGridColumn<int>>(10);
                builder.AddComponentParameter(11, "Width", "100px");
                builder.AddComponentParameter(12, "Title", title);
                builder.AddComponentParameter(13, "CssClass", "");
                // Keeps the station number as the column Property so that OnCellClick can parse it
                // back into select_site.
                builder.AddComponentParameter(14, "Property", site.ToString());
                builder.AddComponentParameter(15, "Visible", ColumnVisible!(site));
                builder.AddComponentParameter(16, "Template", (RenderFragment<int>)(context => content =>
                {
                    content.OpenElement(17, "span");
                    content.AddAttribute(18, "class", "text-secondary");
                    // Each cell shows its D address in grey, followed by the value held for that
                    // station and offset in main.PLC.Stations.
                    content.AddContent(19, $"D{PLCStation.GetD_Index(site, context)} ");
                    content.CloseElement();
                    content.AddMarkupContent(20, " ");
                    content.AddContent(21, main.PLC.Stations[site][context]);
                }));
                builder.CloseComponent();
            }

            builder.OpenComponent<RadzenDataGridColumn<int>>(22);
            builder.AddComponentParameter(23, "Width", "auto");
            builder.CloseComponent();
        }

        #region SetD_页面
        /// <summary>
        /// setD_Value1 uses -1 as a sentinel meaning "show the live register value"; SetD_Value2
        /// holds the number built on the keypad and is kept across selection changes.
        /// </summary>
        int setD_Value1, SetD_Value2;
        int SetD_Value1
        {
            // Reads the station array only while the sentinel is set, which needs a selected cell;
            // that holds because the input and both Set paths are shown or enabled only under
            // IsSelected.
            get => setD_Value1 == -1 ? main.PLC.Stations[select_site][select_offset] : setD_Value1;
            set => setD_Value1 = value;
        }
        async Task SetD()
        {
            // Runs the whole write inside the PLC's Busy scope, which is released when the method
            // ends.
            using var a = await main.PLC.Busy.EnterAsync();
            // Updates the local copy first and refreshes through UpdateAsync, then sends the value
            // with main.PLC.SetD to the D address of the selected cell.
            main.PLC.Stations[select_site][select_offset] = SetD_Value1;
            await UpdateAsync();
            main.PLC.SetD(PLCStation.GetD_Index(select_site, select_offset), SetD_Value1);
            // Returns to the sentinel, so the numeric input again shows the register's current
            // value.
            setD_Value1 = -1;
        }
        void SetD_Value2_Add(int n)
        {
            // Appends digit n, so 123 with n = 4 gives 1234. A result of 65535 or more is dropped:
            // 6553 followed by 5 is refused, while 6553 followed by 4 gives 65534. This also keeps
            // the int from overflowing.
            var a = SetD_Value2 * 10 + n;
            if (a < 65535)
                SetD_Value2 = a;
        }
        /// <summary>
        /// Integer division drops the last digit: 1234 becomes 123, and 0 stays 0.
        /// </summary>
        void SetD_Value2_Sub() => SetD_Value2 /= 10;
        Task SetD2()
        {
            // Copies the keypad value into the field SetD reads, so SetD sends it instead of the
            // live register value.
            setD_Value1 = SetD_Value2;
            return SetD();
        }
        #endregion
        #region 表格
        protected override Task OnInitializedAsync()
        {
            // The rows are filled synchronously here, so the grid has every offset before it first
            // renders.
            for (int i = 0; i < PLCStation.Size; i++)
                rowsData.Add(i);
            return base.OnInitializedAsync();
        }

        #endregion

        #region 选择单元格
        void OnCellClick(DataGridCellMouseEventArgs<int> args)
        {
            // Every click first clears the selection and the typed value, so each outcome below
            // starts with nothing selected.
            select_site = -1; select_offset = -1;
            setD_Value1 = -1;
            // Clicking the already selected cell again, in the same column and row, deselects it.
            if (select_Cell?.Column == args.Column && select_Cell?.Data == args.Data)
            {
                select_Cell = null;
                return;
            }
            if (args.Column.Property == "-1") { select_Cell = null; return; }
            // If Property does not parse, the cell stays highlighted but select_site stays -1, so
            // IsSelected is false and no editor appears.
            select_Cell = args;

            if (select_Cell.Column.Property.ToInt32(out var outValue))
            {
                select_site = outValue;
                select_offset = select_Cell.Data;
                setD_Value1 = -1;
            }
        }
        void OnCellRender(DataGridCellRenderEventArgs<int> args)
        {
            // Only the cell that matches both the selected column and the selected row gets the
            // highlight; with no selection, nothing changes.
            if (select_Cell != null)
            {
                if (select_Cell.Column != args.Column) return;
                if (select_Cell.Data != args.Data) return;
                args.Attributes.Add("style", "background-color: var(--rz-secondary-light);");
            }
        }
        #endregion
    }


}
