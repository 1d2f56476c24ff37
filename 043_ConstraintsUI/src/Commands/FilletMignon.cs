/*
 * Fillets picked edges of one brep or extrusion with a single radius and records the inputs as
 * command history, so the fillet can be recomputed later. RunCommand gathers the edges and the
 * radius, writes them into a HistoryRecord, calls Execute, adds each resulting brep with that
 * record, and then hides the source object. ReplayHistory reads the same slots back and reruns
 * Execute, so WriteHistory and ReadHistory must keep the same slot layout: slot 0 holds the
 * radius, slot 1 the edge count, and slots 2 onward the edge references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace ConstraintsUI.Commands
{
  [System.Runtime.InteropServices.Guid("5EFB677F-5D85-4C6A-AD31-4D4C819CAD21")]
  [CommandStyle(Style.Hidden)]
  public class FilletMignon : Command
  {
    public FilletMignon()
    {
      Instance = this;
    }

    public static FilletMignon Instance { get; private set; }

    public override string EnglishName => "TestFilletMignon";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      Result rc = RhinoGet.GetMultipleObjects("Select brep edges", false, ObjectType.Curve, out ObjRef[] refs);
      if (rc != Result.Success) return rc;

      // Execute builds the brep from refs[0] alone, so every picked edge must belong to that one
      // object. More than one distinct id cancels the command.
      var differentObjects = refs.Select(x => x.ObjectId).Distinct(); 
      if (differentObjects.Count() > 1)
      {
        RhinoApp.WriteLine("Edges can only be on a single object");
        return Result.Cancel;
      }

      double radius = 1.0;
      rc = RhinoGet.GetNumber("Fillet radius", false, ref radius);
      if (rc != Result.Success) return rc;

      var hr = new HistoryRecord(this, 20220616);
      WriteHistory(hr, refs, radius);

      var breps = Execute(refs, doc, radius);

      for (int i = 0; i < breps.Length; i++)
      {
        // Each new brep carries the history record, which links it to the input edges for replay.
        doc.Objects.AddBrep(breps[i], null, hr, false);
      }

      // Hide the original objects
      foreach(var id in differentObjects)
      {
        doc.Objects.Hide(id, true);
      }
      
      return Result.Success;
    }

    void WriteHistory(HistoryRecord hr, ObjRef[] refs, double radius)
    {
      hr.SetDouble(0, radius);
      hr.SetInt(1, refs.Length);
      for(int i=0; i<refs.Length; i++)
      {
        // References are offset by 2, past the radius and count slots. With three edges they land
        // in slots 2, 3 and 4.
        hr.SetObjRef(i+2, refs[i]);
      }
    }

    void ReadHistory(ReplayHistoryData replayData, out ObjRef[] refs, out double radius)
    {
      var tempRefs = new List<ObjRef>();
      replayData.TryGetDouble(0, out radius);
      // numRefs drives the loop below, so refs gets one entry per stored edge slot. A count of
      // zero yields an empty array.
      replayData.TryGetInt(1, out var numRefs);

      for (int i = 0; i < numRefs; i++)
      {
        tempRefs.Add(replayData.GetRhinoObjRef(i+2));
      }

      refs = tempRefs.ToArray();
    }

    Brep[] Execute(ObjRef[] refs, RhinoDoc doc, double radius)
    {
      // Only the first reference's object is read. RunCommand's single-object check makes the
      // other edge indices refer to this same brep.
      var brep = refs[0].Object();

      Brep geo = null;
      if(brep.Geometry is Brep brepGeo)
      {
        geo = brepGeo;
      }
      else if(brep.Geometry is Extrusion extrusion)
      {
        geo = extrusion.ToBrep();
      }

      if (geo == null)
        return new Brep[0];

      // Component indices of the picked edges. The radius is repeated once per edge and passed as
      // both start and end radius, which gives constant fillets.
      var edgeIndices = refs.Select(x => x.GeometryComponentIndex.Index);
      var count = edgeIndices.Count();
      var radii = Enumerable.Repeat(radius, count);

      RhinoApp.WriteLine("Filleting edges");
      return Brep.CreateFilletEdges(geo, edgeIndices, radii, radii, BlendType.Fillet, RailType.RollingBall,
                                false, doc.ModelAbsoluteTolerance, doc.ModelAngleToleranceRadians);
    }

    protected override bool ReplayHistory(ReplayHistoryData replayData)
    {
      ReadHistory(replayData, out var refs, out var radius);

      var newBreps = Execute(refs, replayData.Document, radius);

      // Only as many results as both arrays allow are updated. For example, 3 new breps against 2
      // recorded results updates 2, and the third brep goes unused.
      var len = Math.Min(newBreps.Length, replayData.Results.Length);
      for(int i=0; i<len; i++)
      {
        replayData.Results[i].UpdateToBrep(newBreps[i], null);
      }

      return true;
    }
  }
}
