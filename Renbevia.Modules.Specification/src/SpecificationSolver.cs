/*
 * Finds values for variables shared across several specifications so that every source has at
 * least one match. Variables come from equality comparisons. A depth-first search over a stack of
 * partial assignments binds one variable per step, and the source with the fewest matches supplies
 * the candidate values. Once every variable is bound, each source is asked for a first match with
 * the values substituted in. The first assignment that matches fully is returned; if none does, an
 * unsolved result is returned.
 */
using Newtonsoft.Json.Linq;
using Renbevia.Shared;

namespace Renbevia.Modules.Specification;

public class SpecificationSolver : ISpecificationSolver {
    /// <summary>
    /// Holds the state of one variable, kept in arrays indexed in step with allVariables.
    /// </summary>
    private abstract record Assignment;

    private record Unbound : Assignment {
        /// <summary>
        /// Shared marker for an unassigned slot; Array.IndexOf finds the first slot that still
        /// holds it.
        /// </summary>
        internal static readonly Unbound Instance = new();
    }

    private record Bound(object Value) : Assignment;

    public async Task<SpecificationSolution> Solve(SpecificationProblem inputs) {
        // For each source, the variables it uses in equality comparisons, in the same order as
        // inputs.Sources.
        var variablesBySource = inputs.Sources
                                      .Select(s => GetAllVariables(s.Specification))
                                      .ToArray();

        var allVariables = variablesBySource.SelectMany(v => v)
                                            .Distinct()
                                            .ToArray();

        // For each variable, the sources that mention it; every variable has at least one, since
        // each was found in some source.
        var sourcesByVariables = allVariables
                                .Select(v => inputs.Sources.Where((_, ix) => variablesBySource[ix].Contains(v)).ToArray())
                                .ToArray();

        var searchStack = new Stack<Assignment[]>();

        // The search starts with every variable unbound; if there are no variables, this first
        // assignment is already complete.
        searchStack.Push(Enumerable.Repeat(Unbound.Instance, allVariables.Length)
                                   .ToArray());

        while (searchStack.TryPop(out var currentAssignment)) {
            var variableToResolveIx = Array.IndexOf(currentAssignment, Unbound.Instance);

            // Every variable is bound, so each source is queried with the values substituted in.
            if (variableToResolveIx == -1) {
                var outputs = new List<SpecificationOutput>();

                foreach (var input in inputs.Sources) {
                    var specificationWithoutVariables = AssignOrWeaken(input.Specification, allVariables, currentAssignment);

                    var output = new SpecificationOutput {
                                                             InputName = input.InputName,
                                                             FirstCandidate = await input.Source.FirstOrNull(specificationWithoutVariables)
                                                         };

                    outputs.Add(output);

                    // A source with no match fails this assignment, so the remaining sources are
                    // not queried.
                    if (output.FirstCandidate == null) {
                        break;
                    }
                }

                var candidate = new SpecificationSolution {
                                                              VariableAssignments = ToAssignment(currentAssignment, allVariables),
                                                              Outputs = outputs,
                                                              Solved = outputs.All(x => x.FirstCandidate != null)
                                                          };

                // A failed complete assignment is dropped, and the search goes on with the next
                // one on the stack.
                if (candidate.Solved) {
                    return candidate;
                }
            }
            else {
                var variableToResolve = allVariables[variableToResolveIx];

                var relevantSources = sourcesByVariables[variableToResolveIx];

                var candidatesBySource = new List<(SpecificationWithSource Source, int Count)>();

                // Counts what each source still matches given the bindings so far; a zero ends the
                // loop, because this branch cannot succeed.
                foreach (var source in relevantSources) {
                    var specificationWithoutVariables = AssignOrWeaken(source.Specification, allVariables, currentAssignment);

                    var count = await source.Source.CountValues(specificationWithoutVariables);

                    candidatesBySource.Add((source, count));

                    if (count == 0) {
                        break;
                    }
                }

                // Picks the most selective source, so counts of 5 and 2 choose the second and keep
                // the branching low; OrderBy keeps the first of equal counts.
                var (chosenSource, chosenCount) = candidatesBySource.OrderBy(x => x.Count).First();

                // No value can satisfy that source, so the branch is pruned.
                if (chosenCount == 0) {
                    continue;
                }

                var chosenSpecification = AssignOrWeaken(chosenSource.Specification, allVariables, currentAssignment);

                // Collects the fields that the chosen source compares with this variable, under
                // any operator and not only equality.
                var propertiesOfVariable = chosenSource.Specification.Fold(new List<string>(), (acc, cur) => {
                                                                                                   if (cur is ComparisonSpecification
                                                                                                                {
                                                                                                                    Variable: { } variable
                                                                                                                } comp
                                                                                                     && variable == variableToResolve) {
                                                                                                       acc.Add(comp.FieldName);
                                                                                                   }

                                                                                                   return acc;
                                                                                               });

                // Values from all those fields are merged, so a duplicate value gives only one
                // branch.
                var values = new HashSet<JToken>();

                foreach (var property in propertiesOfVariable) {
                    values.AddRange(await chosenSource.Source.SelectValues(chosenSpecification, property));
                }

                foreach (var candidate in values) {
                    // A JValue is unwrapped to its plain value; other tokens, such as objects or
                    // arrays, are kept as they are.
                    var actualValue = (candidate as JValue)?.Value ?? candidate;

                    // Copies the assignment with only the resolved slot changed, so sibling
                    // branches keep their own state.
                    var newAssignment = new Assignment[currentAssignment.Length];

                    for (var index = 0; index < newAssignment.Length; index++) {
                        if (index == variableToResolveIx) {
                            newAssignment[index] = new Bound(actualValue);
                        }
                        else {
                            newAssignment[index] = currentAssignment[index];
                        }
                    }

                    // Because of the stack order, the branch pushed last is explored first.
                    searchStack.Push(newAssignment);
                }
            }
        }

        // Reached when every branch was pruned or failed; no assignment or outputs are given.
        return new SpecificationSolution {
                                             Solved = false
                                         };
    }

