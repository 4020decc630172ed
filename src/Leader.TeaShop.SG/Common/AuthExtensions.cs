/*
 * Checks on the current request's user: whether it is signed in, and whether it holds the
 * developer or admin role claim.
 */
using Microsoft.AspNetCore.Http;

namespace Leader
{
    public static class AuthExtensions
    {
        /// <summary>
        /// False when the accessor, its HttpContext or the identity is null.
        /// </summary>
        public static bool IsLogin(this IHttpContextAccessor httpContext)
            => httpContext?.HttpContext?.User.Identity?.IsAuthenticated == true;
    }

    /// <summary>
    /// The signed-in user's roles; a developer is an admin too.
    /// </summary>
    public static class RoboticUserManagerExtensions
    {
        /// <summary>
        /// Must match the RoleName that DoLogin adds as a role claim.
        /// </summary>
        public const string DeveloperRole = "Developer";
        public const string AdminRole = "Admin";

        public static bool IsDeveloper(this IHttpContextAccessor httpContext)
            => httpContext?.HttpContext?.User.IsInRole(DeveloperRole) == true;

        public static bool IsAdmin(this IHttpContextAccessor httpContext)
            => httpContext?.HttpContext?.User.IsInRole(AdminRole) == true || httpContext.IsDeveloper();
    }
}
