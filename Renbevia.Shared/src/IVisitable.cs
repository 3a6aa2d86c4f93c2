/*
 * Declares an asynchronous Accept for visitors; T is contravariant and must implement IVisitor.
 */
namespace Renbevia.Shared {
    public interface IVisitable<in T> where T : IVisitor {
        public Task Accept(T visitor);
    }
}
