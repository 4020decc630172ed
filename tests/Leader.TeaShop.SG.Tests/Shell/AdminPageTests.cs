/*
 * Checks the AppSettings and LangSetting pages from edit to use. Save types into inputs found by
 * name and presses the first button containing "Save". The tests then read the result from
 * ViewLangExtensions.Languages or a fresh IViewLang rather than from the page alone. An empty key,
 * value or text is refused with a message and leaves the stored settings and texts unchanged.
 */
using System.Globalization;
using Bunit;
using Leader.Components.Pages;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace Leader.Tests.Shell;

public class AdminPageTests
{
    static BunitContext NewContext()
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        TestServices.AddTo(ctx.Services);
        ctx.Services.AddRadzenComponents();
        return ctx;
    }

    /// <summary>
    /// Inputs are found by their name attribute, and fields not passed keep what they held.
    /// </summary>
    static void Save(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> cut, params (string Name, string Value)[] fields)
    {
        foreach (var (name, value) in fields)
            cut.Find($"input[name={name}]").Change(value);
        cut.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
    }

    [Fact]
    public void A_setting_edited_on_appsettings_is_what_the_program_reads_next()
    {
        using var ctx = NewContext();
        var cut = ctx.Render<AppSettings>();
        // Saving ViewLang:ActiveNames changes Languages.Actives at once, in the order given.
        Save(cut, ("Section", "ViewLang"), ("Key", "ActiveNames"), ("Value", "en-US;zh-TW;ja-JP"));

        var languages = ctx.Services.GetRequiredService<ViewLangExtensions.Languages>();
        Assert.Equal(["en-US", "zh-TW", "ja-JP"], languages.Actives.Select(c => c.Name));
        Assert.Contains("ja-JP", cut.Markup);
    }

    [Fact]
    public void A_text_edited_on_LangSetting_shows_in_that_language()
    {
        using var ctx = NewContext();
        var cut = ctx.Render<LangSetting>();
        // The language picker starts at the first active language, en-US.
        Save(cut, ("Path", "/TeaShopSG/MainLayout"), ("Key", "Home"), ("Text", "Start page"));

        // A new scope has its own IViewLang, showing the text is stored and not only held by the
        // page's instance.
        var lang = ctx.Services.CreateScope().ServiceProvider.GetRequiredService<IViewLang>();
        lang.Path = "/TeaShopSG/MainLayout";
        lang.SetCulture(CultureInfo.GetCultureInfo("en-US"));
        Assert.Equal("Start page", lang["Home"]);
        lang.SetCulture(CultureInfo.GetCultureInfo("zh-TW"));
        // zh-TW has no text for Home, so the key itself comes back.
        Assert.Equal("Home", lang["Home"]);
        Assert.Contains("Start page", cut.Markup);
    }

    [Fact]
    public void An_edit_with_an_empty_key_or_value_is_refused()
    {
        using var ctx = NewContext();
        var settings = ctx.Render<AppSettings>();
        Save(settings, ("Section", "ViewLang"), ("Key", ""), ("Value", "fr-FR"));
        Assert.Contains("must not be empty", settings.Markup);
        // Section still holds ViewLang from the first Save.
        Save(settings, ("Key", "ActiveNames"), ("Value", ""));
        Assert.Contains("must not be empty", settings.Markup);
        Assert.Equal(["en-US", "zh-TW"], ctx.Services.GetRequiredService<ViewLangExtensions.Languages>().Actives.Select(c => c.Name));

        var texts = ctx.Render<LangSetting>();
        Save(texts, ("Path", "/TeaShopSG/MainLayout"), ("Key", "Home"), ("Text", ""));
        Assert.Contains("must not be empty", texts.Markup);
        // GetTexts is empty, so the refused text was not stored.
        Assert.Empty(ctx.Services.GetRequiredService<ViewLangExtensions.Languages>().GetTexts());
    }
}
