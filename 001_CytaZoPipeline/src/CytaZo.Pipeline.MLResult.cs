/*
 * Carries the outcome of a pipeline operation as a read-only success flag and error message, built
 * only through the Success and Failure factories because the constructor is private.
 */
using Logger = CytaZo.Pipeline.Logger;

namespace CytaZo.Pipeline
{
    public class MLResult
    {
        public bool IsSuccess { get; }
        public string ErrorMessage { get; }

        MLResult(bool isSuccess, string errorMessage)
        {
            IsSuccess = isSuccess;
            ErrorMessage = errorMessage;
        }

        public static MLResult Success() => new MLResult(true, null);
        public static MLResult Failure(string errorMessage) => new MLResult(false, errorMessage);

        public override string ToString()
        {
            return $"Successful: {IsSuccess}, Error: {ErrorMessage}";
        }
    }
}
