namespace Renbevia.Shared;

public static class DataExtensions
{
    /// <summary>
    /// Each item's ToString is used when no selector is given, so a null item then throws. An empty
    /// source gives just prefix + suffix.
    /// </summary>
    public static string JoinToString<T>(
        this IEnumerable<T> source,
        string separator = ", ",
        string prefix = "",
        string suffix = "",
        Func<T, string> selector = null!)
    {
        return prefix + string.Join(separator, source.Select(selector ?? (x => x!.ToString())!)) + suffix;
    }

    public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            // Items already in the set are skipped, because HashSet.Add returns false for
            // duplicates.
            set.Add(item);
        }
    }

    /// <summary>
    /// Selects not null values from the source collection
    /// </summary>
    /// <param name="items"> the source collection </param>
    /// <param name="selector"> the selector function </param>
    /// <typeparam name="TSource"> the type of the source collection </typeparam>
    /// <typeparam name="TResult"> the type of the result collection </typeparam>
    /// <returns> a collection of not-null values </returns>
    public static IEnumerable<TResult> SelectNotNull<TSource, TResult>(
        this IEnumerable<TSource> items,
        Func<TSource, TResult?> selector)
    {
        // Each item's selector result is filtered, so the source itself may hold nulls; evaluation
        // stays lazy.
        return items
            .Select(selector)
            .Where(x => x is not null)!
            .Select(x => x!);
    }
}
