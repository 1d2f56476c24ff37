// Stand-in for the older node editor's SDK: a small expression evaluator. It reads numbers, "text",
// variables, the constants Pi, E, True and False, the operators + - * / % ^ (power), comparisons
// (= == != <> < > <= >=), & and |, unary - + !, parentheses and the functions Sin, Cos, Tan, ASin,
// ACos, ATan, Sqrt, Abs, Log (base 10), Ln, Exp, Floor, Ceiling, Round, Min, Max, Pow, Sign and
// Format. Points and vectors add, subtract and scale. An operation on an empty or null value gives
// a null value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.Geometry;
using SymbolKind = Grasshopper.Kernel.Expressions.GH_ParserSymbol.SymbolKind;

namespace Grasshopper.Kernel.Expressions
{
  /// <summary>
  /// This stub handles only integers, doubles, booleans, text, points and vectors, and only the
  /// functions listed above; Grasshopper's own parser also works with complex numbers and knows
  /// many more functions.
  /// </summary>
  public class GH_ExpressionParser
  {
    private readonly Dictionary<string, GH_Variant> m_variables = new Dictionary<string, GH_Variant>();
    private Queue<GH_ParserSymbol> m_cache;

    public static bool IsValidVariableName(string name)
    {
      if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
        return false;
      return name.All(c => char.IsLetterOrDigit(c) || c == '_');
    }

    public void AddVariableEx(string name, GH_Variant value) => m_variables[name] = value ?? new GH_Variant();

    /// <summary>
    /// Parses the expression and keeps its symbols; false when the text is not a valid expression.
    /// </summary>
    public bool CacheSymbols(string expression)
    {
      try
      {
        m_cache = Parse(expression);
        return true;
      }
      catch (FormatException)
      {
        m_cache = null;
        return false;
      }
    }

    public Queue<GH_ParserSymbol> CachedSymbols() => m_cache is null ? null : new Queue<GH_ParserSymbol>(m_cache);

    public GH_Variant Evaluate() => Evaluate(m_cache);

    public GH_Variant Evaluate(Queue<GH_ParserSymbol> symbols)
    {
      if (symbols is null)
        throw new InvalidOperationException("No expression has been parsed");
      var stack = new Stack<GH_Variant>();
      foreach (var symbol in symbols)
      {
        switch (symbol.Kind)
        {
          case SymbolKind.Constant:
            stack.Push(symbol.Constant);
            break;
          case SymbolKind.Variable:
            if (!m_variables.TryGetValue(symbol.Text, out var value))
              throw new KeyNotFoundException("Variable " + symbol.Text + " is not defined");
            stack.Push(value);
            break;
          case SymbolKind.Unary:
            stack.Push(Unary(symbol.Text, stack.Pop()));
            break;
          case SymbolKind.Binary:
            var right = stack.Pop();
            stack.Push(Binary(symbol.Text, stack.Pop(), right));
            break;
          case SymbolKind.Function:
            var args = new GH_Variant[symbol.ArgumentCount];
            for (int i = args.Length - 1; i >= 0; i--)
              args[i] = stack.Pop();
            stack.Push(Call(symbol.Text, args));
            break;
        }
      }
      if (stack.Count != 1)
        throw new InvalidOperationException("The expression does not reduce to a single value");
      return stack.Pop();
    }

    #region parsing
    private static readonly string[] Operators = { "<=", ">=", "==", "!=", "<>", "+", "-", "*", "/", "%", "^", "<", ">", "=", "&", "|", "!" };

    private static int Precedence(string op, bool unary)
    {
      if (unary) return 6;
      switch (op)
      {
        case "|": return 1;
        case "&": return 2;
        case "+": case "-": return 4;
        case "*": case "/": case "%": return 5;
        case "^": return 7;
        default: return 3;
      }
    }

