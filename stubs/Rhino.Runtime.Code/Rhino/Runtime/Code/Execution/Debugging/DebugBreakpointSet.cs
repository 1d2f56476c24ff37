// Stand-in for the host scripting core (Rhino.Runtime.Code): the breakpoints of a debugger; changes raise Changed. Serialized as the positions of its code breakpoints.
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Execution.Debugging;

public class DebugBreakpointSet : IEnumerable<DebugBreakpoint>, ISerializable
{
  readonly List<DebugBreakpoint> m_breakpoints = new List<DebugBreakpoint>();

  [DataConstructor]
  public DebugBreakpointSet() { }

  public DebugBreakpointSet(IEnumerable<DebugBreakpoint> breakpoints) { m_breakpoints.AddRange(breakpoints); }

  public event Action<DebugBreakpointSet> Changed;

  public IEnumerable<DebugBreakpoint> WhereBreaks(ICode code) => m_breakpoints.Where(b => b.Breaks(code)).ToArray();
  public bool HasActive(ICode code) => m_breakpoints.Any(b => b.IsActive && b.Breaks(code));

  public void Add(DebugBreakpoint breakpoint) => Change(() => m_breakpoints.Add(breakpoint));
  public void Add(IEnumerable<DebugBreakpoint> breakpoints) => Change(() => m_breakpoints.AddRange(breakpoints));
  public void Remove(DebugBreakpoint breakpoint) => Change(() => m_breakpoints.Remove(breakpoint));
  public void RemoveBreakpoints(ICode code) => Change(() => m_breakpoints.RemoveAll(b => b.Breaks(code)));
  public void Activate(DebugBreakpoint breakpoint) => Change(() => breakpoint.IsActive = true);
  public void Deactivate(DebugBreakpoint breakpoint) => Change(() => breakpoint.IsActive = false);

  /// <summary>Moves the breakpoints of <paramref name="code"/> to the storage at <paramref name="uri"/> (after a rename).</summary>
  public void UpdateReferences(Uri uri, ICode code)
    => Change(() =>
    {
      for (int i = 0; i < m_breakpoints.Count; i++)
        if (m_breakpoints[i] is CodeReferenceBreakpoint cr && cr.Breaks(code))
          m_breakpoints[i] = cr.With(uri);
    });

  /// <summary>Replaces the breakpoints of <paramref name="code"/>'s storage with <paramref name="breakpoints"/>.</summary>
  public void ReplaceReferences(ICode code, IEnumerable<CodeReferenceBreakpoint> breakpoints)
    => Change(() =>
    {
      m_breakpoints.RemoveAll(b => b is CodeReferenceBreakpoint && b.Breaks(code));
      m_breakpoints.AddRange(breakpoints);
    });

  void Change(Action change)
  {
    change();
    Changed?.Invoke(this);
  }

  public IEnumerator<DebugBreakpoint> GetEnumerator() => m_breakpoints.ToList().GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  public void Read(IReader reader)
  {
    if (!reader.TryGetReader("breakpoints", out var list)) return;
    foreach (var key in list.GetKeys())
    {
      var item = list.GetReader(key);
      if (item is not null
        && item.TryReadUri("uri", out var uri)
        && item.TryReadInt32("line", out var line)
        && item.TryReadInt32("column", out var column))
      {
        item.TryReadBoolean("active", out var active);
        m_breakpoints.Add(new CodeReferenceBreakpoint(new CodeReference(uri, new TextPosition(line, column)), active));
      }
    }
  }

  public void Write(IWriter writer)
  {
    var items = m_breakpoints.OfType<CodeReferenceBreakpoint>().Select(b => new Item(b)).ToArray();
    writer.Write("breakpoints", new Items(items));
  }

  // The code breakpoints are written as the named members "0", "1"... of one object.
  sealed class Items : ISerializable
  {
    readonly Item[] m_items;
    public Items(Item[] items) { m_items = items; }
    public void Read(IReader reader) { }
    public void Write(IWriter writer)
    {
      for (int i = 0; i < m_items.Length; i++)
        writer.Write(i.ToString(), m_items[i]);
    }
  }

  sealed class Item : ISerializable
  {
    readonly CodeReferenceBreakpoint m_breakpoint;
    public Item(CodeReferenceBreakpoint breakpoint) { m_breakpoint = breakpoint; }
    public void Read(IReader reader) { }
    public void Write(IWriter writer)
    {
      writer.WriteUri("uri", m_breakpoint.Reference.Uri);
      writer.WriteInt32("line", m_breakpoint.Reference.Position.LineNumber);
      writer.WriteInt32("column", m_breakpoint.Reference.Position.ColumnNumber);
      writer.WriteBoolean("active", m_breakpoint.IsActive);
    }
  }
}
