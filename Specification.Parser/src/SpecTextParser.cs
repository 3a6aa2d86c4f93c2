/*
 * Parses the text of a single token for SpecParser: one parser returns the letters and digits
 * after a '$', the other skips a leading "]:" and returns the text before any '+'.
 */
using Superpower;
using Superpower.Parsers;

namespace Specification.Parser;

public class SpecTextParser
{
    public static readonly TextParser<string> ExtractVariableName =
        from dollar in Character.EqualTo('$')
        from chars in Character.LetterOrDigit.AtLeastOnce()
        select new string(chars);

    public static readonly TextParser<string> ExtractLegacyValue =
        from closeBracket in Character.EqualTo(']')
        from colon in Character.EqualTo(':')
        from chars in Character.Except(n => n == '+', "String without + sign").Many()
        select new string(chars);
}
