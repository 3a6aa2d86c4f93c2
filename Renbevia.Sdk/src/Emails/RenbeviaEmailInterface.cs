using System.Web;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using Renbevia.Sdk.Auth;
using Renbevia.Sdk.HttpWrappers;

namespace Renbevia.Sdk.Emails;

/// <summary>
/// A Renbevia integration for the Renbevia Email API. This allows you to send emails and email templates through Renbevia's
/// configured SMTP servers. You can also add attachments to an email, which are delivered alongside the main message.
/// </summary>
public class RenbeviaEmailInterface
{
    private readonly SdkApiOptions _clientOptions;
    private readonly IHttpClientWrapperFactory _httpClientFactory;

    public RenbeviaEmailInterface(IOptions<SdkApiOptions> clientOptions, IHttpClientFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = new HttpClientFactoryWrapper(httpClientFactory);
    }

    /// <summary>
    /// Takes a wrapper factory as is, with no IHttpClientFactory behind it.
    /// </summary>
    internal RenbeviaEmailInterface(IOptions<SdkApiOptions> clientOptions, IHttpClientWrapperFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = httpClientFactory;
    }

    private IHttpClientWrapper GetClient()
    {
        var httpClient = _httpClientFactory.CreateClient();
        // The requests below build absolute URIs, so this base address only applies to relative
        // ones.
        httpClient.SetBaseAddress(new Uri(_clientOptions.ApiDomain));
        return httpClient;
    }

    /// <summary>
    /// Render a template on Dorlalor using the specified view model to produce a final string output.
    /// </summary>
    /// <param name="loginMethod">a logged in Renbevia user credentials</param>
    /// <param name="templateName">the name of the template to render, for example 'reset-password'</param>
    /// <param name="viewModel">the view model to apply to the template to replace variables. It must be JSON serialisable</param>
    /// <returns>the rendered template</returns>
    public async Task<string?> RenderTemplate(RenbeviaLoginMethod loginMethod, string templateName, object viewModel)
    {
        using var client = GetClient();

        var query = HttpUtility.ParseQueryString(string.Empty);
        query.Add("templateName", templateName);

        // Path replaces any path in ApiDomain, so only its scheme, host and port carry over. The
        // query collection URL-encodes the name, e.g. 'reset password' becomes
        // templateName=reset+password.
        var builder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/templates/render",
            Query = query.ToString() ?? string.Empty
        };

        using var req = new HttpRequestMessage(HttpMethod.Post, builder.Uri);
        req.Content = new NewtonsoftJsonContent(viewModel);
        loginMethod.Apply(req);
        using var renderTemplateRes = await client.SendAsync(req);
        // Read before the status check so a failed body can be logged.
        var content = await renderTemplateRes.Content.ReadAsStringAsync();
        if (renderTemplateRes.StatusCode == System.Net.HttpStatusCode.OK)
        {
            return content;
        }

        Log.Error("Rendering template failed, status code = {StatusCode}, content = {Content}",
            renderTemplateRes.StatusCode, content);
        // Null means the render failed; the details go only to the log.
        return null;
    }

    /// <summary>
    /// Send an email to one or more recipients
    /// </summary>
    /// <param name="loginMethod">a logged in Renbevia user credentials</param>
    /// <param name="message">the message to send, including all attachments</param>
    /// <returns>the result of sending the email. This will not determine whether the email is delivered, only whether it was accepted for delivery</returns>
    public async Task<SendEmailResult> SendEmail(RenbeviaLoginMethod loginMethod, EmailMessage message)
    {
        using var client = GetClient();

        var builder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = "/api/email/send",
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, builder.Uri);
        request.Content = new NewtonsoftJsonContent(message);
        loginMethod.Apply(request);

        using var response = await client.SendAsync(request);
        var content = await response.Content.ReadAsStringAsync();
        // Only 200 counts as accepted; any other status, including other 2xx codes, becomes an
        // Error.
        if (response.StatusCode != System.Net.HttpStatusCode.OK)
        {
            try
            {
                // An empty or "null" body deserializes to null, and the with expression then
                // throws, landing in the catch just as malformed JSON does.
                return JsonConvert.DeserializeObject<SendEmailResult.Error>(content) with
                {
                    StatusCode = response.StatusCode
                };
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to parse error response from Dorlalor");
                // Keeps the raw body as Message so the server's text is not lost.
                return new SendEmailResult.Error()
                {
                    StatusCode = response.StatusCode,
                    Message = content,
                    Code = "internal-error",
                    Key = "internal"
                };
            }
        }

        return new SendEmailResult.Success();
    }
}
