using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Threading;

namespace Grasshopper2.Types.Constraints.Consol {
#nullable enable

  /// <summary>
  /// A member of a sketch: a point, a curve or a guide, with an identity and the
  /// slots its coordinates live in.
  /// </summary>
  abstract class Entity {
    private protected Entity(ID id) {
      Id = id;
    }

    /// <summary>
    /// Its identity, constant across edits and round a save.
    /// </summary>
    public ID Id { get; }

    /// <summary>
    /// The entities it is made of; none by default.
    /// </summary>
    public virtual IEnumerable<Entity> Fragments {
      get { yield break; }
    }

    /// <summary>
    /// The slots its coordinates live in, each a value of the sketch.
    /// </summary>
    internal abstract IEnumerable<int> Slots {
      get;
    }

    /// <summary>
    /// The constraints it carries of its own; none by default.
    /// </summary>
    public virtual ImmutableArray<Grasshopper2.Types.Constraints.Consol.Constraints.Constraint> Constraints {
      get { return ImmutableArray<Grasshopper2.Types.Constraints.Consol.Constraints.Constraint>.Empty; }
    }
  }

  /// <summary>
  /// An identity a sketch's entities are known by across edits and round a save.
  /// </summary>
  readonly struct ID : IEquatable<ID> {
    public static ID None {
      get { return default(ID); }
    }

    /// <summary>
    /// Whether it names nothing.
    /// </summary>
    public bool IsNone {
      // Zero is the none id; issued ids start at 1 because the counter is incremented before use.
      get { return _value == 0; }
    }

    private ID(long value) {
      _value = value;
    }

    private readonly long _value;
    private static long _last;
    private const string NoneText = "none";

    /// <summary>
    /// A new identity, distinct from any before it.
    /// Never reused within a session, and issued above every id read back so far.
    /// </summary>
    public static ID New() {
      // Increment is atomic, so ids issued on several threads at once stay distinct.
      return new ID(Interlocked.Increment(ref _last));
    }

    /// <summary>
    /// Reads back what <see cref="ToString"/> wrote.
    /// </summary>
    public static ID Parse(string text) {
      if (TryParse(text, out var id)) {
        return id;
      }

      throw new FormatException("'" + text + "' is not an id.");
    }

    /// <summary>
    /// As <see cref="Parse"/>, reporting rather than throwing.
    /// </summary>
    public static bool TryParse(string text, out ID id) {
      id = None;
      if (text == NoneText) {
        return true;
      }

      var parsed = 0L;
      // NumberStyles.None refuses signs, spaces and separators, and zero or less is refused too,
      // so only "none" reads back as the none id.
      if (!long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out parsed) || parsed <= 0) {
        return false;
      }

      // Reading an id raises the counter, so later New ids never collide with ones loaded from a
      // file.
      Reserve(parsed);
      id = new ID(parsed);
      return true;
    }

    public override string ToString() {
      return IsNone ? NoneText : _value.ToString(CultureInfo.InvariantCulture);
    }

    public bool Equals(ID other) {
      return _value == other._value;
    }

    public override bool Equals(object? obj) {
      return obj is ID other && Equals(other);
    }

    public override int GetHashCode() {
      return _value.GetHashCode();
    }

    public static bool operator ==(ID a, ID b) {
      return a._value == b._value;
    }

    public static bool operator !=(ID a, ID b) {
      return a._value != b._value;
    }

    // Raises the session's high-water mark to at least an id read back off a record or
    // a file, so nothing issued afterward shares it.
    static void Reserve(long value) {
      // Compare-and-swap retries whenever another thread moved the counter in between; the counter
      // only ever rises, never drops below a larger value already set.
      for (;;) {
        var last = Interlocked.Read(ref _last);
        if (last >= value) {
          return;
        }

        if (Interlocked.CompareExchange(ref _last, value, last) == last) {
          return;
        }
      }
    }
  }

  /// <summary>
  /// Straight, between two points.
  /// </summary>
  sealed class Line : Entity {
    internal Line(ID id, Point start, Point end)
      : base(id) {
      Start = start;
      End = end;
    }

    public Point Start {
      get;
    }

    public Point End {
      get;
    }

    /// <summary>
    /// Its two end points.
    /// </summary>
    public override IEnumerable<Entity> Fragments {
      // The end points are listed start first.
      get {
        yield return Start;
        yield return End;
      }
    }

    /// <summary>
    /// Slots come as start X, start Y, end X, end Y.
    /// </summary>
    internal override IEnumerable<int> Slots {
      get {
        yield return Start.X;
        yield return Start.Y;
        yield return End.X;
        yield return End.Y;
      }
    }
  }

  /// <summary>
  /// A line of construction along an axis, its intercept and angle each held in a
  /// slot of the sketch.
  /// </summary>
  sealed class Guide : Entity {
    internal Guide(ID id, GuideAxis axis, int intercept, int angle)
      : base(id) {
      Axis = axis;
      Intercept = intercept;
      Angle = angle;
    }

    public GuideAxis Axis {
      get;
    }

    public int Intercept {
      get;
    }

    public int Angle {
      get;
    }

    /// <summary>
    /// A guide's slots are its intercept then its angle; it has no point slots of its own.
    /// </summary>
    internal override IEnumerable<int> Slots {
      get {
        yield return Intercept;
        yield return Angle;
      }
    }
  }
}
