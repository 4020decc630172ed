/*
 * Builds the application shell in code rather than markup: head styles and scripts go to the
 * "head1" and "head2" sections, and the page title is set. The body holds a Radzen layout with a
 * header, a collapsible sidebar and the routed page body, plus one LoginModal. Login state and
 * roles, read through the injected IHttpContextAccessor on each render, decide which menu entries
 * are visible or rendered. The login, logout and change-password work goes to RoboticUserManager,
 * passing the modal instance captured at render time, so the modal's callbacks and the menu items
 * share that one reference.
 */
using Leader.Components.Layout;
using System.Globalization;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using System.Web;
using Radzen;
using Radzen.Blazor;

namespace Leader.Components.Layout
{
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree once the modal is rendered; the menu
        /// handlers and the Do* methods read it only after user interaction, by which point the
        /// first render has assigned it.
        /// </summary>
        private LoginModal loginModal;

        /// <summary>
        /// Shared between RadzenSidebar's two-way Expanded binding and the header toggle, which
        /// flips it, so either control changes the same state.
        /// </summary>
        private bool sidebar1Expanded = true;

        [Inject]
        private IViewLang lang { get; set; }

        [Inject]
        private NavigationManager nav { get; set; }

        [Inject]
        private RoboticUserManager userManager { get; set; }

        [Inject]
        private IHttpContextAccessor httpContext { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Assigned at the start of every render, ahead of all the lang[...] lookups done while
            // the fragments below are built.
            lang.Path = "/TeaShopSG/MainLayout";

            // SectionContent sends its child content to whatever SectionOutlet is named "head1",
            // so the styles render there and not inline in the layout.
            builder.OpenComponent<SectionContent>(0);
            builder.AddComponentParameter(1, "SectionName", "head1");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderHeadStyles);
            builder.CloseComponent();

