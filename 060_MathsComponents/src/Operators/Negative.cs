/*
 * Negates one value with a type switch, where negation means what suits each type. Numbers and
 * geometry flip sign, booleans get a logical not, and colours have their linear channels inverted.
 * Functions and fields are subtracted from zero symbolically, and transforms are replaced by their
 * inverse.
 */
using System;
using System.Numerics;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.Operators;

[IoId("00000000-7c09-46f9-aa88-8c49817f7173"), Author("ObleDor")]
public sealed class Negative : Component
{
    public Negative() : base(new Nomen(nameof(Negative), "Compute the negative of a value.", "Maths", "Operator", 1, Rank.Normal, "op9"))
    {
    }

    public Negative(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Value", "V", "Value to negate.");
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Negated Value", "-V", "Negative value.");
    }

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out object input0);
        // Warnings and errors are raised from inside the switch expression by invoking small
        // lambdas, which report and then supply the arm's value.
        object output0 = input0 switch
        {
            null => null,
            bool b => !b,
            int i => -i,
            BigInteger i => -i,
            double d => -d,
            Complex z => -z,
            Angle a => -a,
            Interval i => new Interval(-i.T0, -i.T1),
            Point2d p => new Point2d(-p.X, -p.Y),
            Point3d p => -p,
            Vector3d v => -v,
            Colour c when c.WithSpace(Space.RgbLinear) is var lin => Colour.FromRgbLinear(1 - lin[0], 1 - lin[1], 1 - lin[2], lin.Alpha),
            Function f => f switch
            {
                SubtractionFunction { F: ConstantFunction { Constant: 0 }, G: var fz } => fz,
                ConstantFunction cn => (Function)(-cn.Constant),
                _ => new SubtractionFunction((Function)0d, f)
            },
            Field f => new SubtractionField((Field)0, f),
            Transform m => m.TryGetInverse(out Transform inv)
                ? inv
                : new Func<object>(() => { access.AddWarning("Degenerate Transform", "Degenerate transformations cannot be negated."); return null; })(),
            _ => new Func<object>(() => {
                // Unknown types get an error; input0 cannot be null here because the null arm
                // matched first.
                access.AddError("Unsupporte Value", $"Negation isn't defined for values of type '{Naming.Format(input0.GetType())}'.");
                // The unchanged input is passed through as the output alongside the error.
                return input0;
            })(),
        };
        // A degenerate transform arrives here as null, leaving the output empty with only a
        // warning.
        access.SetItem(0, output0);
    }
}
