using System.Globalization;
using System.Security.Claims;
using Auth.Models;
using Leader.Components.Layout;
using Leader.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Caching.Memory;

namespace Auth.Identity;

/// <summary>
/// Signs users in and out and changes passwords for the LoginModal. A role holds a password: a user
/// signs in with the roles whose password was typed and is in force (between the role's
/// PasswordEffect and PasswordExpire claims, where set). Wrong passwords are counted; at the user's
/// MaxFailedCount (else MaxFailedAccessAttempts) the user is locked out for LockoutTimeSpan.
/// The store is the subclass's.
/// </summary>
public abstract class UserManager<TUser> where TUser : User
{
    public const string EmptyUserName = "Please enter the user name.";
    public const string EmptyNewPassword = "Please enter the new password.";
    public const string WrongPassword = "Wrong user name or password.";
    public const string LockedOut = "Locked out until {0:yyyy-MM-dd HH:mm:ss}.";
    public const string PasswordChanged = "The password is changed.";
    /// <summary>The format that AddPasswordValidatorAsync stores the Timer's times in.</summary>
    public const string TimerFormat = "yy-MM-dd HH:mm:ss";

    public int MaxFailedAccessAttempts { get; set; } = 5;
    public TimeSpan LockoutTimeSpan { get; set; } = TimeSpan.FromMinutes(5);
    /// <summary>How long the one-time key that DoLogin hands to Auth/Login lasts.</summary>
    public TimeSpan LoginKeyLifetime { get; set; } = TimeSpan.FromMinutes(1);

