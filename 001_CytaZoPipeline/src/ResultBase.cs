/*
 * Results are records: ResultError carries a message, ResultSuccess carries nothing, and both
 * derive from the abstract Result.
 */
namespace CytaZo.Pipeline
{
    public abstract record Result
    {
        protected Result(Result original)
        {

        }

        protected Result()
        {
        }
    }

    public sealed record ResultError(string Message) : Result;

    public sealed record ResultSuccess() : Result;
}
