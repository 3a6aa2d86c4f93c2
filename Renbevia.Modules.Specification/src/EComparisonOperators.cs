/*
 * Comparison operators, each with a readable Description attribute.
 */
using System.ComponentModel;

namespace Renbevia.Modules.Specification
{
    public enum EComparisonOperators
    {
        [Description("Equals")]
        EQ,
        [Description("Not Equals")]
        NEQ,
        [Description("Greater than")]
        GT,
        [Description("Less than")]
        LT,
        [Description("Greater than or equal to")]
        GEQ,
        [Description("Less than or equal to")]
        LEQ,
        /// <summary>
        /// EQ to LEQ take 0 to 5, and BAND, BOR and BXOR are set to 12 to 14.
        /// </summary>
        [Description("Bitwise AND")]
        BAND = 12,
        [Description("Bitwise OR")]
        BOR = 13,
        [Description("Bitwise XOR")]
        BXOR = 14,
        /// <summary>
        /// Numbering restarts at 6, so NIN to BETWEEN get 7 to 11 and STREND is 15; each value from
        /// 0 to 15 is used once.
        /// </summary>
        [Description("In list")]
        IN = 6,
        [Description("Not in list")]
        NIN,
        [Description("String contains")]
        STRCON,
        [Description("String starts with")]
        STRSTART,
        [Description("Equals, case insensitive")]
        STREQ,
        [Description("Between")]
        BETWEEN,
        [Description("String ends with")]
        STREND = 15,        
    }
}
