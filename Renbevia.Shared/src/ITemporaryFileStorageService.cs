namespace Renbevia.Shared;

/// <summary>
/// Interface for IFileStorageService-like service for temporary files
/// These files are stored in the storage account, in a container separate from the persistent files
/// The container is cleared of all older files every day
///
/// Accessing these files is controlled by access tokens
/// Access tokens must be generated with the specific application's identifier
/// </summary>
public interface ITemporaryFileStorageService {
    /// <summary>
    /// Generates a new access token for the specified application
    /// </summary>
    /// <param name="applicationId">The identifier of the application</param>
    FileUploadToken GenerateAccessToken(int applicationId);

    /// <summary>
    /// Verifies if a provided <see cref="FileUploadToken" /> is valid and can be used to upload files
    /// An upload token can only be used to upload files for the specific application, reading and writing is not possible
    /// </summary>
    bool ValidateAccessToken(string token);

    /// <summary>
    /// Uploads a file to the storage account with the specified content type
    /// </summary>
    /// <param name="token">The sas token for the app that the file will be uploaded for</param>
    /// <param name="fileName">The name of the file</param>
    /// <param name="stream">The stream of the file</param>
    /// <param name="contentType">The content type of the file</param>
    Task UploadFileAsync(string token, string fileName, Stream stream, string contentType);

    /// <summary>
    /// Downloads the stream and the content type of a specific file from the storage account
    /// </summary>
    Task<(Stream, string)> DownloadFileAsync(string token, string fileName);

    /// <summary>
    /// Deletes all files from the storage account and refreshes the upload sas token
    /// </summary>
    Task CleanupAsync();
}
