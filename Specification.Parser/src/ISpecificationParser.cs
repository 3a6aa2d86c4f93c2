using LanguageExt;
using Renbevia.Modules.Specification;

namespace Specification.SpecParser;

/// <summary>
/// Parses specification text into a tree, or gives the parser's message.
/// </summary>
public interface ISpecificationParser
{
    Either<string, SpecificationBase> ParseSpec(string specString);
}
