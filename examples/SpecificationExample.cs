/*
 * Runs the match command: parses the entity JSON into a single-entity source, deserializes the
 * specification through SpecificationJsonConverter, prints whether the entity matches, then
 * resolves the specification and prints its simplified form or the resolution error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification;
using Renbevia.Modules.Specification.Dtos;

/// <summary>
/// Renbevia.Modules.Specification: `match '&lt;entity json&gt;' '&lt;spec json with $type&gt;'`
/// prints whether the entity matches and the resolved, simplified specification.
/// </summary>
static class SpecificationExample
{
    public static Task<int> Match(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: match '<entity json>' '<spec json with $type>'");
            return Task.FromResult(2);
        }

        var source = new SingleJsonSpecificationSource(JObject.Parse(args[0]));
        var spec = JsonConvert.DeserializeObject<SpecificationBase>(args[1], new SpecificationJsonConverter())!;
        Console.WriteLine($"matches:  {source.Matches(spec)}");
        // The exit code follows resolution, not matching: 0 when ToResolved succeeds and 1 when it
        // yields an error, while a wrong argument count returns 2 earlier.
        return Task.FromResult(spec.ToResolved().Match(
            Right: resolved => { Console.WriteLine($"resolved: {resolved.Simplify()}"); return 0; },
            Left: error => { Console.WriteLine($"resolved: {error}"); return 1; }));
    }
}
