using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using GrasshopperIO;
using System.Numerics;
using System.Reflection;
using Eto.Forms;
using Microsoft.VisualBasic;
using Grasshopper.Extensions;

namespace Grasshopper.Expressions
{
  /// <summary>
  /// Expressions in Grasshopper are essentially wrappers around symbols that can
  /// be compiled or simplified into lambdas. The library can numerically evaluate
  /// trees of expression terms or simplify them into a concise equivalent
  /// expression. Expression are immutbale for all intents and purposes.
  /// </summary>
  [IoId("00000000-1369-45e5-9517-944544f770d8")]
  public sealed class Expression : IStorable
  {

    #region (sandboxable) Compiling

    private static readonly HashSet<string> _sandBoxVerifiedExpressions = new HashSet<string>();
    private static readonly HashSet<string> _sandBoxDisallowedExpressions = new HashSet<string>();

    private static void CreateCompiled(string userCode, out string compiledCode, out IExpressionRuntime runtime)
    {
      if (string.IsNullOrWhiteSpace(userCode))
        throw new ArgumentException("Expression is syntactically empty.");

      // Only code longer than 8 characters is gated by the sandbox, so short code is compiled
      // without asking.
      if (Settings.SandBox && userCode.Length > 8)
      {
        // A refusal is remembered for the session, so the same code is not asked about again and
        // gets a null runtime straight away.
        if (_sandBoxDisallowedExpressions.Contains(userCode))
        {
          compiledCode = null;
          runtime = null;
          return;
        }

        if (!_sandBoxVerifiedExpressions.Contains(userCode))
        {
          // The dialog runs through Application.Instance.Invoke so it is shown on the UI thread,
          // and it defaults to No.
          if(Application.Instance.Invoke(() => MessageBox.Show("Expressions will not run in Sandbox mode without express permission. Do you wish to grant that permission in this particular case?"
            + Environment.NewLine + Environment.NewLine
            + userCode, "Expression Warning", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No)) == DialogResult.No)
          {
            // A null runtime makes the Expression constructor throw, so TryCreate returns null and
            // reports that exception's message.
            _sandBoxDisallowedExpressions.Add(userCode);
            compiledCode = null;
            runtime = null;
            return;
          }
            
          // An approval is also remembered per exact code string, so the prompt appears at most
          // once for each code.
          _sandBoxVerifiedExpressions.Add(userCode);
        }
      }

      Microsoft.CodeAnalysis.SyntaxTree tree;
      // Each stage wraps its failure with the stage name and keeps the original as the inner
      // exception.
      try
      {
        tree = ExpressionCs.CSharpifySyntax(userCode);
      }
      catch (Exception e)
      {
        throw new Exception("Expression could not be parsed: " + e.Message, e);
      }

      try
      {
        compiledCode = tree.ToString();
      }
      catch (Exception e)
      {
        throw new Exception("Expression could not be formatted: " + e.Message, e);
      }

      Assembly assembly;
      try
      {
        assembly = ExpressionCs.CompileCode(tree);
      }
      catch (Exception e)
      {
        throw new Exception("Expression could not be compiled: " + e.Message, e);
      }

      runtime = null;
      // The first exported type that implements IExpressionRuntime is used, and it needs a public
      // parameterless constructor.
      foreach (var type in assembly.GetExportedTypes())
      {
        if (type.IsKindOf(typeof(IExpressionRuntime)))
        {
          runtime = Activator.CreateInstance(type) as IExpressionRuntime;
          break;
        }
      }
      if (runtime is null) throw new Exception("Compiled expression could not be found in assembly.");
    }

    #endregion (sandboxable) Compiling

    #region static members

    /// <summary>
    /// The built-in expressions bypass the compiler and the sandbox, so their CompilerCode is
    /// empty.
    /// </summary>
    public static Expression Zero { get; } = new Expression("0.0", string.Empty, new ZeroRuntime());

