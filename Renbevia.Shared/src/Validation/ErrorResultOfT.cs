/*
 * An error result with a status of any type and either a message or a list of field errors,
 * depending on the constructor. ToString joins the status, any non-blank message and each field
 * error.
 */
namespace Renbevia.Shared.Validation;

public record ErrorResult<TEnum> : ErrorResult {
  private readonly TEnum _status;
  private readonly string _message = null!;
  private readonly List<FieldError> _errors = null!;

  public ErrorResult(TEnum status, string? message = null) {
    _status = status;
    Message = message;
  }

  public ErrorResult(TEnum status, List<FieldError> errors) {
    _status = status;
    Errors = errors;
  }

  public ErrorResult(TEnum status, string fieldName, string fieldMessage) {
    _status = status;
    Errors = [ new(fieldName, fieldMessage) ];
  }

  public TEnum Status => _status;

  public override string? Message { get => _message; init => _message = value!; }

  public override List<FieldError>? Errors { get => _errors; init => _errors = value!; }

  /// <summary>
  /// Exposes the status as object so the non-generic base can read it; a value-type status is
  /// boxed.
  /// </summary>
  public override object StatusRaw => Status!;

  public override string ToString() {
    // For example, status NotFound with errors [("email", "required")] and no message yields
    // "NotFound email: required".
    string result = Status!.ToString()!;
    if(!string.IsNullOrWhiteSpace(Message))
      result += $" {Message}";
    if(Errors is { Count: > 0 })
      result += $" {string.Join("; ", Errors.Select(e => $"{e.FieldName}: {e.Message}"))}";
    return result;
  }
}
