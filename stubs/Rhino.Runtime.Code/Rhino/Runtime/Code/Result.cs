// Stand-in for the host scripting core (Rhino.Runtime.Code): the outcome of an operation, with a message when it failed.

namespace Rhino.Runtime.Code;

public sealed class Result
{
  public static Result Success { get; } = new Result(null);
  public static Result Fail(string message) => new Result(message ?? string.Empty);

  Result(string message) { Message = message; }

  public string Message { get; }
  public bool Failure => Message is not null;

  public override string ToString() => Message ?? "Success";
}
