/*
 * Stores user accounts, roles and role claims for the identity layer in the TeaShopDB SQLite file,
 * opening and disposing a connection in each method. The setters each write one User column
 * matched by Id. AddPasswordValidatorAsync sets a role's password or replaces its validity window
 * in the Claims table. The two finders run the same user-role query, by name or by id, and build a
 * User with its roles and grouped claims.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Auth.Identity;
using Auth.Models;
using Leader.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Leader.Services;

public class RoboticUserManager(TeaShopDB db) : UserManager<User>
{
    /// <summary>
    /// One UPDATE of one column matched on user.Id; the next three setters follow the same pattern
    /// with their own column.
    /// </summary>
    public override async Task SetLockoutEndDateAsync(User? user, DateTimeOffset lockoutEnd, CancellationToken cancellationToken)
    {
        await using var connect = db.OpenDb();
        await connect.ExecuteNonQueryAsync("Update User Set LockoutEnd = @end where Id=@id", new
        {
            end = lockoutEnd,
            id = user.Id
        }, cancellationToken: cancellationToken);
    }
    
    public override async Task SetMaxFailedAccessAttemptsAsync(User? user, int count, CancellationToken cancellationToken)
    {
        await using var connect = db.OpenDb();
        await connect.ExecuteNonQueryAsync("Update User Set MaxFailedCount = @count where Id=@id", new
        {
            count,
            id = user.Id
        }, cancellationToken: cancellationToken);
    }
    
    public override async Task SetAccessFailedCountAsync(User? user, int count, CancellationToken cancellationToken)
    {
        await using var connect = db.OpenDb();
        await connect.ExecuteNonQueryAsync("Update User Set FailedCount = @count where Id=@id", new
        {
            count,
            id = user.Id
        }, cancellationToken: cancellationToken);
    }

    public override async Task SetEmailAsync(User user, string email, CancellationToken cancellationToken = default)
    {
        await using var connect = db.OpenDb();
        await connect.ExecuteNonQueryAsync("Update User Set Email = @email where Id=@id", new
        {
            email,
            id = user.Id
        }, cancellationToken: cancellationToken);
    }

    public override async Task AddPasswordValidatorAsync(PasswordValidator validator, CancellationToken cancellationToken)
    {
        await using var connect = db.OpenDb();
        // The batch returns the Role rows and then the Claims rows, and the code reads the claims
        // from the second table; the CREATE makes the final select work on a database that has no
        // Claims table yet.
        var data = await connect.ExecuteDataTableAsync(@"
Select * from 'Role';
CREATE TABLE IF NOT EXISTS 'Claims' (Name TEXT,Type TEXT,Value TEXT);Select * from Claims;", null, cancellationToken: cancellationToken);
        var roles = data.GetData<RoleInfo>();
        // An unknown role id stops the call with OperationCanceledException before anything is
        // written.
        var role = roles.FirstOrDefault(e => e.Id.Equals(validator.RoleId));
        if (role == null)
        {
            throw new OperationCanceledException("Add PasswordValidator failed: role not exists.");
        }

        // A Claims row belongs to the role when its Name column, read as an integer, equals the
        // role id.
        var claims = data.Tables[1].AsEnumerable().Where(row =>
            Convert.ToInt64(row["Name"]) == validator.RoleId);
        switch (validator.PasswordType)
        {
            case PasswordType.Password:
                // Checks the Role table directly again before writing the new password.
                if (await connect.ExecuteScalarAsync<object>("Select 1 from Role where Id = @id", new
                {
                    id = validator.RoleId
                }, cancellationToken: cancellationToken) == null)
                {
                    throw new OperationCanceledException("Add PasswordValidator failed: role not exists.");
                }

                await connect.ExecuteNonQueryAsync("Update Role Set Password = @Password where Id = @Id", new
                {
                    validator.Password,
                    Id = validator.RoleId
                }, cancellationToken: cancellationToken);
                break;
            // Timer replaces the role's effect and expiry claims with BeginTime and ExpirationTime
            // formatted with TimerFormat; a null time gives a null Value.
            case PasswordType.Timer:
                claims.Where(row => Convert.ToString(row["Type"]) == RoboticClaim.PasswordExpire)
                    .AsDataRow()?.Delete();
                claims.Where(row => Convert.ToString(row["Type"]) == RoboticClaim.PasswordEffect)
                    .AsDataRow()?.Delete();
                
                claims.AddRow(RoboticClaim.PasswordEffect, validator.BeginTime?.ToString(TimerFormat));
                claims.AddRow(RoboticClaim.PasswordExpire, validator.ExpirationTime?.ToString(TimerFormat));

                // The role's stored effect and expiry rows are deleted; its other claims stay. The
                // bulk copy then writes only rows in the Added state.
                await using (var cmd = connect.CreateCommand("Delete from Claims Where Name = @id and Type in (@effect, @expire)"))
                {
                    cmd.Parameters.AddWithValue("id", validator.RoleId);
                    cmd.Parameters.AddWithValue("effect", RoboticClaim.PasswordEffect);
                    cmd.Parameters.AddWithValue("expire", RoboticClaim.PasswordExpire);
                    await cmd.ExecuteNonQueryAsync(cancellationToken);
                }

                await using (var bulk = await connect.CreateBulkCopyAsync("Claims",
                                 bulk =>
                                 {
                                     bulk.AddColumnMaps("Name", "Type", "Value");
                                 }))
                {
                    await bulk.WriteToServerAsync(data.Tables[1], DataRowState.Added, cancellationToken);
                }
                break;
            // Weekly changes nothing; any other PasswordType throws OperationCanceledException.
            case PasswordType.Weekly:
                break;
            default:
                throw new OperationCanceledException();
        }
    }

    /// <summary>
    /// Returns null when the query yields no rows, and otherwise builds the User from the first row
    /// with UserID set to the name passed in. Claims from all rows are grouped by GroupName, and a
    /// group goes to a role when its claim of type Id holds that role's id; a group with Id 3 goes
    /// to role 3. A group without an Id claim is attached to no role.
    /// </summary>
    public override async Task<User?> FindByNameAsync(string userName, CancellationToken cancellationToken = default)
    {
        await using var connect = db.OpenDb();
        // Only UserName is bound for the shared user-role query.
        var data = await connect.ExecuteDataTableAsync(RoboticConstants.USER_ROLE_QUERY, new
        {
            UserName = userName
        }, cancellationToken: cancellationToken);
        if (data.Rows.Count > 0)
        {
            var claimsDic = data.GetData<RoboticClaim>()
                .GroupBy(row => row.GroupName)
                .ToList();
            return new User
            {
                UserID = userName,
                UserName = data.Rows[0]["Name"] as string,
                Id   = Convert.ToUInt32(data.Rows[0]["UserId"]),
                Roles = data.GetData<RoboticRole>().Select(row => new UserRole
                {
                    RoleId = Convert.ToUInt32(row.RoleId),
                    RoleName = row.Name,
                    Claims = claimsDic.Where(claim =>
                            claim.FirstOrDefault(e => e.ClaimType.Equals("Id"))
                                ?.ClaimValueAsInt32() == row.RoleId)
                        .Select(claim => new Claim(claim.Key, claim.ToDictionary(e => e.ClaimType,
                                e =>
                                {
                                    if (string.Equals(e.ClaimType, RoboticClaim.AccessTime))
                                    {
                                        // Parse throws on text it cannot read as a date, which
                                        // fails the whole lookup.
                                        return DateTimeOffset.Parse(e.ClaimValue) as object;
                                    }

                                    return e.ClaimValue;
                                })))
                        .ToList()
                }).ToList()
            };
        }

        return default;
    }


    /// <summary>
    /// Same result shape as FindByNameAsync, and also null when no rows come back. Here UserID is
    /// read from the row, and claims are matched to a role by the row's RoleId column, not by an Id
    /// claim. Each role's rows are filtered first, then grouped by GroupName.
    /// </summary>
    public override async Task<User?> FindByIdAsync(uint userId, CancellationToken cancellationToken = default)
    {
        await using var connect = db.OpenDb();
        var data = await connect.ExecuteDataTableAsync(RoboticConstants.USER_ROLE_QUERY, new
        {
            UserId = userId
        }, cancellationToken: cancellationToken);
        if (data.Rows.Count > 0)
        {
            return new User
            {
                UserID = data.Rows[0]["UserID"] as string,
                UserName = data.Rows[0]["Name"] as string,
                Id   = Convert.ToUInt32(data.Rows[0]["UserId"]),
                Roles = data.GetData<RoboticRole>().Select(role => new UserRole
                {
                    RoleId = Convert.ToUInt32(role.RoleId),
                    RoleName = role.Name,
                    Claims = data.GetData<RoboticClaim>()
                        .Where(row => row.RoleId == role.RoleId)
                        .GroupBy(row => row.GroupName)
                        .Select(claim => new Claim(claim.Key, claim.ToDictionary(e => e.ClaimType,
                            e =>
                            {
                                if (string.Equals(e.ClaimType, RoboticClaim.AccessTime))
                                {
                                    return DateTimeOffset.Parse(e.ClaimValue) as object;
                                }

                                return e.ClaimValue;
                            }))).ToList()
                }).ToList()
            };
        }

        return default;
    }
}
