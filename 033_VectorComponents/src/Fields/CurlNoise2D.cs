/*
 * Builds a curl-noise vector field whose vectors lie parallel to an input plane. Process reads the
 * six inputs in the order AddInputs declares them and hands them unchanged to CurlNoiseField. The
 * only difference from the 3D component is the true passed as the second argument.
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
	[IoId("00000000-c0f8-445e-be3b-4759b2eb3029"), Author("ObleDor")]
	public sealed class CurlNoise2D : Component
	{
		public CurlNoise2D() : base(new Nomen("Curl Noise 2D", "Create a divergence-free vector field parallel to a plane, based on the curl of simplex noise.", "Vector", "Field", 2, Rank.Normal))
		{
		}

		public CurlNoise2D(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddPlane("Plane", "Pl", "Origin and orientation of noise. All vectors are parallel to this plane.", Access.Item).Set(Plane.WorldXY);
			// Octaves defaults to 2 with a range of 0 to 8; both decay inputs below default to 0.5
			// within 0 to 1.
			inputs.AddInteger("Octaves", "Oc", "Number of superimposed noise octaves.", new UiInteger(2, 0, 8), Access.Item);
			inputs.AddNumber("Amplitude", "Am", "Amplitude of noise.", Access.Item).Set(1.0);
			inputs.AddNumber("Amplitude Decay", "Ad", "Decay factor for the amplitude in each layer.", new UiNumber(3, 0.5m, 0m, 1m), Access.Item);
			inputs.AddNumber("Wavelength", "Wl", "Wavelength of strongest octave.", Access.Item).Set(1.0);
			inputs.AddNumber("Wavelength Decay", "Wd", "Decay factor for the wavelength in each layer.", new UiNumber(3, 0.5m, 0m, 1m), Access.Item);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("Noise Field", "Fl", "Field with randomly varying, divergence-free vectors parallel to the plane.");
		}

		/// <summary>
		/// These indices follow the order in AddInputs, so reordering or inserting an input there
		/// means renumbering here. No range checks happen in this method; values go to the field as
		/// read.
		/// </summary>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Plane plane);
			access.GetItem(1, out int octaves);
			access.GetItem(2, out double amplitude);
			access.GetItem(3, out double amplitudeDecay);
			access.GetItem(4, out double wavelength);
			access.GetItem(5, out double wavelengthDecay);

			// The true flag is the only argument that separates this component from CurlNoise3D,
			// which passes false with otherwise identical inputs.
			access.SetItem(0, new CurlNoiseField(plane, true, octaves, amplitude, amplitudeDecay, wavelength, wavelengthDecay));
		}
	}
}
