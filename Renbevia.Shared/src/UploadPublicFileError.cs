/*
 * Error kinds for public file uploads; only Unknown is defined.
 */
namespace Renbevia.Shared;

public enum UploadPublicFileError { Unknown }
