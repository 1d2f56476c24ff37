/*
 * Builds a case-insensitive lookup from short function names, such as sin, max or append, to
 * parsed C# expressions naming the fully qualified members that stand for them. The constructor
 * fills the table group by group, and every entry goes through one private Add helper, which turns
 * the target name into an ExpressionSyntax with Roslyn's SyntaxFactory. Once built, the map is an
 * ordinary dictionary: callers look up a name and get back a ready-made syntax node rather than a
 * string.
 */
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Each value is the parsed form of a dotted name like Grasshopper2.Maths.Sin, so it can be
  /// placed directly into a syntax tree.
  /// </summary>
  internal sealed class MethodMap : Dictionary<string, ExpressionSyntax>
  {
    /// <summary>
    /// OrdinalIgnoreCase means "Sin", "SIN" and "sin" all find the same entry, and it also means
    /// two keys that differ only in case count as the same key.
    /// </summary>
    public MethodMap() : base(StringComparer.OrdinalIgnoreCase)
    {
      // Every key goes through Dictionary.Add, so a name repeated in any two groups throws
      // ArgumentException here and the map is never built; any new name must be unique across all
      // groups.
      AddTrigMethods();
      AddTextMethods();
      AddNumericMethods();
      AddGeometricMethods();
      AddPolynomialMethods();
      AddCollectionMethods();
      AddConstructionMethods();
    }

    /// <summary>
    /// Adds no entries, so no text function names are mapped.
    /// </summary>
    void AddTextMethods()
    {
    }
    void AddTrigMethods()
    {
      Add("sin", "Grasshopper2.Maths.Sin");
      Add("sec", "Grasshopper2.Maths.Sec");
      Add("cos", "Grasshopper2.Maths.Cos");
      Add("tan", "Grasshopper2.Maths.Tan");
      Add("cot", "Grasshopper2.Maths.Cot");
      Add("csc", "Grasshopper2.Maths.Csc");
      Add("sinc", "Grasshopper2.Maths.Sinc");
      // atan2 is the one trig entry that resolves to System.Math rather than Grasshopper2.Maths.
      Add("atan2", "System.Math.Atan2");
      Add("asin", "Grasshopper2.Maths.Asin");
      Add("asec", "Grasshopper2.Maths.Asec");
      Add("acos", "Grasshopper2.Maths.Acos");
      Add("atan", "Grasshopper2.Maths.Atan");
      Add("acot", "Grasshopper2.Maths.Acot");
      Add("acsc", "Grasshopper2.Maths.Acsc");
      Add("sinh", "Grasshopper2.Maths.Sinh");
      Add("sech", "Grasshopper2.Maths.Sech");
      Add("cosh", "Grasshopper2.Maths.Cosh");
      Add("tanh", "Grasshopper2.Maths.Tanh");
      Add("coth", "Grasshopper2.Maths.Coth");
      Add("csch", "Grasshopper2.Maths.Csch");
      Add("asinh", "Grasshopper2.Maths.Asinh");
      Add("asech", "Grasshopper2.Maths.Asech");
      Add("acosh", "Grasshopper2.Maths.Acosh");
      Add("atanh", "Grasshopper2.Maths.Atanh");
      Add("acoth", "Grasshopper2.Maths.Acoth");
      Add("acsch", "Grasshopper2.Maths.Acsch");
    }
    void AddNumericMethods()
    {
      Add("min", "Grasshopper2.Maths.Min");
      Add("max", "Grasshopper2.Maths.Max");
      Add("mid", "Grasshopper2.Maths.Mid");
      Add("sqrt", "Grasshopper2.Maths.Sqrt");
      Add("cbrt", "Grasshopper2.Maths.Cbrt");
      Add("abs", "Grasshopper2.Expressions.Methods.Absolute");
      Add("abz", "Grasshopper2.Expressions.Methods.Abzolute");
      Add("round", "Grasshopper2.Expressions.Methods.Round");
      Add("floor", "Grasshopper2.Expressions.Methods.Floor");
      Add("ceiling", "Grasshopper2.Expressions.Methods.Ceiling");
      Add("am", "Grasshopper2.Maths.AM");
      Add("gm", "Grasshopper2.Maths.GM");
      Add("hm", "Grasshopper2.Maths.HM");
      Add("agm", "Grasshopper2.Maths.AGM");
      Add("prime", "Grasshopper2.Maths.NthPrime");
    }
    void AddGeometricMethods()
    {
      Add("move", "Grasshopper2.Expressions.Methods.Move");
      Add("scale", "Grasshopper2.Expressions.Methods.Scale");
      Add("rotate", "Grasshopper2.Expressions.Methods.Rotate");
      Add("mirror", "Grasshopper2.Expressions.Methods.Mirror");
      Add("orient", "Grasshopper2.Expressions.Methods.Orient");
      Add("transform", "Grasshopper2.Expressions.Methods.Transform");

      Add("area", "Grasshopper2.Expressions.Methods.Area");
      Add("volume", "Grasshopper2.Expressions.Methods.Volume");
      Add("length", "Grasshopper2.Expressions.Methods.Length");
    }
    void AddPolynomialMethods()
    {
      Add("smooth", "Grasshopper2.Maths.SmoothStep");
      Add("smoother", "Grasshopper2.Maths.SmootherStep");
      Add("smoothest", "Grasshopper2.Maths.SmoothestStep");
      Add("logit", "Grasshopper2.Maths.Logit");
      Add("logistic", "Grasshopper2.Maths.Logistic");
      Add("gamma", "Grasshopper2.Maths.Gamma");
      Add("digamma", "Grasshopper2.Maths.DiGamma");
      Add("binomial", "Grasshopper2.Maths.Binomial");
      Add("harmonic", "Grasshopper2.Maths.Harmonic");
      Add("factorial", "Grasshopper2.Maths.Factorial");
      Add("pow", "Grasshopper2.Expressions.Methods.Raise");
      Add("exp", "Grasshopper2.Expressions.Methods.Exp");
      // ln and log resolve to the same Log target, so either spelling yields an identical
      // expression.
      Add("ln", "Grasshopper2.Expressions.Methods.Log");
      Add("log", "Grasshopper2.Expressions.Methods.Log");
      Add("log2", "Grasshopper2.Expressions.Methods.Log2");
      Add("log10", "Grasshopper2.Expressions.Methods.Log10");
    }
    void AddCollectionMethods()
    {
      Add("append", "Grasshopper2.Expressions.Methods.Append");
      Add("prepend", "Grasshopper2.Expressions.Methods.Prepend");
      Add("insert", "Grasshopper2.Expressions.Methods.Insert");
      Add("remove", "Grasshopper2.Expressions.Methods.Remove");
      Add("sort", "Grasshopper2.Expressions.Methods.Sort");
      Add("swap", "Grasshopper2.Expressions.Methods.Swap");
      Add("reverse", "Grasshopper2.Expressions.Methods.Reverse");
    }
    void AddConstructionMethods()
    {
      Add("point", "Grasshopper2.Expressions.Methods.Point");
      Add("vector", "Grasshopper2.Expressions.Methods.Vector");
      Add("complex", "Grasshopper2.Expressions.Methods.Complex");
    }

    /// <summary>
    /// Parses correctName once, during construction, so a later lookup returns the stored node
    /// without parsing again; for example "sqrt" maps to the parsed node for
    /// Grasshopper2.Maths.Sqrt.
    /// </summary>
    void Add(string commonName, string correctName)
    {
      base.Add(commonName, SyntaxFactory.ParseExpression(correctName));
    }
  }
}
