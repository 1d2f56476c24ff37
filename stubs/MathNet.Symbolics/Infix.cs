// Stand-in for MathNet.Symbolics: the infix reader. It knows + - * / ^, parentheses, numbers, the
// constants pi and e, variables, and one-argument calls of the functions in Function.
using System;
using System.Globalization;
using System.Numerics;
using Microsoft.FSharp.Core;

namespace MathNet.Symbolics
{
  public static class Infix
  {
    /// <summary>Reads infix text; None when the text is not an expression.</summary>
    public static FSharpOption<Expression> TryParse(string infix)
    {
      try
      {
        return FSharpOption<Expression>.Some(ParseOrThrow(infix));
      }
      catch (FormatException)
      {
        return FSharpOption<Expression>.None;
      }
    }

    internal static Expression ParseOrThrow(string infix)
    {
      var reader = new Reader(infix ?? string.Empty);
      var expression = reader.Sum();
      reader.SkipSpace();
      if (!reader.AtEnd)
        throw new FormatException($"Unexpected '{reader.Current}' at position {reader.Position}.");
      return expression;
    }

    private sealed class Reader
    {
      private readonly string _text;

      public Reader(string text)
      {
        _text = text;
      }

      public int Position { get; private set; }
      public bool AtEnd => Position >= _text.Length;
      public char Current => _text[Position];

      public void SkipSpace()
      {
        while (!AtEnd && char.IsWhiteSpace(Current))
          Position++;
      }

      private bool Take(char c)
      {
        SkipSpace();
        if (AtEnd || Current != c)
          return false;
        Position++;
        return true;
      }

      /// <summary>
      /// Each + or - wraps the result so far in a new two-item Sum, and nothing is merged or
      /// simplified, so 1+2 stays a Sum of two Numbers. The library's parser simplifies it to 3.
      /// Product nests * and / the same way.
      /// </summary>
      public Expression Sum()
      {
        var result = Product();
        while (true)
        {
          if (Take('+'))
            result = new Expression.Sum(new[] { result, Product() });
          else if (Take('-'))
            result = new Expression.Sum(new[] { result, Negate(Product()) });
          else
            return result;
        }
      }

      private Expression Product()
      {
        var result = Unary();
        while (true)
        {
          if (Take('*'))
            result = new Expression.Product(new[] { result, Unary() });
          else if (Take('/'))
            result = new Expression.Product(new[] { result, new Expression.Power(Unary(), new Expression.Number(BigInteger.MinusOne)) });
          else
            return result;
        }
      }

      private static Expression Negate(Expression e) => new Expression.Product(new[] { new Expression.Number(BigInteger.MinusOne), e });

      private Expression Unary()
      {
        if (Take('-'))
          return Negate(Unary());
        if (Take('+'))
          return Unary();

        var atom = Atom();
        if (Take('^'))
          return new Expression.Power(atom, Unary());
        return atom;
      }

      private Expression Atom()
      {
        SkipSpace();
        if (AtEnd)
          throw new FormatException("Unexpected end of expression.");

        if (Take('('))
        {
          var inner = Sum();
          if (!Take(')'))
            throw new FormatException("Missing closing parenthesis.");
          return inner;
        }

        if (char.IsDigit(Current) || Current == '.')
          return Number();

        if (char.IsLetter(Current))
        {
          int start = Position;
          while (!AtEnd && (char.IsLetterOrDigit(Current) || Current == '_'))
            Position++;
          string name = _text.Substring(start, Position - start);

          if (Take('('))
          {
            var function = global::MathNet.Symbolics.Function.Find(name) ?? throw new FormatException($"Unknown function '{name}'.");
            var argument = Sum();
            if (!Take(')'))
              throw new FormatException("Missing closing parenthesis.");
            return new Expression.Function(function, argument);
          }

          if (name == "pi" || name == "π")
            return new Expression.Constant(global::MathNet.Symbolics.Constant.Pi);
          if (name == "e")
            return new Expression.Constant(global::MathNet.Symbolics.Constant.E);
          return new Expression.Identifier(new Symbol(name));
        }

        throw new FormatException($"Unexpected '{Current}' at position {Position}.");
      }

      private Expression Number()
      {
        int start = Position;
        bool approximate = false;
        while (!AtEnd && char.IsDigit(Current))
          Position++;
        if (!AtEnd && Current == '.')
        {
          approximate = true;
          Position++;
          while (!AtEnd && char.IsDigit(Current))
            Position++;
        }
        if (!AtEnd && (Current == 'e' || Current == 'E'))
        {
          int exponent = Position + 1;
          if (exponent < _text.Length && (_text[exponent] == '+' || _text[exponent] == '-'))
            exponent++;
          if (exponent < _text.Length && char.IsDigit(_text[exponent]))
          {
            approximate = true;
            Position = exponent;
            while (!AtEnd && char.IsDigit(Current))
              Position++;
          }
        }

        string literal = _text.Substring(start, Position - start);
        if (approximate)
        {
          if (!double.TryParse(literal, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            throw new FormatException($"'{literal}' is not a number.");
          return new Expression.Approximation(new FloatingPoint(value));
        }
        return new Expression.Number(BigInteger.Parse(literal, CultureInfo.InvariantCulture));
      }
    }
  }
}
