/*
 * Checks file logging end to end: the request middleware and the file logger write to the day's
 * file in LogFiles.Folder, and LogImportService lists that file and parses it back into entries
 * with level, category and message. The second test drives the LogView page over files written by
 * hand, one of them deleted after the list is shown.
 */
using Bunit;
using Leader.Components.Pages;
using Leader.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Radzen;

namespace Leader.Tests.Shell;

public class LogTests
{
    [Fact]
    public async Task A_request_is_logged_to_the_days_file_and_read_back()
    {
        // A fresh temporary folder makes the day's file the only one, which the Single assertion
        // on GetFiles relies on.
        LogFiles.Folder = Directory.CreateTempSubdirectory("leader-logs-").FullName;
        using var factory = LoggerFactory.Create(logging => logging.AddFile());
        var middleware = new RequestLogMiddleware(factory.CreateLogger<RequestLogMiddleware>());
        var context = new DefaultHttpContext();
        context.Request.Method = "POST";
        context.Request.Path = "/Auth/Login";
        // The next delegate sets 302, so the logged line carries the status set downstream,
        // followed by the elapsed milliseconds.
        await middleware.InvokeAsync(context, c => { c.Response.StatusCode = 302; return Task.CompletedTask; });
        // The format argument inserts a newline, giving a two-line message with an exception to
        // test how multi-line entries are read back.
        factory.CreateLogger("Test").LogError(new InvalidOperationException("boom"), "Two{0}lines", Environment.NewLine);

        var logs = new LogImportService();
        var file = Assert.Single(logs.GetFiles());
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + ".log", file.Name);
        var entries = logs.Import(file.Name);
        // Exactly two entries means the error's continuation lines and exception text joined its
        // entry instead of starting new ones.
        Assert.Equal(2, entries.Count);
        Assert.Equal(("Information", typeof(RequestLogMiddleware).FullName), (entries[0].Level, entries[0].Category));
        Assert.Matches(@"^POST /Auth/Login 302 \d+ms$", entries[0].Message);
        // A message's further lines and its exception stay in its entry.
        Assert.Equal("Error", entries[1].Level);
        Assert.StartsWith("Two" + Environment.NewLine + "lines" + Environment.NewLine + "System.InvalidOperationException: boom", entries[1].Message);
    }

    [Fact]
    public void LogView_shows_the_chosen_files_entries_and_says_when_it_is_missing()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        TestServices.AddTo(ctx.Services);
        // TestServices points LogFiles.Folder into a fresh data folder that may not exist yet, so
        // it is created before writing.
        Directory.CreateDirectory(LogFiles.Folder);
        // Two entries may read the same.
        File.WriteAllLines(Path.Combine(LogFiles.Folder, "2026-01-02.log"), ["2026-01-02 10:00:00.000 [Warning] Leader.Program: Rockey4ND verify failed.", "2026-01-02 10:00:00.000 [Warning] Leader.Program: Rockey4ND verify failed."]);
        File.WriteAllLines(Path.Combine(LogFiles.Folder, "2026-01-01.log"), ["2026-01-01 10:00:00.000 [Information] X: old"]);
        ctx.Services.AddRadzenComponents().AddSingleton<LogImportService>();
        var cut = ctx.Render<LogView>();

        cut.FindAll("td").First(td => td.TextContent.Contains("2026-01-02.log")).Click();
        Assert.Contains("Rockey4ND verify failed.", cut.Markup);

        // Deleting the file after the list was rendered leaves its row in place, so the click
        // reaches a missing file.
        File.Delete(Path.Combine(LogFiles.Folder, "2026-01-01.log"));
        cut.FindAll("td").First(td => td.TextContent.Contains("2026-01-01.log")).Click();
        Assert.Contains("Log file 2026-01-01.log not found.", cut.Markup);
        Assert.DoesNotContain("Rockey4ND verify failed.", cut.Markup);
        // The service itself throws, while the view shows the not found message and drops the
        // entries it showed before.
        Assert.Throws<FileNotFoundException>(() => new LogImportService().Import("2026-01-01.log"));
    }
}
