/*
 * Computes the remainder of one number divided by another for integers, big integers, reals,
 * angles and complex numbers, with a boolean choosing truncated or floored sign handling. Process
 * first unifies both inputs to one numeric kind and rejects a zero modulus. It then dispatches on
 * that kind to a matching Mod overload. The int, BigInteger and double overloads share one
 * sign-fix pattern, and the angle overload reuses the double one in a single unit. The complex
 * overload instead rounds the quotient a / b per component, toward zero or to nearest, and returns
 * a - b*q.
 */
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.Operators;

[IoId("00000000-5da1-4a1b-b604-d47d53adc413"), Author("ObleDor")]
public sealed class Modulus : Component
{
    public Modulus() : base(new Nomen(nameof(Modulus), "Compute the remainder left over after dividing one value by another.", "Maths", "Operator", 1, Rank.Normal, "op2"))
    {
    }

    public Modulus(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        var value = inputs.AddNumeric("Value", "A", "Value to divide.");
        value.Set(7);

        var modulus = inputs.AddNumeric("Modulus", "B", "Value to divide by.");
        modulus.Set(3);

        // False by default, so the floored convention applies unless Truncate is set: with A = -7
        // and B = 3, truncation gives -1 and flooring gives 2.
        inputs.AddBoolean("Truncate", "T", "Sign convention used when the value and the modulus have opposite signs.", ("Truncate", "The remainder takes the sign of the value, matching the remainder of an integer division."), ("Floor", "The remainder takes the sign of the modulus, so a positive modulus always yields a non-negative remainder.")).Set(false);

        value.ExoticFilter = NumericFilter.All;
        modulus.ExoticFilter = NumericFilter.All;
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumeric("Remainder", "R", "Remainder of the division.").ExoticFilter = NumericFilter.All;
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource(nameof(Modulus), typeof(Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out object a);
        access.GetItem(1, out object b);
        access.GetItem(2, out bool truncate);
        
        // UnifyTypes converts A and B to one shared kind, reported in type, so the casts in the
        // switch below match the values; it fails for non-numeric input.
        if (!NumberLikeData.UnifyTypes(a, b, out object A, out object B, out var type))
        {
            access.AddError("Non-numeric Input", "Modulus only operates on numeric values.");
            return;
        }

        // Checked on the unified value, so a zero in any kind IsZero knows is caught; the warning
        // leaves the output unset rather than producing a value.
        if (IsZero(B))
        {
            access.AddWarning("Zero Modulus", "The modulus is zero, which leaves the remainder undefined.");
            return;
        }

        switch (type)
        {
            case NumberLikeType.Integer:
                access.SetItem(0, Mod((int)A, (int)B, truncate));
                break;
            case NumberLikeType.IntegerX:
                access.SetItem(0, Mod((BigInteger)A, (BigInteger)B, truncate).Simplify());
                break;
            case NumberLikeType.Angle:
                access.SetItem(0, Mod((Angle)A, (Angle)B, truncate));
                break;
            case NumberLikeType.Decimal:
                access.SetItem(0, Mod((double)A, (double)B, truncate));
                break;
            case NumberLikeType.Complex:
                access.SetItem(0, Mod((Complex)A, (Complex)B, truncate));
                break;
            default:
                access.AddError("Non-numeric Input", "Modulus only operates on numeric values.");
                break;
        }
    }

    /// <summary>
    /// Kinds not listed fall to false and then reach the switch's default error in Process.
    /// </summary>
    private static bool IsZero(object value) => value switch
    {
        int i => i == 0,
        BigInteger i => i.IsZero,
        double r => r == 0,
        Angle a => a.Radians == 0,
        Complex c => c == Complex.Zero,
        _ => false
    };

    /// <summary>
    /// Computes the remainder of integer division, either truncated towards zero (like `%`
    /// in C#) or floored towards negative infinity (like `%` in Python).
    /// </summary>
    private static int Mod(int a, int b, bool truncate)
    {
        // Any int modulo -1 is 0, so returning early gives the same answer while skipping the one
        // division that overflows.
        if (b == -1) return 0; // Guard against int.MinValue % -1 which overflows.

        int r = a % b;

        // Flooring: when a non-zero remainder's sign differs from the modulus, adding b moves it
        // into the modulus's sign, e.g. -7 % 3 = -1, then -1 + 3 = 2; 7 % -3 = 1, then 1 - 3 = -2.
        if (!truncate && r != 0 && (r < 0) != (b < 0))
            r += b;

        return r;
    }

    /// <summary>
    /// BigInteger variant of <see cref="Mod(int, int, bool)"/>.
    /// </summary>
    private static BigInteger Mod(BigInteger a, BigInteger b, bool truncate)
    {
        // BigInteger.Remainder truncates like %, and needs no -1 guard since an arbitrary-size
        // result cannot overflow.
        BigInteger r = BigInteger.Remainder(a, b);

        if (!truncate && !r.IsZero && r.Sign < 0 != b.Sign < 0)
            r += b;

        return r;
    }

    /// <summary>
    /// Floating point variant of <see cref="Mod(int, int, bool)"/>.
    /// </summary>
    private static double Mod(double a, double b, bool truncate)
    {
        // Double % also truncates toward zero, e.g. -7.5 % 2 = -1.5, which flooring turns into
        // 0.5.
        double r = a % b;

        if (!truncate && r != 0 && (r < 0) != (b < 0))
            r += b;

        return r;
    }

    /// <summary>
    /// Angle variant of <see cref="Mod(int, int, bool)"/>, computed in the units of the first value.
    /// </summary>
    private static Angle Mod(Angle a, Angle b, bool truncate) => a.Kind switch
    {
        AngleKind.Degree => Angle.FromDegrees(Mod(a.Degrees, b.Degrees, truncate)),
        AngleKind.Seximal => Angle.FromSeximal(Mod(a.Degrees, b.Degrees, truncate)),
        AngleKind.Radian => Angle.FromRadians(Mod(a.Radians, b.Radians, truncate)),
        AngleKind.Turn => Angle.FromTurns(Mod(a.Turns, b.Turns, truncate)),
        _ => Angle.FromDegrees(Mod(a.Degrees, b.Degrees, truncate))
    };

    /// <summary>
    /// Complex variant of <see cref="Mod(int, int, bool)"/> computing the remainder of a * conj(b) / |b|^2.
    /// </summary>
    private static Complex Mod(Complex a, Complex b, bool truncate)
    {
        // Compute continuous quotient.
        Complex z = a / b;

        // Round quotient to a lattice point of the quotient set.
        Complex q = truncate
            ? new Complex(System.Math.Truncate(z.Real), System.Math.Truncate(z.Imaginary))
            : new Complex(System.Math.Round(z.Real), System.Math.Round(z.Imaginary));

        // Modulo equals a - b * q.
        return a - (b * q);
    }
}
