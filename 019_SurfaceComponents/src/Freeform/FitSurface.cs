/*
 * Refits a surface to a new tolerance and optionally to new degrees, converting the input to a
 * Rhino surface first. Degrees default to those of the input, and the tolerance and degrees are
 * clamped to supported ranges. The fit is tried on the surface itself and then on its NURBS form
 * before the unchanged surface is used as a fallback.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Documentation;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace SurfaceComponents.Freeform
{
    /// <summary>
    /// Attempts to re-fit surface geometry to a new tolerance.
    /// </summary>
    [IoId("00000000-3708-4692-98C8-F4EFC31E627D")]
    [Author("JaneDoe")]
    public sealed class FitSurface : Component
	{
		public FitSurface() : base(new Nomen("Fit Surface", "Fit a surface to a new tolerance.", "Surface", "Modifier", 1, rank: Rank.Normal))
		{
		}
		public FitSurface(IReader reader) : base(reader)
		{
		}

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddSurface("Surface", "Sf", "Surface to fit.",
                            Access.Item, Requirement.MustExist);
            inputs.AddNumber("Tolerance", "Tl", "Fitting tolerance.", new UiNumber(3, 0.1M, 0, 1),
                            Access.Item, Requirement.MustExist);
            inputs.AddInteger("U Degree", "Du", "Optional new degree for the surface U direction.", new UiInteger(3, 1, 11),
                Access.Item, Requirement.MayBeMissing);
            inputs.AddInteger("V Degree", "Dv", "Optional new degree for the surface V direction.", new UiInteger(3, 1, 11),
                Access.Item, Requirement.MayBeMissing);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Surface refit to a new tolerance.");
        }
        protected override void Process(IDataAccess access)
        {
            // Get surface and attempt to convert to Rhino.
            access.GetItem(0, out object shape);
            var srf = SurfaceBroker.ToSurface(shape, out string message);
            // A conversion message is reported as an error, but processing continues whenever a
            // surface was still produced.
            if (!string.IsNullOrWhiteSpace(message))
                access.AddError($"The '{access.NameIn(0)}' input does not contain valid surface data.", message);

            // If surface conversion failed, output base shape as input.
            if (srf is null)
            {
                access.SetItem(0, shape);
                return;
            }

            // Read tolerance input and check against minimum.
            access.GetItem(1, out double tol);
            // A tolerance of zero from the slider is raised to 1e-16, so the fit always receives a
            // positive tolerance.
            access.RectifyDomain(ref tol, (1e-16, 1e6), "tolerance");

            // Read degrees and limit to 2 - 11.
            if(!access.GetItem(2, out int degreeU))
                degreeU = srf.Degree(0);
            if (!access.GetItem(3, out int degreeV))
                degreeV = srf.Degree(1);
            // The clamp applies to supplied and inherited degrees alike, so a degree-1 surface
            // with no degree inputs is fitted at degree 2 in both directions, and a slider value
            // of 1 is also lifted to 2.
            access.RectifyDomain(ref degreeU,(2, 11), "degree");
            access.RectifyDomain(ref degreeV,(2, 11), "degree");

            // Fit surface and output result.
            var fitted = srf.Fit(degreeU, degreeV, tol);
            if (fitted == null)
            {
                // Retrying on the NURBS form gives surface types whose own Fit returns null a
                // second chance.
                fitted = srf.ToNurbsSurface().Fit(degreeU, degreeV, tol);
            }
            if (fitted == null)
                access.AddError("The input surface could not be fitted.", "The surface fitting algorithm failed to produce a result, the original surface will be outputted.");
            // When both attempts fail, the error is reported and the converted input surface is
            // output instead.
            access.SetItem(0, fitted ?? srf);
        }
    }
}
