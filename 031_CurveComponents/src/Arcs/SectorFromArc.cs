/*
 * Turns an arc into a closed sector outline: the outer arc followed by a way back to its start,
 * chosen by comparing the width with the radius.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Arcs;

[Author("ObleDor")]
[IoId("00000000-af58-4b80-bca6-a10fbc8bd9d7")]
public sealed class SectorFromArc : Component
{
    public SectorFromArc()
        : base(new Nomen("Sector From Arc", "Create a closed sector curve out of an outer arc.", "Curve", "Conic", 20, Rank.Obscure)) { }

    public SectorFromArc(IReader reader)
        : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs
            .AddArc("Arc", "Ar", "Segment outer arc.", Access.Item, Requirement.MustExist)
            .Set(new Arc(Plane.WorldXY, 1, 0.5 * Math.PI));
        inputs
            .AddNumber("Width", "Wd", "Width, or thickness, of sector as measured from the outside inwards.", Access.Item, Requirement.MustExist)
            .Set(double.PositiveInfinity);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddCurve("Sector", "Sc", "Sector curve.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
        // Get inputs
        access.GetItem<Arc>(0, out Arc arc);
        access.GetItem(1, out double width);
        var radius = arc.Radius;
        if (radius.Equals(0))
        {
            access.AddError("Zero length arc.", "Zero radius arcs cannot be converted into valid sector curves.");
            return;
        }

        // Check special cases first
        if (width.Equals(0))
        {
            // No thickness? Just reverse it and return the same arc.
            Arc skinny = arc;
            // Arc is a struct, so skinny is a copy and reversing it leaves arc untouched. The
            // result is a degenerate closed curve that runs along the arc and straight back over
            // it.
            skinny.Reverse();
            var sector = new PolyCurve();
            sector.Append(arc);
            sector.Append(skinny);

            access.SetItem(0, sector);
            return;
        }
        // Widths reaching the centre, including the default of positive infinity, give a pie
        // slice. A full circle is returned as the circle itself, with no radial lines.
        if (width >= arc.Radius)
        {
            // Width covers the entire radius? Return a simple sector
            if (arc.IsCircle)
            {
                access.SetItem(0, new ArcCurve(arc));
                return;
            }

            var sector = new PolyCurve();
            sector.Append(arc);
            sector.Append(new Line(arc.EndPoint, arc.Center));
            sector.Append(new Line(arc.Center, arc.StartPoint));

            access.SetItem(0, sector);
            return;
        }

        // Generate inner arc
        var sector2 = new PolyCurve();
        Arc inner = arc;
        // The inner arc copies the outer one and shrinks by the width, so radius 5 and width 2
        // give radius 3. Reversed, it runs from the outer end's side back to the start's side, so
        // the four pieces chain head to tail.
        inner.Radius -= width;
        inner.Reverse();
        sector2.Append(arc);
        sector2.Append(new Line(arc.EndPoint, inner.StartPoint));
        sector2.Append(inner);
        sector2.Append(new Line(inner.EndPoint, arc.StartPoint));

        access.SetItem(0, sector2);
    }
}
