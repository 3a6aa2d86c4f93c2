namespace Renbevia.Shared;

/// <summary>
/// Registered by <see cref="SharedStartup.AddRenbeviaShared"/> for the applications that resolve
/// it; no member of it is called within this library.
/// </summary>
public class MessagingNameResolver
{
}
