using LanguageExt;
using Renbevia.Shared;
using Renbevia.Shared.Validation;
using static LanguageExt.Prelude;

namespace TalneRia.Tests.RenbeviaShared;

public class ErrTests
{
    public enum OrderError { ValidationFailed, Declined }
    public enum PaymentError { ValidationFailed, Declined }
    public enum OtherError { Missing }

    [Fact]
    public void Creates_appends_and_prints_errors()
    {
        var err = Err.Create(OrderError.Declined, "card declined", ["Lines", 2, "Qty"])
            .Append(Err.Create(OrderError.ValidationFailed, "bad qty"));

        // Status is the enum type name and the member name joined by "/".
        Assert.Equal("OrderError/Declined", err.Status);
        // Path segments are joined with dots, and an error without a path shows "General".
        // Appended errors follow on new lines indented by four spaces.
        Assert.Equal("[OrderError/Declined] [Lines.2.Qty] card declined\n    [OrderError/ValidationFailed] [General] bad qty", err.ToString());
        // The appended error is not nested in the JSON. It is the next entry in the flat "errors"
        // array.
        Assert.Equal("{\"errors\":[{\"errorCode\":\"Declined\",\"code\":\"Declined\",\"domain\":\"OrderError\",\"path\":[\"Lines\",2,\"Qty\"],\"message\":\"card declined\",\"context\":{},\"status\":\"OrderError/Declined\"}," +
                     "{\"errorCode\":\"ValidationFailed\",\"code\":\"ValidationFailed\",\"domain\":\"OrderError\",\"path\":[\"General\"],\"message\":\"bad qty\",\"context\":{},\"status\":\"OrderError/ValidationFailed\"}]}",
            err.ToJson());
    }

    [Fact]
    public void Create_defaults_and_flatten()
    {
        var a = Err.Create(OrderError.Declined, "a");
        var b = Err.Create(OrderError.Declined, "b");
        Assert.Equal(Err.Paths.General, a.Path);
        Assert.Empty(a.Context);
        // Each Create gets its own Context, so changing one error's context never changes
        // another's.
        Assert.NotSame(a.Context, b.Context);
        // A null message prints as "<empty>".
        Assert.Equal("[OrderError/Declined] [General] <empty>", (a with { Message = null! }).ToString());

        // Flatten lists nested errors depth-first (a, b, c) and strips their InnerErrors.
        var nested = a.Append(b.Append(Err.Create(OrderError.ValidationFailed, "c")));
        Assert.Equal(new[] { "a", "b", "c" }, nested.Flatten().Map(e => e.Message));
        Assert.All(nested.Flatten(), e => Assert.True(e.InnerErrors.IsEmpty));
    }

    [Fact]
    public void Is_and_Has_look_at_codes_of_the_same_enum_only()
    {
        // Is looks at the outer error only, and Has also looks at appended errors. A code from
        // another enum with the same member name never matches.
        var err = Err.Create(OrderError.Declined, "a").Append(Err.Create(OtherError.Missing, "b"));
        Assert.True(err.Is<OrderError>());
        Assert.True(err.Is(OrderError.Declined));
        Assert.False(err.Is(PaymentError.Declined));
        Assert.False(err.Is<OtherError>());
        Assert.True(err.Has<OtherError>());
        Assert.True(err.Has(OtherError.Missing));
        Assert.False(err.Has(OrderError.ValidationFailed));
    }

    [Fact]
    public void WithPathPrefix_prefixes_inner_errors_too()
    {
        // The prefix goes in front of the path of the outer error and of the appended one.
        var err = Err.Create(OrderError.Declined, "a", ["Qty"]).Append(Err.Create(OrderError.Declined, "b", ["Price"]))
            .WithPathPrefix(["Order", 1]);
        Assert.Equal(new object[] { "Order", 1, "Qty" }, err.Path);
        Assert.Equal(new object[] { "Order", 1, "Price" }, err.InnerErrors.Single().Path);
    }

    [Fact]
    public void MapCodeByName_maps_by_name_and_fails_without_a_match()
    {
        // Codes are mapped by member name, inner errors included, and paths are kept. A name
        // missing from the target enum throws ArgumentException.
        var mapped = Err.Create(OrderError.Declined, "a", ["x"]).Append(Err.Create(OrderError.ValidationFailed, "b"))
            .MapCodeByName<OrderError, PaymentError>();
        Assert.Equal(PaymentError.Declined, mapped.ErrorCode);
        Assert.Equal(new object[] { "x" }, mapped.Path);
        Assert.Equal(PaymentError.ValidationFailed, ((Err<PaymentError>)mapped.InnerErrors.Single()).ErrorCode);

        var ex = Assert.Throws<ArgumentException>(() => Err.Create(OrderError.Declined, "a").MapCodeByName<OrderError, OtherError>());
        Assert.Contains("error code 'Declined'", ex.Message);
    }

