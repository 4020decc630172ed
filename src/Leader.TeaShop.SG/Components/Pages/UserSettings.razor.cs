/*
 * Reads the signed-in principal's role claims and display name, loads the user row by the
 * NameIdentifier claim to get its e-mail, and saves an edited e-mail through the user manager.
 */
using System.Security.Claims;
using Auth.Models;
using Leader.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace Leader.Components.Pages;

/// <summary>
/// The signed-in user's name and roles, and the e-mail, which is read from and saved to the user's
/// row.
/// </summary>
[Authorize]
public partial class UserSettings : ComponentBaseEx
{
    [Inject] private IViewLang lang { get; set; }
    [Inject] private RoboticUserManager userManager { get; set; }
    [CascadingParameter] private Task<AuthenticationState> authState { get; set; }
    public const string LangPath = "/TeaShopSG/UserSettings";

    private User user;
    private string userName;
    private List<string> roles = [];
    private string email;
    private string message;

    protected override async Task OnInitializedAsync()
    {
        var principal = (await authState).User;
        roles = principal.FindAll(ClaimTypes.Role).Select(claim => claim.Value).ToList();
        // GivenName, which DoLogin sets to UserName or else UserID; Identity.Name when it is
        // absent.
        userName = principal.FindFirstValue(ClaimTypes.GivenName) ?? principal.Identity?.Name;
        // DoLogin stores user.Id here; an absent or non-numeric id leaves user and email null.
        if (uint.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out var id))
        {
            user = await userManager.FindByIdAsync(id);
        }
        // First Email value over all role claim groups; a non-string value becomes null through
        // as.
        email = user?.Roles.SelectMany(role => role.Claims)
            .Select(claim => claim.Values.GetValueOrDefault(RoboticClaim.Email)).FirstOrDefault(value => value != null) as string;
    }

    private async Task SaveAsync()
    {
        await userManager.SetEmailAsync(user, email);
        message = lang["Saved"];
    }
}
