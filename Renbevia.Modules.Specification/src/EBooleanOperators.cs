/*
 * AND and OR operators, each carrying a lowercase Description.
 */
using System.ComponentModel;

namespace Renbevia.Modules.Specification
{
    public enum EBooleanOperators
    {
        [Description("and")]
        AND,
        [Description("or")]
        OR
    }
}
