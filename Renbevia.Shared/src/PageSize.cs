/*
 * Page-size strategies, each computing from the number of entities already gathered how many more
 * to request.
 */
using System.Runtime.Serialization;

namespace Renbevia.Shared;

[DataContract]
public abstract record PageSize
{
    public abstract int RequestSize(int entitiesCount);
}

public record ExactPageSize(int PageSize) : PageSize
{
    /// <summary>
    /// E.g. size 50 with 20 gathered requests 30; with 60 gathered it clamps to 0, not -10.
    /// </summary>
    public override int RequestSize(int entitiesCount) => Math.Max(0, PageSize - entitiesCount);
}

public record MaxPageSize(int PageSize) : PageSize
{
    /// <summary>
    /// Requests a full page only while nothing is gathered, then 0.
    /// </summary>
    public override int RequestSize(int entitiesCount) => entitiesCount == 0 ? PageSize : 0;
}

public record InfinitePageSize : PageSize
{
    public override int RequestSize(int entitiesCount) => -1;
}

public record OptimalPageSize : PageSize
{
    /// <summary>
    /// Unlike InfinitePageSize, returns -1 only while nothing is gathered, then 0.
    /// </summary>
    public override int RequestSize(int entitiesCount) => entitiesCount == 0 ? -1 : 0;
}
