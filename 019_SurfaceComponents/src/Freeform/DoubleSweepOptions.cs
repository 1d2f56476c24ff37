/*
 * Builds a name-value tuple of double-sweep settings from three optional boolean inputs, and
 * offers static parsers that read such a tuple back into typed values. Process writes "closed"
 * only when that input was actually supplied, while "preserve" and "align" are always added, with
 * false as their input defaults. ParseSweepOptions first sets every output to an unset marker
 * (Implied, -1, NaN, Point3d.Unset). It then lets each key found in the tuple overwrite its
 * output, handing rebuild, refit and the start and end points to LoftOptions. All key lookups
 * ignore case.
 */
using Grasshopper2.Components;
using Grasshopper2.Types;
using GrasshopperIO;
using System;

using G = Grasshopper2;
using IO = GrasshopperIO;
using R = Rhino;

namespace SurfaceComponents.Freeform
{
    [G::Author("KimT")]
    [IO::IoId("00000000-409c-4a29-87d3-4fcb9e1a9841")]
    [Obsolete]
    public sealed class DoubleSweepOptions : Component
    {
        public DoubleSweepOptions()
            : base(new G::UI.Nomen(
                "Double Sweep Options",
                "Create a set of options used in the Sweep 2 Exotic component. Additional option components such as Refit Option, Rebuild Option, or End Point Option can be chained to this component to add more exotic settings.",
                "Surface",
                "Freeform",
                10,
                G::UI.Rank.Hidden))
        {
        }

        public DoubleSweepOptions(IO::IReader reader)
            : base(reader)
        {
            // Nothing to read.
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddBoolean("Closed", "Cl", "If true, the surface will be closed in the direction of the sweep. Leave blank to inherit the closed state from the rail curves.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing);
            inputs.AddBoolean("Preserve Height", "Ph", "If true, the sweep surface will be vertically scaled to reduce variations in the height of the resulting surface.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(false);
            inputs.AddBoolean("Align Rails", "Ar", "If true, the direction of the second rail will be flipped when deemed to be counter to the first.",
                G::Parameters.Access.Item,
                G::Parameters.Requirement.MayBeMissing).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTuple("Sweep Options", "Op", "Set of sweep options.", G::Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Only the closed input's success flag is kept, because leaving the "closed" key out
            // is how the tuple asks for the closed state to be inherited from the rails (Implied).
            bool accept1 = access.GetItem(0, out bool closed);
            _ = access.GetItem(1, out bool preserve);
            _ = access.GetItem(2, out bool align);

            NTuple options = NTuple.Empty;
            if (accept1)
                options += ("closed", closed);
            options += ("preserve", preserve);
            options += ("align", align);

            access.SetItem(0, options);
        }

        /// <summary>
        /// Parsed through ParseSweepOptions, this tuple gives closed = Implied, preserve = align =
        /// false, rebuild = -1, refit = NaN and both points Unset.
        /// </summary>
        internal static NTuple DefaultOptions => NTuple.Empty + ("preserve", false);

        /// <summary>
        /// Returns the OR of every parser's result. ParseClosed reports true in every case, so the
        /// combined result is true for any tuple, including an empty one.
        /// </summary>
        internal static bool ParseSweepOptions(NTuple options, out GhSweepClosed closed, out bool preserve, out bool align, out int rebuild, out double refit, out R::Geometry.Point3d p0, out R::Geometry.Point3d p1)
        {
            bool opts = false;
            closed = GhSweepClosed.Implied;
            rebuild = -1;
            refit = double.NaN;
            align = false;
            // Preserve stays false when the tuple has no preserve key.
            preserve = false;
            p0 = R::Geometry.Point3d.Unset;
            p1 = R::Geometry.Point3d.Unset;

            // Every parser runs in turn and only overwrites its own output when its key is
            // present, so the order of these calls does not change the values produced.
            opts |= ParseClosed(options, ref closed);
            opts |= ParseAlign(options, ref align);
            opts |= options.TryGet("preserve", StringComparison.OrdinalIgnoreCase, ref preserve);

            opts |= LoftOptions.ParseRebuild(options, ref rebuild);
            opts |= LoftOptions.ParseRefit(options, ref refit);
            opts |= LoftOptions.ParsePoint(options, "start", ref p0);
            opts |= LoftOptions.ParsePoint(options, "end", ref p1);

            return opts;
        }

        /// <summary>
        /// Maps a stored true to Closed and false to Open. A missing key resets closed to Implied,
        /// whatever it held before, and the method still returns true.
        /// </summary>
        internal static bool ParseClosed(NTuple options, ref GhSweepClosed closed)
        {
            bool c = false;
            if (options.TryGet("closed", StringComparison.OrdinalIgnoreCase, ref c))
                closed = c ? GhSweepClosed.Closed : GhSweepClosed.Open;
            else
                closed = GhSweepClosed.Implied;

            return true;
        }

        /// <summary>
        /// When there is no "align" key, align keeps its incoming value and the method returns
        /// false.
        /// </summary>
        internal static bool ParseAlign(NTuple options, ref bool align)
        {
            return options.TryGet("align", StringComparison.OrdinalIgnoreCase, ref align);
        }
    }
}
