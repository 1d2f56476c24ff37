/*
 * Represents loft settings as a named tuple. The component writes only type and closed entries.
 * The static helpers read a tuple back into a LoftType, a closed flag, a rebuild count, a refit
 * tolerance and start and end points, and they reconcile rebuild against refit. Keys are matched
 * case-insensitively, and any entry that is absent keeps its default.
 */
using System;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-f497-4113-9c9c-a3b0eed2e3c2")]
    [Author("ObleDor")]
    [Obsolete]
    public sealed class LoftOptions : Component
    {
        public LoftOptions() : base(new Nomen("Loft Options", "Create a set of options used in the Loft Surface component. Additional option components such as Refit Option, Rebuild Option, or End Point Option can be chained to this component to add more exotic settings.", "Surface", "Freeform", 10, Rank.Hidden))
        { }

        public LoftOptions(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddEnum<GrasshopperLoft>("Type", "Ty", "Type of lofting algorithm to use.", GrasshopperLoft.Normal);
            inputs.AddBoolean("Closed", "Cl", "If true, the surface will be closed in the direction of the loft.").Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTuple("Loft Options", "Op", "Set of loft options.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out GrasshopperLoft type);
            access.GetItem(1, out bool closed);

            NTuple options = NTuple.Empty;
            // The type is stored as its enum name string. ParseType reads it back by comparing the
            // lowercased text.
            options += ("type", type.ToString());
            options += ("closed", closed);

            access.SetItem(0, options);
        }

        /// <summary>
        /// First turns non-positive rebuild counts into int.MinValue and infinite tolerances into
        /// NaN, then applies at most one correction and returns that correction's warning, or null.
        /// Examples: rebuild 5 with refit 0.01 clears refit; rebuild 1 becomes MinValue; refit -3
        /// becomes NaN.
        /// </summary>
        internal static string FixConflictingRefitAndRebuildOptions(ref int rebuild, ref double refit)
        {
            if (rebuild <= 0)
                rebuild = int.MinValue;
            if (double.IsInfinity(refit))
                refit = double.NaN;

            // After the normalising above, rebuild >= 0 can only mean that a positive count was
            // given.
            if (rebuild >= 0 && !double.IsNaN(refit))
            {
                refit = double.NaN;
                return "A surface may either be refitted or rebuild, but not both. The refitting tolerance will be ignored.";
            }

            if (rebuild >= 0 && rebuild < 2)
            {
                rebuild = int.MinValue;
                return "Surface rebuild count must be at least 2.";
            }

            // Any comparison with NaN is false, so an unset refit passes through and returns null.
            // Only a given tolerance at or below 1e-12 is dropped.
            if (refit <= 1e-12)
            {
                refit = double.NaN;
                return "Refitting tolerance, when specified, must be a significantly positive number.";
            }

            return null;
        }

        internal static NTuple DefaultOptions => NTuple.Empty + ("type", GrasshopperLoft.Normal.ToString()) + ("closed", false);
        /// <summary>
        /// Sets the defaults first, then joins the parsers with the non-short-circuiting | operator
        /// so that every parser runs and fills its out value. The result is true if at least one
        /// entry was read. For example, a tuple holding only closed returns true, with the type
        /// staying Normal.
        /// </summary>
        internal static bool ParseLoftOptions(NTuple options, out LoftType type, out bool closed, out int rebuild, out double refit, out Point3d p0, out Point3d p1)
        {
            var fail = false;
            type = LoftType.Normal;
            closed = false;
            rebuild = -1;
            refit = double.NaN;
            p0 = Point3d.Unset;
            p1 = Point3d.Unset;

            return
                fail |
                ParseType(options, ref type) |
                ParseClosed(options, ref closed) |
                ParseRebuild(options, ref rebuild) |
                ParseRefit(options, ref refit) |
                ParsePoint(options, "start", ref p0) |
                ParsePoint(options, "end", ref p1);
        }

        internal static bool ParseType(NTuple options, ref LoftType type)
        {
            string value = null;
            // The value is lowercased before matching, so either the full name or its initial
            // works: "Tight" and "T" both select Tight. An unrecognised value leaves type
            // unchanged and returns false.
            if (options.TryGet("type", StringComparison.OrdinalIgnoreCase, ref value))
            {
                switch (value.ToLowerInvariant())
                {
                    case "normal":
                    case "n":
                        type = LoftType.Normal;
                        return true;
                    case "loose":
                    case "l":
                        type = LoftType.Loose;
                        return true;
                    case "tight":
                    case "t":
                        type = LoftType.Tight;
                        return true;
                    case "uniform":
                    case "u":
                        type = LoftType.Uniform;
                        return true;
                    case "straight":
                    case "s":
                        type = LoftType.Straight;
                        return true;
                }
            }

            return false;
        }
        internal static bool ParseClosed(NTuple options, ref bool closed)
        {
            return options.TryGet("closed", StringComparison.OrdinalIgnoreCase, ref closed);
        }
        internal static bool ParseRefit(NTuple options, ref double refit)
        {
            return options.TryGet("refit", StringComparison.OrdinalIgnoreCase, ref refit);
        }
        internal static bool ParseRebuild(NTuple options, ref int rebuild)
        {
            return options.TryGet("rebuild", StringComparison.OrdinalIgnoreCase, ref rebuild);
        }
        /// <summary>
        /// name is the key, such as "start" or "end". A missing entry leaves the point as
        /// Point3d.Unset.
        /// </summary>
        internal static bool ParsePoint(NTuple options, string name, ref Point3d point)
        {
            return options.TryGet(name, StringComparison.OrdinalIgnoreCase, ref point);
        }
    }
}
