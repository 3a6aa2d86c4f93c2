using TalneRia.Shared;
using TalneRia.Shared.FileManagement;

/// <summary>
/// TalneRia.Shared: validates a file-operation string (`file-ops rwa [newPath]`) and prints the
/// message formats of a client version (`version 1.9`).
/// </summary>
static class TalneRiaSharedExample
{
    public static Task<int> FileOps(string[] args)
    {
        // Starts as the empty flag set, so a missing or empty first argument reaches validation
        // with no operations instead of failing here.
        var operations = (ManageFileOperation)0;
        foreach (var c in args.ElementAtOrDefault(0) ?? "")
        {
            var operation = ManageFileValidation.ParseOperationChar(c);
            if (operation is null)
            {
                Console.WriteLine($"unknown operation '{c}'");
                return Task.FromResult(1);
            }
            // Operations are OR-ed together, so a repeated letter such as "rr" gives the same set
            // as "r".
            operations |= operation.Value;
        }

        // The new path is null when no second argument is given.
        return Task.FromResult(ManageFileValidation.ValidateOperations(operations, args.ElementAtOrDefault(1)).Match(
            Right: _ => { Console.WriteLine($"valid: {operations}"); return 0; },
            Left: err => { Console.WriteLine($"invalid: {err.Code} {err.Message}"); return 1; }));
    }

    public static Task<int> Version(string[] args)
    {
        var version = args.ElementAtOrDefault(0) ?? "";
        if (!ClientVersionSupport.ValidateVersionString(version))
        {
            Console.WriteLine($"invalid version '{version}'");
            return Task.FromResult(1);
        }

        var support = ClientVersionSupport.FromVersion(version);
        Console.WriteLine($"message format: {support.MessageFormat}, result format: {support.SubmitCommandResultResponseFormat}");
        return Task.FromResult(0);
    }
}
