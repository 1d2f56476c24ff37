/*
 * Offsets a single surface by a signed distance and emits the result together with any
 * diagnostics. Process reads the surface, the distance, the solid flag and the corner style by
 * input index, and reads a tolerance from the data access. A distance of exactly zero returns the
 * input unchanged. Any other distance goes to Offsetting.Offset, whose messages are forwarded
 * before the result is checked for validity and emitted.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using T = Rhino.Geometry.Surface;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-3622-4737-803b-8ab1c4144539")]
    [Author("ZalriTix")]
    public sealed class OffsetSurface : Component, IPinCushion
    {
        public OffsetSurface() : base(new Nomen("Offset Surface", "Offset a surface by a given distance.", "Surface", "Freeform", 6, Rank.Normal))
        {
        }

        public OffsetSurface(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// The absolute-tolerance pin is the only pin offered, and its value is what
        /// access.GetTolerance supplies to Process.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // Default value for the surface input.
            var dummy = new Rhino.Geometry.PlaneSurface(
                Rhino.Geometry.Plane.WorldXY,
                new Rhino.Geometry.Interval(0.0, 1.0),
                new Rhino.Geometry.Interval(0.0, 1.0));

            // The default input is a 1 by 1 square on the world XY plane, spanning 0 to 1 in both
            // directions.
            inputs.AddSurface("Surface", "Sf", "Surface to offset.",
                Access.Item).Set(dummy);

            inputs.AddNumber("Distance", "Ds",
                "Signed offset distance. Positive moves along the surface normal.",
                Access.Item).Set(1.0);

            inputs.AddBoolean("Solid", "So",
                "When true, the original and offset surfaces are connected "
                + "to form a closed solid.",
                Access.Item).Set(false);

            // No access argument is given here, and Process reads this input with GetItem at index
            // 3; the default is RoundedTight.
            inputs.AddEnum<Grasshopper2.Geometry.Surface.SurfaceOffsetStyle>(
                "Corner Style", "Cs",
                "Determines how non-tangent junctions between offset faces are resolved.",
                Grasshopper2.Geometry.Surface.SurfaceOffsetStyle.RoundedTight);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "The offset result.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // The surface is read as a plain object and passed to Offset without conversion, so
            // whatever surface-like value arrives is handed on as it is.
            access.GetItem(0, out object surface);
            access.GetItem(1, out double distance);
            access.GetItem(2, out bool solid);
            access.GetItem(3, out Grasshopper2.Geometry.Surface.SurfaceOffsetStyle style);
            access.GetTolerance(out double tolerance);

            // This is an exact comparison, so a tiny distance such as 1e-12 still goes through the
            // full offset. At zero the input is returned untouched, with no validity check and no
            // messages.
            if (distance == 0.0)
            {
                access.SetItem(0, surface);
                return;
            }

            // Offset fills this list instead of reporting directly, and every entry is forwarded
            // to the component in order.
            var messages = new List<Grasshopper2.Doc.Message>();
            var result = Grasshopper2.Geometry.Surface.Offsetting.Offset(
                surface,
                distance,
                tolerance,
                solid,
                style,
                messages);

            foreach (var message in messages)
            {
                access.AddMessage(message);
            }

            // An invalid Brep is repaired in place at the same tolerance and then checked again.
            // It only warns if the repair did not help, and the repaired Brep is the one emitted.
            if (result is Rhino.Geometry.Brep brep && !brep.IsValid)
            {
                brep.Repair(tolerance);

                if (!brep.IsValid)
                {
                    access.AddWarning("Imperfect Result",
                        "The offset operation returned an invalid surface.");
                }
            }
            else if (result is Rhino.Geometry.Surface typedSurface && !typedSurface.IsValid)
            {
                // A plain Surface result gets no repair attempt. Any other result type, including
                // null, is emitted without a check.
                access.AddWarning("Imperfect Result",
                    "The offset operation returned an invalid surface.");
            }

            access.SetItem(0, result);
        }
    }
}
