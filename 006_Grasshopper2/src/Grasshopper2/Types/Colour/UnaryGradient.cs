/*
 * Wraps another gradient and reshapes the requested parameter with a unary arithmetic function
 * before sampling it. It is stored and restored through the GrasshopperIO reader and writer under
 * the keys A and Function. Remap keeps the source and the function and swaps only the mapping.
 */
using System;
using GrasshopperIO;
using Arithmetic = Grasshopper2.Arithmetic;

namespace Grasshopper2.Types.Colour
{
   [IoId("00000000-f02c-4f0b-b1ba-d98142d21876")]
   sealed class UnaryGradient : Gradient
   {
      public UnaryGradient(Gradient a, Arithmetic.Unary function)
      : this(a, function, a.Mapping)
      {
      }

      UnaryGradient(Gradient a, Arithmetic.Unary function, GradientMapping mapping)
      : base(mapping)
      {
         A = a ?? throw new ArgumentNullException(nameof(a));
         Function = function;
      }

      public UnaryGradient(IReader reader)
      : base(reader)
      {
         A = reader.Storable<Gradient>("A");
         // The function is stored as its integer enum value, so this cast and the one in Store
         // must stay in step.
         Function = (Arithmetic.Unary)reader.Integer32("Function");
      }

      public override void Store(IWriter writer)
      {
         base.Store(writer);
         writer.Storable("A", A);
         writer.Integer32("Function", (int)Function);
      }

      public Arithmetic.Unary Function
      {
         get;
      }

      public Gradient A
      {
         get;
      }

      public override (double lower, double upper) IntrinsicDomain => A.IntrinsicDomain;

      /// <summary>
      /// Applies the function to the parameter, undoes this gradient's mapping on the result with
      /// InverseMap, and samples A there. A false from A.ColourAt becomes null. The dynamic local
      /// defers the InverseMap call binding to run time.
      /// </summary>
      protected override Colour? ColourAtInternal(double gradientParameter)
      {
         dynamic a = Arithmetic.Apply(Function, gradientParameter);
         return A.ColourAt(Mapping.InverseMap(a), out Colour b) ? b : null;
      }

      public override Gradient Remap(GradientMapping newMapping)
      {
         return new UnaryGradient(A, Function, newMapping);
      }
   }
}
