/*
 * Builds a layered S-noise Function from seven inputs: origin X and Y, frequency, amplitude,
 * octave count, decay and an angular seed. Process reads each input by index and passes them in
 * that same order to the library SNoiseFunction constructor. It converts the angle to radians
 * first. SimpleNoiseFunction calls the same constructor with fixed values for most of these
 * arguments.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Numeric;

namespace MathsComponents.Functions;

[IoId("00000000-be58-42e3-ba6e-26e127d82511")]
[Author("ObleDor")]
public sealed class NoiseFunction : Component
{
    public NoiseFunction()
      : base(new Nomen("Noise Function", "Create an S-noise function out of all given parameters.", "Maths", "Function", 5, Rank.Vital))
    {
    }

    public NoiseFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Origin X", "X0", "X value for function origin.").Set(0.0);
        inputs.AddNumber("Origin Y", "Y0", "Y value for function origin.").Set(0.0);
        inputs.AddNumber("Frequency", "Fr", "Frequency of the primary waveform.").Set(1.0);
        inputs.AddNumber("Amplitude", "Am", "Amplitude of maximum combined waveforms.").Set(1.0);
        // Octaves is read as a double, not an integer; the UiNumber settings shape how the value
        // is entered in the interface.
        inputs.AddNumber("Octaves", "Oc", "Number of octaves to include.", new UiNumber(2,2,1,6));
        inputs.AddNumber("Decay", "Dc", "Decay factor for each additional octave.", new UiNumber(3,0.25m,0,1));
        inputs.AddAngle("Angle", "An", "Angular seed for noise function.").Set(Angle.FromDegrees(0.0));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "S-Noise function.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("SNoiseFunction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out double X0);
        access.GetItem(1, out double Y0);
        access.GetItem(2, out double Fr);
        access.GetItem(3, out double Am);
        access.GetItem(4, out double Oc);
        access.GetItem(5, out double Dc);
        access.GetItem(6, out Angle An);

        // The angle reaches the constructor in radians; a seed of 90 degrees, for instance,
        // arrives as about 1.5708.
        Function SNoise = new Grasshopper2.Types.Functions.Standard.SNoiseFunction(X0, Y0, Fr, Am, Oc, Dc, An.Radians);
        access.SetItem(0, SNoise);
    }
}
