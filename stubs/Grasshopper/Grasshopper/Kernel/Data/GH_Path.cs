// Stand-in for the older node editor's SDK: the address of a branch in a data tree, e.g. {0;2}.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
  public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
  {
    private readonly int[] m_path;

    public GH_Path(params int[] path)
    {
      m_path = path == null || path.Length == 0 ? new[] { 0 } : (int[])path.Clone();
    }

    /// <summary>Reads a path written as by ToString, e.g. {0;2}.</summary>
    internal static GH_Path Parse(string text)
      => new GH_Path(text.Trim().TrimStart('{').TrimEnd('}').Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());

    public GH_Path AppendElement(int element) => new GH_Path(m_path.Concat(new[] { element }).ToArray());

    public int CompareTo(GH_Path other)
    {
      for (int i = 0; i < Math.Min(m_path.Length, other.m_path.Length); i++)
        if (m_path[i] != other.m_path[i])
          return m_path[i].CompareTo(other.m_path[i]);
      return m_path.Length.CompareTo(other.m_path.Length);
    }

    public bool Equals(GH_Path other) => other is object && m_path.SequenceEqual(other.m_path);
    public override bool Equals(object obj) => Equals(obj as GH_Path);
    public override int GetHashCode() => m_path.Aggregate(17, (h, i) => h * 31 + i);
    public override string ToString() => "{" + string.Join(";", m_path) + "}";
  }
}
