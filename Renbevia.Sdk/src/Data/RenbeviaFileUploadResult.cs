/*
 * Describes an uploaded file by name and URL; ToString shows only the URL.
 */
namespace Renbevia.Sdk.Data;

public class RenbeviaFileUploadResult
{
    public string FileName { get; set; }
    public string FileUrl { get; set; }

    public override string ToString() =>
        $"File {FileUrl}";
}
