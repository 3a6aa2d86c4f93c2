/*
 * Handles one print command per actor instance. It downloads the image from the command's URL,
 * prints it scaled to fit a single page on the named printer, and replies to the sender with a
 * CommandFinished carrying either an empty success result or a failure message. It then stops
 * itself on every path.
 */
using System.Drawing.Printing;
using Akka.Actor;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.CommandActors.CommonActors;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.DriverlessActors;


/// <summary>
/// System.Drawing printing is only supported on Windows.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public class PrintActor : ReceiveActor, ICommandActor<PrintCommand>
{
    private readonly IHttpClientFactory _httpClientFactory;

    public PrintActor(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
        ReceiveAsync<PrintCommand>(Handle);
    }
    private async Task Handle(PrintCommand command)
    {
        var imageBytes = await DownloadImage(command.ImageUrl) ;
        
        // A null result covers both a non-success HTTP status and a failed request, so nothing is
        // printed.
        if (imageBytes == null)
        {
            Sender.Tell(new CommandFinished(command.MessageId, new FailedCommandResponse("Could not download image")));
            Context.Stop(Self);
            return;
        }

        try
        {
            var printDocument = new PrintDocument
            {
                PrinterSettings = new PrinterSettings
                {
                    PrinterName = command.Printer
                }
            };

            // No further pages are requested, so only one page is printed. That page is drawn from
            // a fresh decode of the downloaded bytes.
            printDocument.PrintPage += delegate(object _, PrintPageEventArgs eventArgs)
            {
                using var img = System.Drawing.Image.FromStream(new MemoryStream(imageBytes));
                var bounds = eventArgs.PageSettings.PrintableArea;
                // If the printer reports no printable area, the full page bounds are used instead.
                if (bounds.IsEmpty) bounds = eventArgs.PageBounds;

                var (x, y, scaledWidth, scaledHeight) = CalculateTopLeftPosition(img, bounds);

                eventArgs.Graphics!.DrawImage(img, x, y, scaledWidth, scaledHeight);
                
            };

            printDocument.Print();
            
            // This success reply is sent only after Print returns without throwing.
            Sender.Tell(new CommandFinished(command.MessageId, new EmptyResultCommandResponse()));
        }
        catch (Exception e)
        {
            Sender.Tell(new CommandFinished(command.MessageId, new FailedCommandResponse(e.Message)));
        }
        finally
        {
            // Stopping in finally ends the actor after either a success or a failure reply.
            Context.Stop(Self);
        }
    }

    public static (float XPosition, float YPosition, float ScaledWidth, float ScaledHeight)
        CalculateTopLeftPosition(System.Drawing.Image img, System.Drawing.RectangleF bounds)
    {
        // https://stackoverflow.com/questions/2750230/aspectfit-algorithm-for-uiview#2871899

        var ratioX = img.Width / bounds.Width;
        var ratioY = img.Height / bounds.Height;
        // Taking the larger ratio shrinks the image until both sides fit, keeping its aspect
        // ratio. For a 2000×1000 image in 800×600 bounds, the ratios are 2.5 and about 1.67, so
        // 2.5 wins. That gives 800×400 at (0, 100).
        var ratio = Math.Max(ratioX, ratioY);

        var scaledWidth = img.Width / ratio;
        var scaledHeight = img.Height / ratio;

        var topLeftX = (bounds.Width - scaledWidth) / 2f;
        var topLeftY = (bounds.Height - scaledHeight) / 2f;

        return (topLeftX, topLeftY, scaledWidth, scaledHeight);
    }

    /// <summary>
    /// Returns the response body, or null for a non-success status or any exception.
    /// </summary>
    private async Task<byte[]?> DownloadImage(string url)
    {
        var httpClient = _httpClientFactory.CreateClient();
        try
        {
            using var response = await httpClient.GetAsync(url);
            if (!response.IsSuccessStatusCode)
                return null;

            return await response.Content.ReadAsByteArrayAsync();
        }
        catch (Exception)
        {
            // An unreachable host or an invalid address is a failed download too.
            return null;
        }
    }
}
