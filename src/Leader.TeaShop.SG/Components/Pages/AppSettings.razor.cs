using Microsoft.AspNetCore.Authorization;

namespace Leader.Components.Pages;

/// <summary>
/// The stored settings (section, key, value); a chosen row is edited in the fields above the grid and
/// saved to the settings store, where the program's [AppSetting] properties read it.
/// </summary>
[Authorize(Roles = RoboticUserManagerExtensions.DeveloperRole)]
public partial class AppSettings : ComponentBaseEx
{
    public class Setting
    {
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }

    private List<Setting> rows;
    private Setting edit = new();
    private string message;

    protected override void OnInitialized() => Load();

    private void Load()
        => rows = ConfigDb.Instance.GetRows().Select(r => new Setting { Section = r.Section, Key = r.Key, Value = r.Value }).ToList();

    private void Select(Setting row)
    {
        edit = new Setting { Section = row.Section, Key = row.Key, Value = row.Value };
        message = null;
    }

    private void Save()
    {
        if (string.IsNullOrWhiteSpace(edit.Section) || string.IsNullOrWhiteSpace(edit.Key) || string.IsNullOrEmpty(edit.Value))
        {
            message = "Section, key and value must not be empty.";
            return;
        }
        ConfigDb.Instance.UpdateRow(edit.Section.Trim(), edit.Key.Trim(), edit.Value);
        message = null;
        Load();
    }
}
