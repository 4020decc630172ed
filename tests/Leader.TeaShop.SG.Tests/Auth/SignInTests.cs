/*
 * Drives the sign-in dialog through bUnit and checks what the user manager decides. Submit opens
 * the dialog, types into its fields, clicks its last button and returns the modal's ErrorMessage,
 * which is null on success. After a successful DoLogin the address holds a one-time key.
 * FollowLoginAsync redeems that key at AuthController.Login, then authenticates a second request
 * that carries the returned cookie. Password changes, lock-outs and Timer validators are written
 * to the database and read back through the same RoboticUserManager singleton.
 */
using System.Data.SQLite;
using System.Security.Claims;
using Auth.Identity;
using Auth.Models;
using Claim = System.Security.Claims.Claim;
using Bunit;
using Bunit.TestDoubles;
using Leader.Components.Layout;
using Leader.Components.Pages;
using Leader.Controllers;
using Leader.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.DependencyInjection;

namespace Leader.Tests.Auth;

/// <summary>
/// Signs in through the LoginModal as MainLayout joins it: the modal's buttons call the user
/// manager, which checks the first users of TeaShopDB.sql.
/// </summary>
public class SignInTests : IDisposable
{
    readonly BunitContext ctx = new();
    readonly RoboticUserManager users;
    readonly IRenderedComponent<LoginModal> cut;
    readonly BunitAuthorizationContext auth;
    NavigationManager nav => ctx.Services.GetRequiredService<NavigationManager>();
    /// <summary>
    /// The live component the callbacks receive, so the handlers read the fields Submit typed and
    /// set its ErrorMessage.
    /// </summary>
    LoginModal modal => cut.Instance;

    public SignInTests()
    {
        TestServices.AddTo(ctx.Services);
        // FollowLoginAsync needs the cookie issued in one HttpContext to authenticate in another
        // HttpContext built on the same services.
        ctx.Services.AddCookieAuth<MemoryTicketStore>("Leader");
        ctx.Services.AddSingleton<RoboticUserManager>();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        auth = ctx.AddAuthorization().SetAuthorized("admin");
        users = ctx.Services.GetRequiredService<RoboticUserManager>();
        // The callbacks reach modal through cut, which is only assigned once Render returns, so
        // they must not fire during the first render.
        cut = ctx.Render<LoginModal>(p => p
            .Add(m => m.OnLogin, () => users.DoLogin(ctx.Services, nav, modal))
            .Add(m => m.OnLogout, () => users.DoLogout(ctx.Services, nav, modal, true))
            .Add(m => m.OnChangePassword, () => users.DoChangePassword(ctx.Services, modal)));
    }

    public void Dispose() => ctx.Dispose();

    /// <summary>Types into the dialog and clicks its button; the dialog's error message.</summary>
    string Submit(string userName, string password, string newPassword = null)
    {
        // Opens either the plain sign-in dialog or the change-password one, which adds the
        // NewPassword field.
        cut.InvokeAsync(newPassword == null ? modal.Show : () => modal.ShowChangePassword());
        cut.Find("[name=UserName]").Change(userName);
        cut.Find("[name=Password]").Change(password);
        if (newPassword != null)
        {
            cut.Find("[name=NewPassword]").Change(newPassword);
        }
        cut.FindAll("button").Last().Click();
        return modal.ErrorMessage;
    }

