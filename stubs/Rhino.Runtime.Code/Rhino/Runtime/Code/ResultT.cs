// Stand-in for the host scripting core (Rhino.Runtime.Code): Result<T>, the outcome of an operation with its value, or a message when it failed.

namespace Rhino.Runtime.Code;

public sealed class Result<T>
{
  public static Result<T> Success(T value) => new Result<T>(value, null);
  public static Result<T> Fail(string message) => new Result<T>(default, message ?? string.Empty);

  Result(T value, string message)
  {
    Value = value;
    Message = message;
  }

  public T Value { get; }
  public string Message { get; }
  public bool Failure => Message is not null;

  public override string ToString() => Message ?? "Success";
}
