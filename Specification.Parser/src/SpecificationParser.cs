/*
 * Parses a specification string in two stages: it tokenizes the string, then runs
 * SpecParser.Parser over the tokens. If either stage fails, it stops and returns Left with that
 * stage's result text. On success it returns Right with the parsed tree.
 */
namespace Specification.Parser;

using Specification.SpecParser;
using Specification.SpecTokenizer;
using Renbevia.Modules.Specification;
using Superpower;
using LanguageExt;
using static LanguageExt.Prelude;

public class SpecificationParser :ISpecificationParser
{
    
    public Either<string, SpecificationBase> ParseSpec(string specString)
    {
        var result = Tokenizer.TryTokenize(specString);

        if (!result.HasValue)
        {
            return Left<string, SpecificationBase>(result.ToString());
        }
        
        var parse = SpecParser.Parser.TryParse(result.Value);

        if (!parse.HasValue)
        {
            return Left<string, SpecificationBase>(parse.ToString());
        }
            
        return Right<string, SpecificationBase>(parse.Value);
    }
}
