// Stand-in for MathNet.Symbolics: the expression tree, with the library's cases. Subtraction is a
// sum with a negated product, division a product with a power of -1, as the library writes them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace MathNet.Symbolics
{
  public abstract class Expression
  {
    internal abstract double Evaluate(IDictionary<string, FloatingPoint> symbols);

    public sealed class Number : Expression
    {
      /// <summary>
      /// Holds a BigInteger here, where the library's Number case holds a BigRational. A fraction
      /// therefore comes out of the reader as a product with a power of -1, or as an Approximation
      /// when it has a decimal point.
      /// </summary>
      public Number(BigInteger item) { Item = item; }
      public BigInteger Item { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) => (double)Item;
    }

    public sealed class Approximation : Expression
    {
      public Approximation(FloatingPoint item) { Item = item; }
      public FloatingPoint Item { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) => Item.RealValue;
    }

    public sealed class Identifier : Expression
    {
      public Identifier(Symbol item) { Item = item; }
      public Symbol Item { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols)
      {
        if (symbols.TryGetValue(Item.Item, out var value))
          return value.RealValue;
        throw new KeyNotFoundException($"Failed to find symbol {Item.Item}");
      }
    }

    public sealed class Constant : Expression
    {
      public Constant(global::MathNet.Symbolics.Constant item) { Item = item; }
      public global::MathNet.Symbolics.Constant Item { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) => Item.Value;
    }

    public sealed class Sum : Expression
    {
      public Sum(Expression[] item) { Item = item; }
      public Expression[] Item { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) => Item.Sum(e => e.Evaluate(symbols));
    }

    public sealed class Product : Expression
    {
      public Product(Expression[] item) { Item = item; }
      public Expression[] Item { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) =>
        Item.Aggregate(1.0, (product, e) => product * e.Evaluate(symbols));
    }

    public sealed class Power : Expression
    {
      public Power(Expression item1, Expression item2) { Item1 = item1; Item2 = item2; }
      public Expression Item1 { get; }
      public Expression Item2 { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) =>
        Math.Pow(Item1.Evaluate(symbols), Item2.Evaluate(symbols));
    }

    public sealed class Function : Expression
    {
      public Function(global::MathNet.Symbolics.Function item1, Expression item2) { Item1 = item1; Item2 = item2; }
      public global::MathNet.Symbolics.Function Item1 { get; }
      public Expression Item2 { get; }
      internal override double Evaluate(IDictionary<string, FloatingPoint> symbols) => Item1.Apply(Item2.Evaluate(symbols));
    }
  }
}