    /// <summary>The one-time key in the address DoLogin went to, signed in through AuthController as
    /// the browser does; the principal that the cookie then authenticates.</summary>
    async Task<ClaimsPrincipal> FollowLoginAsync()
    {
        var uri = new Uri(nav.Uri);
        Assert.Equal("/Auth/Login", uri.AbsolutePath);
        var key = System.Web.HttpUtility.ParseQueryString(uri.Query)["key"];
        var login = new DefaultHttpContext { RequestServices = ctx.Services.CreateScope().ServiceProvider };
        // The controller is built by hand around login, so the sign-in it performs writes its
        // Set-Cookie header into login.Response.
        var controller = new AuthController { ControllerContext = new(new(login, new(), new ControllerActionDescriptor())) };
        Assert.IsType<LocalRedirectResult>(await controller.Login(key));
        // The key is good once.
        Assert.IsType<UnauthorizedResult>(await controller.Login(key));

        var next = new DefaultHttpContext { RequestServices = ctx.Services.CreateScope().ServiceProvider };
        // Only the cookie's name=value goes back: for a header such as 'name=value; path=/;
        // httponly', Split(';')[0] keeps 'name=value'.
        next.Request.Headers.Cookie = login.Response.Headers.SetCookie.ToString().Split(';')[0];
        return (await next.AuthenticateAsync()).Principal;
    }

    [Fact]
    public async Task The_right_password_signs_in_with_the_users_roles_and_logout_goes_to_Auth_Logout()
    {
        // admin with admin1234 is a seeded user with id 2 that has the Admin role but not the
        // Developer role.
        Assert.Null(Submit("admin", "admin1234"));
        var principal = await FollowLoginAsync();
        Assert.True(principal.IsInRole(RoboticUserManagerExtensions.AdminRole));
        Assert.False(principal.IsInRole(RoboticUserManagerExtensions.DeveloperRole));
        Assert.Equal("2", principal.FindFirstValue(ClaimTypes.NameIdentifier));

        // Logout is reached from the change-password dialog; DoLogout was bound with true, and it
        // ends at /Auth/Logout.
        cut.InvokeAsync(() => modal.ShowChangePassword());
        cut.Find("button:contains('Logout')").Click();
        Assert.Equal("/Auth/Logout", new Uri(nav.Uri).AbsolutePath);
    }

    [Fact]
    public async Task Change_password_lets_the_new_password_in_and_keeps_the_old_out()
    {
        // Changing the password answers with the PasswordChanged message rather than null, and the
        // old password stops working at once.
        Assert.Equal(UserManager<User>.PasswordChanged, Submit("user", "user1234", "new-secret"));
        Assert.Equal(UserManager<User>.WrongPassword, Submit("user", "user1234"));
        Assert.Null(Submit("user", "new-secret"));
        Assert.True((await FollowLoginAsync()).IsInRole("User"));
    }

    /// <summary>
    /// An empty name gets its own message, and an unknown name gets the same WrongPassword message
    /// as a wrong password; in every case the address stays the same.
    /// </summary>
    [Theory]
    [InlineData("", "admin1234", UserManager<User>.EmptyUserName)]
    [InlineData("admin", "wrong", UserManager<User>.WrongPassword)]
    [InlineData("nobody", "admin1234", UserManager<User>.WrongPassword)]
    public void A_sign_in_that_fails_says_why_and_goes_nowhere(string userName, string password, string message)
    {
        var before = nav.Uri;
        Assert.Equal(message, Submit(userName, password));
        Assert.Equal(before, nav.Uri);
        Assert.Contains(message, cut.Find(".login-error").TextContent);
    }

    [Fact]
    public void The_maximum_of_wrong_passwords_locks_the_user_out_even_for_the_right_one()
    {
        // Four wrong passwords (i = 1 to 4) each answer WrongPassword; the fifth answers with the
        // lock-out, which then refuses developer's right password too.
        for (var i = 1; i < 5; i++)
        {
            Assert.Equal(UserManager<User>.WrongPassword, Submit("developer", "wrong"));
        }
        Assert.StartsWith("Locked out until", Submit("developer", "wrong"));
        Assert.StartsWith("Locked out until", Submit("developer", "dev1234"));
        // Another user is not locked out.
        Assert.Null(Submit("admin", "admin1234"));
    }

