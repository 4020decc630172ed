/*
 * Authorized page at /PLC/PickupStatus, with FPS set to 2, that shows pickup station values in a
 * grid with one row per offset from 0 to PLCStation.Size - 1. Clicking a cell selects a site,
 * parsed from the column's Property, and an offset from the row; OnCellRender highlights that
 * cell. A value can be typed directly into SetD_Value1, or built digit by digit in SetD_Value2 and
 * sent with SetD2. SetD holds the PLC Busy lock while it updates the local Stations value,
 * refreshes the view, and then writes the PLC D register that PLCStation.GetD_Index computes.
 */
using Leader.PLC;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Radzen;
using Radzen.Blazor;

namespace Leader.Components.Pages.PLC
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Route("/PLC/PickupStatus")]
    public partial class PickupStatus : ComponentBaseEx
	{
        public override double FPS { get; set; } = 2;

		public int Start { get; } = 11;
        public int End { get => main.PLC.Stations.Length; }

        /// <summary>
        /// Sites 17, 18 and 19 are hidden only in dual pickup port mode; otherwise every column is
        /// shown.
        /// </summary>
        public bool ColumnVisible(int site)
        {
            return !main.IsDualPickupPort ||
                main.IsDualPickupPort && site != 17 && site != 18 && site != 19;
        }
        List<int> rowsData = new List<int>();
        RadzenDataGrid<int> dataGrid;
        int select_site = -1;
        int select_offset = -1;
        bool IsSelected { get => select_site != -1 && select_offset != -1; }
        DataGridCellMouseEventArgs<int> select_Cell;
        int setD_Value1 = -1;
        /// <summary>
        /// Until a value is set, this returns the station's current value; -1 means "not set", so a
        /// typed -1 reads back as the station value.
        /// </summary>
        int SetD_Value1
        {
            get
            {
                if (setD_Value1 == -1)
                {
                    return main.PLC.Stations[this.select_site][this.select_offset];
                }
                return setD_Value1;
            }
            set => setD_Value1 = value;
        }
        public async Task SetD()
        {
            using (await main.PLC.Busy.EnterAsync())
            {
                // The cached value changes and the view refreshes before the PLC write, and all
                // three steps run inside the Busy lock.
                main.PLC.Stations[this.select_site][this.select_offset] = SetD_Value1;
                await this.UpdateAsync();
                {
                    // PLC D
                    var n = PLCStation.GetD_Index(this.select_site, this.select_offset);
                    main.PLC.SetD(n, SetD_Value1);
                }
                // The reset makes the next read show the station value again.
                setD_Value1 = -1;
            }
        }
        int SetD_Value2;
        void SetD_Value2_Add(int n)
        {
            // Appends a digit: 123 with n=4 gives 1234, while any result of 65535 or more is
            // dropped.
            var m = SetD_Value2 * 10 + n;
            if (m < 65535)
            {
                SetD_Value2 = m;
            }
        }
        void SetD_Value2_Sub()
        {
            // Integer division removes the last digit, so 1234 becomes 123.
            SetD_Value2 = SetD_Value2 / 10;
        }
        Task SetD2()
        {
            setD_Value1 = SetD_Value2;
            return SetD();
        }


        protected override Task OnInitializedAsync()
        {
            for (int i = 0; i < PLCStation.Size; i++)
            {
                this.rowsData.Add(i);
            }
            return base.OnInitializedAsync();
        }

        void OnCellClick(DataGridCellMouseEventArgs<int> args)
        {
            this.select_site = -1;
            this.select_offset = -1;
            this.setD_Value1 = -1;

            // Clicking the selected cell again clears the selection, because the indices were
            // already reset above.
            if (this.select_Cell?.Column == args.Column &&
                this.select_Cell?.Data == args.Data)
            {
                this.select_Cell = null;
                return;
            }
            if (args.Column.Property == "-1")
            {
                return;
            }
            this.select_Cell = args;
            // If the Property does not parse, the cell stays highlighted but no site is selected.
            if (this.select_Cell.Column.Property.ToInt32(out int n))
            {
                this.select_site = n;
                this.select_offset = this.select_Cell.Data;
                this.setD_Value1 = -1;
            }
        }
        void OnCellRender(DataGridCellRenderEventArgs<int> args)
        {
            if (this.select_Cell is not null)
            {
                // 选择的列是当前列
                if (this.select_Cell.Column != args.Column)
                {
                    return;
                }
                // 选择的行是当前行
                if (this.select_Cell.Data != args.Data)
                {
                    return;
                }
                args.Attributes.Add("style", "background-color: var(--rz-secondary-light);");
            }
        }

        [Inject] IViewLang lang { get; set; }
        [Inject] MainService main { get; set; }
    }
}
