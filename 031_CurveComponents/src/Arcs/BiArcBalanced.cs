/*
 * Builds a bi-arc from a start point and tangent and an end point and tangent alone, through
 * BiArc.CreateBalanced, and outputs the joined curve plus each segment's Shape. Process also
 * stores one line in the solution's custom data, which PopulateDisplay reads back to draw a single
 * arrow. DisplayWires decides between drawing each display parameter's wires and the default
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
    [IoId("00000000-60fd-4565-b4c7-d3f0735657ec")]
    public sealed class BiArcBalanced : Component
    {
        public BiArcBalanced() : base(new Nomen("Bi-Arc Balanced", "Create a balanced bi-arc curve constrained by end points and tangents.", "Curve", "Conic", 50))
        {

        }


        public BiArcBalanced(IReader reader) : base(reader)
        {

        }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Start Point", "Pa", "Bi-arc start point.").Set(Point3d.Origin);
            inputs.AddVector("Start Tangent", "Ta", "Bi-arc start tangent.").Set(Vector3d.XAxis);
            inputs.AddPoint("End Point", "Pb", "Bi-arc end point.").Set(new Point3d(1, 1, 0));
            // With these defaults the start heads along +X from the origin, and the end at (1, 1,
            // 0) heads along (1, -1, 0).
            inputs.AddVector("End Tangent", "Tb", "Bi-arc end tangent.").Set(new Vector3d(1, -1, 0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            // The joined curve output is hidden when it is created, so the segment outputs carry
            // the preview; DisplayWires tests only outputs 1 and 2.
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

            BiArc biArc = BiArc.CreateBalanced(pa, ta, pb, tb);

            access.SetItem(0, biArc.ToCurve());
            access.SetItem(1, biArc.A.Shape);
            access.SetItem(2, biArc.B.Shape);
            // PopulateDisplay reads only this line's From point and unit tangent, so its length
            // does not change the arrow.
            access.CustomData.Add(new Line(biArc.A.Pb, biArc.A.Tb));
        }

        protected override void PopulateDisplay(SolutionData result, Grasshopper2.Display.DisplayBag bag, System.Threading.CancellationToken token)
        {
            foreach (object item in result.CustomData.BagContents)
            {
                // Custom data may hold other items, and only Line entries are turned into arrows.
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
            // If either segment output is hidden, each display parameter draws its own wires;
            // otherwise the base component handles them.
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
