/*
 * Represents a Cycles shader as an expression tree that cannot change after construction: leaves
 * hold a number or a colour, and other nodes hold child shaders in A and B. Operator overloads and
 * implicit conversions from double and Color let trees be built with ordinary C# arithmetic, such
 * as shader * 0.5. Trees are written and read as keyed fields through IWriter and IReader, and
 * ToString renders them as bracketed infix text. The type assistant compares and orders shaders by
 * that text, the conversion repository turns numbers and colours into leaf shaders, and the
 * parameter carries shaders in a data tree.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.UI;
using static Grasshopper2.Prose;
using GrasshopperIO;
using Rhino.UI;

namespace DisplayComponents.Cycles
{
    [IoId("00000000-CAC9-496C-92E0-9A8F9C1A1DDA")]
    public sealed class CyclesShader : IStorable
    {
        public CyclesShader(double number) : this(CyclesShaderType.Number, number) { }
        public CyclesShader(Color colour) : this(CyclesShaderType.Colour, 0.0, colour) { }
        /// <summary>
        /// Builds an operator node; its Number and Colour are filler, because ToString reads only A
        /// and B for the four arithmetic types.
        /// </summary>
        public CyclesShader(CyclesShaderType type, CyclesShader a, CyclesShader b) : this(type, 0.0, Colors.HotPink, a, b) { }

        /// <summary>
        /// All public constructors funnel here; any argument left out becomes 0, the default colour
        /// or a null child.
        /// </summary>
        private CyclesShader(CyclesShaderType type, double number = 0.0, Color colour = default, CyclesShader a = default, CyclesShader b = default)
        {
            Type = type;
            Number = number;
            Colour = colour;
            A = a;
            B = b;
        }
        /// <summary>
        /// Reads back the keys written by Store, casting the stored integer back to the shader
        /// type.
        /// </summary>
        public CyclesShader(IReader reader)
        {
            Type = (CyclesShaderType)reader.Integer32("Type");
            Number = reader.Number64("Number");
            Colour = reader.EtoColor("Colour");
            A = reader.Storable<CyclesShader>("A");
            B = reader.Storable<CyclesShader>("B");
        }
        void IStorable.Store(IWriter writer)
        {
            writer.Integer32("Type", (int)Type);
            writer.Number64("Number", Number);
            writer.EtoColor("Colour", Colour);
            // Children are written only when present, so a leaf stores just Type, Number and
            // Colour.
            if (A != null)
                writer.Storable("A", A);
            if (B != null)
                writer.Storable("B", B);
        }

        /// <summary>
        /// Each operator wraps both operands in a new node without evaluating anything; e.g. 2.0 *
        /// c, through the implicit conversion, becomes a Multiplication node over Number 2 and c.
        /// </summary>
        public static CyclesShader operator +(CyclesShader a, CyclesShader b) => new CyclesShader(CyclesShaderType.Addition, a, b);
        public static CyclesShader operator -(CyclesShader a, CyclesShader b) => new CyclesShader(CyclesShaderType.Subtraction, a, b);
        public static CyclesShader operator *(CyclesShader a, CyclesShader b) => new CyclesShader(CyclesShaderType.Multiplication, a, b);
        public static CyclesShader operator /(CyclesShader a, CyclesShader b) => new CyclesShader(CyclesShaderType.Division, a, b);
        public static implicit operator CyclesShader(double number) => new CyclesShader(number);
        public static implicit operator CyclesShader(Color colour) => new CyclesShader(colour);

        public CyclesShaderType Type { get; }

        public double Number { get; }

        public Color Colour { get; }

        public CyclesShader A { get; }

        public CyclesShader B { get; }


        public override string ToString()
        {
            switch (Type)
            {
                case CyclesShaderType.None:
                    return "invalid";
                case CyclesShaderType.Number:
                    // double.ToString uses the current culture, and that text is also what Same
                    // and Sort compare.
                    return Number.ToString();
                case CyclesShaderType.Colour:
                    return Colour.ToString();
                // Addition does not bracket its operands; subtraction brackets a right operand that
                // is itself a sum or difference, so "a - (b + c)" keeps its brackets.
                case CyclesShaderType.Addition:
                    return $"{A} + {B}";
                case CyclesShaderType.Subtraction:
                    if (B != null && (B.Type == CyclesShaderType.Addition || B.Type == CyclesShaderType.Subtraction))
                        return $"{A} - ({B})";
                    return $"{A} - {B}";
                case CyclesShaderType.Multiplication:
                    // AsArgument brackets compound operands, so a sum on either side of a product
                    // keeps its meaning, as in (a + b) * c.
                    return AsArgument(A) + " * " + AsArgument(B);
                case CyclesShaderType.Division:
                    return AsArgument(A) + " / " + AsArgument(B);
            }
            // Any type not handled above renders as a call, Type(A, B), listing only the children
            // that exist.
            List<string> args = new List<string>();
            if (A != null)
                args.Add(A.ToString());
            if (B != null)
                args.Add(B.ToString());
            return $"{Type}({string.Join(", ", args)})";
        }

        private static string AsArgument(CyclesShader shader)
        {
            string str = shader.ToString();
            // Any operator character triggers brackets, including the sign of a negative number:
            // -1 as an operand renders as (-1), and a product on the left of another product as (a
            // * b) * c.
            if (str.Contains("+") || str.Contains("-") || str.Contains("*") || str.Contains("/"))
                str = "("+str+")";
            return str;
        }
    }
    public sealed class CyclesShaderTypeAssistant : TypeAssistant<CyclesShader>
    {
        public CyclesShaderTypeAssistant() : base("Cycles Shader") { }

        public override string DescribePrimary(Pear<CyclesShader> pear) => pear.Item.ToString();
        public override Text Text(CyclesShader instance) => "shader: " + instance.ToString();

        /// <summary>
        /// Returns the same instance rather than a copy; every property is get-only, so the shared
        /// object cannot be altered afterwards.
        /// </summary>
        public override CyclesShader Copy(CyclesShader instance) => instance;

        public override bool Same(CyclesShader a, CyclesShader b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            // Equality is textual: two separately built trees that render alike, such as new
            // CyclesShader(1.0) and an implicit 1.0, count as the same.
            return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
        }
        public override int Sort(CyclesShader a, CyclesShader b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            // Nulls sort before any shader; all other pairs are ordered ordinally by their
            // rendered text.
            if (a == null)
                return -1;
            if (b == null)
                return 1;
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }
        public override bool Test(CyclesShader instance, out string invalidReason)
        {
            // Only the top node is checked: a None type or a NaN number constant is rejected,
            // while infinities and the children A and B are not inspected.
            if (instance.Type == CyclesShaderType.None)
            {
                invalidReason = "Shader type may not be 'None'.";
                return false;
            }
                
            if (instance.Type == CyclesShaderType.Number)
                if (double.IsNaN(instance.Number))
                {
                    invalidReason = "Number constant may not be 'NaN'.";
                    return false;
                }
                    
            invalidReason = null; return true;
        } 
    }

    public sealed class CyclesShaderConversionRepo : ConversionRepository
    {
        /// <summary>
        /// Integers go through the double overload, so 3 and 3.0 produce equal leaves.
        /// </summary>
        public static Merit FromNumber(int integer, out CyclesShader shader, out string message) => FromNumber((double)integer, out shader, out message);

        public static Merit FromNumber(double number, out CyclesShader shader, out string message)
        {
            shader = new CyclesShader(number);
            message = "Shader created from a numeric constant.";
            return Merit.Direct;
        }

        public static Merit FromColour(Color colour, out CyclesShader shader, out string message)
        {
            shader = new CyclesShader(colour);
            message = "Shader created from a colour constant.";
            return Merit.Direct;
        }
    }

    public sealed class CyclesShaderArithmeticRepo : ArithmeticRepository
    {
        private static bool ToShader(object value, out CyclesShader result)
        {
            if (value is CyclesShader shader) { result = shader; return true; }
            if (value is double number) { result = new CyclesShader(number); return true; }
            if (value is int integer) { result = new CyclesShader(integer); return true; }
            if (value is Color colour) { result = new CyclesShader(colour); return true; }
            result = null;
            return false;
        }
    }

    [IoId("00000000-51BA-4194-94F5-EC02DBB37F43")]
	[Author("ObleDor")]
    [Obsolete]
    public sealed class CyclesShaderParameter : Parameter<CyclesShader>
    {
        /// <summary>
        /// Access.Tree lets the parameter hold a whole data tree of shaders.
        /// </summary>
        public CyclesShaderParameter() : base(new Nomen("Cycles Shader Graphs", "Store cycles a-cyclical shader graphs.", "Display", "Rendering"), Access.Tree) { }
        /// <summary>
        /// Deserialisation constructor that hands the reader to the base parameter.
        /// </summary>
        public CyclesShaderParameter(IReader reader) : base(reader) { }
    }
}
