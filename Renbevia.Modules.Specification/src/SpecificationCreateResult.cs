/*
 * Models the outcome of building a specification as one of two nested subclasses: Success holds
 * the built specification, and Error holds a message that ToString prefixes with a failure label.
 */
namespace Renbevia.Modules.Specification;

public class SpecificationCreateResult
{
    public class Success : SpecificationCreateResult
    {
        public SpecificationBase Result;

        public Success(SpecificationBase specification)
        {
            Result = specification;
        }
    }

    public class Error : SpecificationCreateResult
    {
        public string ErrorMessage { get; set; }

        public Error(string error)
        {
            ErrorMessage = error;
        }

        public override string ToString()
        {
            return $"Specification creation failed: {ErrorMessage}";
        }
    }
}
