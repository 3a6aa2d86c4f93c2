/*
 * Checks whether a whole string is a C-style identifier, using a Superpower parser that other
 * parsers can reuse.
 */
using Superpower;
using Superpower.Model;
using Superpower.Parsers;

namespace Renbevia.Shared.Parsers;

public static class AttributeNameParser
{
    public static readonly TextParser<TextSpan> AttributeName = Identifier.CStyle;
    
    public static bool IsValidAttributeName(string name)
    {
        var result = AttributeName.Select(static _ => Unit.Value).TryParse(name);
        // The remainder must be empty, so "ab-c" fails even though "ab" parses.
        return result.HasValue && result.Remainder.IsAtEnd;
    }
}
