/*
 * ClientDomain is the root for web links and ApiDomain the root for API requests.
 */
namespace Renbevia.Sdk;

public class SdkApiOptions
{
    public string ClientDomain { get; set; }
    public string ApiDomain { get; set; }

    public override string ToString()
    {
        return $"ClientDomain: {ClientDomain}, ApiDomain: {ApiDomain}";
    }
}
