namespace TalneRia.Client.Commands;

public class ListPrintersCommand : CommandBase;

public record ListPrintersResult(string[] Printers) : ResultCommandResponseBase;

/// <summary>
/// Downloads the image at ImageUrl and prints it, fitted to the page, on Printer.
/// </summary>
public class PrintCommand : CommandBase
{
    public string ImageUrl { get; set; } = "";
    public string Printer { get; set; } = "";
}
