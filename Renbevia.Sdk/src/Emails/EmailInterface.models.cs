using System.Net;

namespace Renbevia.Sdk.Emails;

/// <summary>
/// an email message
/// </summary>
public sealed record EmailMessage
{
    /// <summary>
    /// Leaves To, Subject and Body null; set them with an object initializer before sending.
    /// </summary>
    public EmailMessage()
    {
    }

    public EmailMessage(string to)
    {
        // Wraps the single address in a one-element sequence; Cc and Bcc stay null unless set.
        To = [to];
    }

    /// <summary>
    /// The addresses to send the message to
    /// </summary>
    public IEnumerable<string> To { get; init; } = null!;

    /// <summary>
    /// The addresses to carbon copy on this email (copies that everyone can see)
    /// </summary>
    public IEnumerable<string>? Cc { get; init; }

    /// <summary>
    /// The addresses to blind carbon copy on this email (copies hidden from the To and Cc recepients)
    /// </summary>
    public IEnumerable<string>? Bcc { get; init; }

    /// <summary>
    /// The subject of the email message
    /// </summary>
    public string Subject { get; init; } = null!;

    /// <summary>
    /// The body of the email message, either simple text or a template followed by a model
    /// </summary>
    public EmailBody Body { get; init; } = null!;

    /// <summary>
    /// The attachments to send with the email
    /// </summary>
    public IEnumerable<EmailAttachment>? Attachments { get; init; }

    /// <summary>
    /// The address that should be shown as the message sender. Some SMTP servers will require that this is a valid email address, or match the Renbevia API key
    /// </summary>
    public string? From { get; init; }
}
/// <summary>
/// an attachment to include with an email
/// </summary>
public sealed record UrlEmailAttachment(string Url, string? Name = null) : EmailAttachment(Name)
{
}
/// <summary>
/// an attachment to include with an email
/// </summary>
/// <param name="Name">Optionally set a custom filename for the attachment; will default to the filename of the Uri otherwise</param>
public abstract record EmailAttachment(string? Name = null)
{
}

/// <summary>
/// the body of an email message
/// </summary>
public abstract record EmailBody;

/// <summary>
/// the body of an email message as a string
/// </summary>
/// <param name="Body">the raw text to send</param>
public sealed record StringEmailBody(string Body) : EmailBody;

/// <summary>
/// the body of an email message as a template with a provided view model
/// </summary>
/// <param name="Name">the name of the template to load, for example 'reset-password'</param>
/// <param name="Model">any view model object that will be passed to the template; the view model should be JSON serialisable</param>
public sealed record TemplateEmailBody(string Name, object Model) : EmailBody;

/// <summary>
/// the result of sending a message
/// </summary>
public abstract record SendEmailResult
{
    /// <summary>
    /// The message was sent to Dorlalor successfully, indicating that Dorlalor will attempt to deliver this message now
    /// </summary>
    public sealed record Success : SendEmailResult;

    /// <summary>
    /// There was a problem sending the message to Dorlalor, it was not sent
    /// </summary>
    /// <param name="StatusCode">the HTTP status code that was returned</param>
    /// <param name="Code">the error code that was returned</param>
    /// <param name="Key">a short hand key/slug for the error, for example 'user'</param>
    /// <param name="Message">a human readable explanation of the error</param>
    public sealed record Error : SendEmailResult
    {
        /// <summary>
        /// Not taken from the response body: SendEmail overwrites it with the HTTP status after
        /// parsing, so a StatusCode field in the JSON has no effect.
        /// </summary>
        public HttpStatusCode StatusCode { get; init; }
        public string? Code { get; init; }
        public string? Key { get; init; }
        public string? Message { get; init; }

        /// <summary>
        /// Code and Key are not included; only the status and Message appear.
        /// </summary>
        public override string ToString()
        {
            return $"HTTP status {StatusCode}: {Message}";
        }
    }
}
