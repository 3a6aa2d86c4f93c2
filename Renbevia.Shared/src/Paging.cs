/*
 * Pairs a page-size strategy with an optional continuation token; RequestSize delegates to the
 * strategy.
 */
namespace Renbevia.Shared;

public record Paging(PageSize PageSize, string? ContinuationToken)
{
    /// <summary>
    /// Only -1 selects the optimal strategy; any other value, including 0 or other negatives,
    /// becomes an exact size.
    /// </summary>
    public static Paging Parse(int pageSize, string? continuationToken) =>
        pageSize == -1
            ? Optimal(continuationToken)
            : Exact(pageSize, continuationToken);

    public static Paging Exact(int pageSize, string? continuationToken) =>
        new(new ExactPageSize(pageSize), continuationToken);

    public static Paging Max(int pageSize, string? continuationToken) =>
        new(new MaxPageSize(pageSize), continuationToken);

    /// <summary>
    /// Has no continuation token and builds a new instance on each access.
    /// </summary>
    public static Paging Full => new(new InfinitePageSize(), null);

    public static Paging Optimal(string? continuation) =>
        new(new OptimalPageSize(), continuation);

    public int RequestSize(int entitiesCount) => PageSize.RequestSize(entitiesCount);
}
