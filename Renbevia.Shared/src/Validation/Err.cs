using System.Diagnostics.CodeAnalysis;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Renbevia.Shared.Validation;

/// <summary>
///   Record representing a discriminated union of possible error conditions.
/// </summary>
/// <remarks>
///   When using <see cref="Err" /> as a base-class of a union, the general layout of the union should follow this
///   template:
///   <code>
///  public enum OrderError
///  {
///     ValidationFailed, // General and generic validation error
///     CreditCardDeclined, // Unable to get the credit card payment approved
///     InventoryOutOfStock, // Not enough items in stock to meet the order requirements
///  }
/// 
///  public record OrderInventoryOutOfStockErr
///  {
///     public OrderInventoryOutOfStockErr(...)
///       : base(OrderError.InventoryOutOfStock, ...)
///     {
///       // Custom contract properties
///     }
///  }
/// 
///  public record OrderErrCreditCardDeclined
///  {
///     public OrderErrCreditCardDeclined(...)
///       : base(OrderError.CreditCardDeclined, ...)
///     {
///       // Custom contract properties
///     }
///  }
///  </code>
///  NOTE: It is discouraged for modules to declare subclasses of <see cref="Err"/>, directly, or to declare subclasses
///        of <see cref="Err{T}"/> that are annotated with anything other than the discriminated union.
///  <para>
///    NOTE: The generic layout for the subclass should follow this template, because of it's use within dependant
///    mapping.
///  <code>
///  public record OrderInventoryOutOfStockErr(...)
///  {
///     // NOTE: The <b>`global::`</b> prefix is required.
///     public OrderInventoryOutOfStockErr(...)
///        : base(global::OrderError.InventoryOutOfStock, ...)
///     {
///        // Custom contract properties
///     }
///  }
///  </code>
///  </para>
/// </remarks>
public abstract record Err
{
  public static class Paths
  {
    public static readonly object[] General = [ "General" ];
  }

  public static Err<T> Create<T>(
    T code,
    string message,
    object[]? path = default,
    Option<Dictionary<string, object>> context = default
  )
    where T : Enum =>
    new(code)
    {
      // When no context is given, each error gets its own new empty dictionary, so errors never
      // share one.
      Context = context.IfNone([]),
      Message = message,
      Path = path ?? Paths.General,
    };

  /// <summary>
  /// This is the copy constructor that `with` uses. It copies references, so Path, Context and
  /// InnerErrors are shared with the original.
  /// </summary>
  [SetsRequiredMembers]
  protected Err(Err original)
  {
    Path = original.Path;
    Message = original.Message;
    Context = original.Context;
    InnerErrors = original.InnerErrors;
  }

  /// <summary>
  /// Subclasses must set Path and Message through required init, while Context and InnerErrors
  /// start out empty.
  /// </summary>
  protected Err()
  {
    Context = new();
    InnerErrors = [];
  }

  public abstract string Code { get; }

  public virtual required object[] Path { get; init; }

  public virtual required string Message { get; init; }

  public Dictionary<string, object> Context { get; init; }
  /// <summary>
  /// Joins Domain and Code; for example, Domain "Orders" and Code "Declined" give
  /// "Orders/Declined".
  /// </summary>
  public string Status => $"{Domain}/{Code}";

  /// <summary>
  /// This is internal, so only this assembly can set nested errors, for example through
  /// WithPathPrefix and MapCodeByName.
  /// </summary>
  internal Seq<Err> InnerErrors { get; init; }

  public abstract string Domain { get; }

  public override string ToString()
  {
    // Path segments are joined with dots; for example, ["Lines", 2, "Qty"] gives "Lines.2.Qty".
    var pathString = string.Join('.', Path.Map(x => x.ToString()));
    // Literal token replacement is used here, and a null Message is printed as <empty>.
    return "[{{status}}] [{{path}}] {{message}}"
      .Replace("{{status}}", Status)
      .Replace("{{path}}", pathString)
      .Replace("{{message}}", Message ?? "<empty>");
  }

  public abstract Err Append(Err error);

  public abstract bool Is<T>()
    where T : Enum;

  public abstract bool Is<T>(T code)
    where T : Enum;

  public abstract bool Has<T>()
    where T : Enum;

  public abstract bool Has<T>(T code)
    where T : Enum;

  public abstract string ToJson(bool pretty = false);

  public abstract Seq<Err> Flatten();
}
