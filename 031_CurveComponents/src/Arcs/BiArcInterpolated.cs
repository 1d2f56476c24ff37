/*
 * Builds a bi-arc between a start point and tangent and an end point and tangent, with a number
 * input steering the transition point through BiArc.CreateInterpolated. Process reads the five
 * inputs and outputs the joined curve plus each segment's Shape. It also stores one line in custom
 * data, which PopulateDisplay turns into an arrow. DisplayWires picks between drawing each display
 * parameter's wires and the base behaviour, depending on whether a segment output is hidden.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data.Meta;

namespace CurveComponents.Arcs
{
    [Author("Alex Marlow")]
    [IoId("00000000-372a-4aaa-b7a5-8dbd9a8749ce")]
    public sealed class BiArcInterpolated : Component
    {
        public BiArcInterpolated() : base(new Nomen("Bi-Arc Interpolated", "Create a bi-arc curve with an interpolated transition point.", "Curve", "Conic", 50))
        {

        }


        public BiArcInterpolated(IReader reader) : base(reader)
        {

        }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Start Point", "Pa", "Bi-arc start point.").Set(Point3d.Origin);
            inputs.AddVector("Start Tangent", "Ta", "Bi-arc start tangent.").Set(Vector3d.XAxis);
            inputs.AddPoint("End Point", "Pb", "Bi-arc end point.").Set(new Point3d(1, 1, 0));
            inputs.AddVector("End Tangent", "Tb", "Bi-arc end tangent.").Set(new Vector3d(1, -1, 0));
            // The factor is passed to CreateInterpolated unchanged, with no clamping in Process,
            // and its default is 0.5.
            inputs.AddNumber("Interpolation", "In", "Interpolation factor between -1 and +1.", new(3, 0.5M, -1, 1), Access.Item).Set(0.5);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // The joined curve output is hidden when it is created, leaving the two segment
            // outputs visible; DisplayWires checks only those segment outputs.
            var curve = outputs.AddCurve("BiArc", "Ba", "Bi-arc defined by end points and tangents.");
            outputs.AddCurve("First Segment", "S1", "First segment of bi-arc. Either null, a line, or an arc.");
            outputs.AddCurve("Second Segment", "S2", "Second segment of bi-arc. Either null, a line, or an arc.");
            curve.Display = ObjectDisplay.Hidden;
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d pa);
            access.GetItem(1, out Vector3d ta);
            access.GetItem(2, out Point3d pb);
            access.GetItem(3, out Vector3d tb);
            access.GetItem(4, out double t);

            BiArc biArc = BiArc.CreateInterpolated(pa, ta, pb, tb, t);

            access.SetItem(0, biArc.ToCurve());
            access.SetItem(1, biArc.A.Shape);
            access.SetItem(2, biArc.B.Shape);
            // PopulateDisplay reads just this line's From point and unit direction, so the line's
            // length has no effect on the arrow.
            access.CustomData.Add(new Line(biArc.A.Pb, biArc.A.Tb));
        }

        protected override void PopulateDisplay(SolutionData result, Grasshopper2.Display.DisplayBag bag, System.Threading.CancellationToken token)
        {
            foreach (object item in result.CustomData.BagContents)
            {
                // Custom data may hold other items, and only Line entries are drawn.
                if (item is Line)
                {
                    var line = (Line)item;

                    // Set up arrow display for tangents.
                    var arrow = MetaData.Empty
                        .Add(StandardNames.Display.Anchor, line.From)
                        .Add(StandardNames.Display.Arrow, 3);

                    bag.AddVector(Garden.Pear(line.UnitTangent, arrow));
                }
            }
        }

        public override void DisplayWires(Rhino.Display.DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
        {
            // If either segment output is hidden, wires come from each display parameter in turn
            // instead of the base component.
            if (Parameters.Output(1).Display == ObjectDisplay.Hidden || Parameters.Output(2).Display == ObjectDisplay.Hidden)
            {
                foreach (var item in DisplayParameters)
                {
                    item.DisplayWires(pipeline, guises, ref extents);
                }
            }
            else
                base.DisplayWires(pipeline, guises, ref extents);
        }
    }
}