    [Fact]
    public async Task ErrBuilder_collects_and_folds_errors()
    {
        var builder = new ErrBuilder<Err<OrderError>>();
        // Build returns null while no error has been collected.
        Assert.Null(builder.Build());

        // TryGet returns the Right value, or default (0) after recording the Left. An optional
        // path prefixes the recorded error, and a mapper turns a non-Err Left into an Err.
        Assert.Equal(5, builder.TryGet(Right<Err<OrderError>, int>(5)));
        Assert.Equal(0, builder.TryGet(Left<Err<OrderError>, int>(Err.Create(OrderError.Declined, "a")), ["P"]));
        Assert.Equal(0, builder.TryGet(Left<string, int>("b"), message => Err.Create(OrderError.ValidationFailed, message)));

        // Each failing item is recorded under the prefix plus its zero-based index. Item 2 sits at
        // index 1, giving ["Lines", 1, "General"].
        await builder.ForEachAsync(["Lines"], new[] { 1, 2, 3 },
            n => Task.FromResult(n == 2 ? Left<Err<OrderError>, int>(Err.Create(OrderError.Declined, "two")) : Right<Err<OrderError>, int>(n)));

        var built = builder.Build();
        Assert.Equal(new[] { "a", "b", "two" }, built.Flatten().Map(e => e.Message));
        // The first recorded error becomes the outer one, keeping its "P" prefix.
        Assert.Equal(new object[] { "P", "General" }, built.Path);
        Assert.Equal(new object[] { "Lines", 1, "General" }, built.Flatten().Last().Path);
    }

    [Fact]
    public void ErrorResult_Create_overloads_and_validation_results()
    {
        var plain = ErrorResult.Create(OrderError.Declined);
        // With no message, ToString prints only the code name.
        Assert.Equal((null, null), (plain.Message, plain.Errors));
        Assert.Equal("Declined", plain.ToString());
        Assert.Equal("Declined card", ErrorResult.Create(OrderError.Declined, "card").ToString());
        var field = ErrorResult.Create(OrderError.ValidationFailed, "qty", "must be positive");
        Assert.Equal("ValidationFailed qty: must be positive", field.ToString());
        Assert.Equal(OrderError.ValidationFailed, field.StatusRaw);

        var validate = new EntityValidateResult();
        Assert.True(validate.IsValid);
        validate.AddError("name", "required");
        Assert.False(validate.IsValid);
        // An entry of Errors prints as indented JSON. The expected newlines are adjusted to the
        // platform's.
        Assert.Equal("{\r\n  \"FieldName\": \"name\",\r\n  \"Message\": \"required\"\r\n}".Replace("\r\n", Environment.NewLine), validate.Errors.Single().ToString());
        Assert.Equal("{\"Code\":\"c\",\"Key\":\"k\",\"Messages\":[\"m\"]}", ValidationError.Create("c", "k", "m").ToString());
    }

    [Fact]
    public async Task Validate_turns_a_failing_right_into_left()
    {
        // A failing predicate turns the Right into a Left with the message. A Left passes through
        // without the predicate being run.
        Assert.Equal("odd 3", Right<string, int>(3).Validate(n => n % 2 == 0, "odd 3").LeftToList().Single());
        Assert.Equal(4, Right<string, int>(4).Validate(n => n % 2 == 0, "odd").RightToList().Single());
        Assert.Equal("first", Left<string, int>("first").Validate(_ => throw new Exception(), "odd").LeftToList().Single());
        var async = await RightAsync<string, int>(3).Validate(n => n > 5, n => $"{n} too small").ToEither();
        Assert.Equal("3 too small", async.LeftToList().Single());
    }

    [Fact]
    public void MapErrorPath_rewrites_the_error_and_its_direct_inner_errors()
    {
        Either<Err, int> failed = Err.Create(OrderError.Declined, "a", ["x"]).Append(Err.Create(OrderError.Declined, "b", ["y"]));
        // The path function is applied to the outer error and its direct inner errors. On a Right
        // it is never called.
        var mapped = failed.MapErrorPath(e => ["root", .. e.Path]).LeftToList().Single();
        Assert.Equal(new object[] { "root", "x" }, mapped.Path);
        Assert.Equal(new object[] { "root", "y" }, mapped.InnerErrors.Single().Path);
        Assert.Equal(1, Right<Err, int>(1).MapErrorPath(_ => throw new Exception()).RightToList().Single());
    }
}
