/*
 * Indexes the vertex ids of one offset step's input paths and raw output paths as closed rings, so
 * callers can step to the next or previous id and look up input points by id. An edge pair can be
 * redirected through an alias table, and Unalias returns the pair unchanged when no alias is
 * recorded. The raw lookups stay empty until SetRaw is called.
 */
using System.Collections.Generic;

namespace Grasshopper2.Geometry.Clipper;

// One step of the offset pipeline: the paths it offsets, by how much, and the
// raw paths it produced.
internal sealed class OffsetStep {
  readonly Dictionary<long, long> _inputNext = new();
  readonly Dictionary<long, long> _inputPrev = new();
  readonly Dictionary<long, PointDiscrete> _inputPoint = new();
  readonly Dictionary<long, long> _rawNext = new();
  readonly Dictionary<long, long> _rawPrev = new();

  // The input edge a collapsed input edge became.
  readonly Dictionary<(long A, long B), (long C, long D)> _aliases = new();

  public OffsetStep(int index, double delta, PathsDiscrete input) {
    Index = index;
    Delta = delta;
    Input = input;
    foreach(var path in input) {
      var count = path.Count;
      for(var i = 0; i < count; i++) {
        // Indexing with (i + 1) % count closes each path into a ring: for ids 5,6,7 the last id 7
        // maps forward to 5 and 5 maps back to 7, and a one-point path maps its id to itself. An
        // id found in two paths keeps the links written last.
        _inputNext[path[i].Id] = path[(i + 1) % count].Id;
        _inputPrev[path[(i + 1) % count].Id] = path[i].Id;
        _inputPoint[path[i].Id] = path[i];
      }
    }
  }

  public int Index { get; }
  public double Delta { get; }
  public PathsDiscrete Input { get; }
  public PathsDiscrete Output { get; set; }
  public PathsDiscrete Raw { get; private set; }

  public void SetRaw(PathsDiscrete raw) {
    Raw = raw;
    // Clearing first drops links left from an earlier raw set.
    _rawNext.Clear();
    _rawPrev.Clear();
    foreach(var path in raw) {
      var count = path.Count;
      for(var i = 0; i < count; i++) {
        var from = path[i].Id;
        var to = path[(i + 1) % count].Id;
        _rawNext[from] = to;
        _rawPrev[to] = from;
      }
    }
  }

  // Topology. "Input" is the curve the polygon was offset from.
  public bool IsInputVertex(long id) => _inputNext.ContainsKey(id);
  public long InputNext(long id) => _inputNext[id];
  public long InputPrev(long id) => _inputPrev[id];
  public bool TryInputPoint(long id, out PointDiscrete point)
    => _inputPoint.TryGetValue(id, out point);
  public bool IsRawVertex(long id) => _rawNext.ContainsKey(id);
  public long RawNext(long id) => _rawNext[id];
  public long RawPrev(long id) => _rawPrev[id];
  public IEnumerable<long> RawEdgeStarts => _rawNext.Keys;

  public void AddAlias(long a, long b, long aliasA, long aliasB) {
    _aliases[(a, b)] = (aliasA, aliasB);
  }

  public (long, long) Unalias(long a, long b) {
    return _aliases.TryGetValue((a, b), out var edge) ? edge : (a, b);
  }
}
