/*
 * Samples every span of the input curve at 201 parameters and takes the curve's perpendicular
 * frames at those parameters. For each span it builds one polyline through points offset from each
 * frame origin along the frame X axis, and another along the Y axis, both by the scale factor.
 * Every twentieth sample also adds a spoke line from the frame origin to each offset point. The
 * outputs are twigs holding one polyline per span and eleven spokes per span.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Eto.Drawing;
using static Grasshopper2.Maths;
using GrasshopperIO;
using Rhino.Geometry; using Grasshopper2.Types.Colour; using Grasshopper2.Data; using Grasshopper2.Data.Meta; using Grasshopper2.Types.Assistant; using System.Collections.Generic;

namespace DisplayComponents.Analysis
{
    [IoId("00000000-9808-4dd1-916f-32c4556cb13f")]
    [Author("ObleDor")]
    public sealed class TwistingGraph : Component
    {
        public TwistingGraph()
          : base(new Grasshopper2.UI.Nomen("Twist Graph", "Draw the graph of the minimum twisting frames for a given curve.","Display","Analysis", slot: 2, rank: Grasshopper2.UI.Rank.Normal)) { }
        public TwistingGraph(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a degree-3 curve through four non-coplanar control points,
            // which gives a single span.
            var c0 = Rhino.Geometry.Curve.CreateControlPointCurve(new Point3d[4]{new Point3d(0,0,0),new Point3d(0,1,0),new Point3d(1,1,0),new Point3d(1,1,1)},3);
            inputs.AddCurve("Curve","Cr","Curve to analyse.", Access.Item).Set(c0);
            inputs.AddNumber("Scale","Sc","Scaling factor.").Set(1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddPolyline("Graph X","Gx","Graph curve connecting the frame x directions.",Access.Twig).ColourOverride = OpenColor.Red8;
          outputs.AddLine("Spokes X","Sx","Spokes for the x graph.",Access.Twig).ColourOverride = OpenColor.Red8;
          outputs.AddPolyline("Graph Y","Gy","Graph curve connecting the frame y directions.",Access.Twig).ColourOverride = OpenColor.Lime8;
          outputs.AddLine("Spokes Y","Sy","Spokes for the y graph.",Access.Twig).ColourOverride = OpenColor.Lime8;
        }

        protected override void Process(IDataAccess access)
        {
          access.GetItemWithCurveAssistant(0,out object crv,out var a);
          access.GetItem(1,out double scale);
          var curve = a.ConvertToRhinoCurve(crv);
          if(curve is null) {access.AddError("Invalid Curve","Curve could not be converted into a Rhino compliant type."); return;}
          // A negative scale is accepted and places the graph points on the opposite side of each
          // frame origin.
          if(scale == 0) {access.AddError("Invalid Scale","Scale may not be zero."); return;}

          var count = curve.SpanCount;
          var ts = new List<double>(201*count);
          for (int span = 0; span < count; span++)
          {
            var domain = curve.SpanDomain(span);
            // The loops below read 201 frames per span, so they rely on this call yielding exactly
            // that many parameters for each span.
            var local = FloatingPointExtensionMethods.ArrayTo(domain.T0.Next(8),domain.T1.Prev(8),200);
            ts.AddRange(local);
          }

          var frames = curve.GetPerpendicularFrames(ts);

          var plinesx = new List<Polyline>(count);
          var plinesy = new List<Polyline>(count);
          var linesx = new List<Line>(11*count);
          var linesy = new List<Line>(11*count);
          // 0 to 200
          for (int span = 0; span < count; span++)
          {
            var plinex = new Polyline(frames.Length);
            var pliney = new Polyline(frames.Length);
            // Frames for span s start at index s*201, so span 2 reads frames 402 through 602.
            var o = span * 201;
            for (int t = 0; t <= 200; t++)
            {
              var frame = frames[o+t];
              // PointAt(scale,0) is the origin plus scale times the frame X axis, so with scale 2
              // the graph point lies two units out along X.
              var ptx = frame.PointAt(scale,0);
              var pty = frame.PointAt(0,scale);
              plinex.Add(ptx);
              pliney.Add(pty);

              // Samples 0, 20, ..., 200 give eleven spokes per span, matching the list capacity
              // above.
              if(t % 20 == 0)
              {
                linesx.Add(new Line(frame.Origin,ptx));
                linesy.Add(new Line(frame.Origin,pty));
              }
            }
            plinesx.Add(plinex);
            plinesy.Add(pliney);
          }

          access.SetTwig(0,plinesx.ToArray());
          access.SetTwig(1,linesx.ToArray());
          access.SetTwig(2,plinesy.ToArray());
          access.SetTwig(3,linesy.ToArray());
        }
    } // class
} // namespace