    private static IEnumerable<string> Tokenize(string text)
    {
      int i = 0;
      while (i < text.Length)
      {
        char c = text[i];
        if (char.IsWhiteSpace(c)) { i++; continue; }
        int start = i;
        if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
        {
          while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
          if (i < text.Length && (text[i] == 'e' || text[i] == 'E') && i + 1 < text.Length && (char.IsDigit(text[i + 1]) || ((text[i + 1] == '-' || text[i + 1] == '+') && i + 2 < text.Length && char.IsDigit(text[i + 2]))))
          {
            i += 2;
            while (i < text.Length && char.IsDigit(text[i])) i++;
          }
          yield return text.Substring(start, i - start);
        }
        else if (char.IsLetter(c) || c == '_')
        {
          while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
          yield return text.Substring(start, i - start);
        }
        else if (c == '"')
        {
          i++;
          while (i < text.Length && text[i] != '"') i++;
          if (i == text.Length)
            throw new FormatException("Unterminated text");
          i++;
          yield return text.Substring(start, i - start);
        }
        else if (c == '(' || c == ')' || c == ',')
        {
          i++;
          yield return c.ToString();
        }
        else
        {
          var op = Operators.FirstOrDefault(o => string.CompareOrdinal(text, i, o, 0, o.Length) == 0);
          if (op is null)
            throw new FormatException("Unexpected character '" + c + "'");
          i += op.Length;
          yield return op;
        }
      }
    }

    private static Queue<GH_ParserSymbol> Parse(string expression)
    {
      if (string.IsNullOrWhiteSpace(expression))
        throw new FormatException("The expression is empty");
      var tokens = Tokenize(expression).ToList();
      var output = new Queue<GH_ParserSymbol>();
      var ops = new Stack<GH_ParserSymbol>(); // pending operators, functions and "(" markers
      var argCounts = new Stack<int>();
      bool expectOperand = true;

      for (int t = 0; t < tokens.Count; t++)
      {
        var token = tokens[t];
        char first = token[0];
        if (char.IsDigit(first) || first == '.')
        {
          output.Enqueue(new GH_ParserSymbol(SymbolKind.Constant, token, ParseNumber(token)));
          expectOperand = false;
        }
        else if (first == '"')
        {
          output.Enqueue(new GH_ParserSymbol(SymbolKind.Constant, token, new GH_Variant(token.Substring(1, token.Length - 2))));
          expectOperand = false;
        }
        else if (char.IsLetter(first) || first == '_')
        {
          if (t + 1 < tokens.Count && tokens[t + 1] == "(")
            ops.Push(new GH_ParserSymbol(SymbolKind.Function, token));
          else
          {
            var constant = NamedConstant(token);
            output.Enqueue(constant is null ? new GH_ParserSymbol(SymbolKind.Variable, token) : new GH_ParserSymbol(SymbolKind.Constant, token, constant));
            expectOperand = false;
          }
        }
        else if (token == "(")
        {
          bool call = ops.Count > 0 && ops.Peek().Kind == SymbolKind.Function && t > 0 && tokens[t - 1] == ops.Peek().Text;
          if (call)
            argCounts.Push(t + 1 < tokens.Count && tokens[t + 1] == ")" ? 0 : 1);
          ops.Push(new GH_ParserSymbol(SymbolKind.Constant, "("));
          expectOperand = true;
        }
        else if (token == ",")
        {
          PopUntilParenthesis(ops, output);
          if (argCounts.Count == 0)
            throw new FormatException("A comma outside a function call");
          argCounts.Push(argCounts.Pop() + 1);
          expectOperand = true;
        }
        else if (token == ")")
        {
          PopUntilParenthesis(ops, output);
          ops.Pop();
          if (ops.Count > 0 && ops.Peek().Kind == SymbolKind.Function)
            output.Enqueue(new GH_ParserSymbol(SymbolKind.Function, ops.Pop().Text, null, argCounts.Pop()));
          expectOperand = false;
        }
        else
        {
          bool unary = expectOperand;
          if (unary && token != "-" && token != "+" && token != "!")
            throw new FormatException("Operator " + token + " is missing its left operand");
          if (!unary && token == "!")
            throw new FormatException("Operator ! takes a single operand");
          int precedence = Precedence(token, unary);
          while (!unary && ops.Count > 0 && (ops.Peek().Kind == SymbolKind.Binary || ops.Peek().Kind == SymbolKind.Unary))
          {
            int top = Precedence(ops.Peek().Text, ops.Peek().Kind == SymbolKind.Unary);
            if (top > precedence || (top == precedence && token != "^"))
              output.Enqueue(ops.Pop());
            else
              break;
          }
          ops.Push(new GH_ParserSymbol(unary ? SymbolKind.Unary : SymbolKind.Binary, token));
          expectOperand = true;
        }
      }
      if (expectOperand)
        throw new FormatException("The expression ends without an operand");
      while (ops.Count > 0)
      {
        var op = ops.Pop();
        if (op.Kind == SymbolKind.Constant || op.Kind == SymbolKind.Function)
          throw new FormatException("Unbalanced parentheses");
        output.Enqueue(op);
      }
      return output;
    }

