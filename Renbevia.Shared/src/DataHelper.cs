/*
 * Flattens any number of sequences into one lazy sequence, in argument order.
 */
namespace Renbevia.Shared;

public static class DataHelper
{
    public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] items) =>
        items.SelectMany(x => x);
}
