using Microsoft.Extensions.DependencyInjection;
using Renbevia.Shared;
using Renbevia.Shared.Configuration;

/// <summary>
/// Renbevia.Shared: `blob &lt;file&gt; [connection string]` uploads the file through
/// AddRenbeviaShared, prints its URL and an upload URL, and reads it back. The connection string
/// comes from the argument or BlobOptions__BlobConnectionString.
/// </summary>
static class RenbeviaSharedExample
{
    public static async Task<int> Blob(string[] args)
    {
        // The argument wins over the environment variable. With only a file given,
        // ElementAtOrDefault gives null and the variable is used.
        var connectionString = args.ElementAtOrDefault(1) ?? Environment.GetEnvironmentVariable("BlobOptions__BlobConnectionString");
        if (args.Length == 0 || connectionString is null)
        {
            Console.Error.WriteLine("usage: blob <file> [connection string]  (or set BlobOptions__BlobConnectionString)");
            return 2;
        }

        var blobs = new ServiceCollection()
            .AddRenbeviaShared()
            .Configure<BlobOptions>(options => options.BlobConnectionString = connectionString)
            .BuildServiceProvider()
            .GetRequiredService<IBlobStorageHelper>();

        var name = Path.GetFileName(args[0]);
        // An unknown or missing extension falls back to ContentTypes.OctetStream.
        var contentType = ContentTypes.MimeTypeByExtension.GetValueOrDefault(Path.GetExtension(name), ContentTypes.OctetStream.MimeType);
        // The file is closed before the upload URL is requested and the blob is read back.
        await using (var file = File.OpenRead(args[0]))
        {
            Console.WriteLine($"url:        {await blobs.UploadBlob("examples", name, file, contentType)}");
        }
        // The upload URL is valid for 15 minutes.
        Console.WriteLine($"upload url: {blobs.GetUploadUrl("examples", name, TimeSpan.FromMinutes(15))}");

        // Same container and name as the upload, so this reads back the blob just written.
        var (stream, storedType) = await blobs.GetBlobStream("examples", name);
        using var reader = new StreamReader(stream);
        // Counts decoded characters, not bytes, so a binary file gives an arbitrary number.
        Console.WriteLine($"read back:  {storedType}, {(await reader.ReadToEndAsync()).Length} characters");
        return 0;
    }
}
