/*
 * Carries the outcome of impersonating a user as plain settable properties, and ToString
 * summarises either the success (user and role id) or the failure (user and error text).
 */
namespace Renbevia.Sdk.Auth;

public class ImpersonateResult
{
    public int ApplicationId { get; set; }
    public int ApplicationRoleId { get; set; }
    public string UserId { get; set; }
    public string Email { get; set; }
    public string Role { get; set; }
    public string DisplayName { get; set; }
    public string PrimaryLocale { get; set; }
    public bool Success { get; set; }
    public string Token { get; set; }
    public string Error { get; set; }

    /// <summary>
    /// Only one branch is used: a success shows UserId and ApplicationRoleId, a failure shows
    /// UserId and Error.
    /// </summary>
    public override string ToString() =>
        Success ? $"Impersonating user {UserId}, role {ApplicationRoleId}" : $"Failed impersonating user {UserId}, error: {Error}";
}
