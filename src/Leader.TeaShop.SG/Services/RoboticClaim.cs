namespace Leader.Services;

/// <summary>
/// A claims row of USER_ROLE_QUERY: one claim of a role's claim group.
/// </summary>
public class RoboticClaim
{
    public const string PasswordExpire = "PasswordExpire";
    public const string PasswordEffect = "PasswordEffect";
    /// <summary>The time from which the user may sign in again (the user's lockout end).</summary>
    public const string AccessTime = "AccessTime";
    // The other claims that USER_ROLE_QUERY gives each role group.
    public const string Id = "Id";
    public const string Password = "Password";
    public const string Email = "Email";
    public const string FailedCount = "FailedCount";
    public const string MaxFailedCount = "MaxFailedCount";

    public int RoleId { get; set; }
    public string GroupName { get; set; }
    public string ClaimType { get; set; }
    public string ClaimValue { get; set; }

    public int ClaimValueAsInt32() => Convert.ToInt32(ClaimValue);
}

/// <summary>
/// A roles row of USER_ROLE_QUERY.
/// </summary>
public class RoboticRole
{
    public int RoleId { get; set; }
    public string Name { get; set; }
}

public static class RoboticConstants
{
    /// <summary>
    /// Binds @UserName (the UserID typed to sign in) or @UserId (the row id); the other is null.
    /// Returns the user, the user's roles, and the claims of each role grouped under the role's name:
    /// its Id, its Password, the user's Email, FailedCount, MaxFailedCount and lockout end
    /// (AccessTime), and the role's rows of the Claims table. (ClaimValue's first value is an
    /// expression: a column there would give the whole column its declared type when read.)
    /// </summary>
    public const string USER_ROLE_QUERY = @"
Select Id as UserId, UserID, Name from User where UserID = @UserName or Id = @UserId;
Select r.Id as RoleId, r.Name from User u join UserRole ur on ur.UserId = u.Id join Role r on r.Id = ur.RoleId
where u.UserID = @UserName or u.Id = @UserId order by r.Id;
With ur as (Select r.Id, r.Name, r.Password, u.Email, u.FailedCount, u.MaxFailedCount, u.LockoutEnd
  from User u join UserRole x on x.UserId = u.Id join Role r on r.Id = x.RoleId
  where u.UserID = @UserName or u.Id = @UserId)
Select Id as RoleId, Name as GroupName, 'Id' as ClaimType, cast(Id as TEXT) as ClaimValue from ur
union all Select Id, Name, 'Password', Password from ur
union all Select Id, Name, 'Email', Email from ur
union all Select Id, Name, 'FailedCount', FailedCount from ur
union all Select Id, Name, 'MaxFailedCount', MaxFailedCount from ur
union all Select Id, Name, 'AccessTime', LockoutEnd from ur where LockoutEnd is not null
union all Select ur.Id, ur.Name, c.Type, c.Value from ur join Claims c on c.Name = ur.Id;";
}
