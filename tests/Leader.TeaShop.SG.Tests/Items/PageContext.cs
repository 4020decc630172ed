/*
 * Base class for page tests. It builds the bUnit context with a temporary web root, an
 * IHttpContextAccessor whose user each test signs in, Radzen's services and those from
 * TestServices.AddTo. The web root holds only images/items/drink_default.png, the one picture
 * there before a test uploads any. xUnit makes a new instance for each test, so each test gets its
 * own web root.
 */
using System.Security.Claims;
using Bunit;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Radzen;

namespace Leader.Tests.Items;

/// <summary>
/// bUnit with the program's services, a temporary web root holding the picture placeholder, and a
/// signed-in user whose roles a test sets.
/// </summary>
public abstract class PageContext : BunitContext
{
    /// <summary>
    /// A new folder under the system temp path with the prefix items-web-, made for each instance.
    /// </summary>
    protected readonly string WebRoot = Directory.CreateTempSubdirectory("items-web-").FullName;
    protected readonly Accessor User = new();

    protected PageContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Directory.CreateDirectory(Path.Combine(WebRoot, "images/items"));
        File.WriteAllBytes(Path.Combine(WebRoot, "images/items/drink_default.png"), [0]);
        Services.AddSingleton<IWebHostEnvironment>(new Host { WebRootPath = WebRoot });
        // The accessor instance itself is registered, so SignIn on User changes the user the pages
        // read, even after rendering.
        Services.AddSingleton<IHttpContextAccessor>(User);
        Services.AddRadzenComponents();
        TestServices.AddTo(Services);
    }

    protected class Accessor : IHttpContextAccessor
    {
        public HttpContext HttpContext { get; set; } = new DefaultHttpContext();
        /// <summary>
        /// Replaces the user with one that has a role claim for each name; the non-empty
        /// authentication type makes the identity count as authenticated.
        /// </summary>
        public void SignIn(params string[] roles) => HttpContext.User =
            new ClaimsPrincipal(new ClaimsIdentity(roles.Select(r => new Claim(ClaimTypes.Role, r)), "Leader"));
    }

    /// <summary>
    /// Only WebRootPath points at real files; both file providers are empty.
    /// </summary>
    class Host : IWebHostEnvironment
    {
        public string WebRootPath { get; set; }
        public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
        public string ApplicationName { get; set; } = "Leader.TeaShop.SG";
        public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
        public string ContentRootPath { get; set; } = AppContext.BaseDirectory;
        public string EnvironmentName { get; set; } = "Development";
    }
}
