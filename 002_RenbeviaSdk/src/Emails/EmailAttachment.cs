namespace Renbevia.Sdk.Emails;

/// <summary>
/// Record equality compares Content by reference, not by the bytes it holds.
/// </summary>
public sealed record RawEmailAttachment(string Name, string ContentType, byte[] Content) : EmailAttachment(Name);

/// <summary>
/// Name defaults to null when it isn't given.
/// </summary>
public abstract record EmailAttachment(string Name = null);