    private sealed class ZeroRuntime : IExpressionRuntime
    {
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield break; } }
      object IExpressionRuntime.Process(Resolver resolver) => 0.0;
    }

    public static Expression Identity { get; } = new Expression("x", string.Empty, new IdentityRuntime());

    private sealed class IdentityRuntime : IExpressionRuntime
    {
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield return "x"; } }
      object IExpressionRuntime.Process(Resolver resolver) => resolver["x"];
    }

    public static Expression NaN { get; } = new Expression("NaN", string.Empty, new NaNRuntime());

    private sealed class NaNRuntime : IExpressionRuntime
    {
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield break; } }
      object IExpressionRuntime.Process(Resolver resolver) => double.NaN;
    }

    /// <summary>
    /// Compile a constant expression
    /// </summary>
    public static Expression Constant(string code, object value)
    {
      if (code is null)
      {
        if(value is null)
        {
          code = "null";
        }
        else
        {
          // With no code given, the display text comes from the value, for example "null" for a
          // null value.
          code = value.ToString();
        }
      }

      return new Expression
        (
          code, // UserCode
          string.Empty, // CompilerCode
          new ConstantRuntime(value) // runtime
        );
    }

    /// <summary>
    /// Internal runtime for a constant expression. There is no need to 
    /// resolve anything since the expression consists of only a constant value.
    /// </summary>
    private sealed class ConstantRuntime : IExpressionRuntime
    {
      private readonly object _constant;
      public ConstantRuntime(object value)
      {
        _constant = value;
      }

      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield break; } }

      object IExpressionRuntime.Process(Resolver resolver) => _constant;
    }

    /// <summary>
    /// Compile a variable expression
    /// </summary>
    public static Expression Variable(string name)
    {
      return new Expression
        (
          name, // UserCode
          string.Empty, // CompilerCode
          new VariableRuntime(name.Trim()) // runtime
        );
    }

    /// <summary>
    /// Internal runtime for a variable expression. The variable name/value is only resolved
    /// when the expression is called to be evaluated.
    /// </summary>
    private sealed class VariableRuntime : IExpressionRuntime
    {
      private readonly string _name;
      public VariableRuntime(string name)
      {
        _name = name ?? throw new ArgumentNullException(nameof(name));
      }

      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield return _name; } }

      /// <summary>
      /// The name is resolved on every evaluation, so the resolver must supply it each time.
      /// </summary>
      object IExpressionRuntime.Process(Resolver resolver) => resolver[_name];
    }

    #endregion (sandboxable) Static Members

    #region Construction

    private Expression(string userCode, string compilerCode, IExpressionRuntime runtime)
    {
      Runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
      UserCode = userCode ?? throw new ArgumentNullException(nameof(userCode));
      CompilerCode = compilerCode ?? throw new ArgumentNullException(nameof(compilerCode));
    }

    /// <summary>
    /// Try to create an expression from user code.
    /// </summary>
    public static Expression TryCreate(string userCode)
    {
      return TryCreate(userCode, out _);
    }

    /// <summary>
    /// Try to create an expression from user code.
    /// </summary>
    /// <param name="userCode"></param>
    /// <param name="message">Any compilation errors</param>
    public static Expression TryCreate(string userCode, out string message)
    {
      message = null;

      // The lock is held only for the lookup, and compiling happens outside it.
      lock (Recollection.Lock)
      {
        var remembered = Recall(userCode);
        // A cache hit shares the cached runtime instance and keeps the caller's own user code.
        if (!(remembered is null)) return new Expression(userCode, remembered.CompilerCode, remembered.Runtime);
      }

      try
      {
        // Constants and names are tried before compiling, so they never reach the C# compiler, the
        // sandbox prompt or the cache.
        var simpleConstantOrVariable = CreateSimple(userCode);
        if (!(simpleConstantOrVariable is null)) return simpleConstantOrVariable;

        var arithmeticResult = CreateArithmetic(userCode);
        if (!(arithmeticResult is null)) return arithmeticResult;

        CreateCompiled(userCode, out string compiledCode, out var runtime);
        if (!(runtime is null))
          Remember(userCode, compiledCode, runtime);

        return new Expression(userCode, compiledCode, runtime);
      }
      catch (Exception ex)
      {
        message = ex.Message;
        return null;
      }
    }

    /// <summary>
    /// Tests if the user code contains a simple variable or constant which can be wrapped up
    /// as an expression without calling C# or the optimizer.
    /// </summary>
    private static Expression CreateSimple(string userCode)
    {
      string test = userCode.Trim();

      // Integers are tried first, so "3" becomes an int constant and "3.0" becomes a double.
      if (int.TryParse(test, out int i)) return Constant(userCode, i);
      if (double.TryParse(test, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return Constant(userCode, d);

      // "i" is matched case-sensitively, while "pi" and "phi" accept any casing.
      if (string.Equals(test, "i", StringComparison.Ordinal)) return Constant(userCode, Complex.ImaginaryOne);
      if (string.Equals(test, "pi", StringComparison.OrdinalIgnoreCase)) return Constant(userCode, Math.PI);
      if (string.Equals(test, "phi", StringComparison.OrdinalIgnoreCase)) return Constant(userCode, 1.618033988749894848204586834);

      // UserCode keeps the untrimmed text, and only the runtime's variable name is trimmed.
      if (Prose.IsVariableName(test, out _)) return Variable(userCode);

      return null;
    }

    /// <summary>
    /// Tests if the user code contains simple arithmetic which can be evaluated
    /// at assembly time without involving the C# compiler
    /// </summary>
    private static Expression CreateArithmetic(string userCode)
    {
      return null;
    }

    #endregion

    #region Simple Caching (sandboxable)

    private class Recollection
    {
      /// <summary>
      /// Compares user code by case-sensitive ordinal equality.
      /// </summary>
      private sealed class CodeEqualityComparer : IEqualityComparer<string>
      {
        public bool Equals(string x, string y) => string.Equals(x, y, StringComparison.Ordinal);
        /// <summary>
        /// The default string hash is ordinal, which keeps it consistent with the ordinal Equals
        /// above.
        /// </summary>
        public int GetHashCode(string obj) => obj.GetHashCode();
      }

      public static readonly object Lock = new object();
      public static readonly Dictionary<string, Recollection> Table = new Dictionary<string, Recollection>
        (
          new CodeEqualityComparer()
        );

      public string CompilerCode;
      public IExpressionRuntime Runtime;
    }

    /// <summary>
    /// Retrieve a compiled version of the user code from the cache.
    /// </summary>
    private static Recollection Recall(string userCode)
    {
      Recollection recollection;
      // Callers must hold Recollection.Lock, because the table is not thread-safe on its own.
      Recollection.Table.TryGetValue(userCode, out recollection);
      return recollection;
    }

    /// <summary>
    /// Cache a compiled version of the user code for future use.
    /// </summary>
    private static void Remember(string userCode, string compilerCode, IExpressionRuntime runtime)
    {
      lock (Recollection.Lock)
      {
        // If two threads compile the same code, the first entry stored wins and the later runtime
        // is not cached.
        if (!Recollection.Table.ContainsKey(userCode))
          Recollection.Table.Add(userCode, new Recollection() { CompilerCode = compilerCode, Runtime = runtime });
      }
    }

    /// <summary>
    /// Frees up space in the cache by forgetting every expression.
    /// </summary>
    internal static void WipeCaches()
    {
      // Only compiled runtimes are dropped, and the sandbox approval and refusal sets are kept.
      lock (Recollection.Lock)
        Recollection.Table.Clear();
    }

    #endregion

    #region Public Interface

    /// <summary>
    /// The code written by the user
    /// </summary>
    public string UserCode { get; }

    /// <summary>
    /// The C# code automatically generated and passed to the C# compiler
    /// </summary>
    public string CompilerCode { get; }

    /// <summary>
    /// The internal runtime representation of the expression.
    /// </summary>
    private IExpressionRuntime Runtime { get; }

    /// <summary>
    /// Returns every undefined (alpha leading) variable name in the expression
    /// </summary>
    public IEnumerable<string> Undeclareds
    {
      get { return Runtime.Undeclareds; }
    }

    /// <summary>
    /// This returns true on the first undeclared name that is not in ignoreList, compared
    /// ordinally. With no undeclared names it returns false.
    /// </summary>
    public bool HasUndeclareds(params string[] ignoreList)
    {
      foreach (var und in Undeclareds)
      {
        bool ignore = false;

        for (int i = 0; i < ignoreList.Length; i++)
        {
          var ignoreName = ignoreList[i];
          if (string.Equals(und, ignoreName, StringComparison.Ordinal))
          {
            ignore = true;
            break;
          }
        }

        if (!ignore) return true;
      }

      return false;
    }

    /// <inheritdoc /> <summary/>
    public override string ToString() => UserCode.Replace(Environment.NewLine, "¶");

    /// <summary>
    /// Every constant, variable and built-in expression has an empty CompilerCode, so they all
    /// share one hash.
    /// </summary>
    public override int GetHashCode() => CompilerCode.GetHashCode();

    /// <summary/>
    public object Evaluate() => Evaluate(Resolver.Empty);

    /// <summary>
    /// Calculate the expression for given input.
    /// </summary>
    public object Evaluate(Resolver resolver)
    {
      if (resolver is null) resolver = Resolver.Empty;

      var result = Runtime.Process(resolver);
      // BigInteger results are passed through Simplify before they are returned.
      if (result is BigInteger BI) return BI.Simplify();

      return result;
    }

    /// <summary/>
    public object EvaluateSafe() => EvaluateSafe(Resolver.Empty);

    /// <summary>
    /// Calculate the expression for given input, trapping any compiling errors.
    /// </summary>
    public object EvaluateSafe(Resolver resolver)
    {
      try
      {
        return Evaluate(resolver);
      }
      catch(Exception e)
      {
        // Failures come back as a string result rather than an exception, so callers must check
        // the result type.
        return "error: " + e.Message;
      }
    }
    #endregion

    #region Reading and Writing
    /// <summary/>
    public Expression(IReader reader)
    {
      var userCode = reader.String("UserCode");
      // Only the user code is stored, so reading recompiles it, which may hit the cache or raise
      // the sandbox prompt.
      var reinstatedExpression = TryCreate(userCode);

      // couldn't bring it back for some reason -- punt
      if (reinstatedExpression is null)
      {
        // When recompiling fails, the text is kept so it saves again unchanged, and evaluating it
        // yields 0.0.
        Runtime = new ZeroRuntime();
        UserCode = userCode;
        CompilerCode = string.Empty;
        return;
      }

      // we could bring it back!
      Runtime = reinstatedExpression.Runtime;
      UserCode = reinstatedExpression.UserCode;
      CompilerCode = reinstatedExpression.CompilerCode;
    }

    void IStorable.Store(IWriter writer)
    {
      writer.String("UserCode", UserCode);
    }

    #endregion
  }
}
