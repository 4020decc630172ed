using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Memory;

namespace Leader;

public static class CookieAuthExtensions
{
    /// <summary>
    /// Cookie authentication under the scheme (and cookie) name, as the default scheme; the cookie
    /// holds only the key of the ticket that TStore keeps. Plus authorization.
    /// </summary>
    public static IServiceCollection AddCookieAuth<TStore>(this IServiceCollection services, string name)
        where TStore : class, ITicketStore
    {
        services.AddMemoryCache();
        services.AddSingleton<TStore>();
        services.AddAuthentication(name).AddCookie(name, options => options.Cookie.Name = name);
        services.AddOptions<CookieAuthenticationOptions>(name)
            .Configure<TStore>((options, store) => options.SessionStore = store);
        services.AddAuthorization();
        return services;
    }

    public static IApplicationBuilder UseAuth(this IApplicationBuilder app)
    {
        return app.UseAuthentication().UseAuthorization();
    }
}

/// <summary>
/// Keeps the sign-in tickets in memory until they expire; a restart signs everyone out.
/// </summary>
public class MemoryTicketStore(IMemoryCache cache) : ITicketStore
{
    public async Task<string> StoreAsync(AuthenticationTicket ticket)
    {
        var key = "Ticket:" + Guid.NewGuid().ToString("N");
        await RenewAsync(key, ticket);
        return key;
    }

    public Task RenewAsync(string key, AuthenticationTicket ticket)
    {
        var options = new MemoryCacheEntryOptions();
        if (ticket.Properties.ExpiresUtc is { } expires)
        {
            options.SetAbsoluteExpiration(expires);
        }
        cache.Set(key, ticket, options);
        return Task.CompletedTask;
    }

    public Task<AuthenticationTicket> RetrieveAsync(string key)
    {
        return Task.FromResult(cache.Get<AuthenticationTicket>(key));
    }

    public Task RemoveAsync(string key)
    {
        cache.Remove(key);
        return Task.CompletedTask;
    }
}
