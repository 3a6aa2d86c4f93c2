using System;
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

/// <summary>
/// Evaluates specifications against one in-memory JSON record, so every query yields zero or one
/// result.
/// </summary>
public class SingleJsonSpecificationSource : ISpecificationSource
{
    private readonly JObject _entity;

    public SingleJsonSpecificationSource(JObject entity)
    {
        _entity = entity;
    }

    public Task<List<JObject>> Query(SpecificationBase spec)
    {
        if (Matches(spec))
        {
            return Task.FromResult(new List<JObject>() { _entity });
        }
        return Task.FromResult(new List<JObject>());
    }

    /// <summary>
    /// A matching record whose selector finds nothing still yields an empty list.
    /// </summary>
    public async Task<List<JToken>> SelectValues(SpecificationBase spec, string selector)
    {
        if (Matches(spec))
        {
            JToken token = Select(_entity, selector);
            if (token != null)
            {
                return new List<JToken> { token };
            }
        }
        return new List<JToken>();
    }

    public async Task<int> CountValues(SpecificationBase spec)
    {
        return Matches(spec) ? 1 : 0;
    }

    public async Task<object> FirstOrNull(SpecificationBase spec)
    {
        return Matches(spec) ? _entity : null;
    }

    public bool Matches(SpecificationBase spec)
    {
        switch (spec)
        {
            case ComparisonSpecification compSpec:
            {
                JToken entityValue = Select(_entity, compSpec.FieldName);
                JToken comparisonValue = compSpec.GetValue();

                // IN and NIN need an array literal; otherwise the comparison is false, even for
                // NIN.
                if ((compSpec.ComparisonOperator == EComparisonOperators.IN ||
                     compSpec.ComparisonOperator == EComparisonOperators.NIN) &&
                    !(comparisonValue is JArray))
                {
                    return false;
                }

                return MatchesComparison(entityValue, compSpec.ComparisonOperator, comparisonValue);
            }
            case BooleanSpecification boolSpec:
            {
                switch (boolSpec.SpecOperator)
                {
                    case EBooleanOperators.AND:
                        // Short-circuits, so the right side is not evaluated once the answer is
                        // known.
                        return Matches(boolSpec.LeftSpecification) && Matches(boolSpec.RightSpecification);
                    case EBooleanOperators.OR:
                        return Matches(boolSpec.LeftSpecification) || Matches(boolSpec.RightSpecification);
                    default:
                        throw new InvalidOperationException("Unknown EBooleanOperators type " +
                                                            boolSpec.SpecOperator.ToString());
                }
            }
            case TrueSpecification _:
                return true;
            case FalseSpecification _:
                return false;
            default:
                throw new InvalidOperationException("Unknown specification type " + spec.GetType());
        }
    }

    private bool MatchesComparison(JToken entityValue, EComparisonOperators op, JToken comparisonValue)
    {
        switch (op)
        {
            case EComparisonOperators.EQ:
                return DoEqual(entityValue, comparisonValue);
            case EComparisonOperators.NEQ:
                return !DoEqual(entityValue, comparisonValue);
            case EComparisonOperators.IN:
                return DoIn(entityValue, comparisonValue);
            case EComparisonOperators.NIN:
                return !DoIn(entityValue, comparisonValue);
            // Ordering operators compare as long integers; any value that cannot be converted
            // makes the result false, including missing fields.
            case EComparisonOperators.LT:
                if (TryConvertToLong(entityValue, out var left1) &&
                    TryConvertToLong(comparisonValue, out var right1))
                {
                    return left1 < right1;
                }
                else
                {
                    return false;
                }
            case EComparisonOperators.LEQ:
                if (TryConvertToLong(entityValue, out var left2) &&
                    TryConvertToLong(comparisonValue, out var right2))
                {
                    return left2 <= right2;
                }
                else
                {
                    return false;
                }
            case EComparisonOperators.GT:
                if (TryConvertToLong(entityValue, out var left3) &&
                    TryConvertToLong(comparisonValue, out var right3))
                {
                    return left3 > right3;
                }
                else
                {
                    return false;
                }
            case EComparisonOperators.GEQ:
                if (TryConvertToLong(entityValue, out var left4) &&
                    TryConvertToLong(comparisonValue, out var right4))
                {
                    return left4 >= right4;
                }
                else
                {
                    return false;
                }
            case EComparisonOperators.STREQ:
                return StringEqual(entityValue, comparisonValue);
            case EComparisonOperators.STRCON:
                return StringContain(entityValue, comparisonValue);
            case EComparisonOperators.STRSTART:
                return StringStart(entityValue, comparisonValue);
            case EComparisonOperators.STREND:
                return StringEnd(entityValue, comparisonValue);
            default:
                throw new InvalidOperationException("Unknown EComparisonOperators: " + op.ToString());
        }
    }

