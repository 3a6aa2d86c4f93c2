/*
 * Groups message name strings by direction. They are const fields, so each value is copied into
 * referencing assemblies when those are compiled, and a changed value reaches them only after they
 * are recompiled.
 */
namespace TalneRia.Shared;

public static class MessageNames
{
    public static class ClientToServer
    {
        /// <summary>
        /// The value carries a V2 suffix that the field name lacks.
        /// </summary>
        public const string EXTENDED_HEALTH_CHECK = "ExtendedHealthCheckV2";
        public const string MESSAGE_RECEIVED = "MessageReceived";
        public const string SUBMIT_COMMAND_RESULT = "SubmitCommandResult";
        public const string STREAM_COMMAND_RESULT = "StreamCommandResult";
        public const string COMMAND_HEARTBEAT = "CommandHeartbeat";
    }

    public static class ServerToClient
    {
        public const string MESSAGE = "Message";
        public const string START_WEBRTC_CONNECTION = "StartWebRtcConnection";
        public const string ADD_BROWSER_WEBRTC_CANDIDATE = "AddBrowserWebRtcCandidate";
        /// <summary>
        /// The value contains Gateway while the field name omits it.
        /// </summary>
        public const string POLL_GATEWAY_RTC_CANDIDATES = "PollGatewayWebRtcCandidates";
        public const string POLL_STREAM = "PollStream";
    }
}
