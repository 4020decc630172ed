namespace Auth.Models;

/// <summary>
/// A user as the user manager finds it: Id is the row id, UserID the name typed to sign in, UserName
/// the name shown.
/// </summary>
public class User
{
    public uint Id { get; set; }
    public string UserID { get; set; }
    public string UserName { get; set; }
    public List<UserRole> Roles { get; set; } = [];
}

/// <summary>
/// A role of a user with its claim groups.
/// </summary>
public class UserRole
{
    public uint RoleId { get; set; }
    public string RoleName { get; set; }
    public List<Claim> Claims { get; set; } = [];
}

/// <summary>
/// A named group of claims: claim type -> value.
/// </summary>
public class Claim(string name, Dictionary<string, object> values)
{
    public string Name { get; } = name;
    public Dictionary<string, object> Values { get; } = values;
}

/// <summary>
/// A row of the Role table.
/// </summary>
public class RoleInfo
{
    public uint Id { get; set; }
    public string Name { get; set; }
}
