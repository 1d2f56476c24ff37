/*
 * Builds a three-dimensional curl-noise vector field from an origin plane, an octave count, and an
 * amplitude and wavelength, each with a decay factor. Process copies the six inputs straight into
 * CurlNoiseField with false as the second argument. This is the only difference from the 2D
 * component, which passes true.
 */
using GrasshopperIO;
using Grasshopper2;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;
using Rhino.Runtime;

namespace VectorComponents.Fields
{
	[IoId("00000000-edb6-4ab4-951a-e95993e43db6"), Author("ObleDor")]
	public sealed class CurlNoise3D : Component
	{
		public CurlNoise3D() : base(new Nomen("Curl Noise 3D", "Create a divergence-free vector field based on the curl of simplex noise.", "Vector", "Field", 2, Rank.Normal))
		{
		}

		public CurlNoise3D(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			// Here the plane only places and orients the noise; unlike the 2D component, the
			// vectors are not described as lying in it.
			inputs.AddPlane("Origin Plane", "Pl", "Origin and orientation of noise.", Access.Item).Set(Plane.WorldXY);
			inputs.AddInteger("Octaves", "Oc", "Number of superimposed noise octaves.", new UiInteger(2, 0, 8), Access.Item);
			inputs.AddNumber("Amplitude", "Am", "Amplitude of noise.", Access.Item).Set(1.0);
			inputs.AddNumber("Amplitude Decay", "Ad", "Decay factor for the amplitude in each layer.", new UiNumber(3, 0.5m, 0m, 1m), Access.Item);
			inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.", Access.Item).Set(1.0);
			inputs.AddNumber("Wavelength Decay", "Wd", "Decay factor for the wavelength in each layer.", new UiNumber(3, 0.5m, 0m, 1m), Access.Item);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("Noise Field", "Fl", "Field with randomly varying, divergence-free vectors.");
		}

		/// <summary>
		/// The input indices 0 to 5 mirror the declaration order in AddInputs and must be kept in
		/// step with it.
		/// </summary>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Plane plane);
			access.GetItem(1, out int octaves);
			access.GetItem(2, out double amplitude);
			access.GetItem(3, out double amplitudeDecay);
			access.GetItem(4, out double wavelength);
			access.GetItem(5, out double wavelengthDecay);

			// The false flag selects the unconstrained variant; every other argument matches
			// CurlNoise2D.
			access.SetItem(0, new CurlNoiseField(plane, false, octaves, amplitude, amplitudeDecay, wavelength, wavelengthDecay));
		}
	}
}
