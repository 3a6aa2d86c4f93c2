/*
 * Carries the connection string used to reach blob storage.
 */
namespace Renbevia.Shared.Configuration;

public class BlobOptions
{
    public string BlobConnectionString { get; set; }
}
