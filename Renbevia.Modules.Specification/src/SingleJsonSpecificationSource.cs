/*
 * Evaluates specification trees against one JSON object held from construction, so each result
 * holds at most that object or one value taken from it. Matches walks the tree recursively and
 * short-circuits AND and OR. Each comparison looks up its field with Select, which follows a
 * dotted path and fans out over arrays, and then hands both values to MatchesComparison. Equality
 * and membership first turn GUID values and entityId wrappers into strings, ordering compares
 * decimals, and the string operators ignore case. Query, SelectValues, CountValues and FirstOrNull
 * all call Matches first and return empty, zero or null when it fails.
 */
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

/**
 * Implementation of the ISpecificationSource interface on data from a single JSON entity.
 */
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
            return Task.FromResult(new List<JObject> { _entity });
        }
        else
        {
            return Task.FromResult(new List<JObject> { });
        }
    }

    /// <summary>
    /// The selector is applied only after the spec matches. A path that resolves to nothing gives
    /// an empty list, while a path that ends in array projection gives a one-element list holding a
    /// JArray, possibly empty.
    /// </summary>
    public async Task<List<JToken>> SelectValues(SpecificationBase spec, string selector)
    {
        if (Matches(spec))
        {
            var sel = Select(_entity, selector);
            if (sel != null)
            {
                return [sel];
            }
        }

        return new List<JToken>();
    }

    public async Task<int> CountValues(SpecificationBase spec)
    {
        return Matches(spec) ? 1 : 0;
    }

    public async Task<object?> FirstOrNull(SpecificationBase spec)
    {
        return Matches(spec) ? _entity : null;
    }

    /// <summary>
    /// AND and OR short-circuit, so a right operand that would throw, such as one with an
    /// unevaluated function, is reached only when the left side does not already decide the result.
    /// </summary>
    public bool Matches(SpecificationBase spec)
    {
        switch (spec)
        {
            case ComparisonSpecification comparisonSpecification:
                // Functions must be evaluated into values before matching; a remaining function
                // name stops evaluation with an exception instead of matching false.
                if (comparisonSpecification.FunctionName != null)
                {
                    throw new InvalidOperationException(
                        $"Unevaluated specification function '{comparisonSpecification.FunctionName}'" +
                        $" on field {comparisonSpecification.FieldName}");
                }

                var fieldValue = Select(_entity, comparisonSpecification.FieldName);
                var value = comparisonSpecification.GetValue();
                var arrayValue = comparisonSpecification.ComparisonOperator is EComparisonOperators.IN
                    or EComparisonOperators.NIN;
                // IN and NIN need a JSON array as their value. A scalar makes the comparison false
                // outright, for NIN as well, and it also keeps DoIn's cast to JArray from failing.
                if (arrayValue && value is not JArray)
                {
                    return false;
                }

                return MatchesComparison(fieldValue, comparisonSpecification.ComparisonOperator, value);
            case BooleanSpecification booleanSpecification:
                switch (booleanSpecification.SpecOperator)
                {
                    case EBooleanOperators.AND:
                        return Matches(booleanSpecification.LeftSpecification) &&
                               Matches(booleanSpecification.RightSpecification);
                    case EBooleanOperators.OR:
                        return Matches(booleanSpecification.LeftSpecification) ||
                               Matches(booleanSpecification.RightSpecification);
                    default:
                        throw new InvalidOperationException("Unknown EBooleanOperators type " +
                                                            booleanSpecification.SpecOperator.ToString());
                }
            case TrueSpecification:
                return true;
            case FalseSpecification:
                return false;
            default:
                throw new InvalidOperationException("Unknown specification type " + spec.GetType());
        }
    }

    /// <summary>
    /// Comparisons go straight to MatchesComparison with their stored value, since ToResolved
    /// rejects variables and function calls before building these nodes; AND and OR short-circuit
    /// as in the other overload.
    /// </summary>
    public bool Matches(ResolvedSpecification spec)
    {
        return spec switch
        {
            ResolvedTrueSpecification => true,
            ResolvedFalseSpecification => false,
            ResolvedBooleanSpecification booleanSpecification => booleanSpecification.Op switch
            {
                EBooleanOperators.AND => Matches(booleanSpecification.Left) && Matches(booleanSpecification.Right),
                EBooleanOperators.OR => Matches(booleanSpecification.Left) || Matches(booleanSpecification.Right),
                _ => throw new InvalidOperationException("Unknown EBooleanOperators type " +
                                                         booleanSpecification.Op.ToString())
            },
            ResolvedComparisonSpecification comparisonSpecification => MatchesComparison(
                Select(_entity, comparisonSpecification.FieldName),
                comparisonSpecification.Op,
                comparisonSpecification.Value),
            _ => throw new InvalidOperationException("Unknown resolved specification type " + spec.GetType())
        };
    }

    /// <summary>
    /// Ordering operators compare as decimals. If either side does not convert, the result is false,
    /// so LT and GEQ can both be false for the same pair.
    /// </summary>
    private bool MatchesComparison(JToken? entityValue, EComparisonOperators op, JToken? comparisonValue)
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
            // A missing field gives a null token, which does not convert, so all four ordering
            // operators are false for it.
            case EComparisonOperators.LT:
                if (TryConvertToDecimal(entityValue, out var entityLT) && TryConvertToDecimal(comparisonValue, out var comparisonLT))
                {
                    return entityLT < comparisonLT;
                }

                return false;
            case EComparisonOperators.LEQ:
                if (TryConvertToDecimal(entityValue, out var entityLEQ) && TryConvertToDecimal(comparisonValue, out var comparisonLEQ))
                {
                    return entityLEQ <= comparisonLEQ;
                }

                return false;
            case EComparisonOperators.GT:
                if (TryConvertToDecimal(entityValue, out var entityGT) && TryConvertToDecimal(comparisonValue, out var comparisonGT))
                {
                    return entityGT > comparisonGT;
                }

                return false;
            case EComparisonOperators.GEQ:
                if (TryConvertToDecimal(entityValue, out var entityGEQ) && TryConvertToDecimal(comparisonValue, out var comparisonGEQ))
                {
                    return entityGEQ >= comparisonGEQ;
                }

                return false;
            // STREQ ignores case, so "ABC" STREQ "abc" is true, unlike EQ, which compares tokens
            // exactly.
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

    /**
     * Entity ids may be stored as GUID tokens or as objects wrapping an "entityId",
     * while comparison values are built from strings. Normalize to strings so IN/EQ match.
     */
    private static JToken? Normalize(JToken? value)
    {
        switch (value)
        {
            case JArray arr:
                // Arrays are normalized element by element into a new JArray, so an array of GUID
                // tokens or entityId objects becomes an array of strings.
                return new JArray(arr.Select(Normalize));
            // Only an entityId that is a string or GUID unwraps; an object with a numeric
            // entityId, or with none, is kept as the object.
            case JObject obj when obj.TryGetValue("entityId", out var entId) && entId.Type is JTokenType.String or JTokenType.Guid:
                return entId.ToString();
        }

        // JValue holding a GUID
        if (value is JValue jv && jv.Type == JTokenType.Guid)
        {
            return new JValue(value.ToString());
        }

        return value;
    }

    /// <summary>
    /// An array field matches when any of its elements is in the list, e.g. tags ["a","b"] IN
    /// ["b","c"] is true. An empty list or a missing field matches nothing, so NIN is true for
    /// both.
    /// </summary>
    private static bool DoIn(JToken? entityValue, JToken? comparisonValue)
    {
        // comparisonValue must be a JArray; any other value, null included, makes this method
        // throw.
        var jarr = (JArray)Normalize(comparisonValue)!;
        entityValue = Normalize(entityValue);

        if (entityValue is JArray jarrEntity)
        {
            return jarrEntity.Any(ev => jarr.Any(av => JToken.DeepEquals(av, ev)));
        }

        return jarr.Any(av => JToken.DeepEquals(av, entityValue));
    }

    /// <summary>
    /// A missing token and a JSON null count as equal to each other. An array field equals a scalar
    /// when any element equals it, e.g. [1,2] EQ 2 is true. Two arrays must be deep-equal, with the
    /// same elements in the same order, and a scalar field against an array value throws.
    /// </summary>
    private static bool DoEqual(JToken? entityValue, JToken? comparisonValue)
    {
        entityValue = Normalize(entityValue);
        comparisonValue = Normalize(comparisonValue);

        bool entityIsEmpty = entityValue is null or JValue { Type: JTokenType.Null };
        bool comparisonIsEmpty = comparisonValue is null or JValue { Type: JTokenType.Null };

        if (entityIsEmpty && comparisonIsEmpty)
        {
            return true;
        }

        if (entityValue is JArray arrValue)
        {
            if (comparisonValue is not JArray)
            {
                return arrValue.Any(av => JToken.DeepEquals(av, comparisonValue));
            }
        }
        else if (comparisonValue is JArray)
        {
            throw new Exception("Cannot do EQ comparison on value with array");
        }

        return JToken.DeepEquals(entityValue, comparisonValue);
    }

    /// <summary>
    /// Both sides must convert through TryGetComparableString; if either fails, the operator is
    /// false, so a missing field never matches STRCON or the other string operators.
    /// </summary>
    private static bool StringComparison(JToken? entityValue, JToken? comparisonValue, Func<string, string, bool> comparisonFunc)
    {
        return TryGetComparableString(entityValue, out var entityStr) &&
               TryGetComparableString(comparisonValue, out var comparisonStr) &&
               comparisonFunc.Invoke(entityStr, comparisonStr);
    }

    /// <summary>
    /// Strings pass through, and a null string is read as empty. Integers, floats and booleans are
    /// formatted with the invariant culture, e.g. 2.5 becomes "2.5" whatever the machine locale,
    /// and case is ignored later, so "true" matches a boolean. Nulls, arrays, objects, GUIDs and
    /// dates are rejected.
    /// </summary>
    private static bool TryGetComparableString(JToken? token, out string value)
    {
        switch (token)
        {
            case JValue { Type: JTokenType.String } jv:
                value = jv.Value<string>() ?? "";
                return true;
            case JValue { Type: JTokenType.Integer or JTokenType.Float or JTokenType.Boolean } numJv:
                value = numJv.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return true;
            default:
                value = null!;
                return false;
        }
    }
    
    private static bool StringEqual(JToken? entityValue, JToken? comparisonValue) =>
        StringComparison(entityValue, comparisonValue,
            (entityStr, comparisonStr) => entityStr.Equals(comparisonStr, System.StringComparison.InvariantCultureIgnoreCase));

    private static bool StringContain(JToken? entityValue, JToken? comparisonValue) =>
        StringComparison(entityValue, comparisonValue,
            (entityStr, comparisonStr) => entityStr.Contains(comparisonStr, System.StringComparison.InvariantCultureIgnoreCase));

    private static bool StringStart(JToken? entityValue, JToken? comparisonValue) =>
        StringComparison(entityValue, comparisonValue,
            (entityStr, comparisonStr) => entityStr.StartsWith(comparisonStr, System.StringComparison.InvariantCultureIgnoreCase));

    private static bool StringEnd(JToken? entityValue, JToken? comparisonValue) =>
        StringComparison(entityValue, comparisonValue,
            (entityStr, comparisonStr) => entityStr.EndsWith(comparisonStr, System.StringComparison.InvariantCultureIgnoreCase));

    /// <summary>
    /// Integers and floats convert directly. A string converts only when it parses as a whole
    /// number, so "42" gives 42 but "4.2" or "1e3" fails. Booleans, nulls and all other tokens
    /// fail.
    /// </summary>
    private bool TryConvertToDecimal(JToken token, out decimal? res)
    {
        switch (token)
        {
            case JValue { Type: JTokenType.Integer } jValue:
                res = jValue.Value<decimal>();
                return true;
            case JValue { Type: JTokenType.Float } jValue:
                res = jValue.Value<decimal>();
                return true;
            case JValue { Type: JTokenType.String } jValue
                when long.TryParse(jValue.Value<string>(), out var longVal):
                res = longVal;
                return true;
            default:
                res = null;
                return false;
        }
    }

    /// <summary>
    /// Returns null as soon as a step finds nothing. For
    /// {"items":[{"price":1},{"name":"x"},{"price":3}]}, "items.price" yields [1,3], and elements
    /// without the property are dropped. A property holding JSON null comes back as that null
    /// token, not as C# null.
    /// </summary>
    public static JToken? Select(JToken entity, string selector)
    {
        JToken? cur = entity;

        foreach (var segment in selector.Split('.'))
        {
            cur = StepInto(cur, segment);

            if (cur == null) return null;
        }
        
        return cur;

        /**
         * Extract the value at a single path segment. For a JObject, look up the named
         * property. For a JArray, map each element through the property and collect the
         * non-null results into a new JArray, making nested-collection fields addressable
         * like any other field.
         */
        JToken? StepInto(JToken? token, string segment)
        {
            switch (token)
            {
                case JObject obj when obj[segment] is { } v:
                    return v;
                // Elements that are not objects, nested arrays included, are skipped. When no
                // element has the property, the result is an empty JArray rather than null, so the
                // walk goes on and ends in an empty array.
                case JArray arr:
                    var projected = new JArray();
                    foreach (var item in arr)
                    {
                        if (item is JObject innerObj && innerObj[segment] is { } innerVal)
                        {
                            projected.Add(innerVal);
                        }
                    }
                    return projected;
                default:
                    return null;
            }
        }
    }
}
