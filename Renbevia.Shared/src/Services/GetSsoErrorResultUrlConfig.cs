/*
 * Carries the error details and provider that the SSO failure page URL is built from.
 */
namespace Renbevia.Shared.Services;

public sealed record GetSsoErrorResultUrlConfig(string Error, string ErrorDescription, string Provider, int ProviderId);
