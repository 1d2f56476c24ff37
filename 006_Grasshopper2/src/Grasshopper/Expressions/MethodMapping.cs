/*
 * Maps the short function names users type in expressions to fully qualified method names, stored
 * as Roslyn expression syntax, and defines the exception raised when such a method gets a value it
 * cannot handle. The MethodMap constructor fills the table by calling one registration method per
 * function group, and each group funnels through the private Add, which parses the target name
 * once so callers can look up ready-made syntax nodes. ExpressionMethodException builds its
 * message by putting a readable type name, or null, into a placeholder.
 */
using System;
using System.Collections.Generic;


using NHyphenator;
using Grasshopper.Types;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using MathNet.Numerics;

namespace Grasshopper.Expressions {
  /// <summary>
  /// Keys are the user-facing names and values are parsed member-access expressions for the method
  /// that implements each name.
  /// </summary>
  sealed class MethodMap : Dictionary<string, ExpressionSyntax> {

    /// <summary>
    /// The comparer makes lookups case-insensitive, so "SIN", "Sin" and "sin" all find the same
    /// entry. It also means two names that differ only in case count as duplicates.
    /// </summary>
    public MethodMap() : base(StringComparer.OrdinalIgnoreCase) {

      // Each group adds through Dictionary.Add, which throws on a repeated key. Registering a name
      // in two groups would therefore make construction fail.
      AddTrigMethods();
      AddTextMethods();
      AddNumericMethods();
      AddGeometricMethods();
      AddPolynomialMethods();
      AddCollectionMethods();
      AddConstructionMethods();

    }

    void AddTextMethods() {

    }

    void AddTrigMethods() {

      Add("sin", "Grasshopper.Maths.Sin");
      Add("sec", "Grasshopper.Maths.Sec");
      Add("cos", "Grasshopper.Maths.Cos");
      Add("tan", "Grasshopper.Maths.Tan");
      Add("cot", "Grasshopper.Maths.Cot");
      Add("csc", "Grasshopper.Maths.Csc");
      Add("sinc", "Grasshopper.Maths.Sinc");

      Add("asin", "Grasshopper.Maths.Asin");
      Add("asec", "Grasshopper.Maths.Asec");
      Add("acos", "Grasshopper.Maths.Acos");
      Add("atan", "Grasshopper.Maths.Atan");
      Add("acot", "Grasshopper.Maths.Acot");
      Add("acsc", "Grasshopper.Maths.Acsc");

      Add("sinh", "Grasshopper.Maths.Sinh");
      Add("sech", "Grasshopper.Maths.Sech");
      Add("cosh", "Grasshopper.Maths.Cosh");
      Add("tanh", "Grasshopper.Maths.Tanh");
      Add("coth", "Grasshopper.Maths.Coth");
      Add("csch", "Grasshopper.Maths.Csch");

      Add("asinh", "Grasshopper.Maths.Asinh");
      Add("asech", "Grasshopper.Maths.Asech");
      Add("acosh", "Grasshopper.Maths.Acosh");
      Add("atanh", "Grasshopper.Maths.Atanh");
      Add("acoth", "Grasshopper.Maths.Acoth");
      Add("acsch", "Grasshopper.Maths.Acsch");

    }

    void AddNumericMethods() {

      Add("min", "Grasshopper.Maths.Min");
      Add("max", "Grasshopper.Maths.Max");
      Add("mid", "Grasshopper.Maths.Mid");

      Add("sqrt", "Grasshopper.Maths.Sqrt");
      Add("cbrt", "Grasshopper.Maths.Cbrt");
      // The user-facing names do not always match the target names; for example, "abs" resolves to
      // Absolute and "pow" resolves to Raise.
      Add("abs", "Grasshopper.Expressions.Methods.Absolute");
      Add("abz", "Grasshopper.Expressions.Methods.Abzolute");

      Add("round", "Grasshopper.Expressions.Methods.Round");
      Add("floor", "Grasshopper.Expressions.Methods.Floor");
      Add("ceiling", "Grasshopper.Expressions.Methods.Ceiling");

      Add("am", "Grasshopper.Maths.AM");
      Add("gm", "Grasshopper.Maths.GM");
      Add("hm", "Grasshopper.Maths.HM");
      Add("agm", "Grasshopper.Maths.AGM");

      Add("prime", "Grasshopper.Maths.NthPrime");

    }

