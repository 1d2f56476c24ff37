using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>
  /// A figure written by hand: a size, a little time in hand, the moves wanted, and anything the reader should notice
  /// along the way. Four words do everything -- <c>size</c>, <c>hold</c>, <c>move</c> and <c>bounce</c> -- and the
  /// errors point at the line they're on, because these scripts are written by humans and read back by them as well.
  /// </summary>
  internal sealed class SketchFigureScript
  {
    /// <summary>
    /// Filled in the order the lines are read, so a hold attaches to the move written last before
    /// it.
    /// </summary>
    private readonly List<SketchFigureMotion> _motions = new List<SketchFigureMotion>();

    /// <summary>
    /// Used by FramesFor to turn seconds into frames; at 25, a 1.2 second move is 30 frames.
    /// </summary>
    public const int FramesPerSecond = 25;

    /// <summary>How big the figure is to be drawn, in pixels.</summary>
    public global::Eto.Drawing.Size Size { get; private set; } = SketchFigures.DefaultSize;

    /// <summary>Time in hand before anything has happened yet -- added to with each <c>hold</c>.</summary>
    public double HoldBefore { get; private set; }

    /// <summary>
    /// A copy each time it's read, so callers can't add to or reorder the moves.
    /// </summary>
    public SketchFigureMotion[] Motions => _motions.ToArray();

    /// <summary>True when the figure goes back to the sketch it was taken from.</summary>
    public bool Bounce { get; private set; }

    /// <summary>How long the return takes, when <c>over</c> was given for it.</summary>
    public double? BounceDuration { get; private set; }

    public bool BounceEase { get; private set; }

    /// <summary>What wasn't understood, each naming the line it was on -- empty when the script is good.</summary>
    public string[] Problems { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// Only Parse makes one, so Problems is always set before a script is handed out.
    /// </summary>
    private SketchFigureScript()
    {
    }

    /// <summary>Reads a script line by line; empty lines are skipped.</summary>
    public static SketchFigureScript Parse(string text)
    {
      var script = new SketchFigureScript();
      var problems = new List<string>();
      // Split on '\n' alone; a '\r' left at a line's end is white space to Tokenise and drops out.
      var lines = string.IsNullOrEmpty(text) ? Array.Empty<string>() : text.Split('\n');

      for (var index = 0; index < lines.Length; index++)
      {
        // Lines are counted from one, to match what an editor shows.
        var number = index + 1;
        var words = Tokenise(lines[index], out var problem);
        // A line that fails to tokenise is never read, so a broken location can't be taken for
        // other words.
        if (problem == null && words.Length != 0)
          problem = script.Read(words, number);

        // A bad line is reported and the rest are still read, so one script gives every problem at
        // once.
        if (problem != null)
          problems.Add($"Line {number}: {problem}");
      }

      script.Problems = problems.ToArray();
      return script;
    }

    private string Read(string[] words, int line)
    {
      // Keywords match whatever their case; names and numbers after them are left as typed.
      switch (words[0].ToLowerInvariant())
      {
        case "size":
          if (words.Length != 3)
            return "Write the size as 'size 500 300'.";

          if (!TryInteger(words[1], out var width) || !TryInteger(words[2], out var height))
            return "The size has to be two whole numbers of pixels.";

          // Both sides are checked; '16 5000' is refused whole rather than half taken.
          if (width < 16 || height < 16 || width > 4000 || height > 4000)
            return "The size has to be between 16 and 4000 pixels each way.";

          Size = new global::Eto.Drawing.Size(width, height);
          return null;

        case "hold":
          // A negative hold is refused, since it would take time away from the move before it.
          if (words.Length != 2 || !TryNumber(words[1], out var seconds) || seconds < 0 || seconds > 60)
            return "Write a hold as 'hold 0.5', in seconds up to a minute.";

          // A hold before any move delays the start; after one it pauses once that move has ended,
          // and several holds add up.
          if (_motions.Count == 0)
            HoldBefore += seconds;
          else
            _motions[_motions.Count - 1].HoldAfter += seconds;

          return null;

        case "bounce":
          return ReadBounce(words);

        case "move":
          var motion = SketchFigureMotion.Read(words, line, out var notUnderstood);

          if (motion == null)
            return notUnderstood;

          // Moves run in the order they were written.
          _motions.Add(motion);
          return null;

        default:
          return $"'{words[0]}' is not something a figure script knows. Use size, hold, move or bounce.";
      }
    }

    private string ReadBounce(string[] words)
    {
      // Refused rather than overwritten, so a second bounce can't quietly change the first.
      if (Bounce)
        return "There can only be one 'bounce'.";

      var rest = words.Skip(1).ToList();
      // 'ease' is only taken as the last word, so 'bounce ease' and 'bounce over 0.8 ease' both
      // read.
      var ease = rest.Count > 0 && rest[rest.Count - 1].Equals("ease", StringComparison.OrdinalIgnoreCase);
      if (ease)
        rest.RemoveAt(rest.Count - 1);

      double? over = null;
      if (rest.Count == 2 && rest[0].Equals("over", StringComparison.OrdinalIgnoreCase))
      {
        if (!TryNumber(rest[1], out var seconds) || seconds <= 0 || seconds > 60)
          return "The duration after 'over' has to be a number of seconds, up to a minute.";

        over = seconds;
      }
      else if (rest.Count != 0)
      {
        return "Write a return as 'bounce', or 'bounce over 0.8 ease' to choose how long it takes.";
      }

      Bounce = true;
      // Null when no 'over' was given.
      BounceDuration = over;
      BounceEase = ease;
      return null;
    }

    /// <summary>
    /// Words are separated by white space -- except inside brackets, because a location typed by hand is written as
    /// <c>(6, 3.5)</c> and stays one word. Unclosed brackets are refused rather than rubbed out, because a figure whose
    /// numbers have quietly become two words is much worse than one that isn't drawn at all.
    /// </summary>
    internal static string[] Tokenise(string line, out string problem)
    {
      var words = new List<string>();
      var word = new StringBuilder();

      void Finish()
      {
        if (word.Length > 0)
          words.Add(word.ToString());
        word.Clear();
      }

      var inside = false;
      problem = null;

      // A null line reads as an empty one and gives no words.
      foreach (var c in line ?? string.Empty)
      {
        if (inside)
        {
          word.Append(c);

          // The closing bracket ends the word even with no space after it, so '(1,2)over' is two
          // words.
          if (c == ')')
          {
            inside = false;
            Finish();
          }
          else if (c == '(')
          {
            problem = "A location can't hold another '('.";
            return Array.Empty<string>();
          }
        }
        else if (c == '(')
        {
          // A '(' ends any word before it, so 'to(4, 2)' splits into 'to' and the location.
          Finish();
          inside = true;
          word.Append(c);
        }
        else if (c == ')')
        {
          problem = "There is a ')' without a '(' before it.";
          return Array.Empty<string>();
        }
        else if (char.IsWhiteSpace(c))
        {
          Finish();
        }
        else
        {
          word.Append(c);
        }
      }

      if (inside)
      {
        problem = "A '(' needs a ')' to close the location.";
        return Array.Empty<string>();
      }

      // The last word has no white space after it to finish it.
      Finish();
      return words.ToArray();
    }

    /// <summary>A location typed by hand, such as <c>(6, 3)</c>.</summary>
    internal static bool TryLocation(string text, out (double X, double Y) location)
    {
      location = default;

      // Anything other than one bracketed pair is refused; '()' gets past here but fails on its
      // parts.
      if (text.Length < 2 || text[0] != '(' || text[text.Length - 1] != ')')
        return false;

      // Exactly one comma, so '(1, 2, 3)' and '(1 2)' are both refused.
      var parts = text.Substring(1, text.Length - 2).Split(',');

      if (parts.Length != 2
        || !TryNumber(parts[0].Trim(), out var x)
        || !TryNumber(parts[1].Trim(), out var y))
        return false;

      location = (x, y);
      return true;
    }

    internal static bool TryNumber(string text, out double value)
    {
      // Invariant culture, so '2.5' reads the same wherever the machine is set up, and '2,5' never
      // reads as a number.
      return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
        && !double.IsNaN(value) && !double.IsInfinity(value);
    }

    private static bool TryInteger(string text, out int value)
    {
      return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }
  }
}
