/*
 * Abstract base record for the resolved specification trees that the helper builds and simplifies.
 */
namespace Renbevia.Modules.Specification;

public abstract record ResolvedSpecification;
