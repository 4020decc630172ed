/*
 * Shows PLC station registers in a Radzen data grid with one row per offset, and writes values
 * back to the PLC. Clicking a cell selects a site, taken from the column's property parsed as an
 * integer, and an offset, taken from the row's data, and OnCellRender highlights that cell. SetD
 * writes the chosen value to the cached Stations table and to the PLC while holding the Busy lock.
 * The keypad methods build a number one digit at a time and pass it to SetD through SetD2.
 */
using Leader.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Radzen;
using Radzen.Blazor;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Leader.Components.Pages.PLC
{
  [Authorize]
  [Route("/PLC/OrderStatus")]
  public partial class OrderStatus : ComponentBaseEx
  {
    [Inject] MainService main { get; set; }

    public override double FPS { get; set; } = 2.0d;

    RadzenDataGrid<int> dataGrid;

    int[] site0_human = new int[PLCStation.Size];

    List<int> rowsData = new List<int>();

    public void Clear()
    {
    }

    async Task SetSite0(int index)
    {
      int human = site0_human[index];
      // Scales the entered value by offset. Index 10 gives 2 * 30 = 60, and index 16 gives 3 / 15
      // * 100 = 20.
      double value = index switch
      {
        0 => human,
        1 => human,
        2 => human,
        3 => human,
        4 => human,
        5 => human,
        6 => human,
        7 => human,
        8 => human,
        9 => human,
        10 => human * 30,
        11 => human,

        12 => human * 30,
        13 => human,
        14 => human * 30,
        15 => human,

        16 => human * (1 / 15.0) * 100.0,
        17 => human * (7 / 30.0) * 100.0,
        18 => human * (1 / 35.0) * 100.0,
        19 => human * (1 / 30.0) * 100.0,

        20 => human,
        21 => human * (1 / 11.5) * 100.0,

        22 => human,
        23 => human * (1 / 31.3) * 100.0,

        24 => human * (1 / 9.0) * 100.0,
        25 => human * (1 / 11.0) * 100.0,
        26 => human * (1 / 9.0) * 100.0,
        27 => human * (1 / 11.0) * 100.0,
        28 => human * (1 / 8.0) * 100.0,
        29 => human * (1 / 11.0) * 100.0,
        30 => human * (1 / 11.0) * 100.0,
        31 => human * (1 / 10.0) * 100.0,

        32 => human,
        33 => human,
        34 => human,
        35 => human,
        36 => human,
        37 => human,
        38 => human,
        39 => human,
        40 => human,
        41 => human,
        42 => human,
        43 => human,
        44 => human,
        45 => human,
        46 => human,
        47 => human,
        48 => human,
        49 => human,
        _ => human,
      };
      // The cast truncates toward zero, so index 17 with an input of 1 gives 23.33, which becomes
      // 23.
      int d_value = (int)value;

      using (await main.PLC.Busy.EnterAsync())
      {
        main.PLC.SetD(PLCStation.GetD_Index(0, index), d_value);
      }
      await Task.CompletedTask;
    }

    bool IsSelected => select_site != -1 && select_offset != -1;

    /// <summary>
    /// While setD_Value1 is -1, this reads the current cached register. Any other value is the
    /// user's pending entry. It can only be read while IsSelected is true.
    /// </summary>
    int SetD_Value1 
    { 
      get
      {
        if (setD_Value1 == -1) return main.PLC.Stations[select_site][select_offset];
        return setD_Value1;
      }
      set => setD_Value1 = value;
    }

    async Task SetD()
    {
      using (await main.PLC.Busy.EnterAsync())
      {
        // Updates the cache and refreshes the page before the PLC write, all inside the same lock.
        // It then resets the pending value so the getter falls back to the register.
        main.PLC.Stations[select_site][select_offset] = SetD_Value1;
        await UpdateAsync();
        main.PLC.SetD(PLCStation.GetD_Index(select_site, select_offset), SetD_Value1);

        setD_Value1 = -1;
      }
    }

    int SetD_Value2 = 0;

    void SetD_Value2_Add(int n)
    {
      int value = SetD_Value2 * 10 + n;
      // Keeps the value below 65535. For example, 6553 followed by the digit 5 makes 65535, which
      // is rejected.
      if (value < 65535)
      {
        SetD_Value2 = value;
      }
    }

    void SetD_Value2_Sub()
    {
      // Integer division drops the last digit, so 123 becomes 12.
      SetD_Value2 /= 10;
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
        rowsData.Add(i);
      }
      return base.OnInitializedAsync();
    }

    int select_site = -1;
    int select_offset = -1;

    DataGridCellMouseEventArgs<int> select_Cell;
    int setD_Value1 = -1;

    void OnCellClick(DataGridCellMouseEventArgs<int> args)
    {
      // Each click first clears the selection. Clicking the selected cell again leaves nothing
      // selected.
      select_site = -1;
      select_offset = -1;
      setD_Value1 = -1;

      if (select_Cell?.Column == args.Column && select_Cell?.Data == args.Data)
      {
        select_Cell = null;
        return;
      }

      // A column whose property is "-1" cannot be selected.
      if (args.Column.Property == "-1") { select_Cell = null; return; }
      select_Cell = args;
      // If the property does not parse as an integer, the cell stays highlighted but IsSelected
      // remains false.
      if (select_Cell.Column.Property.ToInt32(out int result))
      {
        select_site = result;
        select_offset = select_Cell.Data;
        setD_Value1 = -1;
      }
    }

    void OnCellRender(DataGridCellRenderEventArgs<int> args)
    {
      if (select_Cell != null)
      {
        if (select_Cell.Column != args.Column) return;
        if (select_Cell.Data != args.Data) return;
        args.Attributes.Add("style", "background-color: var(--rz-secondary-light);");
      }
    }
  }
}