    /// <summary>
    /// Rewrites each comparison that names a variable: a bound variable becomes a comparison with
    /// its value, and an unbound one becomes true so it does not narrow the query. Comparisons
    /// without a variable are kept.
    /// </summary>
    private static SpecificationBase AssignOrWeaken(SpecificationBase spec, string[] variableNames, Assignment[] assignments) {
        return spec.Map<ComparisonSpecification>(compSpec => {
                                                     if (compSpec.Variable is { } variable) {
                                                         var ix = Array.IndexOf(variableNames, variable);

                                                         var assignment = assignments[ix];

                                                         switch (assignment) {
                                                             case Unbound:
                                                                 return TrueSpecification.INSTANCE;
                                                             case Bound bound:
                                                                 // The dynamic cast lets the runtime choose the
                                                                 // WithObjectValue overload from the value's actual
                                                                 // type.
                                                                 return ComparisonSpecification.WithObjectValue(compSpec.FieldName, compSpec.ComparisonOperator, (dynamic)bound.Value);
                                                         }
                                                     }

                                                     return compSpec;
                                                 });
    }

    /// <summary>
    /// Only equality comparisons introduce variables, and the set removes repeats within one
    /// specification.
    /// </summary>
    private static string[] GetAllVariables(SpecificationBase spec) {
        return spec.Fold(new HashSet<string>(), (acc, cur) => {
                                                    if (cur is ComparisonSpecification { ComparisonOperator: EComparisonOperators.EQ, Variable: { } variable }) {
                                                        acc.Add(variable);
                                                    }

                                                    return acc;
                                                })
                   .ToArray();
    }

    /// <summary>
    /// Builds the public result from bound slots only, keyed by variable name.
    /// </summary>
    private VariableAssignment ToAssignment(Assignment[] assignments, string[] allVariables) {
        var dict = new Dictionary<string, object>();

        for (var index = 0; index < allVariables.Length; index++) {
            if (assignments[index] is Bound bound) {
                dict[allVariables[index]] = bound.Value;
            }
        }

        return new VariableAssignment(dict);
    }
}
