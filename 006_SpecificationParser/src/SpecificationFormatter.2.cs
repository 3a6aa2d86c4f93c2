using System.Threading.Tasks;
using Renbevia.Modules.Specification;

namespace Specification.Parser
{
    /// <summary>
    /// Writes a specification tree back out as query text, with parentheses only where operator
    /// precedence needs them.
    /// </summary>
    public class SpecificationFormatter : ISpecificationFormatter
    {
        public async Task<string> SpecificationToString(SpecificationBase spec)
        {
            var visitor = new SpecificationFormatVisitor();
            await spec.Accept(visitor);
            return visitor.Result;
        }

        private class SpecificationFormatVisitor : ISpecificationVisitor
        {
            public string Result;

            public async Task VisitBooleanSpecification(BooleanSpecification booleanSpecification)
            {
                // Each child is formatted by its own visitor so their Result fields do not
                // overwrite this node's.
                var leftVisitor = new SpecificationFormatVisitor();
                var rightVisitor = new SpecificationFormatVisitor();

                await booleanSpecification.LeftSpecification.Accept(leftVisitor);
                await booleanSpecification.RightSpecification.Accept(rightVisitor);

                var boolOp = booleanSpecification.SpecOperator.ToString();
                // Both sides use the same rule, so a right-nested tree of the same operator prints
                // flat: "a AND (b AND c)" comes out as "a AND b AND c", which reparses left-nested
                // but means the same.
                var specANeedsBraces =
                    LowerPrecedence(booleanSpecification.LeftSpecification, booleanSpecification);
                var specBNeedsBraces =
                    LowerPrecedence(booleanSpecification.RightSpecification, booleanSpecification);

                var specA = leftVisitor.Result;
                if (specANeedsBraces)
                    specA = $"({specA})";
                var specB = rightVisitor.Result;
                if (specBNeedsBraces)
                    specB = $"({specB})";

                Result = $"{specA} {boolOp} {specB}";
            }

            public Task VisitComparisonSpecification(ComparisonSpecification comparisonSpecification)
            {
                var field = comparisonSpecification.FieldName;
                // A variable is written with its leading '$' so the text reparses as a variable;
                // otherwise the stored Value goes out as is, which for parsed values is already
                // serialized JSON.
                var variable = comparisonSpecification.Variable != null
                    ? $"${comparisonSpecification.Variable}"
                    : comparisonSpecification.Value;
                // The operator is written as its enum name, not as the token text the tokenizer
                // reads.
                var op = comparisonSpecification.ComparisonOperator.ToString();

                Result = $"{field} {op} {variable}";
                
                return Task.CompletedTask;
            }

            public Task VisitFalseSpecification(FalseSpecification falseSpecification)
            {
                Result = "false";
                
                return Task.CompletedTask;
            }

            public Task VisitTrueSpecification(TrueSpecification trueSpecification)
            {
                Result = "true";
                
                return Task.CompletedTask;
            }

            private bool LowerPrecedence(SpecificationBase specA, BooleanSpecification specB)
            {
                if (specA is BooleanSpecification binSpecA)
                {
                    var opA = binSpecA.SpecOperator;
                    var opB = specB.SpecOperator;
                    var precedence = new[] { EBooleanOperators.And, EBooleanOperators.Or };
                    var opIdxA = Array.IndexOf(precedence, opA);
                    var opIdxB = Array.IndexOf(precedence, opB);
                    // A higher index means looser binding, so an Or child under an And parent
                    // needs parentheses, e.g. "(a = 1 OR b = 2) AND c = 3"; an And child under Or,
                    // or an equal operator, gets none.
                    return opIdxA > opIdxB;
                }

                return false;
            }
        }
    }
}
