/*
 * Immutable record pairing an upload URL string with a token string; equality compares both.
 */
namespace Renbevia.Shared;

public record FileUploadToken(string Url, string Token);
