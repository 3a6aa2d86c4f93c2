/*
 * Turns specification trees back into text, for both the unresolved SpecificationBase form and the
 * ResolvedSpecification form. Unresolved trees are walked by a private visitor that stores each
 * node's text in its Result field, while resolved trees are matched recursively in FormatResolved.
 * Both paths use the same precedence rule: a boolean child is wrapped in parentheses only when its
 * operator binds more loosely than its parent's.
 */
using Specification.SpecTokenizer;
using Specification.SpecParser;
using Superpower;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Specification.Parser;
using Renbevia.Modules.Specification;
using Renbevia.Shared;
using Newtonsoft.Json;

public class SpecificationFormatter : ISpecificationFormatter
{
    public async Task<string> SpecificationToString(SpecificationBase spec)
    {
        var visitor = new SpecificationFormatVisitor();
        // Accept fills in the visitor, so Result is read only after this await completes.
        await spec.Accept(visitor);
        return visitor.Result;
    }

    public Task<string> SpecificationToString(ResolvedSpecification spec)
    {
        return Task.FromResult(FormatResolved(spec));
    }

    private static string FormatResolved(ResolvedSpecification spec)
    {
        switch (spec)
        {
            case ResolvedTrueSpecification:
                return "true";

            case ResolvedFalseSpecification:
                return "false";

            case ResolvedBooleanSpecification b:

                var leftStr = FormatResolved(b.Left);
                var rightStr = FormatResolved(b.Right);
                var op      = b.Op.ToString();

                // For a left child "a OR b" under AND, needLeftParen is true and the output is "(a
                // OR b) AND c". A child with the same operator as its parent stays bare, so "a AND
                // b AND c" needs no parentheses.
                bool needLeftParen  = HasLowerPrecedence(b.Left,  b.Op);
                bool needRightParen = HasLowerPrecedence(b.Right, b.Op);

                string left  = needLeftParen  ? $"({leftStr})"  : leftStr;
                string right = needRightParen ? $"({rightStr})" : rightStr;

                return $"{left} {op} {right}";

            case ResolvedComparisonSpecification c:
                // Value is written as compact JSON, so a string value keeps its quotes and no
                // whitespace is added.
                return $"{c.FieldName} {c.Op} {c.Value.ToString(Formatting.None)}";

            default:
                // Any resolved subclass not matched above ends here, so a new node type must get
                // its own case.
                throw new ArgumentOutOfRangeException(
                    nameof(spec),
                    spec.GetType().Name,
                    "Unknown resolved specification type");
        }
    }

    private static bool HasLowerPrecedence(ResolvedSpecification specA, EBooleanOperators opB)
    {
        // Only boolean children can need parentheses, so comparisons and true/false always print
        // bare.
        return specA is ResolvedBooleanSpecification b && HasLowerPrecedence(b.Op, opB);
    }

    private static bool HasLowerPrecedence(EBooleanOperators opA, EBooleanOperators opB)
    {
        // An operator's position in this array is its precedence rank, with index 0 binding
        // tightest. OR (1) under AND (0) returns true, and AND under OR returns false.
        EBooleanOperators[] tightestFirst = { EBooleanOperators.AND, EBooleanOperators.OR };
        return System.Array.IndexOf(tightestFirst, opA) > System.Array.IndexOf(tightestFirst, opB);
    }

    private class SpecificationFormatVisitor : ISpecificationVisitor
    {
        public string Result;

        public async Task VisitBooleanSpecification(BooleanSpecification booleanSpecification)
        {
            // Each child gets its own visitor because a visitor holds a single Result, which every
            // Visit call overwrites.
            var leftVisitor = new SpecificationFormatVisitor();
            var rightVisitor = new SpecificationFormatVisitor();

            await booleanSpecification.LeftSpecification.Accept(leftVisitor);
            await booleanSpecification.RightSpecification.Accept(rightVisitor);
            
            string op = booleanSpecification.SpecOperator.ToString();
            bool leftIsLower = LowerPrecedence(booleanSpecification.LeftSpecification, booleanSpecification);
            bool rightIsLower = LowerPrecedence(booleanSpecification.RightSpecification, booleanSpecification);

            
            string left = leftVisitor.Result;
            if (leftIsLower)
            {
                left = $"({left})";
            }
            string right = rightVisitor.Result;
            if (rightIsLower)
            {
                right = $"({right})";
            }
            
            Result = $"{left} {op} {right}";
        }

        public Task VisitComparisonSpecification(ComparisonSpecification comparisonSpecification)
        {
            string left = comparisonSpecification.FieldName;
            // The right side is a function call with its arguments as compact JSON joined by ", ".
            // If there is no function, it is the variable prefixed with "$", and otherwise it is
            // the stored Value as it stands.
            string right = comparisonSpecification.FunctionName is not null 
                ? $"{comparisonSpecification.FunctionName}({string.Join(", ", comparisonSpecification.GetFunctionArguments().Select(a => a.ToString(Formatting.None)))})"
                : comparisonSpecification.Variable is not null 
                    ? $"${comparisonSpecification.Variable}"
                    : comparisonSpecification.Value;
            string op = comparisonSpecification.ComparisonOperator.ToString();
            Result = $"{left} {op} {right}";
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
        
        private static bool LowerPrecedence(SpecificationBase specA, BooleanSpecification specB)
        {
            return specA is BooleanSpecification b && HasLowerPrecedence(b.SpecOperator, specB.SpecOperator);
        }
    }
}
