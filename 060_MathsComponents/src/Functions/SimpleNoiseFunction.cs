/*
 * Builds a single-octave S-noise Function from a value range and a wavelength. It converts them
 * into the seven SNoiseFunction arguments in the order NoiseFunction uses: origin X, origin Y,
 * frequency, amplitude, octaves, decay and angle.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;

namespace MathsComponents.Functions;

[IoId("00000000-ff26-4b06-98c4-b2224cd8b702")]
[Author("ObleDor")]
public sealed class SimpleNoiseFunction : Component
{
    public SimpleNoiseFunction()
    : base(new Nomen("Simple Noise Function", "Create a single-octave S-noise function out of commonly used parameters.", "Maths", "Function", 5, Rank.Vital))
    {
    }

    public SimpleNoiseFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddNumber("Lower Limit", "Y0", "Lowest allowed noise value").Set(0.0);
        inputs.AddNumber("Upper Limit", "Y1", "Highest allowed noise value.").Set(1.0);
        inputs.AddNumber("Wavelength", "Wv", "Wavelength of the resulting waveform.").Set(1.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "S-Noise function.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("SNoiseFunction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out double lower);
        access.GetItem(1, out double upper);
        access.GetItem(2, out double count);

        double C0 = 0.0;
        // The midpoint of the range becomes the Y origin, the reciprocal of the wavelength the
        // frequency, and half the range's width the amplitude. Lower 0, upper 1 and wavelength 2
        // give Ca=0.5, Cf=0.5 and Cm=0.5. A wavelength of 0 makes Cf infinite by double division.
        double Ca = 0.5 * lower + 0.5 * upper;
        double Cf = 1 / count;
        double Cm = 0.5 * (upper - lower);
        // One octave, a decay of 0.5 and a zero angle are fixed.
        double Cx = 1.0;
        double Cy = 0.5;
        double Cz = 0.0;

        Function SNoise = new Grasshopper2.Types.Functions.Standard.SNoiseFunction(C0, Ca, Cf, Cm, Cx, Cy, Cz);
        access.SetItem(0, SNoise);
    }
}
