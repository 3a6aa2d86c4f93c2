/*
 * An attachment held in memory as a name, a MIME content type and raw bytes.
 */
namespace Renbevia.Sdk.Emails;

public sealed record RawEmailAttachment(string Name, string ContentType, byte[] Content) : EmailAttachment(Name);

