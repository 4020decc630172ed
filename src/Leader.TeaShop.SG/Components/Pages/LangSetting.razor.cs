/*
 * Rows come from GetTexts; a clicked row is copied into edit, and Save validates it, writes it
 * through SetText and reloads the grid.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Leader.Components.Pages;

/// <summary>
/// The stored language texts (path, key, language, text); a chosen row is edited in the fields above
/// the grid and saved through Languages.SetText, where every IViewLang reads it.
/// </summary>
[Authorize(Roles = RoboticUserManagerExtensions.AdminRole + "," + RoboticUserManagerExtensions.DeveloperRole)]
public partial class LangSetting : ComponentBaseEx
{
    public class LangText
    {
        public string Path { get; set; }
        public string Key { get; set; }
        public int LCID { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Culture name for the LCID, e.g. 1033 gives en-US.
        /// </summary>
        public string Language => CultureInfo.GetCultureInfo(LCID).Name;
    }

    [Inject] private IViewLang lang { get; set; }

    private List<LangText> rows;
    private LangText edit = new();
    private string message;

    protected override void OnInitialized()
    {
        // A new entry defaults to the view's culture, else the first active language, else the
        // invariant culture (LCID 127).
        edit.LCID = (lang.Culture ?? lang.Languages.Actives.FirstOrDefault() ?? CultureInfo.InvariantCulture).LCID;
        Load();
    }

    private void Load()
        => rows = lang.Languages.GetTexts().Select(t => new LangText { Path = t.Path, Key = t.Key, LCID = t.LCID, Text = t.Text }).ToList();

    private void Select(LangText row)
    {
        // A copy, so typing in the fields leaves the grid row unchanged until Save.
        edit = new LangText { Path = row.Path, Key = row.Key, LCID = row.LCID, Text = row.Text };
        message = null;
    }

    private void Save()
    {
        // Path and key need a non-blank character and are trimmed; text only needs to be non-empty
        // and is stored as typed.
        if (string.IsNullOrWhiteSpace(edit.Path) || string.IsNullOrWhiteSpace(edit.Key) || string.IsNullOrEmpty(edit.Text))
        {
            message = "Path, key and text must not be empty.";
            return;
        }
        lang.Languages.SetText(edit.Path.Trim(), edit.Key.Trim(), edit.LCID, edit.Text);
        message = null;
        Load();
    }
}
