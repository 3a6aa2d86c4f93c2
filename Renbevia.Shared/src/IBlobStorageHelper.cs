/*
 * Declares the blob storage operations that callers use: building attachment paths and blob URLs,
 * uploading, reading, streaming, checking and deleting blobs addressed by container and file name,
 * and deleting a block of blobs by path. It also fixes the names of two containers as constants.
 */
namespace Renbevia.Shared;

public interface IBlobStorageHelper
{
    public const string ATTACHMENTS_CONTAINER = "attachments";

    public const string PUBLIC_FILES_CONTAINER = "$web";

    string GetAttachmentPath(int applicationId, int entityTypeId, Guid guid, string fileName);

    string GetBlobUrl(string containerName, string fileName);

    string GetUploadUrl(string containerName, string fileName, TimeSpan timeSpan);

    Task<string> UploadBlob(string containerName, string fileName, Stream stream, string contentType);

    Task DeleteBlob(string containerName, string fileName);

    Task<byte[]> GetBlobContent(string containerName, string fileName);

    Task<(Stream Stream, string ContentType)> GetBlobStream(string containerName, string fileName);

    Task<bool> CheckBlobExists(string containerName, string fileName);

    string GetBlobBlockPath(int applicationId, int entityTypeId, Guid guid);

    Task DeleteBlobBlock(string containerName, string blockPath);
}
