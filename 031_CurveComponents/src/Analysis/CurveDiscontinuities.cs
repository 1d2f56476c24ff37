/*
 * Finds discontinuities along a curve up to a chosen continuity level. Each one is reported as a
 * curve locus, its level as an integer, and a labelled, optionally coloured text dot at its
 * position. The assistant performs the search. Process then filters the results by the Ends and
 * Level inputs and fills all three arrays in one loop by index, so the output twigs stay aligned.
 */
using System;

using GrasshopperIO;

using Grasshopper2.UI;
using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Components;
using Grasshopper2.Extensions;

namespace CurveComponents.Analysis
{
    /// <summary>
    /// Type definition for the CurveDiscontinuities Grasshopper2 component.
    /// </summary>
    [IoId("00000000-C45D-4461-B414-9FAE6D63D5E3")]
    [Author("SamuelK")]
    public sealed class CurveDiscontinuities : Component
    {
        /// <summary>
        /// Create a <see cref="CurveDiscontinuities"/> component to find curve discontinuities.
        /// </summary>
        public CurveDiscontinuities()
          : base(new Nomen("Curve Discontinuities", "Find the discontinuities along a curve.",
                           "Curve", "Analysis", 5))
        {
        }

        /// <summary>
        /// Constructor used by IoC to instantiate this component from a <see cref="IReader"/> deserialization constructor.
        /// </summary>
        public CurveDiscontinuities(IReader reader) : base(reader) { }

        #region IO ------------------------------------------------------------

        protected override void AddInputs(InputAdder inputs)
        {
            // The default input joins three pieces into one polycurve so the sample has joints to
            // report: a line, an arc leaving the line's end along its direction, and a
            // control-point curve starting at the arc's end.
            var line = new Rhino.Geometry.Line(Rhino.Geometry.Point3d.Origin, new Rhino.Geometry.Point3d(2, 0, 0));
            var arc = new Rhino.Geometry.Arc(line.To, line.Direction, new Rhino.Geometry.Point3d(4, 2, 0));
            var curve = Rhino.Geometry.Curve.CreateControlPointCurve(new[]
            {
                arc.EndPoint,
                new Rhino.Geometry.Point3d(4, 4, 0),
                new Rhino.Geometry.Point3d(2, 4, 0),
                new Rhino.Geometry.Point3d(2, 2, 0),
                new Rhino.Geometry.Point3d(0, 2, 0),
            });
            var polycurve = new Rhino.Geometry.PolyCurve();
            polycurve.Append(line);
            polycurve.Append(arc);
            polycurve.Append(curve);
            inputs.AddCurve("Curve", "Cr", "Curve to analyse.")
                .Set(polycurve);
            inputs.AddEnum("Level", "Lv", "Highest level of discontinuity to report.", DiscontinuityLevel.G2_Curvature);
            inputs.AddBoolean("Ends", "En", "Include the ends of open curves.",
                    ("Include", "The ends of open curves are marked with G0 discontinuities."),
                    ("Exclude", "The ends of open curves are not marked at all."))
                .Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurveLocus("Loci", "Lc", "Loci of all curve discontinuities.", Access.Twig);
            outputs.AddEnum<DiscontinuityLevel>("Level", "Lv", "Level of discontinuity at each locus.", Access.Twig);
            outputs.AddDot("Dots", "Dt", "Text dots at all discontinuities.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Collect inputs
            access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
            access.GetItem(1, out DiscontinuityLevel level);
            access.GetItem(2, out bool ends);

            // Find and filter discontinuities
            var discs = assistant.FindDiscontinuities(curve, level);
            // With Ends excluded, every G0 entry is removed, whichever locus it sits at.
            if (!ends) discs = discs.RemoveAll(d => d.Level == DiscontinuityLevel.G0_Position);
            // The level was already passed to FindDiscontinuities, but entries that compare above
            // it in the enum's underlying order are dropped again here.
            discs = discs.RemoveAll(d => d.Level > level);

            // Package up data
            var loci = new CurveLocus[discs.Length];
            var climbs = new int[discs.Length];
            var dotPears = new Pear<Rhino.Geometry.TextDot>[discs.Length];
            for (var i = 0; i < discs.Length; i++)
            {
                loci[i] = CurveLocus.FromParameter(discs[i].Parameter);
                // The level is stored as its integer value for the enum output.
                climbs[i] = (int)discs[i].Level;

                // The dot label is G followed by that same integer value.
                var text = $"G{(int)discs[i].Level}";
                var point = assistant.EvaluatePosition(curve, discs[i].Parameter);
                var meta = MetaData.Empty;
                // A dot gets a colour only when its level value carries a tint attribute;
                // otherwise its metadata stays empty.
                if (UiTintAttribute.Harvest(discs[i].Level, out Eto.Drawing.Color color))
                {
                    meta = meta.Add(StandardNames.Display.Colour, color);
                }
                // Each dot is paired with its metadata so TwigFromPears can build one twig holding
                // both.
                dotPears[i] = Garden.Pear(new Rhino.Geometry.TextDot(text, point), meta);
            }

            // Output data
            access.SetTwig(0, loci);
            access.SetTwig(1, climbs);
            access.SetTwig(2, Garden.TwigFromPears(dotPears));
        }

        #endregion
    }
}
