/*
 * HTTP body holding any object serialized by Newtonsoft.Json as UTF-8 application/json.
 */
using Newtonsoft.Json;
using System.Text;

namespace Renbevia.Sdk;

public class NewtonsoftJsonContent : StringContent
{
    public NewtonsoftJsonContent(object data) : base(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json")
    { }
}
