/*
 * Carries the outcome of creating an entity, either the created document or a list of validation
 * errors, with IsValid true when that list is null or empty.
 */
namespace Renbevia.Sdk.Data;

public class EntityCreateResult<T>
{
    public T? CreatedDocument { get; set; }

    public List<EntityValidationError>? Errors { get; set; }

    public bool IsValid => Errors is null || !Errors.Any();

    public static EntityCreateResult<T> Success(T data)
    {
        return new EntityCreateResult<T>() {CreatedDocument = data};
    }

    /// <summary>
    /// The whole text becomes one error under the field name "Renbevia error".
    /// </summary>
    public static EntityCreateResult<T> Failed(string errors)
    {
        return new EntityCreateResult<T>()
        {
            Errors = new List<EntityValidationError> { new() { FieldName = "Renbevia error", Message = errors } }
        };
    }

    public override string ToString()
    {
        if (IsValid) return "Created " + CreatedDocument?.GetType().FullName;
        // Errors is non-null here because IsValid was false; each error's ToString is joined with
        // commas.
        return "EntityCreateResult failed: " + string.Join(",", Errors!.Select(e => e.ToString()));
    }
}
