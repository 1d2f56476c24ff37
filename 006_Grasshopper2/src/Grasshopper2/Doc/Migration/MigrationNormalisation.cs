using System;
using System.Collections.Generic;
using Interop = Grasshopper2.Interop;
using Grasshopper2.Components.Standard;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// In GH1, a curve or surface parameter with Reparameterize enabled normalised its incoming
  /// data to a unit domain.
  /// </summary>
  static class MigrationNormalisation
  {
    /// <summary>
    /// These are matched against a GH1 parameter's component id; only these two kinds get a
    /// normaliser.
    /// </summary>
    static readonly Guid Gh1CurveId = new Guid("d5967b9f-e8ee-436b-a8ad-29fdcecf32d5");
    static readonly Guid Gh1SurfaceId = new Guid("deaf8653-5528-4286-807c-3de8b8dad781");

    /// <summary>
    /// Inserts a curve or surface parameter with unit domain normalisation after each GH1 curve or
    /// surface parameter which has Reparameterize enabled. Returns the number inserted.
    /// </summary>
    public static int Run(
      Document document,
      IEnumerable<Interop.IGH_DocumentObject> objects,
      Dictionary<Guid, IParameter> sourceMap,
      List<IDocumentObject[]> clusters)
    {
      int inserted = 0;
      foreach (Interop.IGH_DocumentObject every in objects)
      {
        Interop.IGH_Component component = every as Interop.IGH_Component;
        if (component is not null)
        {
          // Only the outputs of GH1 components are checked, not their inputs.
          for (int output = 0; output < component.OutputCount; output++)
          {
            if (Insert(document, component.Output(output), sourceMap, clusters)) inserted++;
          }
          continue;
        }
        Interop.IGH_Param parameter = every as Interop.IGH_Param;
        if (parameter is not null)
        {
          if (Insert(document, parameter, sourceMap, clusters)) inserted++;
          continue;
        }
      }
      return inserted;
    }

    /// <summary>
    /// Inserts a curve or surface parameter after a single GH1 parameter, if needed.
    /// </summary>
    static bool Insert(
      Document document,
      Interop.IGH_Param gh1,
      Dictionary<Guid, IParameter> sourceMap,
      List<IDocumentObject[]> clusters)
    {
      try
      {
        // Without targets nothing downstream reads the data, so no normaliser is added.
        if (!gh1.Reparameterize || gh1.TargetCount == 0) return false;
        Guid kind = gh1.ComponentId;
        if (kind != Gh1CurveId && kind != Gh1SurfaceId) return false;

        Guid instance = gh1.InstanceId;
        // A GH1 parameter with no migrated counterpart gets nothing.
        if (!sourceMap.TryGetValue(instance, out IParameter source)) return false;
        // Curve and surface parameters are left as they are.
        if (source is CurveParameter || source is SurfaceParameter) return false;
        // Skip interop parameters and the parameters of interop components.
        if (source is GH1InteropParameter || source.ParentObject is GH1InteropComponent) return false;

        IParameter normaliser;
        if (kind == Gh1CurveId)
        {
          normaliser = new CurveParameter { NormaliseDomains = CurveParameter.NormalisationMethod.Unit };
        }
        else
        {
          normaliser = new SurfaceParameter { NormaliseDomains = CurveParameter.NormalisationMethod.Unit };
        }
        document.Objects.Add(normaliser);
        Connections.Connect(source, normaliser);
        // The new parameter now stands for the migrated source.
        sourceMap[instance] = normaliser;

        // Place it beside the parameter which feeds it.
        try { OCD.AlignObjects(source, normaliser, OCD.Fixed.Left); }
        catch (Exception ex) { Diagnostics.Logger.Add(ex, "MigrationNormalisation.Insert() aligning."); }
        // Share the source's cluster unit, so the layout keeps it with the parameter it normalises.
        IDocumentObject foundingObject = source.FoundingObject;
        for (int i = 0; i < clusters.Count; i++)
        {
          // Only the first cluster holding the founding object is extended. If none holds it, the
          // normaliser moves on its own in the layout.
          if (Array.IndexOf(clusters[i], foundingObject) < 0) continue;
          IDocumentObject[] extended = clusters[i];
          // Arrays cannot grow, so the cluster is replaced by a resized copy.
          Array.Resize(ref extended, extended.Length + 1);
          extended[extended.Length - 1] = normaliser;
          clusters[i] = extended;
          break;
        }
        return true;
      }
      catch (Exception ex)
      {
        Diagnostics.Logger.Add(ex, "MigrationNormalisation.Insert()");
        return false;
      }
    }
  }
}
