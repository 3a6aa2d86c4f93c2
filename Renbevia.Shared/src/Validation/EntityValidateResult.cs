/*
 * Collects field-level validation errors; the result counts as valid exactly while the list is
 * empty.
 */
namespace Renbevia.Shared.Validation;

public class EntityValidateResult
{
  public EntityValidateResult()
  {
    Errors = new List<FieldError>();
  }

  public bool IsValid => !Errors.Any();

  public List<FieldError> Errors { get; }

  public void AddError(string fieldName, string message)
    => Errors.Add(new FieldError(fieldName, message));
}
