/*
 * A MediatR request that carries a file's name, bytes and content type under an application code.
 * Its handler answers with either a typed upload error or the public URL.
 */
using LanguageExt;
using MediatR;
using Renbevia.Shared.Validation;

namespace Renbevia.Shared;

public record UploadPublicFileCommand(string ApplicationCode, string FileName, byte[] FileContents, string ContentType)
  : IRequest<Either<Err<UploadPublicFileError>, UploadPublicFileResult>>;

public record UploadPublicFileResult(string PublicUrl);

/// <summary>
/// Mutable holder for a folder path, with a parameterless constructor.
/// </summary>
public class TemporaryFileAccessPayload
{
  public string? FolderPath { get; set; }

  public TemporaryFileAccessPayload()
  {
  }
}
