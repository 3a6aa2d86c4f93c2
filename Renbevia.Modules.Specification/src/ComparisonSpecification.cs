/*
 * Holds one leaf condition that compares a named field against a JSON-encoded value, a variable
 * name or a function call with JSON array arguments. The factory methods fill these fields, and
 * GetValue and GetFunctionArguments parse the stored JSON text back into tokens. The Fold and Map
 * members treat the node as a leaf and pass it to the callback, or to the mapper only when it
 * matches the requested type.
 */
using System.ComponentModel.DataAnnotations;
using LanguageExt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

/// <summary>
/// A specification that compares a field against a value.
/// </summary>
public class ComparisonSpecification : SpecificationBase
{
    public static ComparisonSpecification WithVariable(string fieldName, EComparisonOperators comparisonOperator,
        string variable)
    {
        return new ComparisonSpecification
        {
            FieldName = fieldName,
            ComparisonOperator = comparisonOperator,
            Variable = variable
        };
    }

    /// <summary>
    /// The object is serialized to JSON, so 5 is stored as 5 and the string a as "a" with quotes; a
    /// null object leaves Value null.
    /// </summary>
    public static ComparisonSpecification WithObjectValue(string fieldName, EComparisonOperators comparisonOperator,
        object value)
    {
        return new ComparisonSpecification
        {
            FieldName = fieldName,
            ComparisonOperator = comparisonOperator,
            Value = ConvertToString(value)
        };
    }

    /// <summary>
    /// Value must already be JSON text; it is stored as given and parsed only later by GetValue.
    /// </summary>
    public static ComparisonSpecification WithJsonValue(string fieldName, EComparisonOperators comparisonOperator, string value,
        string variable = null)
    {
        return new ComparisonSpecification
        {
            FieldName = fieldName,
            ComparisonOperator = comparisonOperator,
            Value = value,
            Variable = variable
        };
    }


    [MaxLength(100)] public string FieldName { get; set; }

    public EComparisonOperators ComparisonOperator { get; set; }

    [MaxLength(100)] public string Value { get; set; }

    [MaxLength(100)] public string Variable { get; set; }

    [MaxLength(100)] public string FunctionName { get; set; }

    [MaxLength(255)] public string FunctionArguments { get; set; }

    /// <summary>
    /// Missing arguments give an empty array; any text that is not a JSON array makes JArray.Parse
    /// throw.
    /// </summary>
    public JArray GetFunctionArguments()
    {
        return FunctionArguments switch
        {
            not null => JArray.Parse(FunctionArguments),
            null => []
        };
    }

    public override TAccumulate Fold<TAccumulate>(TAccumulate acc,
        Func<TAccumulate, SpecificationBase, TAccumulate> func)
    {
        return func(acc, this);
    }

    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper)
    {
        return this is T s ? mapper(s) : this;
    }

    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
    {
        return this is T s ? mapper(s) : this;
    }

    public override string ToString()
    {
        // A function call takes precedence over Value, and Value over the variable, which prints
        // with a leading $, so field f with IN and Variable ids prints (f IN $ids).
        var value = FunctionName is not null
            ? $"{FunctionName}({string.Join(", ", GetFunctionArguments().Select(a => a.ToString(Formatting.None)))})"
            : Value ?? $"${Variable}";
        return $"({FieldName} {ComparisonOperator.ToString()} {value})";
    }

    /// <summary>
    /// A missing Value becomes an explicit JSON null token rather than a null reference.
    /// </summary>
    public JToken GetValue()
    {
        if (Value == null)
        {
            return JValue.CreateNull();
        }

        return JToken.Parse(Value);
    }

    private static string ConvertToString(object value)
    {
        if (value == null)
        {
            return null;
        }

        return JsonConvert.SerializeObject(value);
    }


    /// <summary>
    /// Function to accept a visitor (Visit pattern)
    /// </summary>
    /// <param name="visitor">The visitor to accept.</param>
    /// <returns>task</returns>
    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitComparisonSpecification(this);
    }

    public void SetValue(JToken value)
    {
        Value = value.ToString(Formatting.None);
    }
}
