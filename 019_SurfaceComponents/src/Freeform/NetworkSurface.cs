/*
 * Builds a NURBS surface from a curve network with RhinoCommon's
 * NurbsSurface.CreateNetworkSurface. It uses either one unsorted curve set or separate U and V
 * sets. Tolerances are read through the absolute and angular tolerance pins that the component
 * lists via IPinCushion. The integer error code Rhino returns is turned into a runtime message by
 * ErrorToRuntimeMessage.
 */
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-547b-451e-b037-f0c0edd817fb")]
    [Author("ObleDor")]
    public sealed class NetworkSurface : Component, IPinCushion
    {
        public NetworkSurface() : base(new Nomen("Network Surface", "Create a surface out of a network of curves.", "Surface", "Freeform", 2, Rank.Normal))
        { }

        public NetworkSurface(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCurve("U Curves", "Cu", "Curves in the U direction of the network.", Access.Twig);
            inputs.AddCurve("V Curves", "Cv", "Curves in the V direction of the network. If left blank, all the curves in the U input will be automatically divided into U and V curves.", Access.Twig, Requirement.MayBeMissing);
            inputs.AddEnum<NetworkContinuity>("Continuity", "Ct", "Continuity of surface at network boundaries.", NetworkContinuity.Position);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Network Surface", "Sf", "Surface constructed out of the curve network.");
        }

        /// <summary>
        /// Lists the ids of the two tolerance pins that this component accepts.
        /// </summary>
        System.Collections.Generic.IEnumerable<System.Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
                yield return AngularTolerancePin.Id;
            }
        }
        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out var inputU);
            access.GetITwig(1, out var inputV);
            access.GetItem(2, out NetworkContinuity continuity);

            // Nulls are removed from both arrays before the count checks below, so that only
            // usable curves are counted.
            var u = CurveBroker.ToRhinoCurves(inputU.NonNullItems).ToArray();
            var v = CurveBroker.ToRhinoCurves(inputV?.NonNullItems).ToArray();
            if (u.Contains(null))
                u = u.RemoveAll((Curve)null);
            if (v.Contains(null))
                v = v.RemoveAll((Curve)null);

            // The absolute tolerance is passed as both the edge and the interior tolerance, and
            // the angle is passed in radians.
            access.GetTolerance(out double absolute);
            Angle angular = default;
            access.GetTolerance(out angular);
            Rhino.Geometry.NurbsSurface surface;
            int error;

            // When the V input is missing or empty, the overload that takes a single curve list is
            // used and the curves are divided into directions there. That path requires at least
            // four curves.
            if (inputV is null || inputV.LeafCount == 0)
            {
                if (u.Length < 4)
                {
                    access.AddError($"The '{access.NameIn(0)}' input contains insufficient curves.", "At least four curves are required for an unsorted network surface.");
                    return;
                }

                surface = Rhino.Geometry.NurbsSurface.CreateNetworkSurface(u, (int)continuity, absolute, absolute, angular.Radians, out error);
            }
            else
            {
                if (u.Length < 2)
                {
                    access.AddError($"The '{access.NameIn(0)}' input contains insufficient curves.", $"At least two U-curves are required for a network surface.");
                    return;
                }

                if (v.Length < 2)
                {
                    access.AddError($"The '{access.NameIn(1)}' input contains insufficient curves.", $"At least two V-curves are required for a network surface.");
                    return;
                }

                // The one continuity setting is applied to all four boundaries: the U start and
                // end and the V start and end.
                surface = Rhino.Geometry.NurbsSurface.CreateNetworkSurface(u, (int)continuity, (int)continuity, v, (int)continuity, (int)continuity, absolute, absolute, angular.Radians, out error);
            }

            // The surface is set even when a non-zero error code produced an error message, so the
            // output may hold whatever Rhino returned.
            ErrorToRuntimeMessage(access, null, error);
            access.SetItem(0, surface);
        }

        /// <summary>
        /// Maps codes 1 to 4 to errors. Code 0 and any other value add nothing. A non-null text
        /// replaces the default headline.
        /// </summary>
        internal static void ErrorToRuntimeMessage(IDataAccess access, string text = null, int error = 0)
        {
            switch (error)
            {
                default:
                    return;
                case 1:
                    access.AddError(text ?? "Failed network surface construction.", "Curves in network could not be sorted correctly.");
                    return;
                case 2:
                    access.AddError(text ?? "Failed network surface construction.", "Curve network could not be initialised.");
                    return;
                case 3:
                    access.AddError(text ?? "Failed network surface construction.", "Surface could not be build from curve network.");
                    return;
                case 4:
                    access.AddError(text ?? "Failed network surface construction.", "Resulting surface is invalid.");
                    return;
            }
        }
    }
}
