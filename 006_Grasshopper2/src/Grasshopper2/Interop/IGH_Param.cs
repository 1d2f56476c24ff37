/*
 * Wraps a Grasshopper 1 parameter object, reached through member access on UnderlyingObject, and
 * copies its wiring and settings onto a Grasshopper 2 parameter. Each getter catches any failure
 * and falls back to zero, empty, false or null. Transfer runs the modifier, expression,
 * persistent-data and instance-id steps in that order, and TransferWiring runs only the last two.
 * The persistent-data step builds Rhino reference metadata from the Grasshopper 1 items by
 * reflection, through LoadReferences, LoadReference, SubObjectIndex and Field. It takes the
 * converted tree from Grasshopper1.Instance, and ApplyReferences merges the metadata into that
 * tree by path and item index.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.Interop
{
  /// <summary>
  /// Grasshopper 1.x `IGH_Param` wrapper.  It extracts as much of the wiring
  /// and configuration as possible so the host migrator has something
  /// meaningful to feed into the Grasshopper 2 <c>Parameters.IParameter</c>.
  /// </summary>
  public sealed class IGH_Param : IGH_DocumentObject
  {
    public IGH_Param(object underlyingObject) : base(underlyingObject) {}

    public override bool IsParameter => true;

    public int SourceCount
    {
      // Any failure while reading the count reports 0 sources rather than throwing.
      get { try { return UnderlyingObject.SourceCount; } catch { return 0; } }
    }

    public int TargetCount
    {
      // The target count is the size of Recipients, and 0 if that cannot be read.
      get { try { return UnderlyingObject.Recipients.Count; } catch { return 0; } }
    }

    public Guid[] SourceIds
    {
      get
      {
        try
        {
          // The count is read once to size the array. If reading any single source throws, the
          // partly filled array is discarded and an empty one is returned.
          var sources = UnderlyingObject.SourceCount;
          var ids = new Guid[sources];
          for (int i = 0; i < sources; i++)
            ids[i] = UnderlyingObject.Sources[i].InstanceGuid;
          return ids;
        }
        catch { return new Guid[0]; }
      }
    }

    public Grasshopper2.Data.Modifiers Modifiers
    {
      get
      {
        // Flags are added one at a time onto an empty set. DataMapping 1 adds flatten and 2 adds
        // grafting, so at most one of them applies. If a later read throws, for example Reverse
        // after flatten was added, the flags added so far are kept.
        var result = Grasshopper2.Data.Modifiers.Empty;
        try
        {
          if ((int) UnderlyingObject.DataMapping == 1) result = result.WithFlatten();
          if ((int) UnderlyingObject.DataMapping == 2) result = result.WithGrafting();
          if (UnderlyingObject.Reverse)                 result = result.WithReverse();
          if (UnderlyingObject.Simplify)                result = result.WithSimplify();
        }
        catch { /* duck-typed access */ }
        return result;
      }
    }

    public bool Reparameterize
    {
      get { try { return UnderlyingObject.Reparameterize; } catch { return false; } }
    }

    public string Expression
    {
      get
      {
        try
        {
          string expression = UnderlyingObject.Expression;
          // Whitespace-only expressions are normalised to null, so callers only see null or real
          // text.
          return string.IsNullOrWhiteSpace(expression) ? null : expression;
        }
        catch { }
        return null;
      }
    }

    /// <summary>
    /// Transfer modifiers, expression, persistent data and instance id from this
    /// parameter onto a target Grasshopper 2 parameter.
    /// </summary>
    public void Transfer(Grasshopper2.Parameters.IParameter parameter)
    {
      TransferModifiers(parameter);
      TransferExpression(parameter);
      TransferPersistentData(parameter);
      TransferInstanceId(parameter);
    }

    /// <summary>
    /// Transfer only persistent data and instance id, leaving modifiers and
    /// expression untouched.
    /// </summary>
    public void TransferWiring(Grasshopper2.Parameters.IParameter parameter)
    {
      TransferPersistentData(parameter);
      TransferInstanceId(parameter);
    }

    public void TransferModifiers(Grasshopper2.Parameters.IParameter parameter)
    {
      // This replaces the target's whole modifier set before the type-specific flags below are
      // applied.
      parameter.Modifiers = Modifiers;

      // Per-type G1 property name -> G2 property name mapping. Each entry is
      // tried independently so the migration keeps as much of the user's
      // intent as is mechanically expressible.
      if (parameter is Grasshopper2.Parameters.Standard.BooleanParameter bp)
      {
        try { bp.NegateValues = UnderlyingObject.Invert; } catch { }
      }
      if (parameter is Grasshopper2.Parameters.Standard.VectorParameter vp)
      {
        try { vp.UnitiseVectors = UnderlyingObject.Unitize; } catch { }
      }
      if (parameter is Grasshopper2.Parameters.Standard.FieldParameter fp)
      {
        try { fp.UnitiseFields = UnderlyingObject.Unitize; } catch { }
      }
      // Unit normalisation is set on curve and surface parameters only when Reparameterize is
      // true. When it is false, NormaliseDomains keeps whatever value the target already had.
      if (Reparameterize)
      {
        if (parameter is Grasshopper2.Parameters.Standard.CurveParameter cp)
          cp.NormaliseDomains = Grasshopper2.Parameters.Standard.CurveParameter.NormalisationMethod.Unit;
        if (parameter is Grasshopper2.Parameters.Standard.SurfaceParameter sp)
          sp.NormaliseDomains = Grasshopper2.Parameters.Standard.CurveParameter.NormalisationMethod.Unit;
      }
    }

    public void TransferExpression(Grasshopper2.Parameters.IParameter parameter)
    {
      // Parameters that are not AbstractParameter get no expression and are left unchanged.
      if (!(parameter is Grasshopper2.Parameters.AbstractParameter standard)) return;
      try
      {
        var expression = Expression;
        standard.ExpressionText = string.IsNullOrWhiteSpace(expression) ? null : expression;
      }
      catch { /* optional: only meaningful for standard parameters */ }
    }

    public static void SetPersistent(Grasshopper2.Parameters.IParameter parameter, params object[] values)
    {
      if (parameter == null) return;
      // A null values array becomes an empty tree. Calling with no values also gives an empty
      // tree, while a null parameter is ignored.
      parameter.PersistentDataWeak = Grasshopper2.Data.Garden.ITreeFromList(values ?? new object[0]);
    }

    /// <summary>
    /// Copy G1 persistent data into a G2 parameter, attaching
    /// <see cref="Grasshopper2.Data.Meta.StandardNames.Rhino"/> metadata to
    /// referenced geometry. References keep the source object's id (and
    /// sub-object index where available).
    /// </summary>
    public void TransferPersistentData(Grasshopper2.Parameters.IParameter parameter)
    {
      try
      {
        // If the target is not an IDocumentObject, this cast throws, the catch below swallows it,
        // and nothing is transferred.
        var documentObject = (Grasshopper2.Doc.IDocumentObject) parameter;
        // The flag is one-shot. It is deleted here, so a later call on the same parameter migrates
        // its data normally.
        if (documentObject.CustomValues.IsDefined("DoNotMigratePersistent"))
        {
          documentObject.CustomValues.Delete("DoNotMigratePersistent");
          return;
        }
        var references = LoadReferences();
        Grasshopper2.Data.ITree tree = Grasshopper1.Instance.ParameterPersistentData(this);
        // An empty or missing converted tree leaves the target's existing persistent data
        // untouched rather than clearing it.
        if (tree == null || tree.LeafCount == 0) return;
        parameter.PersistentDataWeak = ApplyReferences(tree, references);
      }
      catch { /* persistent data transfer is best-effort */ }
    }

    private Dictionary<Grasshopper2.Data.Path, Grasshopper2.Data.Meta.MetaData[]> LoadReferences()
    {
      // Entries are keyed by the Grasshopper 2 path parsed from each Grasshopper 1 path. Only
      // branches with at least one referenced item get an entry.
      var result = new Dictionary<Grasshopper2.Data.Path, Grasshopper2.Data.Meta.MetaData[]>();
      try
      {
        // PersistentData is IGH_Structure<IGH_Goo>: each branch is an
        // IList<object>, and each goo element is either a value or an
        // IGH_GeometricGoo holding (or pointing to) Rhino geometry.
        var persistent = UnderlyingObject.PersistentData;
        int paths = persistent.PathCount;
        for (int p = 0; p < paths; p++)
        {
          var branchItems = new List<object>();
          // The branch is copied into a list so its item count and item indexes are known for the
          // metadata array.
          foreach (var item in persistent.Branches[p])
            branchItems.Add(item);

          Grasshopper2.Data.Meta.MetaData[] meta = null;
          for (int i = 0; i < branchItems.Count; i++)
          {
            var rhinoMeta = LoadReference(branchItems[i]);
            if (rhinoMeta != null)
            {
              // The array is created only on the first reference and sized to the whole branch.
              // Items without a reference stay null, so meta[i] lines up with item i.
              if (meta == null) meta = new Grasshopper2.Data.Meta.MetaData[branchItems.Count];
              meta[i] = rhinoMeta;
            }
          }
          if (meta != null)
          {
            // A path string that fails to parse drops that branch's references silently. An
            // exception stops the scan, is logged, and the entries gathered so far are still
            // returned.
            var parsed = Grasshopper2.Data.Path.TryParse((string) persistent.Paths[p].ToString());
            if (parsed.Success) result[parsed.Value] = meta;
          }
        }
      }
      catch (Exception err)
      {
        Grasshopper2.Diagnostics.Logger.Add(err, $"{nameof(IGH_Param)}.{nameof(LoadReferences)}()");
      }
      return result;
    }

    private static Grasshopper2.Data.Meta.MetaData LoadReference(object item)
    {
      if (item == null) return null;

      // Duck-typed IGH_GeometricGoo test: matches our interop wrappers AND
      // any real G1 types that quack the same way, regardless of which
      // concrete class the user used.
      var geometricGoo = System.Array.Find(
        item.GetType().GetInterfaces(),
        (System.Type i) => i.FullName == "Grasshopper.Kernel.Types.IGH_GeometricGoo"
      );
      if (geometricGoo is null) return null;

      // Only reference-flagged goos carry GUIDs into Rhino.
      if (!(geometricGoo.GetProperty("IsReferencedGeometry")?.GetValue(item) is bool isReferenced)
          || !isReferenced)
        return null;

      // LoadGeometry is called only when IsGeometryLoaded reports false. If the property or the
      // parameterless method is absent, this step is skipped.
      if (geometricGoo.GetProperty("IsGeometryLoaded")?.GetValue(item) is bool isLoaded
          && !isLoaded)
        geometricGoo.GetMethod("LoadGeometry", System.Type.EmptyTypes)?.Invoke(item, null);

      if (!(geometricGoo.GetProperty("ReferenceID")?.GetValue(item) is Guid id) || id == Guid.Empty)
        return null;

      // When m_refdata holds an m_RefType other than 2, only IdOrigin is recorded and no index is
      // added. Otherwise the item gets Id, plus Index when one is found.
      var refData = Field(item, "m_refdata");
      if (refData != null)
      {
        var refType = Field(refData, "m_RefType");
        if (refType != null && Convert.ToInt32(refType) != 2)
          return Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Rhino.IdOrigin, id);
      }

      var meta = Grasshopper2.Data.Meta.MetaData.Empty.Add(Grasshopper2.Data.Meta.StandardNames.Rhino.Id, id);
      int index = SubObjectIndex(item);
      if (index >= 0)
        meta = meta.Add(Grasshopper2.Data.Meta.StandardNames.Rhino.Index, index);
      return meta;
    }

    private static int SubObjectIndex(object item)
    {
      // The ObjRef component index is used only for Brep edges and faces. Anything else falls
      // through to the m_ref_edge field.
      if (Field(item, "m_objref") is ObjRef objRef)
      {
        var component = objRef.GeometryComponentIndex;
        if (component.ComponentIndexType == ComponentIndexType.BrepEdge ||
            component.ComponentIndexType == ComponentIndexType.BrepFace)
          return component.Index;
      }

      if (Field(item, "m_ref_edge") is int edge && edge >= 0)
        return edge;
      // -1 means no sub-object index, and the caller then adds no Index entry.
      return -1;
    }

    internal static object Field(object target, string name)
    {
      // The walk climbs base types because of DeclaredOnly, since a private field declared on a
      // base class is not returned by GetField on the derived type. The most derived match wins,
      // and null means no class in the chain declares the field.
      for (var type = target.GetType(); type != null; type = type.BaseType)
      {
        var field = type.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (field != null)
          return field.GetValue(target);
      }
      return null;
    }

    private static Grasshopper2.Data.ITree ApplyReferences(Grasshopper2.Data.ITree tree, Dictionary<Grasshopper2.Data.Path, Grasshopper2.Data.Meta.MetaData[]> references)
    {
      // Grasshopper 1 values are dropped from the persistent data, referenced
      // geometry gets its Rhino metadata attached.
      int pathCount = tree.PathCount;
      var twigs = new Grasshopper2.Data.ITwig[pathCount];
      bool anyChanged = false;
      for (int p = 0; p < pathCount; p++)
      {
        var twig = tree.Twigs[p];
        // meta stays null for paths without references, so items on those paths only go through
        // the Grasshopper 1 check.
        references.TryGetValue(tree.Paths[p], out var meta);
        var pears = twig.ToPearArray(Grasshopper2.Data.ToArrayMethod.Always);
        bool twigChanged = false;
        for (int i = 0; i < pears.Length; i++)
        {
          var pear = pears[i];
          if (pear == null) continue;
          // Items from the Grasshopper assembly are nulled before the metadata check, so a dropped
          // item never gets metadata. Example: a branch [G1 goo, point] with meta [null, m]
          // becomes [null, point carrying m].
          if (IsGrasshopper1Value(pear.Item))
          {
            pears[i] = null;
            twigChanged = true;
            continue;
          }
          // Metadata is applied by position. The bounds check skips items past the end of the
          // metadata array.
          if (meta != null && i < meta.Length && meta[i] != null)
          {
            pears[i] = Grasshopper2.Data.Pear.WithMeta(pear, meta[i]);
            twigChanged = true;
          }
        }
        // Unchanged twigs are reused, and if no twig changed the original tree object is returned
        // as is.
        twigs[p] = twigChanged ? Grasshopper2.Data.Garden.ITwigFromPears(pears) : twig;
        anyChanged |= twigChanged;
      }
      return anyChanged
        ? Grasshopper2.Data.Garden.ITreeFromITwigs(tree.Paths, twigs)
        : tree;
    }

    private static bool IsGrasshopper1Value(object value) =>
      value != null && value.GetType().Assembly.GetName().Name == "Grasshopper";
  }
}
