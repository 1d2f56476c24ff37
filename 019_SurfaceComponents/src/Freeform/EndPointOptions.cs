/*
 * Adds, replaces or removes the start and end point entries in an options tuple that is passed
 * along a chain of option components. For each point input that was supplied, any existing key of
 * that name is removed first, ignoring case. The point is then added back only if it is valid, so
 * an invalid point clears that constraint. A point input that was not supplied leaves its existing
 * entry untouched.
 */
using Grasshopper2.Components;
using Grasshopper2.Types;
using GrasshopperIO;
using System;

using G = Grasshopper2;
using R = Rhino;

namespace SurfaceComponents.Freeform
{
    [G::Author("KimT")]
    [GrasshopperIO.IoId("00000000-3973-41a9-b996-13ac2bb45b7a")]
    [Obsolete]
    public sealed class EndPointOptions : Component
    {
        public EndPointOptions()
            : base(new G::UI.Nomen(
                "End Point Options",
                "Modify surface creation options to include start and end point constraints. Components in the Loft and Sweep categories support end-point constraints.",
                "Surface",
                "Freeform",
                10,
                G::UI.Rank.Hidden))
        {
        }

        public EndPointOptions(GrasshopperIO.IReader reader)
            : base(reader)
        {
            // Nothing to read.
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTuple("Options", "Op", "Surface creation options to modify.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(NTuple.Empty);
            inputs.AddPoint("Start Point", "P0", "Optional start point for surface.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeNull);
            inputs.AddPoint("End Point", "P1", "Optional end point for surface.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeNull);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTuple("Options", "Op", "Surface options with modified start and end point constraints.", G::Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem(0, out NTuple options0);
            // The two success flags decide separately whether the start and the end entries are
            // touched at all.
            bool accept1 = access.GetItem(1, out R::Geometry.Point3d p0);
            bool accept2 = access.GetItem(2, out R::Geometry.Point3d p1);

            if (accept1)
            {
                // Removing the key first makes the new point replace any earlier start value
                // rather than sit beside it.
                options0.Pare("start", StringComparison.OrdinalIgnoreCase);
                // An invalid point, such as Point3d.Unset, leaves the "start" key removed, which
                // drops the start constraint.
                if (p0.IsValid)
                    options0 += ("start", p0);
            }
            if (accept2)
            {
                options0.Pare("end", StringComparison.OrdinalIgnoreCase);
                if (p1.IsValid)
                    options0 += ("end", p1);
            }

            // The tuple that comes out carries every other key it received unchanged.
            access.SetItem(0, options0);
        }
    }
}
