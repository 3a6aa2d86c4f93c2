/*
 * Gateway contract in which each call takes a login method: send a JSON message for a user, then
 * register a callback for that message id or poll its result.
 */
using Newtonsoft.Json.Linq;
using Renbevia.Sdk.Auth;
using System.Threading.Tasks;

namespace Renbevia.Sdk.Gateway
{
    public interface ITalneRiaInterface
    {
        Task<SendMessageResult> SendMessage(RenbeviaLoginMethod loginMethod, string userId, JObject message);
        Task<RegisterCallbackResult> RegisterPetriCallback(RenbeviaLoginMethod loginMethod, int messageId, string netName, string placeName);
        Task<PollResult> PollResult(RenbeviaLoginMethod loginMethod, int messageId);
    }
}
