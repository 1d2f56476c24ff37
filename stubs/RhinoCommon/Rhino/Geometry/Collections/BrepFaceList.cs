// Stand-in for the host SDK: Rhino.Geometry.Collections.BrepFaceList, the faces of a Brep.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry.Collections
{
  public class BrepFaceList : IEnumerable<BrepFace>, IReadOnlyList<BrepFace>
  {
    readonly Brep _brep;
    readonly IList<BrepFace> _items;

    internal BrepFaceList(Brep brep) : this(brep, brep._faces) { }
    internal BrepFaceList(Brep brep, IList<BrepFace> items) { _brep = brep; _items = items; }

    public int Count => _items.Count;
    public BrepFace this[int index] => _items[index];

    public bool SplitKinkyFaces() => SplitKinkyFaces(Math.PI / 180, true);
    /// <summary>Stand-in: faces are never split; reports success.</summary>
    public bool SplitKinkyFaces(double kinkTolerance) => true;
    public bool SplitKinkyFaces(double kinkTolerance, bool compact) => true;
    /// <summary>
    /// This stub never splits and returns false; RhinoCommon performs the split.
    /// </summary>
    public bool SplitFacesAtTangents() => false;
    public void Flip(bool onlyReversedFaces)
    {
      foreach (var r in _brep._recipes) if (!onlyReversedFaces || r.Reversed) r.Reversed = !r.Reversed;
      _brep.Build();
    }
    public bool RemoveAt(int index)
    {
      if (index < 0 || index >= _brep._recipes.Count) return false;
      _brep._recipes.RemoveAt(index);
      _brep.Build();
      return true;
    }

    public IEnumerator<BrepFace> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