            builder.OpenComponent<SectionContent>(3);
            builder.AddComponentParameter(4, "SectionName", "head2");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderHeadScripts);
            builder.CloseComponent();

            builder.OpenComponent<PageTitle>(6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Leader.TeaShop")));
            builder.CloseComponent();

            builder.AddMarkupContent(8, "<style>\r\n    .rz-navigation-item .rz-navigation-item {\r\n        padding-left: 1rem;\r\n    }\r\n</style>\r\n\r\n");

            builder.OpenComponent<RadzenLayout>(9);
            builder.AddComponentParameter(10, "id", "_main");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderLayoutContent);
            builder.CloseComponent();

            builder.OpenComponent<LoginModal>(12);
            builder.AddComponentParameter(13, "OnLogin", new Func<Task>(DoLogin));
            builder.AddComponentParameter(14, "OnLogout", new Func<Task>(DoLogout));
            builder.AddComponentParameter(15, "OnChangePassword", new Func<Task>(DoChangePassword));
            builder.AddComponentParameter(16, "UseRadzen", true);
            // Stores the rendered LoginModal so the menu items and the Do* callbacks can reach the
            // same instance.
            builder.AddComponentReferenceCapture(17, value => loginModal = (LoginModal)value);
            builder.CloseComponent();
        }

        private void RenderHeadStyles(RenderTreeBuilder builder)
        {
            AddStylesheet(builder, 0, "_content/Leader.Razor/lib/bootstrap/css/bootstrap.min.css");
            AddStylesheet(builder, 1, "_content/Leader.Razor/lib/font-awesome/css/all.min.css");
            AddStylesheet(builder, 2, "_content/Radzen.Blazor/css/standard-dark-base.css");

            // The theme component gets its own InteractiveServer render mode, so it can be
            // interactive even where the surrounding head content is rendered statically.
            builder.OpenComponent<RadzenTheme>(3);
            builder.AddComponentParameter(4, "Theme", "standard-dark");
            builder.AddComponentRenderMode(RenderMode.InteractiveServer);
            builder.CloseComponent();

            AddStylesheet(builder, 5, "_content/Blazor.Bootstrap/blazor.bootstrap.css");
            AddStylesheet(builder, 6, "app.css");
            AddStylesheet(builder, 7, "Leader.TeaShop.SG.styles.css");

            // Emits the import map for the app's static assets next to the stylesheets.
            builder.OpenComponent<ImportMap>(8);
            builder.CloseComponent();
        }

        private void RenderHeadScripts(RenderTreeBuilder builder)
        {
            AddScript(builder, 0, "_content/Leader.Razor/lib/bootstrap/js/bootstrap.bundle.min.js");
            AddScript(builder, 1, "_content/Blazor.Bootstrap/blazor.bootstrap.js");
            AddScript(builder, 2, "_content/Radzen.Blazor/Radzen.Blazor.js");
        }

        /// <summary>
        /// Each call opens a region at the given sequence, so the inner 0..2 numbers stay stable
        /// however many links are added. Assets[path] resolves the relative path through the
        /// component's asset collection before it becomes the href.
        /// </summary>
        private void AddStylesheet(RenderTreeBuilder builder, int sequence, string path)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "link");
            builder.AddAttribute(1, "rel", "stylesheet");
            builder.AddAttribute(2, "href", Assets[path]);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same region pattern as AddStylesheet, yielding a script element whose src comes from
        /// Assets[path].
        /// </summary>
        private void AddScript(RenderTreeBuilder builder, int sequence, string path)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "script");
            builder.AddAttribute(1, "src", Assets[path]);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderLayoutContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenHeader>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderHeader);
            builder.CloseComponent();

            builder.OpenComponent<RadzenSidebar>(2);
            builder.AddComponentParameter(3, "Expanded", sidebar1Expanded);
            // Created with this as receiver, so the callback also re-renders the layout and keeps
            // the sidebar and the field in step.
            builder.AddComponentParameter(4, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { sidebar1Expanded = value; }));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderSidebar);
            builder.CloseComponent();

            builder.OpenComponent<RadzenBody>(6);
            // Body is the routed page content supplied to the layout; it renders inside
            // RadzenBody.
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(body => body.AddContent(0, Body)));
            builder.CloseComponent();
        }

        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex align-items-center h-100");

            builder.OpenComponent<RadzenSidebarToggle>(2);
            // Flips the same field RadzenSidebar is bound to; since the callback targets this
            // component, the sidebar re-renders with the new value.
            builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<EventArgs>(this, () => { sidebar1Expanded = !sidebar1Expanded; }));
            builder.CloseComponent();

            builder.AddMarkupContent(4, "<label class=\"d-none d-sm-block h-100 align-content-center\" style=\"font-size:1.1rem;\">Leader.TeaShop</label>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "d-flex justify-content-end align-items-center h-100 w-100");
            builder.OpenComponent<RadzenMenu>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderUserMenu);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The login check splits the menu. When logged in: About, then Settings (change password
        /// and languages), then Logout. When not: About, then a Languages submenu, then Login,
        /// which only opens the modal.
        /// </summary>
        private void RenderUserMenu(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenMenuItem>(0);
            builder.AddComponentParameter(1, "Path", "https://www.vendor.example/");
            builder.AddComponentParameter(2, "Target", "_blank");
            builder.AddComponentParameter(3, "Icon", "info");
            builder.AddComponentParameter(4, "Text", "About");
            builder.CloseComponent();

            if (AuthExtensions.IsLogin(httpContext))
            {
                builder.OpenComponent<RadzenMenuItem>(5);
                builder.AddComponentParameter(6, "Text", lang["Settings"]);
                builder.AddComponentParameter(7, "Icon", "manufacturing");
                builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderSettingsItems);
                builder.CloseComponent();

                builder.OpenComponent<RadzenMenuItem>(9);
                builder.AddComponentParameter(10, "Icon", "logout");
                builder.AddComponentParameter(11, "Text", lang["Logout"]);
                // Reuses DoLogout, the method the modal's OnLogout also calls, so both paths log
                // out the same way.
                builder.AddComponentParameter(12, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, DoLogout));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<RadzenMenuItem>(13);
                builder.AddComponentParameter(14, "Icon", "language");
                builder.AddComponentParameter(15, "Text", lang["Languages"]);
                builder.AddAttribute(16, "ChildContent", (RenderFragment)(items => AddLanguageItems(items, 0)));
                builder.CloseComponent();

                builder.OpenComponent<RadzenMenuItem>(17);
                builder.AddComponentParameter(18, "Icon", "login");
                // Only shows the modal; the actual login runs when the modal calls back OnLogin,
                // which maps to DoLogin.
                builder.AddComponentParameter(19, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, () => loginModal.Show()));
                builder.AddComponentParameter(20, "Text", lang["Login", "Login"]);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// The Languages entry here has no children; the language choices are added right after it
        /// as siblings at sequence 6, not nested under it.
        /// </summary>
        private void RenderSettingsItems(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenMenuItem>(0);
            builder.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, () => loginModal.ShowChangePassword()));
            // Uses a Template instead of Text/Icon so the item shows a Font Awesome lock icon.
            builder.AddAttribute(2, "Template", (RenderFragment)(template => template.AddMarkupContent(0, "<i class=\"fa fa-lock me-3\"></i>Change Password")));
            builder.CloseComponent();

            builder.OpenComponent<RadzenMenuItem>(3);
            builder.AddComponentParameter(4, "Icon", "language");
            builder.AddComponentParameter(5, "Text", lang["Languages"]);
            builder.CloseComponent();

            AddLanguageItems(builder, 6);
        }

        /// <summary>
        /// Wrapped in a region so the loop can reuse sequence numbers 3..5 for every culture while
        /// the caller places the whole block at its own sequence. Example: from RenderUserMenu this
        /// starts at 0; from RenderSettingsItems at 6.
        /// </summary>
        private void AddLanguageItems(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenComponent<RadzenMenuItem>(0);
            // Passing null to SetCulture is this menu's "Default" choice, listed before the
            // specific cultures.
            builder.AddComponentParameter(1, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, () => lang.SetCulture(null)));
            builder.AddComponentParameter(2, "Text", lang["Lang-Default", "Default"]);
            builder.CloseComponent();

            // One item per active culture, labelled with the culture's native name. Because the
            // foreach variable is fresh on each pass, every lambda captures its own cul and sets
            // that culture, not the last one in the list.
            foreach (CultureInfo cul in lang.Languages.Actives)
            {
                builder.OpenComponent<RadzenMenuItem>(3);
                builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, () => lang.SetCulture(cul)));
                builder.AddComponentParameter(5, "Text", cul.NativeName);
                builder.CloseComponent();
            }

            builder.CloseRegion();
        }

        private void RenderSidebar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenPanelMenu>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderPanelMenu);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each entry's visibility is computed on every render from the current request's role
        /// checks. For example, Devices shows only for developers, PLC and language editing only
        /// for admins, and the inventory, items and user-settings entries for any logged-in user.
        /// </summary>
        private void RenderPanelMenu(RenderTreeBuilder builder)
        {
            AddPanelItem(builder, 0, "                     ", "home                ", null, true, lang["Home"]);
            AddPanelItem(builder, 1, "_swagger             ", null, "images/swagger.png ", true, "Swagger");
            AddPanelItem(builder, 2, "Devices              ", "hub                 ", null, RoboticUserManagerExtensions.IsDeveloper(httpContext), "Devices", RenderDeviceItems);
            AddPanelItem(builder, 3, "OrdersContainer      ", null, "favicon.ico        ", true, "Order System");
            AddPanelItem(builder, 4, "Invertory            ", "package_2           ", null, AuthExtensions.IsLogin(httpContext), "Invertory");
            AddPanelItem(builder, 5, "Items                ", "price_change        ", null, AuthExtensions.IsLogin(httpContext), "Items");
            AddPanelItem(builder, 6, "PLC                  ", "developer_board     ", null, RoboticUserManagerExtensions.IsAdmin(httpContext), "PLC", RenderPlcItems);
            AddPanelItem(builder, 7, "LangSetting          ", "language            ", null, RoboticUserManagerExtensions.IsAdmin(httpContext), lang["Language Edit"]);
            AddPanelItem(builder, 8, "UserSettings         ", "Settings            ", null, AuthExtensions.IsLogin(httpContext), lang["User Settings"], RenderUserSettingsItems);
        }

        private void RenderDeviceItems(RenderTreeBuilder builder)
        {
            AddPanelItem(builder, 0, "Devices/Eversys1 ", null, "images/Eversys.png ", true, "Eversys 1");
            AddPanelItem(builder, 1, "Devices/Eversys2 ", null, "images/Eversys.png ", true, "Eversys 2");
            AddPanelItem(builder, 2, "Devices/d800     ", "scale               ", null, true, "D800");
            // Passed visible false, so this entry is built but never shown.
            AddPanelItem(builder, 3, "Devices/TA11622  ", "hot_tub             ", null, false, "TA11622");
        }

        private void RenderPlcItems(RenderTreeBuilder builder)
        {
            // Repeats the admin check inside the PLC submenu, so these children also hide for
            // non-admins.
            AddPanelItem(builder, 0, "PLC/OrderStatus  ", "memory              ", null, RoboticUserManagerExtensions.IsAdmin(httpContext), "站點狀態");
            AddPanelItem(builder, 1, "PLC/PickupStatus ", "memory              ", null, RoboticUserManagerExtensions.IsAdmin(httpContext), "取餐口狀態");
        }

        private void RenderUserSettingsItems(RenderTreeBuilder builder)
        {
            AddPanelItem(builder, 0, "appsettings      ", "Settings            ", null, RoboticUserManagerExtensions.IsDeveloper(httpContext), "AppSettings");
            AddPanelItem(builder, 1, "LogView          ", "event_note          ", null, RoboticUserManagerExtensions.IsAdmin(httpContext), lang["Logs"]);
        }

        /// <summary>
        /// Icon and Image are set only when not null, so callers pass one and null for the other.
        /// Each item matches its Path exactly (NavLinkMatch.All). Visible hides the item without
        /// removing it from the tree, and ChildContent is added only when a submenu fragment is
        /// given.
        /// </summary>
        private static void AddPanelItem(RenderTreeBuilder builder, int sequence, string path, string icon, string image, bool visible, string text, RenderFragment childContent = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenPanelMenuItem>(0);
            builder.AddComponentParameter(1, "Path", path);
            if (icon != null)
            {
                builder.AddComponentParameter(2, "Icon", icon);
            }
            if (image != null)
            {
                builder.AddComponentParameter(3, "Image", image);
            }
            builder.AddComponentParameter(4, "Match", NavLinkMatch.All);
            builder.AddComponentParameter(5, "Visible", visible);
            builder.AddComponentParameter(6, "Text", text);
            if (childContent != null)
            {
                builder.AddAttribute(7, "ChildContent", childContent);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Forwards to the user manager with the current request's services, the navigator and the
        /// captured modal; the modal invokes this through its OnLogin parameter.
        /// </summary>
        private async Task DoLogin()
        {
            await userManager.DoLogin(httpContext.HttpContext.RequestServices, nav, loginModal);
        }

        private async Task DoLogout()
        {
            // The final true is passed through to the user manager's logout along with the same
            // services, navigator and modal.
            await userManager.DoLogout(httpContext.HttpContext.RequestServices, nav, loginModal, true);
        }

        private Task DoChangePassword()
        {
            // Returns the manager's task directly rather than awaiting it; the modal invokes this
            // through OnChangePassword.
            return userManager.DoChangePassword(httpContext.HttpContext.RequestServices, loginModal);
        }
    }
}
