using LanguageExt;
using Renbevia.Modules.Specification;
using Superpower;
using Superpower.Model;

namespace Specification.Parser;

public class SpecificationParser : ISpecificationParser
{
    /// <summary>
    /// Tokenizing and parsing failures both come back as the Superpower result's message on the
    /// Left side; no exception is thrown for bad input.
    /// </summary>
    public Either<string, SpecificationBase> ParseSpec(string specString)
    {
        var tokens = SpecTokenizer.Tokenizer.TryTokenize(specString);
        if (!tokens.HasValue)
        {
            return Either<string, SpecificationBase>.Left(tokens.ToString());
        }

        // The parser must consume every token, so trailing input is a parse error rather than
        // being ignored.
        var spec = SpecParser.Parser.TryParse(tokens.Value);

        if (!spec.HasValue)
        {
            return Either<string, SpecificationBase>.Left(spec.ToString());
        }

        return Either<string, SpecificationBase>.Right(spec.Value);
    }
}
