/*
 * Runs the app as a WinForms process that hosts its own ASP.NET Core server. Main registers the
 * services, builds the host, checks a Rockey4ND outside Development and creates the database. It
 * then sets up middleware and endpoints and starts the server without awaiting it. Finally it
 * blocks the STA thread in the WinForms message loop on MainService's window, so closing that
 * window ends Application.Run and then Main.
 */
using Leader.Controllers;
using Leader.Services;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Components.Authorization;
using Radzen;
using WebViewPage;
using BlazorBootstrap;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticAssets.Infrastructure;
using Microsoft.AspNetCore.WebSockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Console;

namespace Leader;

public class Program
{
    /// <summary>
    /// Set once in Main; other code reaches the built host through it.
    /// </summary>
    public static WebApplication App { get; private set; }
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            // Runs before the builder so the WinForms defaults are in place before any form is
            // created.
            ApplicationConfiguration.Initialize();
            var builder = LeaderWebApplication.CreateBuilder(args, true, false);
            builder.Services.AddSingleton<MainWindow>();
            builder.Services.AddSingleton<MainService>();
            builder.Services.AddSingleton<TeaShopDB>();
            builder.Services.AddSingleton<EversysApiService>();
            builder.Services.AddBlazorBootstrap()
                .AddRadzenComponents()
                .AddCookieAuth<MemoryTicketStore>("Leader");
            builder.Services.AddSingleton<RoboticUserManager>();
            builder.Services.AddSingleton<RequestLogMiddleware>();
            builder.Services.AddTelemetryClient<TelemetryClient>()
                .AddSwagger("Leader TeaShop Robot API");
            builder.Services.ViewLangBasePath("/TeaShopSG");
            builder.Services.AddSingleton<LogImportService>();
            App = builder.Build();
            if (App.Environment.IsDevelopment())
            {
                App.UseExceptionHandler("/Error");
            }
            else
            {
                // Outside Development only: a failed VerifyUserId is logged as a warning and
                // startup carries on, and the instance is closed afterwards.
                var r = DIActivatorUtilities.CreateInstance<Rockey4ND>(App.Services);
                if (!r.VerifyUserId())
                {
                    App.Logger.LogWarning("Rockey4ND verify failed.");
                }

                r.Close();
            }
            
            // Made at start, so a new database gets its schema before the first page asks for it.
            App.Services.GetService<TeaShopDB>();
            App.UseLogView();
            App.UseSwagger();
            App.UseSwaggerUI();
            App.UseStaticFiles();
            App.UseStatusCodePagesWithReExecute("/404");
            App.UseAntiforgery();
            App.UseAuth();
            App.UseViewLang();
            App.MapControllers();
            App.MapStaticAssets();
            // Pages are authorized by Routes' AuthorizeRouteView (its NotAuthorized text), not by a
            // redirect of the cookie handler.
            App.MapRazorComponents<Components.App>()
                .AddInteractiveServerRenderMode().AllowAnonymous();

            App.UseMiddleware<RequestLogMiddleware>();
            App.StartTelemetryClient();
            // Not awaited: the server runs in the background while this thread goes on into the
            // WinForms loop, which must run on this STA thread.
            App.RunAsync();
            var main = App.Services.GetService<MainService>();
            Application.Run(main.MainWindow);
        }
        catch (Exception e)
        {
            // If the failure happens before Build, App is still null and nothing is logged.
            App?.Logger.LogError(e, e.Message);
        }
    }

}
