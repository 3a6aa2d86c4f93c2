using System;

namespace TalneRia.Shared
{
    /// <summary>
    /// Maps a client version string to the message and result-report formats the client
    /// understands.
    /// </summary>
    public class ClientVersionSupport
    {
        private ClientVersionSupport(
            MessageFormat messageFormat,
            SubmitCommandResultResponseFormat submitCommandResultResponseFormat)
        {
            MessageFormat = messageFormat;
            SubmitCommandResultResponseFormat = submitCommandResultResponseFormat;
        }

        public MessageFormat MessageFormat { get; }

        public SubmitCommandResultResponseFormat
            SubmitCommandResultResponseFormat { get; }

        /// <summary>
        /// Returns true only if there are at least two dot-separated parts and the first two parse
        /// as int. For example, "2.5" passes, and "3" and "a.1" fail.
        /// </summary>
        public static bool ValidateVersionString(string version)
        {
            var versionParts =
                version.Split('.');

            if(versionParts.Length < 2)
            {
                return false;
            }

            return int.TryParse(versionParts[0], out _)
                && int.TryParse(versionParts[1], out _);
        }

        /// <summary>
        /// Call ValidateVersionString first, because int.Parse throws on input it rejects. Only
        /// major 1 gets String and StatusOnly. Every other major, including 0, gets Json and Full.
        /// For example, "1.9" gives String and StatusOnly, and "2.0" gives Json and Full.
        /// </summary>
        public static ClientVersionSupport FromVersion(string version)
        {
            var versionParts =
                version.Split('.');

            var majorVersion = int.Parse(versionParts[0]);
            var minorVersion = int.Parse(versionParts[1]);

            var messageFormat =
                majorVersion switch
                {
                    1 => Shared.MessageFormat.String,
                    _ => Shared.MessageFormat.Json
                };

            var submitCommandResultResponseFormat =
                majorVersion switch
                {
                    1 => Shared.SubmitCommandResultResponseFormat.StatusOnly,
                    _ => Shared.SubmitCommandResultResponseFormat.Full
                };

            return new ClientVersionSupport(
                messageFormat,
                submitCommandResultResponseFormat);
        }
    }
}
