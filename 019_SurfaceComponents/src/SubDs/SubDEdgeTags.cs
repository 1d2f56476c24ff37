/*
 * Returns a copy of a SubD with some edges tagged as creases and others as smooth. Creases are
 * applied first and recorded, so an edge listed in both inputs stays creased. Smoothing is refused
 * for edges that are naked or non-manifold. Problem indices are collected in sets and reported
 * once each, after both passes. Tags and the surface mesh cache are then refreshed before the copy
 * is output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.SubDs
{
  [IoId("00000000-48b8-4b35-84d8-7bfaff173ab3")]
  [Author("Contributor2")]
  public sealed class SubDEdgeTags : Component
  {
    public SubDEdgeTags () : base(new Nomen("SubD Edge Tags", "Crease or smooth some of the edges of a SubD.", "Surface", "SubD", 10, Rank.Hidden))
    {
    }


    public SubDEdgeTags (IReader reader) : base(reader)
    {
    }


    protected override void AddInputs (InputAdder inputs)
    {
      var box = new BoundingBox(new Point3d(-4, -4, -4), new Point3d(4, 4, 4));
      // Default input: a single-face-per-side box from -4 to 4, turned into a SubD.
      var unamused = SubD.CreateFromMesh(Mesh.CreateFromBox(box, 1, 1, 1));
    
      inputs.AddSurface("SubD", "Sd", "Subdivision surface to affect.").Set(new object[] { unamused });
      inputs.AddInteger("Smooth", "Sm", "Optional indices of edges to smooth.", Access.Twig, Requirement.MayBeMissing);
      inputs.AddInteger("Crease", "Cr", "Optional indices of edges to crease.", Access.Twig, Requirement.MayBeMissing);
    }


    protected override void AddOutputs (OutputAdder outputs)
    {
      outputs.AddSurface("SubD", "Sd", "Modified subdivision surface.");
    }


    protected override void Process (IDataAccess access)
    {
      access.GetItem<object>(index: 0, out var g);
      var s = SurfaceBroker.ToSubD(g, out var failure);

      if (s is null)
      {
        access.AddError("Invalid input surface.",
          $"The '{access.NameIn(0)}' input did not contain a shape which could be converted into a subdivision surface: {failure}");
        return;
      }

      access.GetTwig(index: 1, out Twig<int> sm);
      access.GetTwig(index: 2, out Twig<int> cr);

      var creases = new HashSet<int>();
      var invalid = new HashSet<int>();
      var naked = new HashSet<int>();
      var nonmanifold = new HashSet<int>();

      // Edits go to a duplicate, so the SubD that came from upstream keeps its tags.
      s = (SubD)s.Duplicate();

      if (cr is not null && cr.ItemCount > 0)
      {
        foreach (int i in cr.NonNullItems)
        {
          // Each value is looked up with Edges.Find. A null result means no such edge, and the
          // value is collected as invalid.
          var e = s.Edges.Find(i);

          if (e is null)
          {
            invalid.Add(i);
            continue;
          }

          // Record creased edges so the smooth pass can detect the same value in both lists.
          creases.Add(i);
          e.Tag = SubDEdgeTag.Crease;
        }
      }

      if (sm is not null && sm.ItemCount > 0)
      {
        foreach (int i in sm.NonNullItems)
        {
          var e = s.Edges.Find(i);

          if (e is null)
          {
            invalid.Add(i);
          }
          else if (e.FaceCount == 1)
          {
            naked.Add(i);
          }
          else if (e.FaceCount > 2)
          {
            nonmanifold.Add(i);
          }
          else if (creases.Contains(i))
          {
            access.AddWarning("Conflicting Indices", "Edges which appear in both lists will be creased.");
          }
          else if (e.Tag == SubDEdgeTag.Smooth || e.Tag == SubDEdgeTag.SmoothX)
          {
            continue;
          }
          else
          {
            e.Tag = SubDEdgeTag.Smooth;
          }
        }
      }

      if (invalid.Count == 1)
      {
        access.AddWarning("Invalid Index", $"The SubD does not contain an edge with the index {invalid.First()}.");
      }
      else if (invalid.Count > 1)
      {
        access.AddWarning("Invalid Indices", "The SubD does not contain edges with indices (" + string.Join(",", invalid) + ").");
      }

      if (naked.Count > 0)
        access.AddWarning("Naked Edges", "Naked edges must always be creases and cannot be made smooth.");

      if (nonmanifold.Count > 0)
        access.AddWarning("Nonmanifold Edges", "Non-manifold edges must always be creases and cannot be made smooth.");

      // Tags were changed directly on edges, so tag data and sector coefficients are recomputed
      // before the cached surface mesh is rebuilt.
      s.UpdateAllTagsAndSectorCoefficients();
      s.UpdateSurfaceMeshCache(true);

      access.SetItem(0, s);
    }
  }
}
