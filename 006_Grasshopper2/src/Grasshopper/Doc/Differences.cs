/*
 * Compares two documents once, in the constructor, and keeps the result as a fixed array. The
 * array lists wires found in only one document, objects whose InstanceId exists in only one,
 * objects in both whose bounds differ, and parameters in both whose modifiers differ, in that
 * order. Callers read it by index, as a whole, or filtered by DiffType.
 */
#region Using Directives

using System;

using System.Collections.Generic;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Data;
using Grasshopper.Kernel;
using Grasshopper.Parameters;

using Grasshopper.Extensions;

#endregion

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents the base class for all differences between file contents.
  /// </summary>
  public abstract class Difference
  {
    /// <summary>
    /// Each subclass fixes Type through its base call, so filtering by Type identifies the
    /// subclass.
    /// </summary>
    protected Difference(DiffType type)
    {
      Type = type;
    }

    public DiffType Type { get; }
  }
  /// <summary>
  /// Represents a layout difference.
  /// </summary>
  public sealed class LayoutDifference : Difference
  {
    /// <summary>
    /// The id comes from a; both objects are expected to share it.
    /// </summary>
    public LayoutDifference(IDocumentObject a, IDocumentObject b) : base(DiffType.Shape)
    {
      ObjectId = a.InstanceId;
      BoundsInA = a.Attributes.Bounds;
      BoundsInB = b.Attributes.Bounds;
    }

    public Guid ObjectId { get; }
    public RectangleF BoundsInA { get; }
    public RectangleF BoundsInB { get; }
  }
  /// <summary>
  /// Represents an object existence difference.
  /// </summary>
  public sealed class ObjectDifference : Difference
  {
    /// <summary>
    /// Doc names the document that holds the object the other one lacks.
    /// </summary>
    public ObjectDifference(IDocumentObject obj, WhichDoc doc) :
      base(DiffType.Object)
    {
      Doc = doc; Object = obj.InstanceId;
    }

    public Guid Object { get; }
    public WhichDoc Doc { get; }
  }
  /// <summary>
  /// Represents a single wire existence difference in the document.
  /// </summary>
  public sealed class WireDifference : Difference
  {
    /// <summary>
    /// Doc names the document that holds the wire the other one lacks.
    /// </summary>
    public WireDifference(WireEnds wire, WhichDoc doc) :
      base(DiffType.Wire)
    {
      Doc = doc; Wire = wire;
    }

    public WireEnds Wire { get; }
    public WhichDoc Doc { get; }
  }

  #region Parameter Differences

  public sealed class DataDifference : Difference
  {
    public DataDifference(IParameter a, IParameter b) :
      base(DiffType.Data)
    {
      DataA = a.PersistentDataWeak;
      DataB = b.PersistentDataWeak;
    }

    public ITree DataA { get; }
    public ITree DataB { get; }
  }
  public sealed class ModifierDifference : Difference
  {
    public ModifierDifference(IParameter a, IParameter b) :
      base(DiffType.Modifiers)
    {
      ParameterId = a.InstanceId;
      ModifiersA = a.Modifiers;
      ModifiersB = b.Modifiers;
    }

    public Guid ParameterId { get; }

    public Modifiers ModifiersA { get; }
    public Modifiers ModifiersB { get; }
  }

  #endregion

  /// <summary>
  /// Represents a collection of differences between two <see cref="Document"/> instances.
  /// </summary>
  public sealed class Differences
  {
    /// <summary>
    /// Computed once in the constructor and never changed afterwards.
    /// </summary>
    readonly Difference[] _differences;

    public Differences(Document a, Document b)
    {
      // Null documents throw ArgumentNullException.
      A = a ?? throw new ArgumentNullException(nameof(a));
      B = b ?? throw new ArgumentNullException(nameof(b));

      _differences = ComputeDifferences();
    }

    #region Collection Maintence

    Difference[] ComputeDifferences()
    {
      var docA = A; var docB = B;
      // Comparing a document with itself yields no differences, and nothing is enumerated.
      if (docA == docB) return new Difference[0];

      var list = new List<Difference>();

      // We have to do wires first because parameter wire
      // data is constructed as objects are enumerated.
      ComputeWireDifferences(docA, docB, list);
      ComputeObjectDifferences(docA, docB, list);
      ComputeLayoutDifferences(docA, docB, list);
      ComputeModifierDifferences(A, B, list);

      return list.ToArray();
    }

    /// <summary>
    /// Objects only in A are added first, tagged A, followed by objects only in B, tagged B.
    /// </summary>
    static void ComputeObjectDifferences(Document a, Document b, List<Difference> list)
    {
      foreach (var obj in a.Objects.Objects)
        if (b.Objects.Find(obj.InstanceId) is null)
          list.Add(new ObjectDifference(obj, WhichDoc.A));

      foreach (var obj in b.Objects.Objects)
        if (a.Objects.Find(obj.InstanceId) is null)
          list.Add(new ObjectDifference(obj, WhichDoc.B));
    }
    /// <summary>
    /// Only objects present in both documents are compared, and any inequality of their bounds
    /// counts.
    /// </summary>
    static void ComputeLayoutDifferences(Document a, Document b, List<Difference> list)
    {
      foreach (var obj in a.Objects.Objects)
      {
        var other = b.Objects.Find(obj.InstanceId);
        if (other is not null)
        {
          if (obj.Attributes.Bounds != other.Attributes.Bounds)
            list.Add(new LayoutDifference(obj, other));
        }
      }
    }
    /// <summary>
    /// The match in B is found by the same InstanceId; parameters that B cannot resolve are skipped
    /// here.
    /// </summary>
    static void ComputeModifierDifferences(Document a, Document b, List<Difference> list)
    {
      foreach (var obj in a.Objects.AllObjects)
      {
        if (obj is IParameter paramA)
        {
          var paramB = b.Objects.FindParameter(obj.InstanceId);
          
          if (paramB is not null && !paramA.Modifiers.Equals(paramB.Modifiers))
            list.Add(new ModifierDifference(paramA, paramB));
        }
      }
    }

    static void ComputeWireDifferences(Document a, Document b, List<Difference> list)
    {
      // Builds the set of (source, target) pairs for each parameter's forward inputs. A pair is
      // kept only when its source resolves to a parameter in the same document. Duplicate pairs
      // collapse in the set.
      static HashSet<WireEnds> Wires(Document doc)
      {
        var wires = new HashSet<WireEnds>();
        foreach (var obj in doc.Objects.AllObjects)
        {
          if (obj is IParameter param)
          {
            foreach (var source in param.Inputs.Forwards)
              if (doc.Objects.FindParameter(source) is not null)
                wires.Add(new WireEnds(source, param.InstanceId));
          }
        }

        return wires;
      }

      var wiresA = Wires(a);
      var wiresB = Wires(b);

      // This is a symmetric difference: wires only in A are tagged A, and wires only in B are
      // tagged B.
      foreach (var wire in wiresA)
        if (!wiresB.Contains(wire)) 
          list.Add(new WireDifference(wire, WhichDoc.A));

      foreach (var wire in wiresB)
        if (!wiresA.Contains(wire))
          list.Add(new WireDifference(wire, WhichDoc.B));
    }

    #endregion

    public Document A { get; }
    public Document B { get; }

    public int Count => _differences.Length;
    public Difference this[int index] => _differences[index];

    public IEnumerable<Difference> All => _differences;

    /// <summary>
    /// Evaluated lazily, and keeps the computed order.
    /// </summary>
    public IEnumerable<Difference> Some(DiffType type)
    {
      for (int i = 0; i < _differences.Length; ++i)
        if (_differences[i].Type == type) yield return _differences[i];
    }
  }
}
