using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;

namespace Leader.Services;

/// <summary>
/// One entry of a log file. A class, not a record: the grid keys its rows by the entry, and two entries
/// may read the same.
/// </summary>
public class LogEntry(DateTime time, string level, string category, string message)
{
    public DateTime Time { get; } = time;
    public string Level { get; } = level;
    public string Category { get; } = category;
    public string Message { get; set; } = message;
}

/// <summary>
/// Reads the program's log files (LogFiles.Folder) back into their entries.
/// </summary>
public partial class LogImportService
{
    [GeneratedRegex(@"^(\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}) \[(\w+)\] ([^:]*): ?(.*)$")]
    private static partial Regex EntryStart();

    /// <summary>
    /// The log files, newest first.
    /// </summary>
    public IEnumerable<FileInfo> GetFiles()
        => Directory.Exists(LogFiles.Folder)
            ? new DirectoryInfo(LogFiles.Folder).GetFiles("*" + LogFiles.Extension).OrderByDescending(f => f.Name)
            : [];

    /// <summary>
    /// The entries of the log file of that name; a line that starts no entry continues the one before.
    /// </summary>
    /// <exception cref="FileNotFoundException">There is no log file of that name.</exception>
    public List<LogEntry> Import(string fileName)
    {
        var file = Path.Combine(LogFiles.Folder, Path.GetFileName(fileName));
        if (!File.Exists(file))
            throw new FileNotFoundException($"Log file {fileName} not found.", fileName);
        var entries = new List<LogEntry>();
        using var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            var match = EntryStart().Match(line);
            if (match.Success)
                entries.Add(new LogEntry(DateTime.ParseExact(match.Groups[1].Value, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    match.Groups[2].Value, match.Groups[3].Value, match.Groups[4].Value));
            else if (entries.Count > 0)
                entries[^1].Message += Environment.NewLine + line;
        }
        return entries;
    }
}

public static class LogViewExtensions
{
    /// <summary>
    /// Where UseLogView serves the log files.
    /// </summary>
    public const string RequestPath = "/logs";

    /// <summary>
    /// Serves the log files as text under /logs.
    /// </summary>
    public static IApplicationBuilder UseLogView(this IApplicationBuilder app)
    {
        Directory.CreateDirectory(LogFiles.Folder);
        var types = new FileExtensionContentTypeProvider();
        types.Mappings[LogFiles.Extension] = "text/plain; charset=utf-8";
        return app.UseStaticFiles(new StaticFileOptions
        {
            RequestPath = RequestPath,
            FileProvider = new PhysicalFileProvider(LogFiles.Folder),
            ContentTypeProvider = types,
        });
    }
}
