/*
 * Builds a bi-arc between a start point and tangent and an end point and tangent, using a cue
 * point to steer where the two segments meet. Process reads the five inputs and hands them to
 * BiArc.CreateApproximated. It outputs the joined curve plus each segment's Shape. It also stores
 * one line in the solution's custom data, and PopulateDisplay later reads that line back to draw
 * an arrow. DisplayWires chooses between drawing each display parameter's wires and the default
 * behaviour.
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
    [IoId("00000000-dc9f-43d1-bcfa-7123f5baec73")]
    public sealed class BiArcApproximated : Component
    {
        public BiArcApproximated() : base(new Nomen("Bi-Arc Approximated", "Create a bi-arc curve whose transition point best approximates a given cue point.", "Curve", "Conic", 50))
        {

        }


        public BiArcApproximated(IReader reader) : base(reader)
        {

        }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Start Point", "Pa", "Bi-arc start point.").Set(Point3d.Origin);
            inputs.AddVector("Start Tangent", "Ta", "Bi-arc start tangent.").Set(Vector3d.XAxis);
            inputs.AddPoint("End Point", "Pb", "Bi-arc end point.").Set(new Point3d(1, 1, 0));
            inputs.AddVector("End Tangent", "Tb", "Bi-arc end tangent.").Set(new Vector3d(1, -1, 0));
            inputs.AddPoint("Cue Point", "Pc", "Cue point for segment transition.").Set(new Point3d(0.5, 1, 0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // The joined curve output is hidden when it is created, which leaves the two segment
            // outputs to be previewed; DisplayWires checks the visibility of those segment
            // outputs, not of this one.
            var curve = outputs.AddCurve("Bi-Arc", "Ba", "Bi-arc defined by end points and tangents.");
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
            access.GetItem(4, out Point3d pc);

            BiArc biArc = BiArc.CreateApproximated(pa, ta, pb, tb, pc);

            access.SetItem(0, biArc.ToCurve());
            access.SetItem(1, biArc.A.Shape);
            access.SetItem(2, biArc.B.Shape);
            // PopulateDisplay uses only the line's From point and unit direction, so the line's
            // length has no effect on the drawn arrow.
            access.CustomData.Add(new Line(biArc.A.Pb, biArc.A.Tb));
        }
        protected override void PopulateDisplay(SolutionData result, Grasshopper2.Display.DisplayBag bag, System.Threading.CancellationToken token)
        {
            foreach (object item in result.CustomData.BagContents)
            {
                // Custom data may hold other items, and only Line entries produce an arrow.
                if (item is Line)
                {
                    var line = (Line)item;

                    // Set up arrow display for tangents.
                    var arrow = MetaData.Empty
                        .Add(StandardNames.Display.Anchor, line.From)
                        .Add(StandardNames.Display.Arrow, 3);

                    // Each arrow is anchored at the line's start point and points along its unit
                    // tangent.
                    bag.AddVector(Garden.Pear(line.UnitTangent, arrow));
                }
            }
        }

        /// <summary>
        /// When either segment output is hidden, wires are drawn per display parameter instead of
        /// through the base component.
        /// </summary>
        public override void DisplayWires(Rhino.Display.DisplayPipeline pipeline, Guises guises, ref BoundingBox extents)
        {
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
