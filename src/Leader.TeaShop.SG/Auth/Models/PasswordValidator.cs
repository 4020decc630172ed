namespace Auth.Models;

public enum PasswordType
{
    /// <summary>The role's password.</summary>
    Password,
    /// <summary>The time from which (BeginTime) and until which (ExpirationTime) the role's password is valid.</summary>
    Timer,
    Weekly,
}

/// <summary>
/// What UserManager.AddPasswordValidatorAsync sets on a role.
/// </summary>
public class PasswordValidator
{
    public uint RoleId { get; set; }
    public PasswordType PasswordType { get; set; }
    public string Password { get; set; }
    public DateTime? BeginTime { get; set; }
    public DateTime? ExpirationTime { get; set; }
}