    [Fact]
    public async Task A_Timer_bounds_when_the_roles_password_is_in_force()
    {
        // A Claims row of type Note for role 2 checks that adding a Timer touches only its own
        // claims.
        await using (var db = ctx.Services.GetRequiredService<TeaShopDB>().OpenDb())
            await db.ExecuteNonQueryAsync("Insert into Claims (Name, Type, Value) values (2, 'Note', 'kept')", null);
        // A BeginTime an hour ahead puts the admin role's password out of force, so the right
        // password is refused as wrong.
        var timer = new PasswordValidator { RoleId = 2, PasswordType = PasswordType.Timer, BeginTime = DateTime.Now.AddHours(1) };
        await users.AddPasswordValidatorAsync(timer, default);
        Assert.Equal(UserManager<User>.WrongPassword, Submit("admin", "admin1234"));
        // The role's other claims stay.
        Assert.Equal("kept", (await users.FindByIdAsync(2)).Roles.Single().Claims.Single().Values["Note"]);

        // A new Timer replaces the old one's claims.
        timer.BeginTime = DateTime.Now.AddHours(-1);
        // The window from an hour ago to an hour ahead holds now, so adding the same validator
        // again lets admin in.
        timer.ExpirationTime = DateTime.Now.AddHours(1);
        await users.AddPasswordValidatorAsync(timer, default);
        Assert.Null(Submit("admin", "admin1234"));

        timer.ExpirationTime = DateTime.Now.AddMinutes(-1);
        await users.AddPasswordValidatorAsync(timer, default);
        Assert.Equal(UserManager<User>.WrongPassword, Submit("admin", "admin1234"));
        // Role 99 has no row, and adding a Timer for it throws OperationCanceledException.
        await Assert.ThrowsAsync<OperationCanceledException>(() =>
            users.AddPasswordValidatorAsync(new PasswordValidator { RoleId = 99, PasswordType = PasswordType.Timer }, default));
    }

    [Fact]
    public async Task The_user_query_finds_the_same_user_with_roles_and_claims_by_name_and_by_id()
    {
        // The Timer's BeginTime shows up below as the PasswordEffect claim, written with a
        // two-digit year.
        await users.AddPasswordValidatorAsync(new PasswordValidator
            { RoleId = 1, PasswordType = PasswordType.Timer, BeginTime = new DateTime(2020, 1, 2, 3, 4, 5) }, default);
        var byName = await users.FindByNameAsync("developer");
        var byId = await users.FindByIdAsync(1);
        foreach (var user in new[] { byName, byId })
        {
            // The expected UserID is the name used to sign in, and UserName is the shown name.
            Assert.Equal((1u, "developer", "Developer"), (user.Id, user.UserID, user.UserName));
            var role = Assert.Single(user.Roles);
            Assert.Equal((1u, "Developer"), (role.RoleId, role.RoleName));
            var claims = Assert.Single(role.Claims).Values;
            Assert.Equal("1", claims[RoboticClaim.Id]);
            Assert.Equal("dev1234", claims[RoboticClaim.Password]);
            Assert.Equal("20-01-02 03:04:05", claims[RoboticClaim.PasswordEffect]);
        }
        Assert.Null(await users.FindByNameAsync("nobody"));
        Assert.Null(await users.FindByIdAsync(99));
    }

    [Fact]
    public async Task UserSettings_saves_the_email_and_shows_it_again()
    {
        // The page shows the GivenName claim as the user name and the roles as text; a second
        // render then reads the saved email back from storage.
        auth.SetRoles("Admin")
            .SetClaims(new Claim(ClaimTypes.NameIdentifier, "2"), new Claim(ClaimTypes.GivenName, "Administrator"));
        var page = ctx.Render<UserSettings>();
        Assert.Equal("Administrator", page.Find("[name=UserName]").GetAttribute("value"));
        Assert.Equal("Admin", page.Find("[name=Roles]").GetAttribute("value"));
        page.Find("[name=Email]").Change("admin@tea.example");
        page.Find("button").Click();

        Assert.Equal("admin@tea.example", ctx.Render<UserSettings>().Find("[name=Email]").GetAttribute("value"));
    }
}
