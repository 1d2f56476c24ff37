/*
 * Compares two documents and holds the resulting list of differences, computed once in the
 * constructor. Four passes append to one shared list in a fixed order: wires first, then objects
 * present in only one document, then bounds changes, then modifier changes on parameters that
 * share an instance id. Callers read the finished array through the indexer, All, or Some filtered
 * by type.
 */
namespace Grasshopper2.Doc;

public sealed class Differences
{
  readonly Difference[] _differences;

  public Differences(Document a, Document b)
  {
    A = a ?? throw new ArgumentNullException(nameof(a));
    B = b ?? throw new ArgumentNullException(nameof(b));

    _differences = ComputeDifferences();
  }

  private Difference[] ComputeDifferences()
  {
    var a = A;
    var b = B;
    // Comparing a document with itself yields an empty array without running any pass.
    if (ReferenceEquals(a, b))
      return [];

    var list = new List<Difference>();

    ComputeWireDifferences(a, b, list);
    ComputeObjectDifferences(a, b, list);
    ComputeLayoutDifferences(a, b, list);
    ComputeModifierDifferences(A, B, list);
    return [.. list];
  }

  private static void ComputeObjectDifferences(Document a, Document b, List<Difference> list)
  {
    // Objects are matched by InstanceId, and both sides are scanned, so an object missing from
    // either document is reported against the document it came from.
    foreach (var obj in a.Objects.Forwards)
    {
      if (b.Objects.Find(obj.InstanceId) is null)
        list.Add(new ObjectDifference(obj, WhichDoc.A));
    }

    foreach (var obj in b.Objects.Forwards)
    {
      if (a.Objects.Find(obj.InstanceId) is null)
        list.Add(new ObjectDifference(obj, WhichDoc.B));
    }
  }

  private static void ComputeLayoutDifferences(Document a, Document b, List<Difference> list)
  {
    // Only objects present in both documents are compared, so added or removed objects never
    // produce a layout difference.
    foreach (var obj in a.Objects.Forwards)
    {
      var found = b.Objects.Find(obj.InstanceId);
      if (found is not null && obj.Attributes.Bounds != found.Attributes.Bounds)
        list.Add(new LayoutDifference(obj, found));
    }
  }

  private static void ComputeModifierDifferences(Document a, Document b, List<Difference> list)
  {
    foreach (var objA in a.Objects.PrimaryAndSecondary)
    {
      if (objA is not Parameters.IParameter parameterA)
        continue;

      var parameterB = b.Objects.FindParameter(objA.InstanceId);
      if (parameterB is null)
        continue;

      if (!parameterA.Modifiers.Equals(parameterB.Modifiers))
        list.Add(new ModifierDifference(parameterA, parameterB));
    }
  }

  private static void ComputeWireDifferences(Document a, Document b, List<Difference> list)
  {
    HashSet<WireEnds> Wires(Document doc)
    {
      var wires = new HashSet<WireEnds>();

      foreach (var obj in doc.Objects.PrimaryAndSecondary)
      {
        if (obj is not Parameters.IParameter parameter)
          continue;

        foreach (var source in parameter.Inputs.Forwards)
        {
          // Inputs whose source id does not resolve to a parameter in the same document are
          // skipped, so dangling links are not counted as wires.
          if (doc.Objects.FindParameter(source) is null)
            continue;

          wires.Add(new(source, parameter.InstanceId));
        }
      }

      return wires;
    }

    var wiresA = Wires(a);
    var wiresB = Wires(b);

    // Wires are compared as source-target id pairs, and a pair found in only one set is reported
    // against that document.
    foreach (var wire in wiresA)
    {
      if (!wiresB.Contains(wire))
        list.Add(new WireDifference(wire, WhichDoc.A));
    }

    foreach (var wire in wiresB)
    {
      if (!wiresA.Contains(wire))
        list.Add(new WireDifference(wire, WhichDoc.B));
    }
  }

  public Document A { get; }
  public Document B { get; }

  public int Count => _differences.Length;
  public Difference this[int index] => _differences[index];
  public IEnumerable<Difference> All => _differences;

  public IEnumerable<Difference> Some(DiffType type)
  {
    for (int i = 0; i < _differences.Length; i++)
    {
      if (_differences[i].Type == type)
        yield return _differences[i];
    }
  }
}
