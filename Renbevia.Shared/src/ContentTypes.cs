/*
 * Maps file extensions to MIME types through a static dictionary built from ContentType records,
 * with PDF and octet-stream also exposed as named entries.
 */
namespace Renbevia.Shared
{
    /// <summary>
    /// Extension keeps its leading dot, as in ".pdf", and the record compares by value.
    /// </summary>
    public record ContentType(string Extension, string MimeType);

    public static class ContentTypes
    {
        /// <summary>
        /// Static field initializers run in textual order. These two must stay above
        /// MimeTypeByExtension; if they came after it, the array would hold nulls and ToDictionary
        /// would throw while the type is being initialized.
        /// </summary>
        public static ContentType Pdf = new (".pdf", "application/pdf");
        public static ContentType OctetStream = new (".bin", "application/octet-stream");
        
        /// <summary>
        /// ToDictionary throws on a repeated extension, so each key may appear only once, while
        /// MIME types may repeat, as ".jpg" and ".jpeg" do. Lookups use the default case-sensitive
        /// comparer, so ".PDF" is not found.
        /// </summary>
        public static Dictionary<string, string> MimeTypeByExtension = new []
        {
            Pdf,
            OctetStream,
            new (".txt", "text/plain"),
            new (".csv", "text/csv"),
            new (".ics", "text/calendar"),
            new (".json", "application/json"),
            new (".xml", "application/xml"),
            new (".doc", "application/msword"),
            new (".docx",
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document"),
            new (".xls", "application/vnd.ms-excel"),
            new (".xlsx",
                "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"),
            new (".ppt", "application/vnd.ms-powerpoint"),
            new (".pptx",
                "application/vnd.openxmlformats-officedocument.presentationml.presentation"),
            new (".png", "image/png"),
            new (".jpg", "image/jpeg"),
            new (".jpeg", "image/jpeg"),
            new (".gif", "image/gif"),
            new (".bmp", "image/bmp"),
            new (".tiff", "image/tiff"),
            new (".tif", "image/tiff"),
            new (".svg", "image/svg+xml"),
            new (".webp", "image/webp"),
            new (".zip", "application/zip"),
            new (".7z", "application/x-7z-compressed"),
            new (".rar", "application/x-rar-compressed"),
            new (".tar", "application/x-tar"),
            new (".mp3", "audio/mpeg"),
            new (".mp4", "video/mp4"),
            new (".webm", "video/webm"),
            new (".avi", "video/x-msvideo"),
            new (".mpeg", "video/mpeg"),
            new (".mpg", "video/mpeg"),
            new (".mkv", "video/x-matroska"),
            new (".js", "application/javascript"),
            new (".mjs", "application/javascript"),
            new (".css", "text/css"),
            new (".html", "text/html"),
            new (".htm", "text/html"),
            new (".woff", "font/woff"),
            new (".woff2", "font/woff2"),
            new (".ttf", "font/ttf"),
            new (".eot", "application/vnd.ms-fontobject"),
            new (".map", "application/json"),
        }.ToDictionary(x => x.Extension, x => x.MimeType);
    }
}
