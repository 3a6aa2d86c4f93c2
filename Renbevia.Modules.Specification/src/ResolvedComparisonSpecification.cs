/*
 * Immutable leaf that compares a field with an already known JSON value; equality compares that
 * value structurally.
 */
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

public sealed record ResolvedComparisonSpecification : ResolvedSpecification
{
    private readonly JToken value;

    public ResolvedComparisonSpecification(string fieldName, EComparisonOperators op, JToken value)
    {
        FieldName = fieldName;
        Op = op;
        Value = value;
    }

    public string FieldName { get; init; }
    public EComparisonOperators Op { get; init; }

    public JToken Value
    {
        get => value;
        // A null value, including one passed to the constructor, is stored as a JSON null token,
        // so Value is never null.
        init => this.value = value ?? JValue.CreateNull();
    }

    public bool Equals(ResolvedComparisonSpecification other)
    {
        return other is not null &&
               FieldName == other.FieldName &&
               Op == other.Op &&
               JToken.DeepEquals(Value, other.Value);
    }

    public override int GetHashCode()
    {
        // Value is left out of the hash; this stays consistent with Equals because equal objects
        // always share FieldName and Op.
        return HashCode.Combine(FieldName, Op);
    }


    public override string ToString()
    {
        return $"({FieldName} {Op.ToString()} {Value.ToString(Newtonsoft.Json.Formatting.None)})";
    }
}
