namespace Renbevia.Shared {
    /// <summary>
    /// Marker for the visitors that an <see cref="IVisitable{T}"/> accepts.
    /// </summary>
    public interface IVisitor {
    }
}
