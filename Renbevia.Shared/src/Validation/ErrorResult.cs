/*
 * An abstract error result that holds a status, an optional message and field errors. The Create
 * overloads build an ErrorResult<TErr> from a status alone, from a status and message, or from one
 * field error.
 */
namespace Renbevia.Shared.Validation;

public abstract record ErrorResult
{
  public static ErrorResult<TErr> Create<TErr>(TErr status)
    => new(status, (string?)null);

  public static ErrorResult<TErr> Create<TErr>(TErr status, string? message)
    => new(status, message);

  public static ErrorResult<TErr> Create<TErr>(TErr status, string fieldName, string fieldMessage)
    => new(status, fieldName, fieldMessage);

  public abstract object StatusRaw { get; }
  public abstract string? Message { get; init; }
  public abstract List<FieldError> Errors { get; init; }
}
