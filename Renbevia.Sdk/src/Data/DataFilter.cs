/*
 * Builds filter expressions as plain strings: attribute, operator keyword, then the value written
 * as JSON by Normalize, with And and Or to nest them. Strings come out quoted and escaped, numbers
 * bare, and collections as JSON arrays; for example, GreaterThan("age", 18) gives age GT 18 and
 * Equals("name", "Ann") gives name EQ "Ann". No state is shared, so results can be combined in any
 * order.
 */
using Newtonsoft.Json;

namespace Renbevia.Sdk.Data;

public static class DataFilter
{
    public static string Equals<T>(string attribute, T value)
    {
        return attribute + " EQ " + Normalize(value);
    }

    public static string NotEquals<T>(string attribute, T value)
    {
        return attribute + " NEQ " + Normalize(value);
    }

    public static string GreaterThan(string attribute, int value)
    {
        return attribute + " GT " + Normalize(value);
    }

    public static string GreaterThan(string attribute, long value)
    {
        return attribute + " GT " + Normalize(value);
    }

    public static string GreaterThan(string attribute, double value)
    {
        return attribute + " GT " + Normalize(value);
    }

    public static string LessThan(string attribute, int value)
    {
        return attribute + " LT " + Normalize(value);
    }

    public static string LessThan(string attribute, long value)
    {
        return attribute + " LT " + Normalize(value);
    }

    public static string LessThan(string attribute, double value)
    {
        return attribute + " LT " + Normalize(value);
    }

    public static string GreaterThanOrEqual(string attribute, int value)
    {
        return attribute + " GEQ " + Normalize(value);
    }

    public static string GreaterThanOrEqual(string attribute, long value)
    {
        return attribute + " GEQ " + Normalize(value);
    }

    public static string GreaterThanOrEqual(string attribute, double value)
    {
        return attribute + " GEQ " + Normalize(value);
    }

    public static string LessThanOrEqual(string attribute, int value)
    {
        return attribute + " LEQ " + Normalize(value);
    }

    public static string LessThanOrEqual(string attribute, long value)
    {
        return attribute + " LEQ " + Normalize(value);
    }

    public static string LessThanOrEqual(string attribute, double value)
    {
        return attribute + " LEQ " + Normalize(value);
    }

    /// <summary>
    /// Bounds go out as a two-item JSON array in the order given, for example Between("age", 18,
    /// 30) gives age BETWEEN [18,30]; min is not checked against max.
    /// </summary>
    public static string Between(string attribute, int min, int max)
    {
        return attribute + " BETWEEN " + Normalize(new[] { min, max });
    }

    public static string Between(string attribute, long min, long max)
    {
        return attribute + " BETWEEN " + Normalize(new[] { min, max });
    }

    public static string Between(string attribute, double min, double max)
    {
        return attribute + " BETWEEN " + Normalize(new[] { min, max });
    }

    /// <summary>
    /// Several items give a JSON array, for example In("tag", "a", "b") gives tag IN ["a","b"]; a
    /// lone string is not unwrapped because of the not-string test, so In("tag", "x") gives tag IN
    /// ["x"].
    /// </summary>
    public static string In<T>(string attribute, params T[] values)
    {
        // An empty array yields "attribute IN []". A List or other sequence passed alone binds
        // here rather than to the IEnumerable overload, so it stands for its items.
        return attribute + " IN " + Normalize(values is [System.Collections.IEnumerable items and not string] ? items : values);
    }

    public static string In<T>(string attribute, IEnumerable<T> values)
    {
        // ToArray reads the sequence once, and the array then binds to the params overload, so the
        // output matches passing the items directly.
        return In(attribute, values.ToArray());
    }

    public static string NotIn<T>(string attribute, params T[] values)
    {
        // Same one-item unwrapping as In, with the NIN keyword.
        return attribute + " NIN " + Normalize(values is [System.Collections.IEnumerable items and not string] ? items : values);
    }

    public static string NotIn<T>(string attribute, IEnumerable<T> values)
    {
        return NotIn(attribute, values.ToArray());
    }

    public static string Contains(string attribute, string value)
    {
        return attribute + " STRCON " + Normalize(value);
    }

    public static string StartsWith(string attribute, string value)
    {
        return attribute + " STRSTART " + Normalize(value);
    }

    public static string EndsWith(string attribute, string value)
    {
        return attribute + " STREND " + Normalize(value);
    }

    public static string EqualsIgnoreCase(string attribute, string value)
    {
        return attribute + " STREQ " + Normalize(value);
    }

    /// <summary>
    /// The mask is written as a decimal integer, for example BitwiseAnd("flags", 4) gives flags
    /// &amp; 4.
    /// </summary>
    public static string BitwiseAnd(string attribute, int value)
    {
        return attribute + " & " + Normalize(value);
    }

    public static string BitwiseOr(string attribute, int value)
    {
        return attribute + " | " + Normalize(value);
    }

    public static string BitwiseXor(string attribute, int value)
    {
        return attribute + " ^ " + Normalize(value);
    }

    public static string And(params string[] filters)
    {
        // Filters are joined as given, unchecked, inside one pair of parentheses so nested groups
        // keep their grouping; And("a EQ 1", "b EQ 2") gives (a EQ 1 AND b EQ 2), and no filters
        // give ().
        return "(" + string.Join(" AND ", filters) + ")";
    }

    public static string Or(params string[] filters)
    {
        return "(" + string.Join(" OR ", filters) + ")";
    }

    private static string Normalize(object? value)
    {
        // Serializes with the runtime type, so an object-typed argument is written as its actual
        // type; null has no type and becomes the JSON literal null, as in name EQ null.
        return JsonConvert.SerializeObject(value, value?.GetType(), new JsonSerializerSettings());
    }
}
