// Stand-in for the host scripting core (Rhino.Runtime.Code): Result<T>, the outcome of an operation with its value, or a message when it failed.

namespace Rhino.Runtime.Code;

public class Result<T> : IEquatable<Result<T>>
{
  public static Result<T> Success(T value) => new Result<T>(true, null, value);
  public static Result<T> Fail(string message) => new Result<T>(false, message ?? string.Empty, default);

  /// <summary>The outcome: true succeeded, false failed, null skipped.</summary>
  protected readonly bool? m_success;

  protected Result(bool? success, string message, T value)
  {
    m_success = success;
    Value = value;
    Message = message;
  }

  public T Value { get; }
  public string Message { get; }
  public bool Failure => m_success == false;

  public virtual bool Equals(Result<T> other)
    => other is not null && m_success == other.m_success && Message == other.Message && Equals(Value, other.Value);

  public override bool Equals(object obj) => Equals(obj as Result<T>);
  public override int GetHashCode() => (m_success, Message).GetHashCode();

  public override string ToString() => Message ?? "Success";
}
