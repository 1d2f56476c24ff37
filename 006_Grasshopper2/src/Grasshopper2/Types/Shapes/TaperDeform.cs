/*
 * Describes a linear taper along an axis line, going from one radius at the start to another at
 * the end, with a flag for whether the taper extends past the ends of the axis. The constructor,
 * Store and the reader constructor handle the same four values: axis, both radii and the flag.
 * IsValid checks them. CreateMorph turns them into RhinoCommon's TaperSpaceMorph, which does the
 * deforming.
 */
using System;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Morphs;

namespace Grasshopper2.Types.Shapes
{ 
    /// <summary>
    /// Tapers an object linearly along an axis.
    /// </summary>
    [IoId("00000000-2568-4CCD-9659-8E3ECD4D092D")]
    public sealed class TaperDeform : Deform
    {
        public TaperDeform(Line line, double radius0, double radius1, bool infinite)
        {
            Axis = line;
            Radius0 = radius0;
            Radius1 = radius1;
            Infinite = infinite;
        }

        public TaperDeform(IReader reader)
        {
            Axis = reader.Line("Axis");
            Radius0 = reader.Number64("Radius0");
            Radius1 = reader.Number64("Radius1");
            Infinite = reader.Boolean("Infinite");
        }

        public override void Store(IWriter writer)
        {
            writer.Line("Axis", Axis);
            writer.Number64("Radius0", Radius0);
            writer.Number64("Radius1", Radius1);
            writer.Boolean("Infinite", Infinite);
        }

        public override string ToString()
        {
            return "Taper";
        }

        public override string ToStringDetails()
        {
            // The details read as the two radii followed by the range. For example, radii 2 and 5
            // with the infinite flag print as "2 5 infinite".
            double r0 = Radius0;
            double r1 = Radius1;
            string range = "finite";
            if (Infinite)
                range = "infinite";
            return $"{r0} {r1} {range}";
        }

        /// <summary>
        /// The axis must be valid, and each radius must be a finite number (neither NaN nor
        /// infinity). The radii are not checked against each other or against zero.
        /// </summary>
        public override bool IsValid(out string reasonWhyNot)
        {
            if (!Axis.IsValid)
            {
                reasonWhyNot = "Axis is invalid.";
                return false;
            }
            if (double.IsNaN(Radius0) || double.IsInfinity(Radius0))
            {
                reasonWhyNot = "Starting radius is invalid.";
                return false;
            }
            if (double.IsNaN(Radius1) || double.IsInfinity(Radius1))
            {
                reasonWhyNot = "Ending radius is invalid.";
                return false;
            }
            reasonWhyNot = null;
            return true;
        }

        public Line Axis { get; }
        public double Radius0 { get; }

        public double Radius1 { get; }

        public bool Infinite { get; }

        /// <summary>
        /// The axis end points and the radii are passed in order, with the flat argument always
        /// false and the infinite flag passed through.
        /// </summary>
        public override SpaceMorph CreateMorph()
        {
            return new TaperSpaceMorph(Axis.From, Axis.To, Radius0, Radius1, false, Infinite);
        }

        sealed class TaperMorph : SpaceMorph
        {
            public TaperMorph(Line axis, double radius0, double radius1, bool infinite)
            {
                _infinite = infinite;
                _axis = axis;
                _r0 = radius0;
                _r1 = radius1;
            }

            public override Point3d MorphPoint(Point3d point)
            {
                return point;
            }

            readonly Line _axis;
            readonly double _r0;
            readonly double _r1;
            readonly bool _infinite;
       }
    }
}
