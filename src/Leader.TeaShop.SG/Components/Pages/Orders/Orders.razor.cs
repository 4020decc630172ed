/*
 * Renders the kiosk order screen. It fills the head sections, then builds a root div that carries
 * language CSS classes and a background. It cascades itself to nine OrderPage steps. Each step's
 * reference is captured into a field. The current step, which defaults to Orders1, decides which
 * step's markup is visible, and Show on a step switches it. The display language toggles between
 * en-US and zh-TW. The CSS classes for each culture are built once and cached in a static
 * dictionary keyed by LCID.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Globalization;
using System.Linq;


#pragma warning disable BL0006


namespace Leader.Components.Pages.Orders;

[Route("/Orders")]
[Layout(typeof(Leader.Components.Layout.EmptyLayout))]
public class Orders : ComponentBaseEx
{
    /// <summary>
    /// Assigned to lang.Path at the start of every render, before any lang lookups.
    /// </summary>
    public const string LangPath = "/TeaShop/Orders";
    public const string ConfigSection = "OrderSystem";

    /// <summary>
    /// Class added to hide the markup of non-current steps and of elements that do not apply to the
    /// current state.
    /// </summary>
    public const string d_none = "d-none";

    [Inject]
    IViewLang lang { get; set; } = default!;

    [Inject]
    MainWindow window { get; set; } = default!;

    [Inject]
    System.RandomId id { get; set; } = default!;

    /// <summary>
    /// Resolved in OnInitialized, so it is null before then.
    /// </summary>
    public ILogger? _logger;
    IConfiguration? _config;

    [AppSetting(SectionName = ConfigSection)]
    [DefaultValue("images/background/img_homepage.jpg")]
    public string? BackgroundImage
    {
        get => _config.GetValue<string>();
        set => _config.SetValue(value!);
    }

    /// <summary>
    /// Filled by the reference captures in AddPage, so each field is null until this component's
    /// first render has attached the steps.
    /// </summary>
    public Orders1? Orders1;
    public Orders2? Orders2;
    public Orders3? Orders3;
    public Orders4? Orders4;
    public Orders5? Orders5;
    public Orders6? Orders6;
    public Orders7? Orders7;
    public Orders8? Orders8;
    public Orders9? Orders9;
    OrderPage? _currentStep = null;

    public override double FPS { get; set; } = 2.0;

    /// <summary>
    /// Falls back to Orders1 while no step has been shown yet.
    /// </summary>
    public OrderPage CurrentStep { get => _currentStep ?? Orders1!; set => _currentStep = value; }

    CultureInfo culture_en = CultureInfo.GetCultureInfo("en-US");
    CultureInfo culture_tw = CultureInfo.GetCultureInfo("zh-TW");

    /// <summary>
    /// Every initialisation starts in English, whatever culture lang held before.
    /// </summary>
    protected override void OnInitialized()
    {
        lang.Culture = culture_en;
        _logger = Service.GetService<ILogger<Orders>>();
        _config = Service.GetService<IConfiguration<Orders>>();
        base.OnInitialized();
    }

    public void BackToHome()
    {
        Orders1!.Show();
    }

    /// <summary>
    /// Static, so it is shared across every Orders instance and every circuit. That is why css_lang
    /// locks it.
    /// </summary>
    static Dictionary<int, string> _css_lang = [];


    CultureInfo _Culture => lang.Culture ?? culture_en;

    /// <summary>
    /// Anything other than zh-TW, including a null culture, switches to zh-TW. Only zh-TW switches
    /// back to en-US.
    /// </summary>
    void SwitchLanguage()
    {
        lang.Culture = lang.Culture?.LCID == culture_tw.LCID ? culture_en : culture_tw;
    }


    /// <summary>
    /// Builds a space-separated class list by walking the culture and its parents. For en-US the
    /// walk visits en-US and then en. It adds the name, two-letter and three-letter codes, each in
    /// original and lower case. A second walk then adds LCID-1033 and LCID-9, so LCID classes
    /// always follow the name classes.
    /// </summary>
    string? css_lang
    {
        get
        {
            lock (_css_lang)
            {
                if (_css_lang.TryGetValue(_Culture.LCID, out var res))
                    return res;

                var css = new List<string>();
                for (var i = _Culture; ; i = i.Parent)
                {
                    // The invariant culture is its own parent, so the walk stops there without
                    // adding it. If _Culture is itself invariant, the result is an empty string.
                    if (i.LCID == i.Parent.LCID)
                        break;

                    css.AddOnce(i.Name);
                    css.AddOnce(i.Name.ToLower());
                    css.AddOnce(i.TwoLetterISOLanguageName);
                    css.AddOnce(i.TwoLetterISOLanguageName.ToLower());
                    css.AddOnce(i.ThreeLetterISOLanguageName);
                    css.AddOnce(i.ThreeLetterISOLanguageName.ToLower());
                }

                for (var i = _Culture; ; i = i.Parent)
                {
                    if (i.LCID == i.Parent.LCID)
                        break;

                    css.AddOnce($"LCID-{i.LCID}");
                }


                // The result is cached, so later renders with the same LCID return without walking
                // the chain again.
                return _css_lang[_Culture.LCID] = string.Join(" ", css);
            }
        }
    }

    /// <summary>
    /// Puts name into a relative url under images/orders exactly as given, spaces included.
    /// </summary>
    public string bg(string name)
    {
        return $"background-image: url('images/orders/{name}');";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        lang.Path = LangPath;

        // The head1 section receives the stylesheets and inline style from RenderHead.
        builder.OpenComponent<SectionContent>(0);
        builder.AddComponentParameter(1, "SectionName", "head1");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderHead);
        builder.CloseComponent();

        // No ChildContent is given, so this supplies nothing for head2.
        builder.OpenComponent<SectionContent>(3);
        builder.AddComponentParameter(4, "SectionName", "head2");
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "root " + css_lang);
        builder.AddAttribute(7, "style", bg("background.jpg"));
        // Cascades this instance, so every OrderPage step receives it as Parent.
        builder.OpenComponent<CascadingValue<Orders>>(8);
        builder.AddComponentParameter(9, "Value", this);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderPages);
        builder.CloseComponent();
        builder.CloseElement();
    }

    void RenderHead(RenderTreeBuilder head)
    {
        head.OpenElement(0, "link");
        head.AddAttribute(1, "rel", "stylesheet");
        head.AddAttribute(2, "href", Assets["_content/Leader.Razor/lib/bootstrap/css/bootstrap.min.css"]);
        head.CloseElement();

        head.OpenElement(3, "link");
        head.AddAttribute(4, "rel", "stylesheet");
        head.AddAttribute(5, "href", Assets["css/Orders.css"]);
        head.CloseElement();

        head.AddMarkupContent(6, "<style>\r\n        body {\r\n\r\n        }\r\n    </style>");
    }

    /// <summary>
    /// Sequence numbers go up in steps of 10 because AddPage uses seq through seq + 3. Orders1 and
    /// Orders2 get their own markup, and the other steps get a single placeholder div.
    /// </summary>
    void RenderPages(RenderTreeBuilder pages)
    {
        AddPage<Orders1>(pages, 0, "首頁    ", RenderHome, page => Orders1 = page);
        AddPage<Orders2>(pages, 10, "菜單    ", RenderMenu, page => Orders2 = page);
        AddPage<Orders3>(pages, 20, "細節    ", PageContent("Orders3", () => Orders3), page => Orders3 = page);
        AddPage<Orders4>(pages, 30, "購物車  ", PageContent("Orders4", () => Orders4), page => Orders4 = page);
        AddPage<Orders5>(pages, 40, "付款選擇", PageContent("Orders5", () => Orders5), page => Orders5 = page);
        AddPage<Orders6>(pages, 50, "付款感應", PageContent("Orders6", () => Orders6), page => Orders6 = page);
        AddPage<Orders7>(pages, 60, "製作進度", PageContent("Orders7", () => Orders7), page => Orders7 = page);
        AddPage<Orders8>(pages, 70, "完成頁面", PageContent("Orders8", () => Orders8), page => Orders8 = page);
        AddPage<Orders9>(pages, 80, "清洗畫面", PageContent("Orders9", () => Orders9), page => Orders9 = page);
    }

    /// <summary>
    /// Renders TPage with its description and content, then hands the new instance to capture so
    /// the matching field is set.
    /// </summary>
    static void AddPage<TPage>(RenderTreeBuilder pages, int seq, string desc, RenderFragment content, Action<TPage> capture) where TPage : OrderPage
    {
        pages.OpenComponent<TPage>(seq);
        pages.AddComponentParameter(seq + 1, "desc", desc);
        pages.AddComponentParameter(seq + 2, "ChildContent", content);
        pages.AddComponentReferenceCapture(seq + 3, value => capture((TPage)value));
        pages.CloseComponent();
    }

    /// <summary>
    /// The page is read through a delegate when the fragment runs, not when RenderPages builds the
    /// arguments. This matters because the fields can still be null at build time on the first
    /// render.
    /// </summary>
    static RenderFragment PageContent(string name, Func<OrderPage?> page) => content =>
    {
        content.OpenElement(0, "div");
        // The step name doubles as its CSS class, followed by the fade class and the step's
        // visibility class.
        content.AddAttribute(1, "class", name + " fadeIn " + page()!.css_visible);
        content.CloseElement();
    };

    void RenderHome(RenderTreeBuilder home)
    {
        home.OpenElement(0, "div");
        // The outer div holds the home screen and is hidden by css_visible whenever another step
        // is current.
        home.AddAttribute(1, "class", "Orders1 fadeIn " + Orders1!.css_visible);
        home.AddAttribute(2, "style", bg("splash.jpg"));

        home.OpenElement(3, "div");
        home.AddAttribute(4, "class", "logo");
        // Double-clicking the logo calls window.SwitchWindow.
        home.AddAttribute(5, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, window.SwitchWindow));
        home.AddAttribute(6, "style", bg("head.png"));
        home.CloseElement();

        home.OpenElement(7, "div");
        // Exactly one of the two language buttons shows, the one matching the current culture.
        // Clicking either one toggles the culture.
        home.AddAttribute(8, "class", "language_sw " + (lang.Culture!.LCID == culture_en.LCID ? "" : d_none));
        home.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchLanguage));
        home.AddAttribute(10, "style", bg("language switcher_ english.png"));
        home.CloseElement();

        home.OpenElement(11, "div");
        home.AddAttribute(12, "class", "language_sw " + (lang.Culture!.LCID == culture_tw.LCID ? "" : d_none));
        home.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchLanguage));
        home.AddAttribute(14, "style", bg("language switcher_chinese.png"));
        home.CloseElement();

        home.OpenElement(15, "div");
        home.AddAttribute(16, "class", "touchstart");
        // Touching the start area makes the menu step current.
        home.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Orders2!.Show));
        home.AddAttribute(18, "style", "background-image: url('../images/orders/touchtostart_blank.png');");
        // The text comes from lang under the "Start" key, with "TOUCH TO START" as the second
        // argument.
        home.AddContent(19, lang["Start", "TOUCH TO START"]);
        home.CloseElement();

        home.CloseElement();

        // This logo and the banner are outside the home div. They show on every step except the
        // home step.
        home.OpenElement(20, "div");
        home.AddAttribute(21, "class", "logo   fadeIn " + (CurrentStep == Orders1 ? d_none : ""));
        home.AddAttribute(22, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, window.SwitchWindow));
        home.AddAttribute(23, "style", bg("head.png"));
        home.CloseElement();

        home.OpenElement(24, "div");
        home.AddAttribute(25, "class", "banner fadeIn " + (CurrentStep == Orders1 ? d_none : ""));
        home.AddAttribute(26, "style", bg("banner.jpg"));
        home.CloseElement();
    }

    /// <summary>
    /// The menu step has a home button that returns to Orders1 and a cart button that shows
    /// Orders4.
    /// </summary>
    void RenderMenu(RenderTreeBuilder menu)
    {
        menu.OpenElement(0, "div");
        menu.AddAttribute(1, "class", "Orders2 fadeIn " + Orders2!.css_visible);

        menu.OpenElement(2, "div");
        menu.AddAttribute(3, "class", "Home");
        menu.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToHome));
        menu.CloseElement();

        menu.OpenElement(5, "div");
        menu.AddAttribute(6, "class", "bart");
        menu.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Orders4!.Show));
        menu.AddMarkupContent(8, "<span class=\"badge \">0</span>");
        menu.CloseElement();

        menu.CloseElement();
    }
}

/// <summary>
/// Each step is a distinct subclass, so AddPage can render and capture each one into its own typed
/// field.
/// </summary>
public class Orders1 : OrderPage { }
public class Orders2 : OrderPage { }
public class Orders3 : OrderPage { }
public class Orders4 : OrderPage { }
public class Orders5 : OrderPage { }
public class Orders6 : OrderPage { }
public class Orders7 : OrderPage { }
public class Orders8 : OrderPage { }
public class Orders9 : OrderPage { }

#pragma warning restore BL0006
