using System.ComponentModel.DataAnnotations;
using LanguageExt;
using LanguageExt.Traits;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

/// <summary>
/// Leaf condition comparing the field at FieldName with either a JSON literal in Value or a named
/// Variable to be filled in later.
/// </summary>
public class ComparisonSpecification : SpecificationBase
{
    [MaxLength(100)]
    public string FieldName { get; set; }

    public EComparisonOperators ComparisonOperator { get; set; }

    /// <summary>
    /// Must be parseable JSON text, not a bare string: the string x is stored as "\"x\"".
    /// </summary>
    [MaxLength(100)]
    public string Value { get; set; } // This is JSON

    [MaxLength(100)]
    public string Variable { get; set; }

    public override TAccumulate Fold<TAccumulate>(TAccumulate acc,
        Func<TAccumulate, SpecificationBase, TAccumulate> func)
    {
        return func(acc, this);
    }

    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper)
    {
        if (this is T thisAsT)
        {
            return mapper(thisAsT);
        }

        return this;
    }

    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
    {
        if (this is T thisAsT)
        {
            return mapper(thisAsT);
        }

        return this;
    }

    public override string ToString()
    {
        // Shows the literal when present, otherwise the variable with a leading "$", e.g. (age GT
        // $limit).
        return "(" + FieldName + " " + ComparisonOperator.ToString() + " " + (Value ?? "$" + Variable) + ")";
    }

    public static ComparisonSpecification WithVariable(string fieldName, EComparisonOperators comparisonOperator, string variable)
    {
        return new ComparisonSpecification()
        {
            FieldName = fieldName,
            ComparisonOperator = comparisonOperator,
            Variable = variable
        };
    }

    /// <summary>
    /// Serializes the object to JSON; a null object leaves Value null, which GetValue reads as JSON
    /// null.
    /// </summary>
    public static ComparisonSpecification WithObjectValue(string fieldName, EComparisonOperators comparisonOperator, object value)
    {
        return new ComparisonSpecification()
        {
            FieldName = fieldName,
            ComparisonOperator = comparisonOperator,
            Value = ConvertToString(value)
        };
    }

    public static ComparisonSpecification WithJsonValue(string fieldName, EComparisonOperators comparisonOperator,
        string value, string variable = null)
    {
        return new ComparisonSpecification()
        {
            FieldName = fieldName,
            ComparisonOperator = comparisonOperator,
            Value = value,
            Variable = variable
        };
    }

    /// <summary>
    /// Throws if Value is not valid JSON.
    /// </summary>
    public JToken GetValue()
    {
        if (Value == null)
        {
            return JValue.CreateNull();
        }
        else
        {
            return JToken.Parse(Value);
        }
    }

    private static string ConvertToString(object value)
    {
        if (value == null)
        {
            return null;
        }
        return JsonConvert.SerializeObject(value);
    }

    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitComparisonSpecification(this);
    }

    public void SetValue(JToken value)
    {
        // Stored compactly so the text stays within the 100-character limit where possible.
        this.Value = value.ToString(Formatting.None);
    }
}
