/*
 * Defines three ways to authenticate an outgoing HttpRequestMessage, each overriding Apply to set
 * the Authorization header. Callers pick a subclass and pass it to request-building code, which
 * calls Apply once per request before sending. Each ToString masks the secret as "***" (or "null"
 * when empty) so the object can be logged.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Renbevia.Sdk.Auth;

public abstract class RenbeviaLoginMethod
{
    /// <summary>
    /// Overwrites any Authorization header already on the request, so only the last applied method
    /// takes effect.
    /// </summary>
    public abstract void Apply(HttpRequestMessage req);

    public class BearerToken : RenbeviaLoginMethod
    {
        private readonly string _bearerToken;

        public BearerToken(string bearerToken)
        {
            _bearerToken = bearerToken;
        }

        public override void Apply(HttpRequestMessage req)
        {
            // The token is sent as given, with no check for null or whitespace.
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
        }

        public override string ToString() =>
            "token:" + (string.IsNullOrEmpty(_bearerToken) ? "null" : "***");
    }

    public class ApiKey : RenbeviaLoginMethod
    {
        private readonly string _apiKey;

        public ApiKey(string apiKey)
        {
            _apiKey = apiKey;
        }

        public override void Apply(HttpRequestMessage req)
        {
            // Uses the custom scheme name "ApiKey" followed by the raw key.
            req.Headers.Authorization = new AuthenticationHeaderValue("ApiKey", _apiKey);
        }

        public override string ToString() =>
            "apikey :" + (string.IsNullOrEmpty(_apiKey) ? "null" : "***");
    }

    public class UsernamePassword : RenbeviaLoginMethod
    {
        private readonly string _username;
        private readonly string _password;

        public UsernamePassword(string username, string password)
        {
            _username = username;
            _password = password;
        }

        public override void Apply(HttpRequestMessage req)
        {
            // Encodes "username:password" as UTF-8 then Base64; for example "a" and "b" become
            // "a:b" and then "YTpi".
            req.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(_username + ":" + _password)));
        }

        /// <summary>
        /// The username is printed in clear; only the password is masked.
        /// </summary>
        public override string ToString() =>
            "username: " + _username + ", password :" + (string.IsNullOrEmpty(_password) ? "null" : "***");
    }
}
