using TalneRia.Shared.FileManagement;
using static TalneRia.Shared.FileManagement.ManageFileOperation;

namespace TalneRia.Tests.TalneRiaShared;

public class ManageFileValidationTests
{
    [Fact]
    public void ParseOperationChar_reads_each_letter_case_insensitively()
    {
        // 'P' maps to Copy, so the operation letters are not always initials.
        Assert.Equal(Copy, ManageFileValidation.ParseOperationChar('P'));
        Assert.Equal(Create, ManageFileValidation.ParseOperationChar('c'));
        Assert.Null(ManageFileValidation.ParseOperationChar('x'));
    }

    /// <summary>
    /// Each invalid combination yields exactly one InvalidOperations error with this exact message.
    /// A zero value counts as no operations.
    /// </summary>
    [Theory]
    [InlineData((ManageFileOperation)0, "No operations specified")]
    [InlineData(Write | Append, "Write and Append are mutually exclusive")]
    [InlineData(Delete | Read, "Delete is mutually exclusive with all operations")]
    [InlineData(List | Read, "List is mutually exclusive with all operations")]
    [InlineData(Move | Create, "Move can only be combined with Read")]
    [InlineData(Copy | Write, "Copy can only be combined with Read")]
    [InlineData(Read | Write, "Read can only be combined with Append, Move, or Copy operations")]
    public void Each_operation_rule_gives_its_error(ManageFileOperation operations, string message)
    {
        var err = ManageFileValidation.ValidateOperations(operations, "new").LeftToList().Single();
        Assert.Equal(ManageFileValidationError.InvalidOperations, err.ErrorCode);
        Assert.Equal(message, err.Message);
    }

    [Theory]
    [InlineData(Read)]
    [InlineData(Read | Append)]
    [InlineData(Create | Write)]
    [InlineData(Move | Read)]
    [InlineData(Copy)]
    [InlineData(Delete)]
    public void Accepted_combinations_pass(ManageFileOperation operations)
    {
        Assert.True(ManageFileValidation.ValidateOperations(operations, "target").IsRight);
    }

    [Fact]
    public void Move_and_copy_need_a_new_path()
    {
        // An empty new path counts as missing for Move.
        var err = ManageFileValidation.ValidateOperations(Move, "").LeftToList().Single();
        Assert.Equal(ManageFileValidationError.InvalidNewPath, err.ErrorCode);
    }

    /// <summary>
    /// A line range needs Read. Zero is rejected at either end, and when both ends share a sign,
    /// from must not exceed to: 5..3 and -2..-5 both fail.
    /// </summary>
    [Theory]
    [InlineData(Write, 1, null, ManageFileValidationError.InvalidOperations)]
    [InlineData(Read, 0, null, ManageFileValidationError.InvalidLineRange)]
    [InlineData(Read, null, 0, ManageFileValidationError.InvalidLineRange)]
    [InlineData(Read, 5, 3, ManageFileValidationError.InvalidLineRange)]
    [InlineData(Read, -2, -5, ManageFileValidationError.InvalidLineRange)]
    public void Line_range_rules(ManageFileOperation operations, int? from, int? to, ManageFileValidationError code)
    {
        var err = ManageFileValidation.ValidateOperations(operations, null, null, from, to).LeftToList().Single();
        Assert.Equal(code, err.ErrorCode);
    }

    [Fact]
    public void Line_range_with_mixed_signs_is_not_ordered()
    {
        // Bounds of mixed sign are not compared, so 5..-1 passes.
        Assert.True(ManageFileValidation.ValidateOperations(Read, null, null, 5, -1).IsRight);
    }

    [Fact]
    public void Grep_pattern_rules()
    {
        // A grep pattern needs Read and cannot be combined with a line range. It must also
        // compile, and a lookahead is rejected even though it is valid .NET regex syntax.
        Assert.Equal("GrepPattern requires the Read operation",
            ManageFileValidation.ValidateOperations(Write, null, "a").LeftToList().Single().Message);
        Assert.Equal("FromLine/ToLine and GrepPattern are mutually exclusive",
            ManageFileValidation.ValidateOperations(Read, null, "a", 1).LeftToList().Single().Message);
        Assert.Equal(ManageFileValidationError.InvalidGrepPattern,
            ManageFileValidation.ValidateOperations(Read, null, "(").LeftToList().Single().ErrorCode);
        Assert.Equal(ManageFileValidationError.InvalidGrepPattern,
            ManageFileValidation.ValidateOperations(Read, null, "err(?=or)").LeftToList().Single().ErrorCode);
        Assert.True(ManageFileValidation.ValidateOperations(Read, null, "^err.*").IsRight);
    }
}
