/*
 * Builds a gradient whose three colour channels are each given by a function, in a chosen
 * three-channel colour space. Process records each iteration's space in the custom data and warns
 * when any function type cannot be stored. It then estimates a parameter range from the functions'
 * domains and wraps everything in a FunctionGradient. Afterwards PostProcess reads the recorded
 * spaces back. When they all agree, the three function inputs get channel-specific descriptions
 * and short fallback names for that space; otherwise they get generic ones. Process must add the
 * space for the labels to follow it.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Data;
using Eto.Forms;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;

namespace DisplayComponents.Gradients
{
    [IoId("00000000-cc19-4ff7-9a3e-221d1db28098")]
    [Author("ObleDor")]
    public sealed class GradientFromFunctions : Component
    {
        public GradientFromFunctions() : base(new Nomen("Gradient From Functions", "Create a colour gradient out of colour channel functions.", "Display", "Gradient", 1, Rank.Normal))
        {

        }

        public GradientFromFunctions(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            // Three SNoiseFunction instances with differing arguments serve as defaults, so the
            // component yields a gradient with nothing connected.
            var Function0 = new SNoiseFunction(0.0, 0.5, 2.0, 0.5, 1.0, 0.5, 0.0);
            var Function1 = new SNoiseFunction(1.0, 0.5, 1.0, 0.5, 1.0, 0.5, 10.0);
            var Function2 = new SNoiseFunction(2.0, 0.5, 3.0, 0.5, 1.0, 0.5, 20.0);
            inputs.AddFunction("Function 1", "", "Function for first colour channel.", Access.Item, Requirement.MustExist).Set(Function0);
            inputs.AddFunction("Function 2", "", "Function for second colour channel.", Access.Item, Requirement.MustExist).Set(Function1);
            inputs.AddFunction("Function 3", "", "Function for third colour channel.", Access.Item, Requirement.MustExist).Set(Function2);
            // Inputs 0 to 3 are read by position in Process, and inputs 0 to 2 are relabelled by
            // position in PostProcess, so this order must be kept.
            inputs.AddEnum("Colour Space", "Sp", "Gradient colour space.", Space3.RgbLinear, Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGradient("Gradient", "Gr", "Colour gradient based on functions.", Access.Item);
        }

        protected override void PostProcess(Solution solution, FleetingCustomData customData)
        {
            // bag ends true only if at least one Space3 was found and every Space3 in the bag
            // equals the first one; space then holds that value. Example: Hsl, Hsl gives bag true
            // and space Hsl. Hsl, Lab stops at Lab with bag false. No Space3 at all leaves bag
            // false.
            var space = Space3.RgbLinear;
            var bag = false;
            foreach (var content in customData.BagContents)
            {
                // Bag items that are not Space3 are skipped and do not affect the result.
                if (content is Space3 s)
                {
                    if (bag)
                    {
                        if (s == space)
                            continue;
                        else
                        {
                            bag = false;
                            // A second, different space ends the scan, since the result is already
                            // known to be mixed.
                            break;
                        }
                    }
                    else
                    {
                        bag = true;
                        space = s;
                    }
                }
            }

            string f0 = string.Empty;
            string f1 = string.Empty;
            string f2 = string.Empty;
            string d0 = string.Empty;
            string d1 = string.Empty;
            string d2 = string.Empty;

            // Mixed or absent spaces fall back to generic short names, with descriptions matching
            // those set in AddInputs.
            if (!bag)
            {
                f0 = "F1";
                f1 = "F2";
                f2 = "F3";
                d0 = "Function for first colour channel.";
                d1 = "Function for second colour channel.";
                d2 = "Function for third colour channel.";
            }
            else
            {
                // A Space3 value not listed here leaves all six strings empty, so the inputs would
                // receive empty descriptions and fallback names.
                switch (space)
                {
                    case Space3.Rgb:
                        f0 = "R";
                        f1 = "G";
                        f2 = "B";
                        d0 = "Function encoding the red channel.";
                        d1 = "Function encoding the green channel.";
                        d2 = "Function encoding the blue channel.";
                        break;
                    case Space3.RgbLinear:
                        f0 = "R'";
                        f1 = "G'";
                        f2 = "B'";
                        d0 = "Function encoding the linear red channel.";
                        d1 = "Function encoding the linear green channel.";
                        d2 = "Function encoding the linear blue channel.";
                        break;
                    case Space3.Cmy:
                        f0 = "C";
                        f1 = "M";
                        f2 = "Y";
                        d0 = "Function encoding the cyan channel.";
                        d1 = "Function encoding the magenta channel.";
                        d2 = "Function encoding the yellow channel.";
                        break;
                    case Space3.Hsl:
                        f0 = "H";
                        f1 = "S";
                        f2 = "L";
                        d0 = "Function encoding the hue.";
                        d1 = "Function encoding the saturation.";
                        d2 = "Function encoding the luminance.";
                        break;
                    case Space3.Hsv:
                        f0 = "H";
                        f1 = "S";
                        f2 = "V";
                        d0 = "Function encoding the hue.";
                        d1 = "Function encoding the saturation.";
                        d2 = "Function encoding the value.";
                        break;
                    case Space3.Hsp:
                        f0 = "H*";
                        f1 = "S";
                        f2 = "P";
                        d0 = "Function encoding the adjusted hue.";
                        d1 = "Function encoding the saturation.";
                        d2 = "Function encoding the perceived luminance.";
                        break;
                    case Space3.Xyz:
                        f0 = "X";
                        f1 = "Y";
                        f2 = "Z";
                        d0 = $"Function encoding the xarvine channel.";
                        d1 = $"Function encoding the yimber channel.";
                        d2 = $"Function encoding the zorn channel.";
                        break;
                    case Space3.Lab:
                        f0 = "L*";
                        f1 = "a*";
                        f2 = "b*";
                        d0 = $"Function encoding the luminance.";
                        d1 = $"Function encoding the red-green opposition factor.";
                        d2 = $"Function encoding the blue-yellow opposition factor.";
                        break;
                    case Space3.Yxy:
                        f0 = "Y";
                        f1 = "x";
                        f2 = "y";
                        d0 = $"Function encoding the luminance.";
                        d1 = $"Function encoding the x channel.";
                        d2 = $"Function encoding the y channel.";
                        break;
                }
            }

            // Cancellation is checked before any input is touched, so an aborted solution leaves
            // the current labels as they were.
            solution.Token.ThrowIfCancellationRequested();
            // The displayed names stay Function 1 to 3. Only the description changes with the
            // space, while the short channel code goes to FallbackName.
            Parameters.Input(0).ModifyNameAndInfo("Function 1", d0);
            Parameters.Input(1).ModifyNameAndInfo("Function 2", d1);
            Parameters.Input(2).ModifyNameAndInfo("Function 3", d2);
            Parameters.Input(0).FallbackName = f0;
            Parameters.Input(1).FallbackName = f1;
            Parameters.Input(2).FallbackName = f2;
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function function0);
            access.GetItem(1, out Function function1);
            access.GetItem(2, out Function function2);
            access.GetItem(3, out Space3 space);

            // The space is stored for PostProcess, which relabels the inputs from all collected
            // spaces once solving is done.
            access.CustomData.Add(space);

            // A function type failing ValidateIStorable only triggers a warning; the gradient is
            // still built and output.
            if(!IO.ValidateIStorable(function0.GetType(), out _) || !IO.ValidateIStorable(function1.GetType(), out _) || !IO.ValidateIStorable(function2.GetType(), out _))
            {
                access.AddWarning("Volatile Function", "One or more of the functions do not supports serialisation and therefore this gradient cannot be saved to a file.");
            }

            // t0 and t1 start at opposite infinities so the first finite min and max replace them.
            // They end as the lowest finite min and the highest finite max over the three
            // functions.
            double t0 = double.PositiveInfinity;
            double t1 = double.NegativeInfinity;

            double min = 0.0, max = 0.0, from = 0.0, to = 0.0;
            foreach (var f in new[] {function0, function1, function2})
            {
                f.DomainEstimate(out min, out max, out from, out to);
                // NaN and infinite estimates are ignored, so a function without a finite bound
                // neither widens nor breaks the range.
                if (!double.IsNaN(min) && !double.IsInfinity(min))
                {
                    t0 = Math.Min(t0, min);
                }
                if (!double.IsNaN(max) && !double.IsInfinity(max))
                {
                    t1 = Math.Max(t1, max);
                }
            }

            // A missing side gets a span of 10. No finite bound gives 0 to 10. Only a max of 4
            // gives -6 to 4. Only a min of 2 gives 2 to 12.
            if (double.IsInfinity(t0) && double.IsInfinity(t1))
            {
                t0 = 0.0;
                t1 = 10.0;
            }
            else if (double.IsInfinity(t0))
            {
                t0 = t1 - 10.0;
            }
            else if (double.IsInfinity(t1))
            {
                t1 = t0 + 10.0;
            }

            // The mapping spans the t0 to t1 range computed above. The functions are passed in
            // input order, so function0 feeds the channel described by the first input.
            var gradient = new FunctionGradient(space, new GradientMapping(t0, t1), function0, function1, function2, null);

            access.SetItem(0, gradient);
        }
    }
}
