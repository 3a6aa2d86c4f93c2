/*
 * Declares methods that each return a client URL string, taking the domain name first and then
 * purpose-specific values such as tokens, ids, file names or a config object.
 */
namespace Renbevia.Shared.Services;

/// <summary>
/// Generates client urls to the Client App
/// </summary>
public interface IClientUrlGenerator {
	string GetActivateUrl(string domainName, string token);
	string GetSsoActivateUrl(string domainName, string token);
	string GetSsoLinkUrl(string domainName, string token);
	string GetRecoverPasswordUrl(string domainName, string token);
	string GetReset2FAUrl(string domainName, string userId, string email, string token);
	/// <summary>
	/// The SSO error URL takes its details as one config object rather than as separate string
	/// arguments.
	/// </summary>
	string GetSsoErrorResultUrl(string domainName, GetSsoErrorResultUrlConfig config);
	string GetLoginUrl(string domainName);
	string GetDownloadAttachmentUrl(string domainName, string entityTypeName, Guid attachmentId, string filename);
	string GetTemporaryFileUploadUrl(string domainName);
	string GetTemporaryFileDownloadUrl(string domainName, string filename);
}
