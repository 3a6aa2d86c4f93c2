using Azure;
using Azure.Storage.Blobs;

namespace Renbevia.Shared
{
    internal partial class BlobStorageHelper
    {
        /// <summary>
        /// Runs the action on the named container. When it fails because the container does not
        /// exist, the container is created and the action runs once more.
        /// </summary>
        private async Task<T> WithContainerRetry<T>(string containerName,
            Func<BlobContainerClient, Task<T>> action)
        {
            var container = GetBlobContainer(containerName);
            try
            {
                return await action(container);
            }
            catch (RequestFailedException ex) when (ex.ErrorCode == "ContainerNotFound")
            {
                await container.CreateIfNotExistsAsync();
                return await action(container);
            }
        }
    }
}