    /// <summary>
    /// Lets references compare by id: an object holding a string or Guid "entityId" becomes that id
    /// string, and Guids become strings, recursively inside arrays.
    /// </summary>
    static JToken Normalize(JToken value)
    {
        if (value is JArray array)
        {
            return new JArray(array.Select(Normalize));
        }
        else if (value is JObject obj && obj.TryGetValue("entityId", out var entityId) &&
                 (entityId.Type == JTokenType.String || entityId.Type == JTokenType.Guid))
        {
            return entityId.ToString();
        }
        else if (value is JValue val && val.Type == JTokenType.Guid)
        {
            return new JValue(value.ToString());
        }
        return value;
    }

    static bool DoIn(JToken entityValue, JToken comparisonValue)
    {
        var array = (JArray)Normalize(comparisonValue);
        entityValue = Normalize(entityValue);
        return array.Any(av => JToken.DeepEquals(av, entityValue));
    }

    static bool DoEqual(JToken entityValue, JToken comparisonValue)
    {
        entityValue = Normalize(entityValue);
        comparisonValue = Normalize(comparisonValue);
        switch (entityValue)
        {
            // Missing and JSON null count as equal to each other.
            case null or JValue { Type: JTokenType.Null } when comparisonValue is null or JValue { Type: JTokenType.Null }:
                return true;
            // An array field equals a scalar when any element equals it, e.g. [1, 2] EQ 2 is true.
            case JArray array when comparisonValue is not JArray:
                return array.Any(av => JToken.DeepEquals(av, comparisonValue));
            default:
                if (comparisonValue is JArray && entityValue is not JArray)
                {
                    // A scalar field compared with an array literal throws rather than returning
                    // false.
                    throw new Exception("Cannot do EQ comparison on value with array");
                }
                else
                {
                    return JToken.DeepEquals(entityValue, comparisonValue);
                }
        }
    }

    static bool StringComparison(JToken entityValue, JToken comparisonValue, Func<string, string, bool> comparisonFunc)
    {
        // Only string-typed JSON values match; the number 5 never string-equals "5".
        if (entityValue is JValue { Type: JTokenType.String } entityString &&
            comparisonValue is JValue { Type: JTokenType.String } comparisonString)
        {
            return comparisonFunc(entityString.Value<string>() ?? "", comparisonString.Value<string>() ?? "");
        }
        return false;
    }

    static bool StringEqual(JToken entityValue, JToken comparisonValue)
    {
        return StringComparison(entityValue, comparisonValue, (a, b) => a.Equals(b, System.StringComparison.InvariantCultureIgnoreCase));
    }

    static bool StringContain(JToken entityValue, JToken comparisonValue)
    {
        return StringComparison(entityValue, comparisonValue, (a, b) => a.Contains(b, System.StringComparison.InvariantCultureIgnoreCase));
    }

    static bool StringStart(JToken entityValue, JToken comparisonValue)
    {
        return StringComparison(entityValue, comparisonValue, (a, b) => a.StartsWith(b, System.StringComparison.InvariantCultureIgnoreCase));
    }

    static bool StringEnd(JToken entityValue, JToken comparisonValue)
    {
        return StringComparison(entityValue, comparisonValue, (a, b) => a.EndsWith(b, System.StringComparison.InvariantCultureIgnoreCase));
    }

    bool TryConvertToLong(JToken entityValue, out long? res)
    {
        switch (entityValue)
        {
            case JValue { Type: JTokenType.Integer } integerJValue:
                res = integerJValue.Value<long>();
                return true;
            case JValue { Type: JTokenType.Float } floatJValue:
                // Floats are converted to long, so 2.9 LT 3 compares 2 with 3.
                res = floatJValue.Value<long>();
                return true;
            case JValue { Type: JTokenType.String } stringJValue:
                if (long.TryParse(stringJValue.Value<string>(), out long l))
                {
                    res = l;
                    return true;
                }
                break;
        }
        res = null;
        return false;
    }

    /// <summary>
    /// Dotted path such as "data.car"; a missing segment yields null, and an empty selector looks
    /// up the key "".
    /// </summary>
    public static JToken Select(JToken entity, string selector)
    {
        JToken token = entity;
        foreach (string segment in selector.Split('.', StringSplitOptions.None))
        {
            token = StepInto(token, segment);
            if (token == null)
                return null;
        }

        return token;
    }

    private static JToken StepInto(JToken token, string segment)
    {
        switch (token)
        {
            case JObject obj:
            {
                var next = obj[segment];
                if (next != null)
                    return next;
                break;
            }
            // Stepping into an array collects the segment from each object element into a new
            // array, skipping elements without it, so "items.id" over [{id:1},{x:2}] gives [1].
            // The result may be empty rather than null.
            case JArray arr:
            {
                var array = new JArray();
                foreach (var element in arr)
                {
                    if (element is JObject ob && ob[segment] is { } value)
                    {
                        array.Add(value);
                    }
                }
                return array;
            }
        }

        return null;
    }
}
