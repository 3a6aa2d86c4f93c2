/*
 * Turns invalid ASP.NET Core model state into a JSON-shaped object that maps each invalid entry's
 * key, camel-cased, to an array of its error messages. It returns null when the state is valid.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Renbevia.Shared.Services.Implementations;

public static class ModelStateResponseHelper
{
    public static object ToJson(this ModelStateDictionary modelState)
    {
        if (modelState.IsValid)
        {
            return null;
        }

        var modelObject = new Dictionary<string, object>();

        foreach (var (key, value) in modelState)
        {
            if (value.ValidationState == ModelValidationState.Invalid)
            {
                modelObject[key] = value.Errors.Select(x => x.ErrorMessage).ToArray();
            }
        }

        var resolver = new DefaultContractResolver
        {
            NamingStrategy = new CamelCaseNamingStrategy
            {
                ProcessDictionaryKeys = true
            }
        };

        var json = JsonConvert.SerializeObject(modelObject, new JsonSerializerSettings
        {
            ContractResolver = resolver
        });

        // Round-tripping through a JSON string applies the camel-case naming to the dictionary
        // keys, e.g. "Email" becomes "email", and returns a JObject rather than the dictionary
        // itself.
        return JsonConvert.DeserializeObject(json);
    }
}
