using System;

namespace Grasshopper2.Parsing
{
  /// <summary>
  /// Default result of a parsing operation.
  /// </summary>
  public sealed class Result<T> : IResult
  {
    public static Result<T> Succeed(T value, string underlying, int start = 0, int after = Int32.MaxValue)
    {
      return (new Result<T>(underlying, start, after, value, null));
    }

    public static Result<T> Fail(string error, string underlying, int start = 0, int after = Int32.MaxValue)
    {
      // A null error is replaced by a placeholder, so Success depends only on which factory built
      // the result.
      return (new Result<T>(underlying, start, after, default, error ?? "unspecified error"));
    }

    private Result(string underlying, int start, int after, T value, string error)
    {
      _underlying = underlying;
      // Start is clamped to at least 0 and After to at most the length, but Start may still come
      // out past After.
      Start = Math.Max(start, 0);
      After = Math.Min(after, underlying.Length);
      Success = (error is null);
      Value = value;
      Error = error;
    }

    /// <summary>
    /// The error carries over too, so a failed result keeps failing after its value type changes.
    /// </summary>
    public Result<Q> WithValue<Q>(Q newValue) => new Result<Q>(_underlying, Start, After, newValue, Error);

    /// <summary>
    /// true if the <see cref="Sniff.Sniffer{T}"/> delegate that generated this
    /// <see cref="Result{T}"/> is a success; otherwise false.
    /// </summary>
    public bool Success { get; }

    /// <summary>
    /// If <see cref="Success"/> is false, an error message; otherwise null.
    /// </summary>
    public string Error { get; }

    /// <summary>
    /// Start index within <see cref="Underlying"/>, e.g. to the start of the digits in a string,
    /// or past an opening quote.
    /// </summary>
    public int Start { get; }

    /// <summary>
    /// First index within <see cref="Underlying"/> after the value this <see cref="Result{T}"/>
    /// represents, e.g. one after the end of the string, or after a closing quote.
    /// </summary>
    public int After { get; }

    /// <summary>
    /// The substring of <see cref="Underlying"/> from <see cref="Start"/> to <see cref="After"/>.
    /// </summary>
    public string Text
    {
      get
      {
        int count = (After - Start);
        // A range that is empty or inverted gives an empty string rather than throwing.
        return ((count <= 0) ? String.Empty : _underlying.Substring(Start, count));
      }
    }

    /// <summary>
    /// The whole string being scanned.
    /// </summary>
    public string Underlying => _underlying;

    /// <summary>
    /// Interpretation of the result from a matching <see cref="Sniff.Sniffer{T}"/> function.
    /// </summary>
    public T Value { get; }

    object IResult.Value => Value;

    #region Fields

    private readonly string _underlying;

    #endregion
  }
}
