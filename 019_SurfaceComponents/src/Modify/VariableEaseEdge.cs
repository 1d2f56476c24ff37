/*
 * Eases chosen edges of a surface, brep or SubD with radii that vary along each edge. Text lines
 * are parsed into VariableRadii descriptions, and the input is cast to one of three kinds and
 * turned into a brep. Each user edge index is mapped to brep edges: by midpoint for plain
 * surfaces, directly for breps, and through an edge chain on a SubDEdgeProxy. Edges that pass
 * validation are gathered into a dictionary of fillet distances and solved in one call to
 * Brep.CreateFilletEdgesVariableRadius. When there is nothing to ease, the input passes through
 * unchanged. A fragmented result is reduced to its largest piece by area.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using SurfaceComponents.Freeform;
using Components = Grasshopper2.Components;
using IO = GrasshopperIO;


namespace SurfaceComponents.Modify
{
  [IO.IoId("00000000-104C-437F-A83C-AEE691B05708")]
  [Author("CaseyM, JordanK")]
  public sealed class VariableEaseEdge : Components.Component, IPinCushion
  {
    public VariableEaseEdge() : base(new Nomen("Ease Edges", "Ease surface edges by filleting, blending or chamfering them with varying radii.", "Surface", "Modifier", 20, Rank.Normal)) {}
    /// <summary>
    /// Restores a saved component by passing the reader to the base class.
    /// </summary>
    public VariableEaseEdge(IO.IReader reader) : base(reader){}

    protected override void AddInputs(Components.InputAdder inputs)
    {
      // Default sample is an 8 by 4 by 2 box sitting on the world XY plane.
      var sample = new Box(Plane.WorldXY, new Interval(-4.0,4.0), new Interval(-2.0,2.0), new Interval(0.0,2.0));
      inputs.AddSurface("Surface", "Sf", "Surface with sharp edges to ease.").Set(sample);
      // The default lines refer to edges 4 and 5 of the sample box; Process parses this text with
      // VariableRadii.TryParse.
      inputs.AddText("Edges", "Ed", "Edge and radii descriptions. These can be generated with the 'Easing Radii' component.", Access.Twig).Set(new string[]{ "4: (0%, 50%, 100%) -> (1.0, 1.0, 0.0)", "5: (0%, 50%, 100%) -> (0.0, 0.5, 0.0)"});
      inputs.AddEnum<EasingType>("Type", "Ty", "Easing cross-section geometry and corner behaviour.", EasingType.Chamfer);
      inputs.AddEnum<FilletType>("Rail", "Rl", "Radius/Rail interaction algorithm to apply.", FilletType.RollingBall);
      inputs[0].Display = ObjectDisplay.Visible;
    }

    protected override void AddOutputs(Components.OutputAdder outputs)
    {
      outputs.AddSurface("Surface", "Sf", "Surface with eased edges.");
      outputs.AddPoint("Markers", "Ms", "Resolved easing markers.", Access.Twig);
    }

    /// <summary>
    /// Both tolerances are offered because Process reads an absolute and an angular tolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    protected override void Process(Components.IDataAccess access)
    {
      access.GetItem(0, out object surf);
      access.GetTwig(1, out Twig<string> radiiLines);
      access.GetItem(2, out EasingType easeType);
      access.GetItem(3, out RailType rail);
      access.GetTolerance(out double tol);
      var ang = default(Angle);
      // The angle tolerance is read separately and passed to the solver in radians.
      access.GetTolerance(out ang);

      var descriptions = new List<VariableRadii>();
      var markers = new List<Point3d>();
      foreach(var each in radiiLines.NonNullItems)
      {
        // A line that fails to parse adds an error, but the remaining lines are still processed.
        if(!VariableRadii.TryParse(each, out var desc, out string warning)) { access.AddError("Invalid Notation", warning); continue; }
        descriptions.Add(desc);
      }
      // With no usable descriptions, the input is returned unchanged and no markers are set.
      if(descriptions.Count == 0) { access.SetItem(0, surf); return; }

      //NOTE: Cast. Convert (with Preparation). Decompose. Solve. Reply.
      var styl = SurfaceBroker.CastOrConvert(surf, out var casted, out var brep, out var subd);

      // A plain surface becomes a one-face brep; its edge order need not match the user's 0 to 3
      // numbering, which TranslateUserEdgeIndex handles.
      if(styl == SurfaceLikeType.Surf) { brep = casted.ToBrep(); }

      //NOTE: SubD Prep
      SubDEdgeProxy proxy = null;
      if(styl == SurfaceLikeType.SubD)
      {
        // The proxy is built only for the edges named in the descriptions, and its brep becomes
        // the target of the solve.
        proxy = new SubDEdgeProxy(subd, descriptions.Select(r => r.EdgeIndex), true);
        brep = proxy.Brep;
      }

      // A null brep here covers a failed conversion of any input kind.
      if(brep is null) { access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry."); return; }

      //NOTE: Traversal
      List<string> lost = new List<string>();
      // The keys of this dictionary become the edge index array passed to the solver.
      var dictionary = new Dictionary<int, IList<BrepEdgeFilletDistance>>();
      foreach(var desc in descriptions)
      {
        var resolved = TranslateUserEdgeIndex(styl, casted, brep, subd, proxy, desc.EdgeIndex, out var reversed);
        // A null result means the index matched nothing; an empty array is reported as a smooth
        // edge.
        if(resolved is null) { access.AddWarning("Unknown Edge", $"There is no edge which matches index '{desc.EdgeIndex}'."); continue; }
        if(resolved.Length == 0) { access.AddWarning("Skipped Edge", $"Edge '{desc.EdgeIndex}' was skipped: smooth edges cannot be eased."); continue; }

        string reason = null;
        // Only the first failing reason is kept, and one failing edge in a chain skips the whole
        // description.
        foreach(var edge in resolved) { reason = reason ?? ValidateEdgeForEasing(edge); }
        if(reason != null) { access.AddWarning("Skipped Edge", $"Edge '{desc.EdgeIndex}' was skipped: {reason}"); continue; }

        // Fills the dictionary, the marker points and the list of lost radii for the resolved
        // edges.
        desc.AppendToDictionary(resolved, reversed, dictionary, markers, lost);
      }
      foreach(var missed in lost) { access.AddWarning("Skipped Radius", missed); }
      if(dictionary.Count == 0) { access.SetItem(0, surf); return;  }

      //StopNaNing
      var identity = true;
      foreach(var nuggets in dictionary.Values)
      {
        foreach(var distance in nuggets)
        {
          if(distance.FilletDistance > 1e-12) { identity = false; break; }
        }

        if(!identity) { break; }
      }
      // When every distance is at or below 1e-12, nothing would be eased, so the solver is skipped
      // and the input passes through.
      if(identity) { access.SetItem(0, surf); return;  }

      //NOTE: Blend Types
      var blend = BlendType.Fillet;
      var setback = false;
      switch (easeType)
      {
        case EasingType.Fillet: blend = BlendType.Fillet; setback = false; break;
        case EasingType.Chamfer: blend = BlendType.Chamfer; setback = false; break;
        case EasingType.Blend: blend = BlendType.Blend; setback = false; break;
        case EasingType.BlendSetback: blend = BlendType.Blend; setback = true; break;
      }

      //NOTE: Solver
      var edgeIndices = dictionary.Keys.ToArray();
      var result = Brep.CreateFilletEdgesVariableRadius(brep, edgeIndices, dictionary, blend, rail, setback, tol, ang.Radians);
      // On failure the input surface is still output; the markers output is left unset.
      if(result.IsNullOrEmpty()) { access.AddError("Failed Easing", "The variable easing operation did not yield a result."); access.SetItem(0, surf); return; }

      if(result.Length > 1)
      {
        access.AddError("Partial Easing", "The easing operation yielded several surface fragments, indicating a partially failed result. Only the largest of these will be outputted.");
        var size = 0.0;
        // Keeps the largest piece in result[0]; for example, with areas 2, 5 and 3, result[0] ends
        // up holding the piece with area 5.
        for(int i = 0; i < result.Length; ++i)
        {
          var test = AreaMassProperties.Compute(result[i]).Area;
          if(test > size) { size = test; result[0] = result[i]; }
        }
      }

      //NOTE: Coordination
      access.SetItem(0, result[0]);
      access.SetTwig(1, Garden.TwigFromList(markers));
    }

    /// <summary>
    /// Maps one user edge index to the brep edges it stands for; a null result means there is no
    /// such edge.
    /// </summary>
    private static BrepEdge[] TranslateUserEdgeIndex(SurfaceLikeType kind, Surface surf, Brep brep, SubD subd, SubDEdgeProxy proxy, int userIndex, out bool[] reversed)
    {
      // Non-SubD cases return one edge, so a single false flag marks it as not reversed.
      reversed = new bool[1];
      switch (kind)
      {
        case SurfaceLikeType.Surf:
          // A plain surface has exactly four edges, numbered 0 to 3.
          if(userIndex < 0 || userIndex > 3) { return null; }
          //NOTE: Map plane edges to brep edges by their unchanging midpoints.
          Point3d mark = surf.IsoCurve((IsoStatus)(userIndex + 3)).PointAtNormalizedLength(0.5);
          for(int i = 0; i < brep.Edges.Count; ++i)
          {
            if(brep.Edges[i].PointAtNormalizedLength(0.5).DistanceTo(mark) < 0.0001) { return new BrepEdge[1]{ brep.Edges[i] }; }
          }
          return null;
        case SurfaceLikeType.Brep:
          if(userIndex < 0 || userIndex >= brep.Edges.Count) { return null; }
          return new BrepEdge[1]{ brep.Edges[userIndex] };
        case SurfaceLikeType.SubD:
          // SubD edges are looked up by id, and the proxy returns the chain of brep edges along
          // with their reversed flags.
          if(userIndex < 0 || subd.Edges.Find((uint)userIndex) is null) { return null; }
          return proxy.Chain(userIndex, out reversed);
        default: return null;
      }
    }

    /// <summary>
    /// Returns null for an edge that can be eased, otherwise a reason; checks run in order: naked,
    /// non-manifold, then smooth.
    /// </summary>
    private static string ValidateEdgeForEasing(BrepEdge edge)
    {
      if(edge.AdjacentFaces().Length < 2) { return "naked edges cannot be eased."; }
      if(edge.AdjacentFaces().Length > 2) { return "non-manifold edges cannot be eased."; }
      if(edge.IsSmoothManifoldEdge()) { return "smooth edges cannot be eased."; }

      return null;
    }
  }
}