    public abstract Task SetLockoutEndDateAsync(TUser? user, DateTimeOffset lockoutEnd, CancellationToken cancellationToken);
    public abstract Task SetMaxFailedAccessAttemptsAsync(TUser? user, int count, CancellationToken cancellationToken);
    public abstract Task SetAccessFailedCountAsync(TUser? user, int count, CancellationToken cancellationToken);
    public abstract Task SetEmailAsync(TUser user, string email, CancellationToken cancellationToken = default);
    public abstract Task AddPasswordValidatorAsync(PasswordValidator validator, CancellationToken cancellationToken);
    public abstract Task<TUser?> FindByNameAsync(string userName, CancellationToken cancellationToken = default);
    public abstract Task<TUser?> FindByIdAsync(uint userId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks the modal's user name and password. Blazor cannot set the sign-in cookie over its
    /// circuit, so the signed-in user is kept under a one-time key in IMemoryCache and the browser
    /// is sent, with a full load, to Auth/Login, which sets the cookie and returns to this page.
    /// </summary>
    public async Task<bool> DoLogin(IServiceProvider services, NavigationManager nav, LoginModal modal)
    {
        var (user, roles) = await CheckPasswordAsync(modal.UserName, modal.Password, modal);
        if (user == null)
        {
            return false;
        }

        var identity = new ClaimsIdentity("Password");
        identity.AddClaim(new(ClaimTypes.NameIdentifier, user.Id.ToString()));
        identity.AddClaim(new(ClaimTypes.Name, user.UserID));
        identity.AddClaim(new(ClaimTypes.GivenName, user.UserName ?? user.UserID));
        identity.AddClaims(roles.Select(role => new System.Security.Claims.Claim(ClaimTypes.Role, role.RoleName)));
        var key = Guid.NewGuid().ToString("N");
        // The key of the cache entry is the pair that AuthControllerBase.Login looks up.
        services.GetRequiredService<IMemoryCache>().Set(("Login", key), new ClaimsPrincipal(identity), LoginKeyLifetime);
        modal.Close();
        nav.NavigateTo($"Auth/Login?key={key}&returnUrl={Uri.EscapeDataString("/" + nav.ToBaseRelativePath(nav.Uri))}", true);
        return true;
    }

    /// <summary>
    /// Sends the browser to Auth/Logout with a full load; back to this page when returnToPage,
    /// else to the home page.
    /// </summary>
    public Task DoLogout(IServiceProvider services, NavigationManager nav, LoginModal modal, bool returnToPage)
    {
        modal?.Close();
        nav.NavigateTo(returnToPage
            ? $"Auth/Logout?returnUrl={Uri.EscapeDataString("/" + nav.ToBaseRelativePath(nav.Uri))}"
            : "Auth/Logout", true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Checks the modal's user name and password as DoLogin does, then sets the new password on the
    /// roles that the old one opened.
    /// </summary>
    public async Task<bool> DoChangePassword(IServiceProvider services, LoginModal modal)
    {
        if (string.IsNullOrEmpty(modal.NewPassword))
        {
            modal.ErrorMessage = EmptyNewPassword;
            return false;
        }

        var (user, roles) = await CheckPasswordAsync(modal.UserName, modal.Password, modal);
        if (user == null)
        {
            return false;
        }

        foreach (var role in roles)
        {
            await AddPasswordValidatorAsync(new PasswordValidator
            {
                RoleId = role.RoleId,
                PasswordType = PasswordType.Password,
                Password = modal.NewPassword
            }, CancellationToken.None);
        }

        modal.ErrorMessage = PasswordChanged;
        return true;
    }

    /// <summary>
    /// The user and the roles that the password opens; else (null, null) with the modal's error
    /// message set.
    /// </summary>
    private async Task<(TUser, List<UserRole>)> CheckPasswordAsync(string userName, string password, LoginModal modal)
    {
        modal.ErrorMessage = null;
        if (string.IsNullOrWhiteSpace(userName))
        {
            modal.ErrorMessage = EmptyUserName;
            return default;
        }

        var user = await FindByNameAsync(userName.Trim());
        if (user == null)
        {
            modal.ErrorMessage = WrongPassword;
            return default;
        }

        if (GetClaim(user, RoboticClaim.AccessTime) is DateTimeOffset accessTime && accessTime > DateTimeOffset.Now)
        {
            modal.ErrorMessage = string.Format(LockedOut, accessTime.ToLocalTime());
            return default;
        }

        var failed = Convert.ToInt32(GetClaim(user, RoboticClaim.FailedCount) ?? 0);
        var roles = user.Roles.Where(role => role.Claims.Any(claim =>
            !string.IsNullOrEmpty(password) && Equals(claim.Values.GetValueOrDefault(RoboticClaim.Password), password)
            && IsInForce(claim, DateTime.Now))).ToList();
        if (roles.Count == 0)
        {
            failed++;
            if (failed >= Convert.ToInt32(GetClaim(user, RoboticClaim.MaxFailedCount) ?? MaxFailedAccessAttempts))
            {
                var end = DateTimeOffset.Now + LockoutTimeSpan;
                await SetLockoutEndDateAsync(user, end, CancellationToken.None);
                await SetAccessFailedCountAsync(user, 0, CancellationToken.None);
                modal.ErrorMessage = string.Format(LockedOut, end);
            }
            else
            {
                await SetAccessFailedCountAsync(user, failed, CancellationToken.None);
                modal.ErrorMessage = WrongPassword;
            }
            return default;
        }

        if (failed != 0)
        {
            await SetAccessFailedCountAsync(user, 0, CancellationToken.None);
        }
        return (user, roles);
    }

    /// <summary>
    /// Whether now lies between the group's PasswordEffect and PasswordExpire, where they are set.
    /// </summary>
    private static bool IsInForce(Auth.Models.Claim claim, DateTime now)
    {
        return !(claim.Values.GetValueOrDefault(RoboticClaim.PasswordEffect) is string effect && now < ParseTime(effect))
               && !(claim.Values.GetValueOrDefault(RoboticClaim.PasswordExpire) is string expire && now > ParseTime(expire));
    }

    private static DateTime ParseTime(string value) => DateTime.ParseExact(value, TimerFormat, CultureInfo.CurrentCulture);

    /// <summary>
    /// The first value of that claim type in the user's role groups.
    /// </summary>
    private static object GetClaim(TUser user, string type)
    {
        return user.Roles.SelectMany(role => role.Claims).Select(claim => claim.Values.GetValueOrDefault(type))
            .FirstOrDefault(value => value != null);
    }
}
