using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types.Constraints
{
  /// <summary>
  /// One move: a point somewhere -- picked by naming it, or by where it is -- taken somewhere, or a dimension walked
  /// to a number, over some seconds.
  /// </summary>
  internal sealed class SketchFigureMotion
  {
    /// <summary>
    /// Shown for any shape that isn't 'X to Y over S', with or without a trailing 'ease'.
    /// </summary>
    private const string Usage = "Write a move as 'move Corner to (4, 2.5) over 1.2', 'move (6, 3) to (4, 2.5) over 1.2'"
                               + " or 'move Span to 3 over 1'.";

    private SketchFigureMotion(int line)
    {
      Line = line;
    }

    public SketchFigureMotionKind Kind { get; private set; }

    /// <summary>The sketch line it was on, for the message when something can't be done.</summary>
    public int Line { get; }

    /// <summary>The point's name in the sketch -- when there is one to go by.</summary>
    public string Name { get; private set; }

    /// <summary>Where the point was to be found, when it was picked by that rather than by name.</summary>
    public (double X, double Y)? At { get; private set; }

    public (double X, double Y) Target { get; private set; }

    public double Value { get; private set; }

    public double Duration { get; private set; }

    public bool Ease { get; private set; }

    /// <summary>
    /// Settable from the script, which adds each hold written after this move to it.
    /// </summary>
    public double HoldAfter { get; internal set; }

    /// <summary>How far along at this point in the motion's time, eased when the move asked for it.</summary>
    public double Progress(double time) => Progress(time, Ease);

    /// <summary>
    /// Frames for a motion, from the seconds it runs for and the number of times a second. Never less than one, or a
    /// very quick motion would finish inside a frame without anyone having seen it.
    /// </summary>
    public int FrameCount => FramesFor(Duration);

    /// <summary>
    /// Rounded to the nearest frame: 0.5 s is 12.5, which rounds to even, giving 12; 0.01 s still
    /// gives 1.
    /// </summary>
    public static int FramesFor(double seconds) => Math.Max(1, (int)Math.Round(seconds * SketchFigureScript.FramesPerSecond));

    /// <summary>
    /// How far along, from 0 to 1, at this point in a motion's time: 0 through 1 as it's asked for, or eased in and out
    /// when that's what <c>ease</c> went with.
    /// </summary>
    public static double Progress(double time, bool ease)
    {
      // Clamped so a time past either end gives the end state, never an overshoot.
      time = Math.Max(0, Math.Min(1, time));
      // Smoothstep: 0.25 eases to 0.15625, 0.5 stays 0.5, and both ends start and stop at rest.
      return ease ? time * time * (3 - 2 * time) : time;
    }

    internal static SketchFigureMotion Read(string[] words, int line, out string problem)
    {
      var parsed = new SketchFigureMotion(line);
      var rest = new List<string>(words.Skip(1));

      if (rest.Count > 0
        && rest[rest.Count - 1].Equals("ease", StringComparison.OrdinalIgnoreCase))
      {
        parsed.Ease = true;
        rest.RemoveAt(rest.Count - 1);
      }

      // Five words left once 'ease' is taken off: subject, 'to', destination, 'over', seconds.
      if (rest.Count != 5
        || !rest[1].Equals("to", StringComparison.OrdinalIgnoreCase)
        || !rest[3].Equals("over", StringComparison.OrdinalIgnoreCase))
      {
        problem = Usage;
        return null;
      }

      if (!SketchFigureScript.TryNumber(rest[4], out var seconds) || seconds <= 0 || seconds > 60)
      {
        problem = "The duration after 'over' has to be a number of seconds, up to a minute.";
        return null;
      }

      parsed.Duration = seconds;

      var subject = rest[0];

      // A subject starting with '(' has to be a whole location; a name can never start with one.
      if (subject.StartsWith("(", StringComparison.Ordinal))
      {
        if (!SketchFigureScript.TryLocation(subject, out var where))
        {
          problem = "Write a location as two numbers between brackets, such as (6, 3).";
          return null;
        }

        parsed.At = where;
      }
      else if (char.IsLetter(subject[0]) || subject[0] == '_')
      {
        parsed.Name = subject;
      }
      else
      {
        problem = Usage;
        return null;
      }

      var destination = rest[2];

      // Location is tried first, so a bracketed destination is never read as a dimension.
      if (SketchFigureScript.TryLocation(destination, out var target))
      {
        parsed.Kind = SketchFigureMotionKind.Point;
        parsed.Target = target;
      }
      else if (SketchFigureScript.TryNumber(destination, out var dimension))
      {
        // A dimension has to be named; a location picks a point, and a point can't be walked to a
        // number.
        if (parsed.At.HasValue)
        {
          problem = "A point picked by its location moves to another location, such as 'to (4, 2.5)'.";
          return null;
        }

        parsed.Kind = SketchFigureMotionKind.Dimension;
        parsed.Value = dimension;
      }
      else
      {
        problem = "Move a point to a location such as (4, 2.5), or a dimension to a number such as 3.";
        return null;
      }

      problem = null;
      return parsed;
    }
  }
}
