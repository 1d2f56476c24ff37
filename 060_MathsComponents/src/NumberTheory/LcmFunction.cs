/*
 * Computes the least common multiple of two integral inputs for a Grasshopper component. Each
 * input may arrive as an int, a double or a BigInteger, and is brought to a BigInteger before any
 * arithmetic. Zero and one are answered directly; every other pair uses the product divided by the
 * greatest common divisor.
 */
using System;
using System.Numerics;
using Grasshopper.Components;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.NumberTheory;

/// <summary>
/// Least Common Multiple component.
/// </summary>
[IoId("00000000-7264-4635-8dee-47d9e7e8e9c5")]
public sealed class LcmFunction : Component
{
    ///<inheritdoc />
    public LcmFunction()
        : base(new Nomen("Least Common Multiple", "Compute the least common multiple of two numbers.",
            "Maths", "Special"))
    {
    }

    ///<inheritdoc />
    public LcmFunction(IReader reader)
        : base(reader)
    {
    }

    ///<inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
        // The defaults of 5 and 6 mean an unconnected component outputs 30.
        var intAParam = inputs.AddNumeric("First Value", "A", "First number.", Access.Item)
            .Set(5);
        var intBParam = inputs.AddNumeric("Second Value", "B", "Second number.", Access.Item)
            .Set(6);

        intAParam.ExoticFilter = NumericFilter.Integral;
        intBParam.ExoticFilter = NumericFilter.Integral;
    }

    ///<inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
        var intResultParam = outputs.AddNumeric("Multiple", "M",
            "Least common multiple.", Access.Item);

        intResultParam.ExoticFilter = NumericFilter.Integral;
    }

    ///<inheritdoc />
    protected override IIcon IconInternal => StandardIcons.FunctionName(
        StandardIcons.MathsField.Special, 0.5, "lcm");

    ///<inheritdoc />
    protected override void Process(IDataAccess access)
    {
        // If either input item can't be read, the solve ends without setting the output.
        if (!access.GetItem(0, out object aObj))
        {
            return;
        }

        if (!access.GetItem(1, out object bObj))
        {
            return;
        }

        // CastOrConvert returns the kind of number it found, and only the matching out value is
        // read afterwards; the two discarded outputs play no part here.
        var aType = NumberLikeData.CastOrConvert(aObj, out int aInt, out double aDouble,
            out _, out _, out BigInteger aBigInt);
        var bType = NumberLikeData.CastOrConvert(bObj, out int bInt, out double bDouble,
            out _, out _, out BigInteger bBigInt);

        // Every accepted kind ends up in aBigInt, so the code below works with a single type.
        switch (aType)
        {
            case NumberLikeType.Integer:
            {
                aBigInt = aInt;
                break;
            }
            case NumberLikeType.Float:
            {
                // The BigInteger constructor truncates toward zero, so 2.7 becomes 2, and it
                // throws OverflowException for NaN or infinity.
                aBigInt = new BigInteger(aDouble);
                break;
            }
            case NumberLikeType.None:
            {
                // Cast failure.
                return;
            }
            case NumberLikeType.BigInteger:
                break;
            // A kind this switch doesn't list stops the solve with an exception instead of being
            // ignored.
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The same normalisation for B, filling bBigInt.
        switch (bType)
        {
            case NumberLikeType.Integer:
            {
                bBigInt = bInt;
                break;
            }
            case NumberLikeType.Float:
            {
                bBigInt = new BigInteger(bDouble);
                break;
            }
            case NumberLikeType.None:
            {
                // Cast failure.
                return;
            }
            case NumberLikeType.BigInteger:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Zero is a multiple of everything, so any zero input gives 0 without dividing by a gcd.
        if (aBigInt == BigInteger.Zero ||
            bBigInt == BigInteger.Zero)
        {
            access.SetItem(0, 0);
            return;
        }

        // A value of one gives the other value back unchanged, skipping the multiply and gcd.
        if (aBigInt == BigInteger.One)
        {
            access.SetItem(0, bBigInt);
            return;
        }

        if (bBigInt == BigInteger.One)
        {
            access.SetItem(0, aBigInt);
            return;
        }

        // With 4 and 6: the product is 24, the gcd is 2, so m = 12.
        var m = aBigInt * bBigInt / BigInteger.GreatestCommonDivisor(aBigInt, bBigInt);
        access.SetItem(0, m);
    }
}
