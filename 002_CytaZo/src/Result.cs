namespace CytaZo {
    /// <summary>
    /// Result represents success or failure of sending something.
    /// This is closely inspired by Rust, in which a return type
    /// and be wrapped in Result<T, E> to return Ok and T on success,
    /// or Err andt E on failure. Thus, you are better equipped to
    /// handle or propagate errors gracefully in your application when sending
    /// bytes rather than crashing.
    /// </summary>
    public abstract record Result()
    {
    }

    /// <summary>
    /// ResultError is returned on a failed message transmission.
    /// </summary>
    /// <param name="Message">Error message explaining failure</param>
    public sealed record ResultError(string Message) : Result()
    {
    }

    /// <summary>
    /// ResultSuccess is returned on a successful message transmission.
    /// </summary>
    public sealed record ResultSuccess() : Result()
    {
    }
}
