using System;
using Rhino;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Provides an exception type that carries a title along with its message.
  /// </summary>
  public sealed class MessageException : Exception
  {
    /// <summary>
    /// A blank title falls back to "Solution Error". Any other title is trimmed.
    /// </summary>
    public MessageException(string title, string message) : base(message)
    {
      if (string.IsNullOrWhiteSpace(title))
        this.Title = "Solution Error";
      else
        this.Title = title.Trim();
    }

    public string Title { get; }
  }
}
