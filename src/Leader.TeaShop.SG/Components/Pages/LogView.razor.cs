/*
 * Lists the log files once on load; choosing one imports its entries through LogImportService.
 */
using Leader.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Leader.Components.Pages;

/// <summary>
/// The program's log files, and the entries of the chosen one.
/// </summary>
[Authorize(Roles = RoboticUserManagerExtensions.AdminRole + "," + RoboticUserManagerExtensions.DeveloperRole)]
public partial class LogView : ComponentBaseEx
{
    [Inject] private LogImportService logs { get; set; }

    private List<System.IO.FileInfo> files;
    private string fileName;
    private List<LogEntry> entries;
    private string message;

    protected override void OnInitialized() => files = logs.GetFiles().ToList();

    private void Show(string name)
    {
        // Set before the import, so it keeps the chosen name even on failure.
        fileName = name;
        try
        {
            entries = logs.Import(name);
            message = null;
        }
        catch (FileNotFoundException e)
        {
            entries = null;
            message = e.Message;
            files = logs.GetFiles().ToList();
        }
    }
}
