/*
 * Renders the main layout and the not-found page under bUnit over the program's registered
 * services, optionally with a signed-in user built from the given roles. Each test gets its own
 * context from NewContext and renders the layout with a marker body through RenderLayout.
 * MenuTexts then reads the navigation labels, which show which menu entries the roles unlock and
 * which language the texts are in.
 */
using System.Globalization;
using System.Security.Claims;
using Bunit;
using Leader.Components.Pages;
using Leader.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Leader.Services;
using Radzen;

namespace Leader.Tests.Shell;

public class LayoutTests
{
    static BunitContext NewContext(params string[] roles)
    {
        var ctx = new BunitContext();
        // Loose mode makes unplanned JavaScript calls, such as Radzen's, return defaults instead
        // of failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        TestServices.AddTo(ctx.Services);
        ctx.Services.AddRadzenComponents();
        // TryAdd keeps any RoboticUserManager registration that TestServices.AddTo already copied
        // in and adds a singleton only when none exists.
        ctx.Services.TryAddSingleton<RoboticUserManager>();
        ctx.AddAuthorization();
        // With no roles no user is set here, and the first test expects the anonymous menu: Login
        // shown, Logout hidden.
        if (roles.Length > 0)
        {
            // The layout reads the user of the request that started the circuit.
            var user = new ClaimsPrincipal(new ClaimsIdentity(roles.Select(r => new Claim(ClaimTypes.Role, r)).Append(new Claim(ClaimTypes.Name, "u")), "Leader"));
            // The identity is given an authentication type so it counts as authenticated. It
            // carries one Role claim per role plus a Name claim, and the singleton accessor hands
            // that principal to the layout.
            ctx.Services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessor { HttpContext = new DefaultHttpContext { User = user } });
        }
        return ctx;
    }

    static IRenderedComponent<MainLayout> RenderLayout(BunitContext ctx)
        => ctx.Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => b.AddContent(0, "BODY"))));

    static string[] MenuTexts(IRenderedComponent<MainLayout> cut)
        => cut.FindAll(".rz-navigation-item-text").Select(e => e.TextContent.Trim()).ToArray();

    [Fact]
    public void The_layout_shows_the_header_the_menu_of_the_users_roles_and_the_page()
    {
        using (var ctx = NewContext())
        {
            var cut = RenderLayout(ctx);
            Assert.Contains("Leader.TeaShop", cut.Find(".rz-header").TextContent);
            Assert.Contains("BODY", cut.Find(".rz-body").TextContent);
            var menu = MenuTexts(cut);
            Assert.Contains("Home", menu);
            Assert.Contains("Swagger", menu);
            Assert.Contains("Login", menu);
            Assert.DoesNotContain("Language Edit", menu);
            Assert.DoesNotContain("Logout", menu);
        }
        // The admin role adds Language Edit, Logs and Logout, yet AppSettings stays hidden even
        // from it.
        using (var ctx = NewContext(RoboticUserManagerExtensions.AdminRole))
        {
            var menu = MenuTexts(RenderLayout(ctx));
            Assert.Contains("Language Edit", menu);
            Assert.Contains("Logs", menu);
            Assert.Contains("Logout", menu);
            Assert.DoesNotContain("AppSettings", menu);
        }
    }

    [Fact]
    public void Choosing_a_language_in_the_Languages_menu_switches_the_layouts_texts()
    {
        using var ctx = NewContext();
        // Stores a translated Home under the layout's view path. The language id must be the one
        // the zh-TW menu entry selects, or the translated text would never appear after the click.
        ctx.Services.GetRequiredService<ViewLangExtensions.Languages>().SetText("/TeaShopSG/MainLayout", "Home", 1028, "首頁");
        var cut = RenderLayout(ctx);
        Assert.Contains("Home", MenuTexts(cut));

        // The language entry is found by the culture's native name, so the test follows whatever
        // name the platform gives zh-TW.
        cut.FindAll(".rz-navigation-item-link").First(e => e.TextContent.Contains(CultureInfo.GetCultureInfo("zh-TW").NativeName)).Click();
        Assert.Contains("首頁", MenuTexts(cut));
        // Choosing Default goes back to the untranslated text.
        cut.FindAll(".rz-navigation-item-link").First(e => e.TextContent.Contains("Default")).Click();
        Assert.Contains("Home", MenuTexts(cut));
    }

    [Fact]
    public void The_not_found_page_answers_the_address_that_status_pages_re_execute()
    {
        // Program: UseStatusCodePagesWithReExecute("/404"); Routes names NotFound as its NotFoundPage.
        // (The Router itself cannot run here: its route scan loads the Windows Forms pages.)
        Assert.Equal("/404", Assert.Single(typeof(NotFound).GetCustomAttributes(typeof(RouteAttribute), false).Cast<RouteAttribute>()).Template);
        using var ctx = NewContext();
        // The page is rendered alone, without parameters, and only its fixed message is checked.
        Assert.Contains("Sorry, the content you are looking for does not exist.", ctx.Render<NotFound>().Markup);
    }
}
