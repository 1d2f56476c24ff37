using System;

namespace Grasshopper.Types.Assistant {

  /// <summary>
  /// Defines curve parsing information.
  /// A parse failure can refer to a single character position or to a string range.
  /// </summary>
  public class ParseFailure {

    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    public ParseFailure(string message, int first = 0, int last = int.MaxValue) {
      // An empty or whitespace message is rejected, so Message always holds visible text.
      if (string.IsNullOrWhiteSpace(message)) { throw new ArgumentNullException(nameof(message)); }

      Message = message;
      // The two positions are ordered and then clamped at zero. For example, first 5 and last 2
      // give FirstChar 2, and a negative value gives 0.
      FirstChar = Maths.Max(0, Maths.Min(first, last));
      // The larger of the two positions, never below zero. The default last of int.MaxValue means
      // the failure has no end position.
      LastChar = Maths.Max(0, first, last);
    }

    /// <summary>
    /// Parses the input string, attempting to extract individual and end indices.
    /// </summary>
    public static implicit operator ParseFailure?(string? message) {
      // Null or blank text gives a null failure instead of throwing in the constructor.
      if (string.IsNullOrWhiteSpace(message)) { return null; }

      // Extract indices from failure string.
      int first = 0;
      // These defaults (0, int.MaxValue) are the "no position" pair that ToString prints as the
      // bare message.
      int last = int.MaxValue;

      // Trimming first lets trailing whitespace after ")" still be recognised.
      message = message!.Trim();

      // Parses the form ToString writes back out. "Bad token (4, 9)" gives message "Bad token"
      // with positions 4 and 9, and "Bad token (4)" gives 4 and 4.
      if (message.EndsWith(")")) {
        int open = message.LastIndexOf('(');
        // Requiring open > 0 means some message text must come before the parenthesis.
        if (open > 0) {
          // Takes the text between the parentheses, without the parentheses themselves.
          string[] indices = message.Substring(open + 1, message.Length - open - 2).Split(',');
          if (indices.Length == 1 && int.TryParse(indices[0], out first)) {
            // A single index marks a single character, so first and last are the same.
            last = first;
            // The position suffix is removed from the message only when its indices parsed.
            message = message.Substring(0, open).Trim();
          } else if (indices.Length == 2 && int.TryParse(indices[0], out first) && int.TryParse(indices[1], out last)) {
            message = message.Substring(0, open).Trim();
          }
        }
      }

      // Goes through the constructor, so the positions are ordered and clamped here too.
      return new ParseFailure(message, first, last);
    }

    /// <summary>
    /// Combines a message with an offset, transforming error indices to their new positions.
    /// </summary>
    public static ParseFailure operator +(ParseFailure failure, int offset) => new ParseFailure(
      failure.Message,
      failure.FirstChar + offset,
      failure.LastChar == int.MaxValue ? int.MaxValue : failure.LastChar + offset
    );

    /// <summary>
    /// The error message.
    /// </summary>
    public string Message { get; }

    /// <summary>
    /// The first character of the element that failed to parse.
    /// </summary>
    public int FirstChar { get; }

    /// <summary>
    /// The last character of the element that failed to parse.
    /// </summary>
    public int LastChar { get; }

    /// <summary>
    /// Retrieves the natural string representation of this failure.
    /// </summary>
    public override string ToString() {
      // The default position pair, or no positions at all, prints only the message.
      if (FirstChar <= 0 && (LastChar <= 0 || LastChar == int.MaxValue)) {
        return this.Message;
      }
      // A single-character failure prints one index, in the form the implicit conversion reads
      // back.
      if (FirstChar == LastChar) {
        return $"{Message} ({FirstChar})";
      } else {
        // A range prints both indices as "(first, last)", which the implicit conversion also reads
        // back.
        return $"{Message} ({FirstChar}, {LastChar})";
      }
    }
  }
}
