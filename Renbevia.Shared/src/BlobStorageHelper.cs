/*
 * Wraps Azure Blob Storage for a container name plus a blob path: building attachment paths,
 * deleting one blob or every blob under a prefix, downloading into memory or as a stream,
 * uploading, copying, making URLs and checking existence. Each operation builds a fresh service
 * client from the configured connection string, so the only state kept between calls is the
 * options read at construction. It also handles UploadPublicFileCommand through MediatR. That
 * handler builds a "content-{code}/{name}" path, rejects "." and ".." segments, uploads through
 * UploadBlob and returns an error value rather than throwing.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using LanguageExt;
using MediatR;
using Microsoft.Extensions.Options;
using Serilog;
using Renbevia.Shared.Configuration;
using Renbevia.Shared.Validation;
using static LanguageExt.Prelude;

namespace Renbevia.Shared
{
    internal partial class BlobStorageHelper : IRequestHandler<UploadPublicFileCommand,
        Either<Err<UploadPublicFileError>, UploadPublicFileResult>>, IBlobStorageHelper
    {
        private readonly BlobOptions _blobOptions;

        public BlobStorageHelper(IOptions<BlobOptions> blobOptions)
        {
            // The options are read once here, so later changes to BlobOptions do not reach an
            // instance that already exists.
            _blobOptions = blobOptions.Value;
        }

        /// <summary>
        /// Get the reference to the storage account
        /// </summary>
        /// <returns>BlobServiceClient</returns>
        private BlobServiceClient GetStorageAccount()
        {
            // A new client is built on every call, so each operation pays the cost of parsing the
            // connection string.
            return new BlobServiceClient(_blobOptions.BlobConnectionString);
        }

        /// <summary>
        /// Get reference to a blob container
        /// </summary>
        /// <param name="containerName">Blob container name</param>
        /// <returns>BlobContainerClient</returns>
        private BlobContainerClient GetBlobContainer(string containerName)
        {
            var serviceClient = GetStorageAccount();
            return serviceClient.GetBlobContainerClient(containerName);
        }

        public string GetAttachmentPath(int applicationId, int entityTypeId, Guid guid,
            string fileName)
        {
            // For example (3, 7, g, "a.pdf") gives "3/7/g/a.pdf". GetBlobBlockPath(3, 7, g) gives
            // that same path without the file name, so it can serve as the prefix for
            // DeleteBlobBlock.
            return $"{applicationId}/{entityTypeId}/{guid}/{fileName}";
        }

        public string GetBlobBlockPath(int applicationId, int entityTypeId, Guid guid)
        {
            return $"{applicationId}/{entityTypeId}/{guid}";
        }

        public async Task DeleteBlob(string containerName, string fileName)
        {
            try
            {
                var containerClient = GetBlobContainer(containerName);
                var blobClient = containerClient.GetBlobClient(fileName);
                // A blob that does not exist is a no-op here; a missing container is swallowed by
                // the catch below, so neither case throws.
                await blobClient.DeleteIfExistsAsync();
            }
            catch (Azure.RequestFailedException ex) when (ex.ErrorCode ==
                                                          "ContainerNotFound")
            {
            }
        }

        public async Task DeleteBlobBlock(string containerName, string blockPath)
        {
            try
            {
                var containerClient = GetBlobContainer(containerName);

                // The listing matches by name prefix, and each match is deleted with its own
                // request, so a large block costs one round trip per blob.
                await foreach (BlobItem item in containerClient.GetBlobsAsync(
                                   prefix: blockPath))
                {
                    var blob = containerClient.GetBlobClient(item.Name);
                    await blob.DeleteIfExistsAsync();
                }
            }
            catch (Azure.RequestFailedException ex) when (ex.ErrorCode ==
                                                          "ContainerNotFound")
            {
            }
        }

        public async Task<byte[]> GetBlobContent(string containerName, string fileName)
        {
            try
            {
                var containerClient = GetBlobContainer(containerName);
                BlobClient blobClient = containerClient.GetBlobClient(fileName);

                using var stream = new MemoryStream();
                // The whole blob is buffered in memory before the array is returned.
                await blobClient.DownloadToAsync(stream);

                return stream.ToArray();
            }
            catch (Azure.RequestFailedException ex) when (ex.Status == 404) // BlobNotFound
            {
                // A 404 becomes null; any other storage failure still propagates to the caller.
                return null;
            }
        }

        public async Task<(Stream, string)> GetBlobStream(string containerName, string fileName)
        {
            try
            {
                var containerClient = GetBlobContainer(containerName);
                BlobClient blobClient = containerClient.GetBlobClient(fileName);

                var response = await blobClient.DownloadStreamingAsync();

                var contentType = response.Value.Details.ContentType ?? "application/octet-stream";

                // The returned content stream stays open and is owned by the caller, who must
                // dispose it.
                return (response.Value.Content, contentType);
            }
            catch (Azure.RequestFailedException ex)
                when (ex.Status == 404) // BlobNotFound
            {
                return (null, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to get blob stream for file {FileName}", fileName);
                // Unlike the 404 path, any other failure is logged, yet both return (null, null),
                // so callers cannot tell the two cases apart.
                return (null, null);
            }
        }

        public async Task<string> UploadBlob(string containerName, string fileName, Stream stream,
            string contentType)
        {
            // A retry after creating the container reads the stream again from the same start.
            var start = stream.CanSeek ? stream.Position : 0;
            // The lambda may run more than once, so everything it needs is rebuilt inside it.
            return await WithContainerRetry(containerName, async (container) =>
            {
                if (stream.CanSeek) stream.Position = start;
                BlobClient blobClient = container.GetBlobClient(fileName);

                BlobHttpHeaders? headers = new()
                {
                    ContentType = contentType
                };

                // If the blob already exists, this overload fails rather than overwriting it.
                await blobClient.UploadAsync(stream, headers);

                // The URL returned is the plain blob URI, with no SAS token.
                return blobClient.Uri.ToString();
            });
        }

        public async Task CopyBlob(string sourceContainerName, string sourceFileName,
            string destinationContainerName, string destinationFileName)
        {
            // The source client is created outside the lambda, so only the destination side is
            // rebuilt when the lambda reruns.
            var sourceContainerClient = GetBlobContainer(sourceContainerName);
            BlobClient sourceBlob = sourceContainerClient.GetBlobClient(sourceFileName);

            await WithContainerRetry(destinationContainerName, async (destinationContainer) =>
            {
                BlobClient destinationBlob = destinationContainer.GetBlobClient(destinationFileName);
                CopyFromUriOperation copyOperation = await destinationBlob.StartCopyFromUriAsync(sourceBlob.Uri);
                // The copy is done on the server from the source URI, and this waits until the
                // service reports that it has finished. The true returned below is thrown away.
                await copyOperation.WaitForCompletionAsync();

                return true;
            });
        }

        public string GetBlobUrl(string containerName, string fileName)
        {
            var serviceClient = GetStorageAccount();
            var blobContainerClient = serviceClient.GetBlobContainerClient(containerName);
            var blobClient = blobContainerClient.GetBlobClient(fileName);

            // The URL is built locally from the connection string; no request is made and the blob
            // need not exist.
            return blobClient.Uri.ToString();
        }

        public string GetUploadUrl(string containerName, string fileName, TimeSpan timeSpan)
        {
            var containerClient = GetBlobContainer(containerName);
            var blobClient = containerClient.GetBlobClient(fileName);

            var sasBuilder = new BlobSasBuilder
            {
                BlobContainerName = containerClient.Name,
                Resource           = "b", // b for blob, c for blob container
                BlobName           = fileName,
                ExpiresOn          = DateTimeOffset.UtcNow.Add(timeSpan),
            };

            sasBuilder.SetPermissions(BlobContainerSasPermissions.Write|
                                      BlobContainerSasPermissions.Create);
            // GenerateSasUri needs the client to hold a shared key credential, so the connection
            // string must include an account key. The URL allows only write and create on this one
            // blob until UtcNow plus timeSpan.
            return blobClient.GenerateSasUri(sasBuilder).ToString();
        }

        public async Task<bool> CheckBlobExists(string containerName, string fileName)
        {
            var containerClient = GetBlobContainer(containerName);
            var blobClient = containerClient.GetBlobClient(fileName);
            // Response<bool> converts implicitly to bool here.
            return await blobClient.ExistsAsync();
        }

        public async Task<Either<Err<UploadPublicFileError>, UploadPublicFileResult>> Handle(
            UploadPublicFileCommand command, CancellationToken cancellationToken)
        {
            try
            {
                var       stream       = new MemoryStream(command.FileContents);
                // For example, ApplicationCode "abc" with FileName "logo.png" gives
                // "content-abc/logo.png".
                var       filePath     = $"content-{command.ApplicationCode}/{command.FileName}";

                if (HasRelativeSegment(filePath))
                {
                    // The check runs on the combined path, so a FileName such as "../x" is refused
                    // before any upload.
                    return Err.Create(UploadPublicFileError.Unknown, "Invalid file name", [nameof(command.FileName)]);
                }

                var       blobUrl      = await UploadBlob(IBlobStorageHelper.PUBLIC_FILES_CONTAINER, filePath, stream, command.ContentType);

                return new UploadPublicFileResult(PublicAccessUrl(blobUrl, filePath));
            }
            catch (Exception ex)
            {
                // Any exception, storage errors included, becomes an Unknown error that carries
                // the exception message.
                return Err.Create(UploadPublicFileError.Unknown, ex.Message, [nameof(command.FileContents)]);
            }
        }

        private static bool HasRelativeSegment(string path)
        {
            // Both separators are checked. "content-a/../b" is rejected, while "a..b" passes
            // because it is not a whole segment.
            return path.Split('/', '\\').Any(segment => segment == "." || segment == "..");
        }

        private static string PublicAccessUrl(string blobUrl, string filePath)
        {
            if (blobUrl.StartsWith("https://devstorage.blob.example/"))
            {
                return blobUrl;
            }

            // For the "content-abc/logo.png" example, any URL without that prefix gives
            // "/content-abc/logo.png", a root-relative path rather than the storage URL.
            return "/" + filePath;
        }
    }
}
