/*
 * Pairs an integer with a status that is either success or an error with a message; WheelModel
 * publishes its frame-count setting this way.
 */
namespace CytaZo.Pipeline
{
    public struct NumberState
    {
        public int Number;
        public NumberStatus Status;

        public NumberState(int number, NumberStatus status)
        {
            Number = number;
            Status = status;
        }
    }

    public abstract record NumberStatus;
    public sealed record NumberStatusError(string Message) : NumberStatus;
    public sealed record NumberStatusSuccess() : NumberStatus;
}
