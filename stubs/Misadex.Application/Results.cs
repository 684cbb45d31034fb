// Stand-in for Misadex's application core: the result types its use cases return.
namespace Misadex.Application.Results;

/// <summary>One failure: a code, the field it belongs to, and the values its text needs.</summary>
public sealed record ResultError(string Code, string? Field = null, IReadOnlyDictionary<string, object?>? Arguments = null);

/// <summary>The outcome of a use case: a success, or its failures.</summary>
public class Result(IReadOnlyList<ResultError> errors)
{
    public IReadOnlyList<ResultError> Errors { get; } = errors;

    public bool IsSuccess => Errors.Count == 0;

    public ResultError? Error => IsSuccess ? null : Errors[0];

    public static Result Success() => new([]);

    public static Result Failure(params IReadOnlyList<ResultError> errors) => new(errors);
}

/// <summary>The outcome of a use case with a value; the value is default on failure.</summary>
public sealed class Result<T>(T? value, IReadOnlyList<ResultError> errors) : Result(errors)
{
    public T Value { get; } = value!;

    public static Result<T> Success(T value) => new(value, []);

    public static new Result<T> Failure(params IReadOnlyList<ResultError> errors) => new(default, errors);
}
