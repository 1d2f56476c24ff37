/*
 * Builds a parallel viewport that looks straight at a rectangle's centre. The frustum matches the
 * rectangle's half width and height, and the up direction follows the rectangle's Y axis. Flip
 * makes the view look along the normal instead of against it.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects;

using GrasshopperIO;

namespace DisplayComponents
{
  [IoId("00000000-e564-4729-97ca-446c7a7e56d2")]
  [Author("ObleDor")]
  public sealed class ParallelViewFromFrame : Component
  {
    public ParallelViewFromFrame() : base(new Nomen("Parallel From Frame", "Create a parallel view looking through the centre of a rectangular frame.", "Display", "View", 0))
    {}

    public ParallelViewFromFrame(IReader reader) : base(reader)
    {}
    
    protected override void AddInputs(InputAdder inputs)
    {
      // The default frame is 60 by 40 on a tilted plane through the origin.
      var p4 = new Rectangle3d(new Plane(Point3d.Origin, new Vector3d(-1, 1, 0), new Vector3d(-0.5, -0.5, 1)), new Interval(-30, 30), new Interval(-20, 20));


      inputs.AddRectangle("Frame", "Fr", "Framing rectangle of the view.", Access.Item).Set([p4]);
      inputs.AddBoolean("Flip", "Fl", "Flip the view direction to be counter to the rectangle normal.", Access.Item).Set([false]);
      // The frame input's preview is hidden.
      inputs[0].Display = ObjectDisplay.Hidden;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddView("View", "Vw", "Parallel view looking at the frame.");
    }

    protected override void Process(IDataAccess access)
    {
       access.GetItem(0, out Rectangle3d frame);
      access.GetItem(1, out bool flip);

      // Makes the intervals increasing so that width, height and the diagonal corners are taken
      // from a normalised rectangle.
      frame.MakeIncreasing();

      var view = new ViewportInfo();
      view.IsParallelProjection = true;

      // The camera stands back by the diagonal length; a 60 by 40 frame gives about 72.1. Negating
      // the distance for Flip puts the camera on the opposite side, and the direction flips with
      // it, so the camera always faces the centre.
      var dist = frame.Corner(0).DistanceTo(frame.Corner(2));
      
      if (flip)
        dist *= -1;

      view.SetCameraLocation(frame.Center + (dist * frame.Plane.Normal));
      view.SetCameraDirection(flip ? frame.Plane.Normal : -frame.Plane.Normal);
      view.TargetPoint = frame.Center;

      var ww = 0.5 * frame.Width;
      var hh = 0.5 * frame.Height;

      // The frustum half-sizes match the frame, so the view shows exactly the rectangle. Near is
      // fixed at 0.1 and far is at least 1000, extended to reach well past the frame.
      view.SetFrustum(-ww, ww, -hh, hh, 0.1, System.Math.Max(1000, 2 * System.Math.Abs(dist)));
      // Using the frame's Y axis as up keeps the frame's height vertical in the view.
      view.SetCameraUp(frame.Plane.YAxis);

      access.SetItem(0, view);
    }
  }
}
