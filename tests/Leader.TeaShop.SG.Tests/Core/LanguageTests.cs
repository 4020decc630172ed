/*
 * Checks how IViewLang picks texts and its starting culture. Each test builds its own services
 * with TestServices.Create and resolves the view language from a new scope.
 */
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;

namespace Leader.Tests.Core;

public class LanguageTests
{
    [Fact]
    public void A_text_falls_back_to_its_default_text_then_to_its_key()
    {
        var services = TestServices.Create();
        var lang = services.CreateScope().ServiceProvider.GetRequiredService<IViewLang>();
        Assert.Equal("/TeaShopSG", lang.Path);
        Assert.Equal(["en-US", "zh-TW"], lang.Languages.Actives.Select(c => c.Name));

        lang.Path = "/TeaShopSG/MainLayout";
        // The text is stored under the current Path, the key and a language number before the
        // culture is switched.
        lang.Languages.SetText(lang.Path, "Login", 1028, "登入");
        lang.SetCulture(CultureInfo.GetCultureInfo("zh-TW"));
        Assert.Equal("登入", lang["Login", "Login"]);

        lang.SetCulture(CultureInfo.GetCultureInfo("en-US"));
        // With no stored text the indexer gives its second argument, and without that argument it
        // gives the key itself.
        Assert.Equal("Sign in", lang["Login", "Sign in"]);
        Assert.Equal("Login", lang["Login"]);

        // The default language has no texts of its own.
        lang.SetCulture(null);
        Assert.Equal("Default", lang["Lang-Default", "Default"]);
    }

    [Fact]
    public void The_first_culture_is_the_requests_language_when_it_is_active()
    {
        var services = TestServices.Create();
        var saved = CultureInfo.CurrentUICulture;
        try
        {
            // The scope reads CurrentUICulture when it is created: an active language becomes
            // Culture, and an inactive one leaves it null. The finally block restores the thread's
            // culture for later tests.
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("zh-TW");
            Assert.Equal("zh-TW", services.CreateScope().ServiceProvider.GetRequiredService<IViewLang>().Culture.Name);
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
            Assert.Null(services.CreateScope().ServiceProvider.GetRequiredService<IViewLang>().Culture);
        }
        finally
        {
            CultureInfo.CurrentUICulture = saved;
        }
    }
}
