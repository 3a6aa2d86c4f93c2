using Specification.Parser;

/// <summary>
/// Specification.Parser: `spec "&lt;text&gt;"` parses the text and prints the tree and the text
/// formatted back, or the parser's message.
/// </summary>
static class SpecificationParserExample
{
    public static async Task<int> Spec(string[] args)
    {
        var parsed = new SpecificationParser().ParseSpec(string.Join(" ", args));
        if (parsed.IsLeft)
        {
            Console.WriteLine($"error: {parsed.LeftToList().Single()}");
            return 1;
        }

        var spec = parsed.RightToList().Single();
        Console.WriteLine($"tree:      {spec}");
        Console.WriteLine($"formatted: {await new SpecificationFormatter().SpecificationToString(spec)}");
        return 0;
    }
}
