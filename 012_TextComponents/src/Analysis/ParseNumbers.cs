/*
 * Grasshopper component that splits a text into fragments with the library's default fragmentation
 * and collects every number fragment, optionally joined with an adjacent sign. Each kept number
 * yields one value and one matching slice of the text, so the two output twigs stay aligned by
 * index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.UI;

using GrasshopperIO;

namespace TextComponents.Analysis
{
    // This attribute specifies the unique id for the component. The build-in guid generator is
    // useful for this.
    [IoId("00000000-ccf1-42fb-942a-ec79e45d8696")]
    [Author("ObleDor")]
    public sealed class ParseNumbers : Component
    {
        public ParseNumbers() :
          base(new Nomen("Parse Numbers", "Find all the numbers in a piece of text.", "Text", "Analysis", 10, Rank.Normal)) { }
        public ParseNumbers(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddText("Text", "Tx", "Text to parse.", Access.Item, Requirement.MustExist).Set("a:5 b:100.5 c:¾");
            inputs.AddBoolean("Include Decimals", "Dc", "If true, handle decimal points and output decimal values.", Access.Item, Requirement.MustExist).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumeric("Numbers", "Nm", "All the numbers found in the text.", Access.Twig);
            outputs.AddText("Fragments", "Fr", "The original text fragments interpreted as numbers.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out string text);
            access.GetItem(1, out bool includeDecimals);

            // Values are held as object because the list receives either doubles or the result of
            // Simplify on a BigInteger, depending on the decimals switch.
            var nums = new List<object>();
            var frgs = new List<string>();

            // With decimals off, each period becomes a middle dot; the Fragments output is later
            // cut from this altered text, so a period shows there as a middle dot.
            if (!includeDecimals)
            {
                //swap out differentiator characters in case numbers need to be fully integer
                text = text.Replace(".", "·");
            }
            // The default fragmentation reads the numbers in the text.
            var fragments = Fragments.Create(text, Fragmentation.Default);

            var tape = fragments.Reduced.Body;
            for (int i = 0; i < tape.Length; i++)
            {
                if (tape[i] is NumberFragment numberFragment)
                {
                    // preface marks where the reported slice begins: the number itself, unless a
                    // sign is taken below.
                    Fragment preface = numberFragment;
                    bool isFullyIntegral = false;
                    if (i > 0)
                    {
                        if (tape[i - 1] is SymbolFragment symbolFragment)
                        {
                            if (symbolFragment.Symbol == '-' || symbolFragment.Symbol == '+')
                            {
                                if (symbolFragment.IsAdjacentTo(numberFragment))
                                {
                                    // Only a minus sets isFullyIntegral, which then negates the
                                    // value; a plus widens the slice but leaves the value as is.
                                    // For "x -5" the result is -5 with fragment "-5", while a sign
                                    // the library does not report as adjacent is left out.
                                    isFullyIntegral = symbolFragment.Symbol == '-';
                                    preface = symbolFragment;
                                }
                            }
                        }
                    }

                    if (!includeDecimals)
                    {
                        if (numberFragment.IsIntegral)
                        {
                            BigInteger val = isFullyIntegral ? -numberFragment.Integral : numberFragment.Integral;
                            nums.Add(val.Simplify());
                        }
                        else
                        {
                            // Non-integral numbers are skipped before a fragment is recorded,
                            // keeping both outputs the same length.
                            continue;
                        }
                    }
                    else
                    {
                        double val = isFullyIntegral ? -numberFragment.Fractional : numberFragment.Fractional;
                        nums.Add(val);
                    }

                    frgs.Add(text.Substring(preface.Start, numberFragment.After - preface.Start));
                }
            }

            access.SetTwig(0, nums.ToArray());
            access.SetTwig(1, frgs.ToArray());
        }
    }
}
