/*
 * Maps single letters to file operation flags and checks that a requested flag set, target path,
 * line range and grep pattern fit together. Flags from ParseOperationChar can be ORed into the set
 * that ValidateOperations checks. ValidateOperations runs a fixed sequence of checks and returns
 * the first failure as an Err with a ManageFileValidationError code and message, or unit when
 * every check passes.
 */
using System.Text.RegularExpressions;
using LanguageExt;
using Renbevia.Shared.Validation;
using static LanguageExt.Prelude;

namespace TalneRia.Shared.FileManagement;

public static class ManageFileValidation
{
    /// <summary>
    /// Matching ignores case, so 'R' and 'r' both give Read; 'c' is Create and Copy is 'p'. Any
    /// other character yields null so the caller can reject it.
    /// </summary>
    public static ManageFileOperation? ParseOperationChar(char c) =>
        char.ToLowerInvariant(c) switch
        {
            'c' => ManageFileOperation.Create,
            'r' => ManageFileOperation.Read,
            'w' => ManageFileOperation.Write,
            'a' => ManageFileOperation.Append,
            'd' => ManageFileOperation.Delete,
            'l' => ManageFileOperation.List,
            'm' => ManageFileOperation.Move,
            'p' => ManageFileOperation.Copy,
            _ => null,
        };

    /// <summary>
    /// The checks run in order and the first failure is returned, so a request that breaks several
    /// rules reports only the earliest one. newPath is only inspected when Move or Copy is set, and
    /// a null line bound or pattern means it was not supplied.
    /// </summary>
    public static Either<Err<ManageFileValidationError>, Unit> ValidateOperations(
        ManageFileOperation operations,
        string? newPath,
        string? grepPattern = null,
        int? fromLine = null,
        int? toLine = null)
    {
        // An empty flag set would pass every later HasFlag test, so it is rejected here first.
        if (operations == 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "No operations specified");
        }

        if (operations.HasFlag(ManageFileOperation.Write) &&
            operations.HasFlag(ManageFileOperation.Append))
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "Write and Append are mutually exclusive");
        }

        // Masking out Delete leaves any other bits; nonzero means something else is set. Example:
        // Delete|Read is 17, and 17 & ~16 = 1, so it fails.
        if (operations.HasFlag(ManageFileOperation.Delete) &&
            (operations & ~ManageFileOperation.Delete) != 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "Delete is mutually exclusive with all operations");
        }

        // Same masking rule as Delete, applied to List.
        if (operations.HasFlag(ManageFileOperation.List) &&
            (operations & ~ManageFileOperation.List) != 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "List is mutually exclusive with all operations");
        }

        // Only Read may accompany Move: Move|Read is 65, which masks to 0 and passes, while
        // Move|Write is 68, which leaves 4 and fails.
        if (operations.HasFlag(ManageFileOperation.Move) &&
            (operations & ~ManageFileOperation.Move & ~ManageFileOperation.Read) != 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "Move can only be combined with Read");
        }

        if (operations.HasFlag(ManageFileOperation.Copy) &&
            (operations & ~ManageFileOperation.Copy & ~ManageFileOperation.Read) != 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "Copy can only be combined with Read");
        }

        // The checks above stop Move and Copy from being set together, so here either appears
        // alone or with Read, and both need a non-empty target path.
        if (operations.HasFlag(ManageFileOperation.Move) ||
            operations.HasFlag(ManageFileOperation.Copy))
        {
            if (string.IsNullOrEmpty(newPath))
            {
                return Err.Create(
                    ManageFileValidationError.InvalidNewPath,
                    "NewPath is required for Move and Copy operations");
            }
        }

        // Read may stand alone or pair with Append, Move or Copy. Read|Write is 5, which has extra
        // bits and none of those three, so it fails; Read|Append is 9 and passes.
        if (operations.HasFlag(ManageFileOperation.Read) &&
            (operations & ~ManageFileOperation.Read) != 0 &&
            !operations.HasFlag(ManageFileOperation.Append) &&
            !operations.HasFlag(ManageFileOperation.Move) &&
            !operations.HasFlag(ManageFileOperation.Copy))
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "Read can only be combined with Append, Move, or Copy operations");
        }

        // Line bounds only apply to reads and are rejected otherwise, even when their values are
        // valid.
        if ((fromLine.HasValue || toLine.HasValue) &&
            !operations.HasFlag(ManageFileOperation.Read))
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "FromLine and ToLine require the Read operation");
        }

        // Zero is rejected for either bound, while negative values get past these checks.
        if (fromLine.HasValue && fromLine.Value == 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidLineRange,
                "FromLine cannot be 0");
        }

        if (toLine.HasValue && toLine.Value == 0)
        {
            return Err.Create(
                ManageFileValidationError.InvalidLineRange,
                "ToLine cannot be 0");
        }

        // Order is compared only when both bounds have the same sign: from 5 to 3 fails, from -3
        // to -5 fails, and from 5 to -2 is not compared and passes.
        if (fromLine.HasValue && toLine.HasValue &&
            (fromLine.Value > 0) == (toLine.Value > 0) &&
            toLine.Value < fromLine.Value)
        {
            return Err.Create(
                ManageFileValidationError.InvalidLineRange,
                "ToLine must be >= FromLine");
        }

        // A non-null pattern needs Read and cannot be mixed with a line range.
        if (grepPattern is not null && !operations.HasFlag(ManageFileOperation.Read))
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "GrepPattern requires the Read operation");
        }

        if (grepPattern is not null &&
            (fromLine.HasValue || toLine.HasValue))
        {
            return Err.Create(
                ManageFileValidationError.InvalidOperations,
                "FromLine/ToLine and GrepPattern are mutually exclusive");
        }

        // The regex is built and discarded only to surface errors. The NonBacktracking engine
        // throws NotSupportedException for constructs it lacks, such as backreferences; only that
        // and ArgumentException become InvalidGrepPattern, and other exceptions propagate.
        if (grepPattern is not null)
        {
            try
            {
                _ = new Regex(grepPattern, RegexOptions.NonBacktracking);
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException)
            {
                return Err.Create(
                    ManageFileValidationError.InvalidGrepPattern,
                    $"GrepPattern is not a valid regular expression: {ex.Message}");
            }
        }

        // unit converts to the success side of the Either.
        return unit;
    }
}
