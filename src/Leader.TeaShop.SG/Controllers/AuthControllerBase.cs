namespace Leader.Controllers;

using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;

/// <summary>
/// Sets and clears the sign-in cookie over HTTP, which Blazor cannot do over its circuit: the login
/// dialog checks the password (UserManager.DoLogin), keeps the signed-in user under a one-time key
/// and sends the browser here with a full load.
/// </summary>
[Route("[controller]/[action]")]
public abstract class AuthControllerBase : ControllerBase
{
    /// <summary>
    /// Signs in the user kept under the one-time key, then goes back to returnUrl.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Login(string key, string returnUrl = "/")
    {
        var cache = HttpContext.RequestServices.GetRequiredService<IMemoryCache>();
        if (key == null || !cache.TryGetValue(("Login", key), out ClaimsPrincipal principal))
        {
            return Unauthorized();
        }

        cache.Remove(("Login", key));
        await HttpContext.SignInAsync(principal);
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }

    [HttpGet]
    public async Task<IActionResult> Logout(string returnUrl = "/")
    {
        await HttpContext.SignOutAsync();
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }
}
