// One short example per library, picked by the first argument.
var examples = new Dictionary<string, Func<string[], Task<int>>>
{
    ["file-ops"] = TalneRiaSharedExample.FileOps,
    ["version"] = TalneRiaSharedExample.Version,
    ["spec"] = SpecificationParserExample.Spec,
    ["match"] = SpecificationExample.Match,
    ["blob"] = RenbeviaSharedExample.Blob,
    ["sdk"] = RenbeviaSdkExample.Sdk,
};

// A missing or unknown name prints the choices and exits with 2.
if (args.Length == 0 || !examples.TryGetValue(args[0], out var example))
{
    Console.Error.WriteLine($"usage: dotnet run --project examples -- <{string.Join("|", examples.Keys)}> [arguments]");
    return 2;
}

// The name is dropped, e.g. "spec a b" passes ["a", "b"].
return await example(args[1..]);
