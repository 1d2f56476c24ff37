// Stand-in for the host scripting core (Rhino.Runtime.Code): the outcome of an operation (succeeded, failed or skipped), with a message and the exception when it failed.

namespace Rhino.Runtime.Code;

public class Result : Result<Exception>
{
  public static Result Ok { get; } = new Result(true, string.Empty);
  public static Result Skip() => s_skip;
  static readonly Result s_skip = new Result(null, string.Empty);
  public static Result Fail(string message) => new Result(false, message ?? string.Empty);
  public static Result Fail(Exception exception) => new Result(false, exception?.Message ?? string.Empty, exception);
  public static Result Fail(string message, Exception exception) => new Result(false, message ?? string.Empty, exception);
  public static Result Succeed(string message) => new Result(true, message ?? string.Empty);

  protected Result(bool? success, string message) : base(success, message, null) { }

  protected Result(bool? success, string message, Exception exception) : base(success, message, exception) { }

  public new bool Success => m_success == true;
  public bool Skipped => m_success is null;
  public Exception Exception => Value;

  public override string ToString() => string.IsNullOrEmpty(Message) ? (Success ? "Success" : Skipped ? "Skipped" : "Failure") : Message;
}
