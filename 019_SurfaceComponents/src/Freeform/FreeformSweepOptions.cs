/*
 * Builds a named-pair tuple of freeform sweep settings from the component inputs, and parses such
 * tuples back into typed sweep parameters. Process writes a "type" entry of "freeform", an
 * optional "closed" entry, and "blend" and "miter" entries as lowercase strings. ParseSweepOptions
 * first gives every out parameter a default. Each Parse helper then reads one key
 * case-insensitively, accepts short aliases, and overwrites its value only when the key holds a
 * recognised value. DefaultOptions yields the same tuple that Process makes from default inputs
 * with Closed left blank.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Eto;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Create a option set for surface sweeping.
    /// </summary>
    [IoId("00000000-817a-4aaf-96d4-6dc224d9a0ca")]
    [Author("ObleDor")]
    [Obsolete]
    public sealed class FreeformSweepOptions : Component
    {
        public FreeformSweepOptions()
          : base(new Nomen("Freeform Sweep Options", "Create a set of options used in the Sweep 1 Exotic component. YAdditional option components such as Refit Option, Rebuild Option, or End Point Option can be chained to this component to add more exotic settings.", "Surface", "Freeform", 10, Rank.Normal)) { }

        public FreeformSweepOptions(IReader reader)
          : base(reader) { }

        #region io

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddBoolean("Closed", "Cl", "If true, the surface will be closed in the direction of the sweep. Leave blank to inherit the closed state from the rail curves.", Access.Item, Requirement.MayBeMissing);

            // The defaults of Local and Trimmed match DefaultOptions and the fallbacks in
            // ParseSweepOptions, so a default component and a missing entry parse the same way.
            inputs.AddEnum<SweepBlend>("Blend", "Bl", "Sweep blend type.", SweepBlend.Local, Access.Item, Requirement.MustExist);
            inputs.AddEnum<SweepMiter>("Miter", "Mt", "Sweep corner miter type.", SweepMiter.Trimmed, Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTuple("Sweep Options", "Op", "Set of freeform sweep options.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // When Closed is blank, hasClosed is false and no "closed" entry is written, so
            // ParseSweepOptions leaves closed at GhSweepClosed.Implied.
            var hasClosed = access.GetItem(0, out bool closed);
            access.GetItem(1, out SweepBlend blend);
            access.GetItem(2, out SweepMiter miter);

            // Each += adds one named pair, so the finished tuple holds at most four entries.
            var options = NTuple.Empty;

            options += ("type", "freeform");
            if (hasClosed)
                options += ("closed", closed);

            // An enum value not listed here adds no "blend" entry, and the parser then falls back
            // to Local.
            switch (blend)
            {
                case SweepBlend.Local:
                    options += ("blend", "local");
                    break;
                case SweepBlend.Global:
                    options += ("blend", "global");
                    break;
            }

            // As with blend, an unlisted miter value adds no entry, and the parser falls back to
            // Trimmed.
            switch (miter)
            {
                case SweepMiter.None:
                    options += ("miter", "none");
                    break;
                case SweepMiter.Trimmed:
                    options += ("miter", "trimmed");
                    break;
                case SweepMiter.Untrimmed:
                    options += ("miter", "untrimmed");
                    break;
            }

            access.SetItem(0, options);
        }
        #endregion

        /// <summary>
        /// Contains no "closed" entry, so parsing it gives Freeform, Local, Trimmed and Implied
        /// closure.
        /// </summary>
        internal static NTuple DefaultOptions
        {
            get => NTuple.Empty
              + ("type", "freeform")
              + ("blend", "local")
              + ("miter", "trimmed");
        }

        /// <summary>
        /// Returns true if at least one key was recognised, and false for an empty or unrelated
        /// tuple. In that case the outputs keep their defaults: rebuild -1, refit NaN, start and
        /// end Unset, normal along world Z.
        /// </summary>
        internal static bool ParseSweepOptions(NTuple options, out GhSweepClosed closed, out SweepFrame frame, out SweepBlend blend, out SweepMiter miter, out Vector3d normal, out int rebuild, out double refit, out Point3d p0, out Point3d p1)
        {
            var trigger = false;

            closed = GhSweepClosed.Implied;
            rebuild = -1;
            refit = double.NaN;
            frame = SweepFrame.Freeform;
            blend = SweepBlend.Local;
            miter = SweepMiter.Trimmed;
            normal = Vector3d.ZAxis;
            p0 = Point3d.Unset;
            p1 = Point3d.Unset;

            // The non-short-circuit | makes every parser run even after an earlier one succeeds.
            // With || the later outputs would keep their defaults whenever an earlier key was
            // found.
            return trigger
              | DoubleSweepOptions.ParseClosed(options, ref closed)
              | LoftOptions.ParseRebuild(options, ref rebuild)
              | LoftOptions.ParseRefit(options, ref refit)
              | LoftOptions.ParsePoint(options, "start", ref p0)
              | LoftOptions.ParsePoint(options, "end", ref p1)
              | ParseFrame(options, ref frame)
              | ParseBlend(options, ref blend)
              | ParseMiter(options, ref miter)
              | ParseNormal(options, ref normal);
        }
        /// <summary>
        /// Reads the "type" key. For example, "Road-Like" is lowercased to "road-like" and selects
        /// Roadlike. An unknown string returns false and leaves type unchanged.
        /// </summary>
        internal static bool ParseFrame(NTuple options, ref SweepFrame type)
        {
            if (options.Get("type", StringComparison.OrdinalIgnoreCase, out string st))
            {
                switch (st.ToLowerInvariant())
                {
                    case "freeform":
                    case "free":
                    case "f":
                        type = SweepFrame.Freeform;
                        return true;
                    case "roadlike":
                    case "road":
                    case "road-like":
                    case "r":
                        type = SweepFrame.Roadlike;
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Accepts "local"/"l" and "global"/"g" in any letter case. Any other value leaves blend
        /// untouched and returns false.
        /// </summary>
        internal static bool ParseBlend(NTuple options, ref SweepBlend blend)
        {
            if (options.Get("blend", StringComparison.OrdinalIgnoreCase, out string st))
            {
                switch (st.ToLowerInvariant())
                {
                    case "local":
                    case "l":
                        blend = SweepBlend.Local;
                        return true;
                    case "global":
                    case "g":
                        blend = SweepBlend.Global;
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// "trim", "trimmed" and "t" all mean Trimmed. This parser accepts "trim" even though
        /// Process only writes "trimmed".
        /// </summary>
        internal static bool ParseMiter(NTuple options, ref SweepMiter miter)
        {
            if (options.Get("miter", StringComparison.OrdinalIgnoreCase, out string st))
            {
                switch (st.ToLowerInvariant())
                {
                    case "none":
                    case "n":
                        miter = SweepMiter.None;
                        return true;
                    case "trim":
                    case "trimmed":
                    case "t":
                        miter = SweepMiter.Trimmed;
                        return true;
                    case "untrimmed":
                    case "u":
                        miter = SweepMiter.Untrimmed;
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Tries three value types in turn under the same key: a vector first, then a point, then a
        /// plane. The first match wins.
        /// </summary>
        internal static bool ParseNormal(NTuple options, ref Vector3d normal)
        {
            if (options.Get("normal", StringComparison.OrdinalIgnoreCase, out Vector3d v3d))
            {
                normal = v3d;
                return true;
            }

            var p3d = Point3d.Unset;
            if (options.Get("normal", StringComparison.OrdinalIgnoreCase, out p3d))
            {
                // A point is read as the vector from the origin, so (1,2,3) becomes normal
                // (1,2,3).
                normal = new Vector3d(p3d.X, p3d.Y, p3d.Z);
                return true;
            }

            var plane = Plane.Unset;
            if (options.Get("normal", StringComparison.OrdinalIgnoreCase, out plane))
            {
                // A plane contributes its Z axis as the normal.
                normal = plane.ZAxis;
                return true;
            }

            return false;
        }
    }
}