    void AddGeometricMethods() {

      // faux-geometric methods
      Add("move", "Grasshopper.Expressions.Methods.Move");
      Add("scale", "Grasshopper.Expressions.Methods.Scale");
      Add("rotate", "Grasshopper.Expressions.Methods.Rotate");
      Add("mirror", "Grasshopper.Expressions.Methods.Mirror");
      Add("orient", "Grasshopper.Expressions.Methods.Orient");
      Add("transform", "Grasshopper.Expressions.Methods.Transform");

      Add("area", "Grasshopper.Expressions.Methods.Area");
      Add("volume", "Grasshopper.Expressions.Methods.Volume");
      Add("length", "Grasshopper.Expressions.Methods.Length");

    }

    void AddPolynomialMethods() {

      Add("smooth", "Grasshopper.Maths.SmoothStep");
      Add("smoother", "Grasshopper.Maths.SmootherStep");
      Add("smoothest", "Grasshopper.Maths.SmoothestStep");

      Add("logit", "Grasshopper.Maths.Logit");
      Add("logistic", "Grasshopper.Maths.Logistic");

      Add("gamma", "Grasshopper.Maths.Gamma");
      Add("digamma", "Grasshopper.Maths.DiGamma");
      Add("binomial", "Grasshopper.Maths.Binomial");
      Add("harmonic", "Grasshopper.Maths.Harmonic");
      Add("factorial", "Grasshopper.Maths.Factorial");

      Add("pow", "Grasshopper.Expressions.Methods.Raise");
      Add("exp", "Grasshopper.Expressions.Methods.Exp");
      // Two keys can share one target: "ln" and "log" both resolve to the same Log method.
      Add("ln", "Grasshopper.Expressions.Methods.Log");
      Add("log", "Grasshopper.Expressions.Methods.Log");
      Add("log2", "Grasshopper.Expressions.Methods.Log2");
      Add("log10", "Grasshopper.Expressions.Methods.Log10");

    }

    void AddCollectionMethods() {

      Add("append", "Grasshopper.Expressions.Methods.Append");
      Add("prepend", "Grasshopper.Expressions.Methods.Prepend");
      Add("insert", "Grasshopper.Expressions.Methods.Insert");
      Add("remove", "Grasshopper.Expressions.Methods.Remove");

      Add("sort", "Grasshopper.Expressions.Methods.Sort");
      Add("swap", "Grasshopper.Expressions.Methods.Swap");
      Add("reverse", "Grasshopper.Expressions.Methods.Reverse");

    }

    void AddConstructionMethods() {

      Add("point", "Grasshopper.Expressions.Methods.Point");
      Add("vector", "Grasshopper.Expressions.Methods.Vector");
      Add("complex", "Grasshopper.Expressions.Methods.Complex");

    }

    /// <summary>
    /// Parsing happens once per name at construction, so every lookup returns a prebuilt syntax
    /// node instead of reparsing the text.
    /// </summary>
    void Add(string commonName, string correctName) {

      // ParseExpression turns the dotted text into a member-access tree. It does not check that
      // the named type or method exists, so a wrong target only shows up later, when the
      // expression is compiled.
      var methodExpression = SyntaxFactory.ParseExpression(correctName);

      // base.Add is used because this Add(string, string) overload would otherwise recurse into
      // itself.
      base.Add(commonName, methodExpression);

    }

  }


  public sealed class ExpressionMethodException : Exception {

    /// <summary>
    /// The message is finished in the base-constructor call, so the stored Message already has the
    /// type filled in.
    /// </summary>
    public ExpressionMethodException(string message, object value) : base(Format(message, value)) {

    }

    static string Format(string message, object value) {

      // This default is used when value is null, so a message such as "Cannot use {type}" becomes
      // "Cannot use type 'null'".
      string type = "null";

      if (value is not null) {

        type = Naming.Format(value.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower);

      }

      // Replace substitutes every occurrence of the placeholder. A message without "{type}" is
      // returned unchanged, and the value is then not mentioned.
      return message.Replace("{type}", $"type '{type}'");

    }

  }

}
