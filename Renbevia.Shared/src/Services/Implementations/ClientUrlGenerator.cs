using System.Text.RegularExpressions;

namespace Renbevia.Shared.Services.Implementations;

public partial class ClientUrlGenerator : IClientUrlGenerator
{
    public string GetActivateUrl(string domainName, string token)
    {
        var urlEncodedToken = System.Net.WebUtility.UrlEncode(token);
        var redirectUrl = GetDomainUrl(domainName) + "/#/activate-account/" + urlEncodedToken;
        return GetDomainUrl(domainName) + "/api/user-access/activate?redirectUrl=" + redirectUrl;
    }

    public string GetSsoActivateUrl(string domainName, string token)
    {
        var urlEncodedToken = System.Net.WebUtility.UrlEncode(token);
        var redirectUrl = GetDomainUrl(domainName) + "/#/activate-sso-account/" + urlEncodedToken;
        return GetDomainUrl(domainName) + "/api/user-access/activate?redirectUrl=" + redirectUrl;
    }

    public string GetSsoLinkUrl(string domainName, string token)
    {
        var urlEncodedToken = System.Net.WebUtility.UrlEncode(token);
        return GetDomainUrl(domainName) + "/#/link-sso-account/" + urlEncodedToken;
    }

    public string GetRecoverPasswordUrl(string domainName, string token)
    {
        var urlEncodedToken = System.Net.WebUtility.UrlEncode(token);
        return GetDomainUrl(domainName) + "/#/recover-password/" + urlEncodedToken;
    }

    public string GetReset2FAUrl(string domainName, string userId, string email, string token)
    {
        var urlEncodedEmail = System.Net.WebUtility.UrlEncode(email);
        var urlEncodedToken = System.Net.WebUtility.UrlEncode(token);
        return $"{GetDomainUrl(domainName)}/#/reset-totp/{userId}/{urlEncodedEmail}/{urlEncodedToken}";
    }

    public string GetSsoErrorResultUrl(string domainName, GetSsoErrorResultUrlConfig config)
    {
        // Each text value is encoded once here; the provider id is numeric text and needs no
        // encoding.
        var queryParameters = new Dictionary<string, string>
        {
            ["error"] = System.Net.WebUtility.UrlEncode(config.Error),
            ["error_description"] = System.Net.WebUtility.UrlEncode(config.ErrorDescription),
            ["provider"] = System.Net.WebUtility.UrlEncode(config.Provider),
            ["provider_id"] = config.ProviderId.ToString(),
        };

        // Unlike the account routes above, this goes through WithHttpsScheme, so domainName may
        // already carry a scheme.
        return WithHttpsScheme(domainName) + "/#/sso/failed?" +
            string.Join('&', queryParameters.Select(x => x.Key + "=" + x.Value));
    }

    public string GetLoginUrl(string domainName)
    {
        return WithHttpsScheme(domainName) + "/#/login";
    }

    public string GetDownloadAttachmentUrl(string domainName, string entityTypeName, Guid attachmentId, string filename)
    {
        // The filename is escaped as a path segment, so a space is %20 and '#', '?' and '/' stay in it.
        return $"{WithHttpsScheme(domainName)}/api/data/v2/{System.Net.WebUtility.UrlEncode(entityTypeName)}/attachment/{attachmentId}/{Uri.EscapeDataString(filename)}";
    }

    public string GetTemporaryFileUploadUrl(string domainName)
    {
        return WithHttpsScheme(domainName) + "/api/temporary-files/";
    }

    public string GetTemporaryFileDownloadUrl(string domainName, string filename)
    {
        // WebUtility.UrlEncode turns a space into '+', unlike the %20 used for attachment
        // filenames.
        return WithHttpsScheme(domainName) + "/api/temporary-files/" + System.Net.WebUtility.UrlEncode(filename);
    }

    public static string WithHttpsScheme(string domainName)
    {
        var trimmedDomain = domainName.TrimEnd('/');

        return trimmedDomain switch
        {
            var d when d.StartsWith("https://") => d,
            var d when d.StartsWith("http://") => GetDomainUrl(d[7..]),
            _ => GetDomainUrl(trimmedDomain)
        };
    }

    public static string GetDomainUrl(string domainName)
    {
        return "https://" + domainName;
    }

    [GeneratedRegex(@"^[A-Za-z0-9](?:[A-Za-z0-9\-]{0,61}[A-Za-z0-9]\.)?localhost:\d+$", RegexOptions.Compiled)]
    private static partial Regex LocalhostDomainRegex();
}
