namespace Altalor.Online;

public enum OnlineFailure { Unreachable, NotFound }

// Either a value (Ok) or why there is none; Failure means nothing when Ok.
public readonly record struct OnlineResult<T>(bool Ok, OnlineFailure Failure, T Value)
{
    public static OnlineResult<T> Success(T value) => new(true, default, value);
    public static OnlineResult<T> Fail(OnlineFailure failure) => new(false, failure, default!);
}
