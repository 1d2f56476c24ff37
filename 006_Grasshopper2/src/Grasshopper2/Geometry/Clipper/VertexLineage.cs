using Rhino.Geometry;

namespace Grasshopper2.Geometry.Clipper;

/// <summary>What a vertex's position means, and so which ids it may be defined by.</summary>
enum VertexKind
{
  /// <summary>A sample of the original boundary. Parameterised by its curve and t.</summary>
  Source,

  /// <summary>The start of an offset edge, defined by the two ends of its edge.</summary>
  EdgeStart,

  /// <summary>A point of a round join's fan.</summary>
  FanPoint,

  /// <summary>A ball centre or an arc corner, shared by adjacent edges and every later step.</summary>
  Scaffold,

  /// <summary>A tangency between the round join of one step and the loop it produced.</summary>
  Joint,

  /// <summary>Where a chain from one step meets one from the previous one.</summary>
  Crossing,
}

/// <summary>
/// What one of the planner's points is, besides where it is.
/// </summary>
readonly struct VertexRecord
{
  public VertexRecord(VertexKind kind, int step, long a, long b, long fan, Point2d location, bool kink = false, double t = 0)
  {
    Kind = kind;
    Step = step;
    A = a;
    B = b;
    Fan = fan;
    Location = location;
    Kink = kink;
    T = t;
  }

  public VertexKind Kind { get; }

  /// <summary>The index of the offset step that first produced this vertex.</summary>
  public int Step { get; }

  /// <summary>The curve a source vertex was sampled from, otherwise the id of the edge end a fan blade starts from.</summary>
  public long A { get; }

  /// <summary>The other end of the edge a fan blade's round cut goes into, otherwise unused (0).</summary>
  public long B { get; }

  /// <summary>The free corner a joint's round cut moves through, otherwise 0.</summary>
  public long Fan { get; }

  /// <summary>Where it sits.</summary>
  public Point2d Location { get; }

  /// <summary>A source vertex where the curve has a kink.</summary>
  public bool Kink { get; }

  /// <summary>The parameter of a source vertex on its own curve.</summary>
  public double T { get; }

  public override string ToString()
  {
    switch (Kind)
    {
      case VertexKind.Source: return $"Source(curve {A}, t={T:F3}{(Kink ? ", kink" : "")})";
      case VertexKind.EdgeStart: return $"EdgeStart({A}->{B}){FanText}";
      case VertexKind.FanPoint: return $"FanPoint({Fan})";
      case VertexKind.Scaffold: return $"Scaffold({A}){FanText}";
      case VertexKind.Joint: return $"Joint({A})";
      default: return $"Crossing({A} x {B})";
    }
  }

  string FanText => Fan == 0 ? "" : $" on fan {Fan}";
}

/// <summary>
/// Every vertex the planner has produced, indexed the way Clipper labels them: from 1 for each
/// boundary sample, negated for everything minted during the offset. The add-only numbering keeps an
/// id stable across steps, so a row of the table can name a vertex minted three steps earlier.
/// </summary>
sealed class VertexTable
{
  public int SourceCount => _sources.Count;

  public int MintedCount => _minted.Count;

  public int CurveCount => _curves.Count;

  /// <summary>The lineage of a tagged vertex. Untagged vertices have none.</summary>
  public VertexRecord this[long id]
  {
    get
    {
      // Positive ids index the source samples from 1, negative ids index minted vertices from -1,
      // and 0 has no record.
      if (id > 0)
        return _sources[(int)(id - 1)];
      if (id < 0)
        return _minted[(int)(-id - 1)];
      throw new ArgumentOutOfRangeException(nameof(id), "Id 0 is the untagged vertex.");
    }
  }

  /// <summary>Records a curve's boundary samples and returns the id of the first of them.</summary>
  public long AddCurve(int curve, IReadOnlyList<(double t, bool vertex, Point2d p)> samples)
  {
    // Source ids are assigned in order across curves, so each curve owns one contiguous range.
    var first = _sources.Count + 1;
    foreach (var sample in samples)
      _sources.Add(new VertexRecord(VertexKind.Source, 0, curve, 0, 0, sample.p, sample.vertex, sample.t));
    // The range is stored by curve index, which assumes curves are added in index order with none
    // skipped.
    _curves.Add(((long)first, (long)_sources.Count));
    return first;
  }

  /// <summary>Records a vertex minted during an offset, with its negated Clipper id.</summary>
  public long Mint(VertexRecord record)
  {
    _minted.Add(record);
    return -_minted.Count;
  }

  /// <summary>The first and last ids of a curve's own boundary samples.</summary>
  public (long First, long Last) CurveRange(int curve) => _curves[curve];

  /// <summary>Boundary samples whose parameters are adjacent. The two ends count: on a closed curve the last sample's successor is the first.</summary>
  public bool IsNextSample(long a, long b)
  {
    // Only source vertices can be adjacent samples; minted and untagged ids never are.
    if (a <= 0 || b <= 0)
      return false;
    var (first, last) = _curves[(int)this[a].A];
    if (b == a + 1)
      return b <= last;
    // This handles the wrap from the last sample of a closed curve back to its first.
    return a == last && b == first;
  }

  /// <summary>The curve a vertex's parameter, when it has one, is measured on.</summary>
  public int CurveOf(long id)
  {
    var guard = 0;
    // A minted vertex is followed back through its defining ids to a source vertex. The walk is
    // capped at 64 hops and returns -1 if it never reaches one.
    while (id < 0 && guard++ < 64)
    {
      var record = this[id];
      // A crossing follows its first chain. Other vertices follow their fan when they have one,
      // and otherwise their A id.
      id = record.Kind == VertexKind.Crossing ? record.A : record.Fan != 0 ? record.Fan : record.A;
    }
    return id > 0 ? (int)this[id].A : -1;
  }

  readonly List<VertexRecord> _sources = new();
  readonly List<VertexRecord> _minted = new();
  readonly List<(long First, long Last)> _curves = new();
}