    private static void PopUntilParenthesis(Stack<GH_ParserSymbol> ops, Queue<GH_ParserSymbol> output)
    {
      while (ops.Count > 0 && ops.Peek().Kind != SymbolKind.Constant)
        output.Enqueue(ops.Pop());
      if (ops.Count == 0)
        throw new FormatException("Unbalanced parentheses");
    }

    private static GH_Variant ParseNumber(string token)
    {
      if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out int i))
        return new GH_Variant(i);
      if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
        return new GH_Variant(d);
      throw new FormatException("Invalid number " + token);
    }

    private static GH_Variant NamedConstant(string name)
    {
      switch (name.ToLowerInvariant())
      {
        case "pi": return new GH_Variant(Math.PI);
        case "e": return new GH_Variant(Math.E);
        case "true": return new GH_Variant(true);
        case "false": return new GH_Variant(false);
        default: return null;
      }
    }
    #endregion

    #region evaluation
    private static bool IsEmpty(GH_Variant v) => v.Type == GH_VariantType.None || v.Type == GH_VariantType.Null;

    private static GH_Variant Unary(string op, GH_Variant a)
    {
      if (IsEmpty(a))
        return GH_Variant.CreateNull();
      switch (op)
      {
        case "!": return new GH_Variant(a.ToDouble() == 0.0);
        case "+": return a;
        default:
          switch (a.Value)
          {
            case int i: return new GH_Variant(-i);
            case Vector3d v: return new GH_Variant(-v);
            default: return new GH_Variant(-a.ToDouble());
          }
      }
    }

    private static GH_Variant Binary(string op, GH_Variant a, GH_Variant b)
    {
      if (IsEmpty(a) || IsEmpty(b))
        return GH_Variant.CreateNull();
      if (op == "+" && (a.Type == GH_VariantType.String || b.Type == GH_VariantType.String))
        return new GH_Variant(a.ToString() + b.ToString());
      if (a.Type == GH_VariantType.String && b.Type == GH_VariantType.String)
        return Compare(op, string.CompareOrdinal((string)a.Value, (string)b.Value));
      if (a.Type == GH_VariantType.Point || a.Type == GH_VariantType.Vector || b.Type == GH_VariantType.Point || b.Type == GH_VariantType.Vector)
        return Spatial(op, a, b);

      if (a.Type == GH_VariantType.Integer && b.Type == GH_VariantType.Integer && (op == "+" || op == "-" || op == "*" || op == "%"))
      {
        long x = (int)a.Value, y = (int)b.Value;
        long r = op == "+" ? x + y : op == "-" ? x - y : op == "*" ? x * y : y == 0 ? 0 : x % y;
        if (op == "%" && y == 0)
          return new GH_Variant(double.NaN);
        if (r >= int.MinValue && r <= int.MaxValue)
          return new GH_Variant((int)r);
        return new GH_Variant((double)r);
      }

      double p = a.ToDouble(), q = b.ToDouble();
      switch (op)
      {
        case "+": return new GH_Variant(p + q);
        case "-": return new GH_Variant(p - q);
        case "*": return new GH_Variant(p * q);
        case "/": return new GH_Variant(p / q);
        case "%": return new GH_Variant(p % q);
        case "^": return new GH_Variant(Math.Pow(p, q));
        case "&": return new GH_Variant(p != 0.0 && q != 0.0);
        case "|": return new GH_Variant(p != 0.0 || q != 0.0);
        default: return Compare(op, p.CompareTo(q));
      }
    }

    private static GH_Variant Compare(string op, int order)
    {
      switch (op)
      {
        case "=": case "==": return new GH_Variant(order == 0);
        case "!=": case "<>": return new GH_Variant(order != 0);
        case "<": return new GH_Variant(order < 0);
        case ">": return new GH_Variant(order > 0);
        case "<=": return new GH_Variant(order <= 0);
        case ">=": return new GH_Variant(order >= 0);
        default: throw new InvalidOperationException("Operator " + op + " does not apply to these values");
      }
    }

    private static GH_Variant Spatial(string op, GH_Variant a, GH_Variant b)
    {
      var u = a.Value is Point3d ap ? new Vector3d(ap) : a.Value is Vector3d av ? av : Vector3d.Unset;
      var v = b.Value is Point3d bp ? new Vector3d(bp) : b.Value is Vector3d bv ? bv : Vector3d.Unset;
      bool pa = a.Type == GH_VariantType.Point, pb = b.Type == GH_VariantType.Point;
      switch (op)
      {
        case "+" when u.IsValid && v.IsValid: return Make(u + v, pa || pb);
        case "-" when u.IsValid && v.IsValid: return Make(u - v, pa && !pb);
        case "*" when u.IsValid && v.IsValid: return new GH_Variant(u * v);
        case "*" when u.IsValid: return Make(u * b.ToDouble(), pa);
        case "*" when v.IsValid: return Make(v * a.ToDouble(), pb);
        case "/" when u.IsValid && !v.IsValid: return Make(u / b.ToDouble(), pa);
        case "=": case "==": return new GH_Variant(u == v);
        case "!=": case "<>": return new GH_Variant(u != v);
        default: throw new InvalidOperationException("Operator " + op + " does not apply to points and vectors");
      }
    }

    private static GH_Variant Make(Vector3d value, bool point) => point ? new GH_Variant(new Point3d(value)) : new GH_Variant(value);

    private static GH_Variant Call(string name, GH_Variant[] args)
    {
      string key = name.ToLowerInvariant();
      if (key == "format")
      {
        if (args.Length == 0)
          throw new ArgumentException("Format needs a format text");
        return new GH_Variant(string.Format(CultureInfo.InvariantCulture, args[0].ToString(), args.Skip(1).Select(a => IsEmpty(a) ? null : a.Value).ToArray()));
      }
      if (args.Any(IsEmpty))
        return GH_Variant.CreateNull();
      var x = args.Select(a => a.ToDouble()).ToArray();
      void Need(int count)
      {
        if (x.Length != count)
          throw new ArgumentException(name + " takes " + count + " argument(s)");
      }
      switch (key)
      {
        case "sin": Need(1); return new GH_Variant(Math.Sin(x[0]));
        case "cos": Need(1); return new GH_Variant(Math.Cos(x[0]));
        case "tan": Need(1); return new GH_Variant(Math.Tan(x[0]));
        case "asin": Need(1); return new GH_Variant(Math.Asin(x[0]));
        case "acos": Need(1); return new GH_Variant(Math.Acos(x[0]));
        case "atan": return x.Length == 2 ? new GH_Variant(Math.Atan2(x[0], x[1])) : new GH_Variant(Math.Atan(x[0]));
        case "sqrt": Need(1); return new GH_Variant(Math.Sqrt(x[0]));
        case "abs": Need(1); return args[0].Type == GH_VariantType.Integer ? new GH_Variant(Math.Abs((int)args[0].Value)) : new GH_Variant(Math.Abs(x[0]));
        case "log": Need(1); return new GH_Variant(Math.Log10(x[0]));
        case "ln": Need(1); return new GH_Variant(Math.Log(x[0]));
        case "exp": Need(1); return new GH_Variant(Math.Exp(x[0]));
        case "floor": Need(1); return new GH_Variant(Math.Floor(x[0]));
        case "ceiling": Need(1); return new GH_Variant(Math.Ceiling(x[0]));
        case "round": return x.Length == 2 ? new GH_Variant(Math.Round(x[0], (int)x[1], MidpointRounding.AwayFromZero)) : new GH_Variant(Math.Round(x[0], MidpointRounding.AwayFromZero));
        case "sign": Need(1); return new GH_Variant(Math.Sign(x[0]));
        case "pow": Need(2); return new GH_Variant(Math.Pow(x[0], x[1]));
        case "min": return args[Array.IndexOf(x, x.Min())];
        case "max": return args[Array.IndexOf(x, x.Max())];
        // A function name not listed in this switch throws here, even where Grasshopper's parser
        // knows it, for instance hyperbolic functions such as Sinh.
        default: throw new MissingMethodException("Unknown function " + name);
      }
    }
    #endregion
  }
}
