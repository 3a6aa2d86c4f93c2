using System.Text;
using LanguageExt;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Renbevia.Shared;
using Renbevia.Shared.Configuration;
using Renbevia.Shared.Validation;

namespace TalneRia.Tests.RenbeviaShared;

/// <summary>
/// Runs against Azurite, which test.sh starts on 127.0.0.1:10000.
/// </summary>
public class BlobStorageTests
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own provider.
    /// </summary>
    private readonly ServiceProvider _services = new ServiceCollection()
        .AddRenbeviaShared()
        .Configure<BlobOptions>(TestSettings.Configuration.GetSection("BlobOptions"))
        .BuildServiceProvider();

    private IBlobStorageHelper Blobs => _services.GetRequiredService<IBlobStorageHelper>();

    /// <summary>
    /// A fresh container per test keeps tests apart. The "N" format gives lowercase hex with no
    /// braces, which is valid in a container name.
    /// </summary>
    private static string NewContainer() => "test-" + Guid.NewGuid().ToString("N");

    private static MemoryStream Text(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task Uploads_reads_and_deletes_a_blob()
    {
        var container = NewContainer();
        // The container does not exist yet, so UploadBlob has to create it.
        var url = await Blobs.UploadBlob(container, "a/b.txt", Text("hello"), "text/plain");
        Assert.Equal(Blobs.GetBlobUrl(container, "a/b.txt"), url);
        Assert.EndsWith($"/{container}/a/b.txt", url);

        Assert.Equal("hello", Encoding.UTF8.GetString(await Blobs.GetBlobContent(container, "a/b.txt")));
        var (stream, contentType) = await Blobs.GetBlobStream(container, "a/b.txt");
        // Disposing the reader also disposes the blob stream.
        using (var reader = new StreamReader(stream))
        {
            Assert.Equal("hello", await reader.ReadToEndAsync());
        }
        Assert.Equal("text/plain", contentType);
        Assert.True(await Blobs.CheckBlobExists(container, "a/b.txt"));

        await Blobs.DeleteBlob(container, "a/b.txt");
        Assert.False(await Blobs.CheckBlobExists(container, "a/b.txt"));
    }

    [Fact]
    public async Task Missing_blobs_and_containers_give_null_and_do_not_throw()
    {
        var container = NewContainer();
        // The container does not exist yet. Reads give null, and both deletes must not throw.
        Assert.Null(await Blobs.GetBlobContent(container, "none"));
        Assert.Equal((null, null), await Blobs.GetBlobStream(container, "none"));
        await Blobs.DeleteBlob(container, "none");
        await Blobs.DeleteBlobBlock(container, "none");

        await Blobs.UploadBlob(container, "x", Text("x"), "text/plain");
        // The same rule holds once the container exists but the blob does not.
        Assert.Null(await Blobs.GetBlobContent(container, "none"));
        await Blobs.DeleteBlob(container, "none");
    }

    [Fact]
    public async Task DeleteBlobBlock_deletes_only_blobs_under_the_prefix()
    {
        var container = NewContainer();
        var guid = Guid.NewGuid();
        var block = Blobs.GetBlobBlockPath(1, 2, guid);
        Assert.Equal($"1/2/{guid}", block);
        // An attachment path is the block path plus the file name. Deleting the block therefore
        // removes every attachment under it.
        Assert.Equal($"1/2/{guid}/f.pdf", Blobs.GetAttachmentPath(1, 2, guid, "f.pdf"));

        await Blobs.UploadBlob(container, Blobs.GetAttachmentPath(1, 2, guid, "one.txt"), Text("1"), "text/plain");
        await Blobs.UploadBlob(container, Blobs.GetAttachmentPath(1, 2, guid, "two.txt"), Text("2"), "text/plain");
        // This path shares only the "1/" prefix, so it must survive the block delete.
        await Blobs.UploadBlob(container, "1/3/other.txt", Text("3"), "text/plain");

        await Blobs.DeleteBlobBlock(container, block);

        Assert.False(await Blobs.CheckBlobExists(container, Blobs.GetAttachmentPath(1, 2, guid, "one.txt")));
        Assert.False(await Blobs.CheckBlobExists(container, Blobs.GetAttachmentPath(1, 2, guid, "two.txt")));
        Assert.True(await Blobs.CheckBlobExists(container, "1/3/other.txt"));
    }

    [Fact]
    public async Task CopyBlob_creates_the_missing_destination_container()
    {
        var source = NewContainer();
        var destination = NewContainer();
        await Blobs.UploadBlob(source, "s.txt", Text("copied"), "text/plain");

        // CopyBlob is reached through the concrete class. The destination container does not exist
        // beforehand.
        await ((BlobStorageHelper)Blobs).CopyBlob(source, "s.txt", destination, "d.txt");

        Assert.Equal("copied", Encoding.UTF8.GetString(await Blobs.GetBlobContent(destination, "d.txt")));
    }

    [Fact]
    public async Task Upload_url_accepts_a_put_of_that_blob()
    {
        var container = NewContainer();
        await Blobs.UploadBlob(container, "existing", Text("x"), "text/plain");
        // The upload above creates the container. The URL is for put.txt only.
        var uploadUrl = Blobs.GetUploadUrl(container, "put.txt", TimeSpan.FromMinutes(15));

        using var http = new HttpClient();
        var request = new HttpRequestMessage(HttpMethod.Put, uploadUrl) { Content = new StringContent("via sas") };
        // The Blob REST API requires x-ms-blob-type on a put. A successful put answers 201
        // Created.
        request.Headers.Add("x-ms-blob-type", "BlockBlob");
        var response = await http.SendAsync(request);

        Assert.Equal(System.Net.HttpStatusCode.Created, response.StatusCode);
        Assert.Equal("via sas", Encoding.UTF8.GetString(await Blobs.GetBlobContent(container, "put.txt")));
    }

    [Fact]
    public async Task Uploads_a_public_file_into_web()
    {
        var mediator = _services.GetRequiredService<IMediator>();
        var name = Guid.NewGuid().ToString("N") + ".png";

        // Public files go to the "$web" container under "content-" plus the first argument.
        // PublicUrl is the matching relative path.
        var result = await mediator.Send(new UploadPublicFileCommand("abc", name, [1, 2, 3], "image/png"));

        Assert.Equal($"/content-abc/{name}", result.RightToList().Single().PublicUrl);
        Assert.Equal(new byte[] { 1, 2, 3 }, await Blobs.GetBlobContent("$web", $"content-abc/{name}"));
        Assert.Equal("image/png", (await Blobs.GetBlobStream("$web", $"content-abc/{name}")).ContentType);
    }

    [Fact]
    public async Task Public_file_names_may_not_leave_their_folder()
    {
        var mediator = _services.GetRequiredService<IMediator>();

        // A name that climbs out of its folder is rejected as a Left, with path ["FileName"] and
        // code Unknown.
        var result = await mediator.Send(new UploadPublicFileCommand("abc", "../x", [1], "image/png"));

        var error = result.LeftToList().Single();
        Assert.Equal(UploadPublicFileError.Unknown, error.ErrorCode);
        Assert.Equal(new object[] { "FileName" }, error.Path);
    }
}
