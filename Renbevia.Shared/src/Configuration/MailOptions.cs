/*
 * Plain holder of four settable mail strings; any value never assigned stays null.
 */
namespace Renbevia.Shared.Configuration;
public class MailOptions
{
    public string ServerPassword { get; set; }
    public string FromEmailAddress { get; set; }
    public string FromName { get; set; }
    public string SendToInstead { get; set; }
}
