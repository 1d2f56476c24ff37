/*
 * Turns user-typed expression text into an object that can be evaluated. It tries, in order, a
 * cache of earlier compilations, recognition of literals, named constants and bare variable names,
 * and finally compilation to C# in a generated assembly whose runtime type is instantiated. Every
 * expression wraps a runtime that lists the names it needs (Undeclareds) and produces a value from
 * a Resolver. Compiled runtimes are cached by exact user text under a shared lock, and in sandbox
 * mode each distinct text is put to the user once. Storage writes only the user text, and reading
 * rebuilds the expression through TryCreate.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper2.Doc;
using System.Numerics;
using Grasshopper2.Extensions;
using Eto.Forms;
using GrasshopperIO;
#endregion

namespace Grasshopper2.Expressions
{
  [IoId("00000000-1369-45e5-9517-944544f770d8")]
  public sealed class Expression : IStorable
  {
    #region Fields

    /// <summary>
    /// Exact user texts the user allowed or refused in sandbox mode, so each text is asked about at
    /// most once; WipeCaches does not clear these sets.
    /// </summary>
    static readonly HashSet<string> _sandBoxVerifiedExpressions = new HashSet<string>();
    static readonly HashSet<string> _sandBoxDisallowedExpressions = new HashSet<string>();

    #endregion

    #region Constructors

    /// <summary>
    /// All three values are required; expressions that are not compiled pass an empty string as
    /// compiler code.
    /// </summary>
    private Expression(string userCode, string compilerCode, IExpressionRuntime runtime)
    {
      Runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));
      UserCode = userCode ?? throw new ArgumentNullException(nameof(userCode));
      CompilerCode = compilerCode ?? throw new ArgumentNullException(nameof(compilerCode));
    }

    public static Expression Zero { get; } = new Expression("0.0", string.Empty, new ZeroRuntime());
    public static Expression Identity { get; } = new Expression("x", string.Empty, new IdentityRuntime());
    public static Expression NaN { get; } = new Expression("NaN", string.Empty, new NaNRuntime());

    public static Expression Constant(string code, object value)
    {
      // A null code is derived from the value, so Constant(null, 3.5) displays "3.5" and
      // Constant(null, null) displays "null".
      code ??= value == null ? "null" : value.ToString();
      return new Expression(code, string.Empty, new ConstantRuntime(value));
    }

    public static Expression Variable(string name)
    {
      // The display text keeps its spacing while the lookup name is trimmed, so " a " resolves the
      // variable "a".
      return new Expression(name, string.Empty, new VariableRuntime(name.Trim()));
    }

    public static Expression TryCreate(string userCode)
    {
      return TryCreate(userCode,out _);
    }

    public static Expression TryCreate(string userCode, out string message)
    {
      message = null;

      // A cache hit returns a new wrapper that shares the cached runtime and skips recognition and
      // compilation entirely.
      lock (Recollection.Lock) { if (Recall(userCode, out var recollection)) return new Expression(userCode, recollection.CompilerCode, recollection.Runtime); }

      try
      {
        // Simple recognition runs first, so numbers, constants and plain names never reach the
        // compiler and are never cached.
        if (CreateSimple(userCode) is Expression simple) return simple;
        if (CreateArithmetic(userCode) is Expression arithmetical) return arithmetical;

        // When the sandbox prompt is refused, runtime and compiledCode come back null, so the
        // constructor below throws and the catch returns null with that exception's message.
        CreateCompiled(userCode, out string compiledCode, out var runtime);
        if (runtime != null)
          Remember(userCode, compiledCode, runtime);

        return new Expression(userCode, compiledCode, runtime);
      }
      catch (Exception e)
      {
        // Every failure (empty text, parse, format, compile or missing runtime) ends here as a
        // null result with a message instead of an exception.
        message = e.Message;
        return null;
      }
    }

    static Expression CreateSimple(string userCode)
    {
      // Recognition uses the trimmed text but Constant receives the original, so " 42 " yields int
      // 42 displayed as " 42 ". Integers are tried before doubles, so "3" is an int, "3.0" a
      // double and "4.5e2" the double 450.
      string code = userCode.Trim();

      // Recognise integer constants.
      if (int.TryParse(code, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out int intValue))
        return Constant(userCode, intValue);

      // Recognise double constants.
      if (double.TryParse(code, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out double doubleValue))
        return Constant(userCode, doubleValue);

      // Recognise circular constants.
      if (string.Equals(code, "pi", StringComparison.OrdinalIgnoreCase) || string.Equals(code, "π", StringComparison.Ordinal))
        return Constant(userCode, Math.PI);
      // Latin spellings match case-insensitively and Greek ones exactly, so "2PI" yields about
      // 6.2832.
      if (string.Equals(code, "2pi", StringComparison.OrdinalIgnoreCase) || string.Equals(code, "2π", StringComparison.Ordinal))
        return Constant(userCode, 2.0 * Math.PI);
      // The long literal is rounded to the nearest double by the compiler.
      if (string.Equals(code, "phi", StringComparison.OrdinalIgnoreCase) || string.Equals(code, "φ", StringComparison.Ordinal) || string.Equals(code, "ɸ", StringComparison.Ordinal))
        return Constant(userCode, 1.6180339887498948482045868343656381177203091798057628621354486227052604628189024497);

      // Recognise simple variable names.
      if (Prose.IsVariableName(code, out _))
        return Variable(userCode);

      // Not enough information.
      return null;
    }

    /// <summary>
    /// Returns null, so anything not recognised as simple goes on to compilation.
    /// </summary>
    static Expression CreateArithmetic(string userCode)
    {
      return null;
    }

    static void CreateCompiled(string userCode, out string compiledCode, out IExpressionRuntime runtime)
    {
      // Blank text is rejected before any sandbox prompt appears.
      if (string.IsNullOrWhiteSpace(userCode)) throw new ArgumentException("Expression is syntactically empty.");
      if (Settings.SandBox)
      {
        // A previously refused text returns a null runtime without asking again.
        if (_sandBoxDisallowedExpressions.Contains(userCode))
        {
          compiledCode = null;
          runtime = null;
          return;
        }
        else if (!_sandBoxVerifiedExpressions.Contains(userCode))
        {
          // The prompt is run through the Eto application's Invoke, which waits for the answer;
          // the default button is No.
          DialogResult dialogResult = global::Eto.Forms.Application.Instance.Invoke(() =>
          {
            return MessageBox.Show("Expressions will not run in Sandbox mode without express permission. Do you wish to grant that permission in this particular case?" + Environment.NewLine + Environment.NewLine + userCode, "Expression Warning", MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.No);
          });

          // Only an explicit No refuses; any other result is recorded as permission.
          if (dialogResult == DialogResult.No)
          {
            _sandBoxDisallowedExpressions.Add(userCode);
            compiledCode = null;
            runtime = null;
            return;
          }
          else _sandBoxVerifiedExpressions.Add(userCode);
        }
      }

      // Parsing, formatting and compiling each rethrow as a titled MessageException, so the
      // caller's message states which stage failed.
      Microsoft.CodeAnalysis.SyntaxTree SyntaxTree;
      try
      {
        SyntaxTree = ExpressionCs.CSharpifySyntax(userCode);
      }
      catch (Exception ex)
      {
        throw new MessageException("Parsing Failure", $"Expression could not be parsed: {ex.Message}", ex);
      }

      try
      {
        // The text of the rewritten syntax tree becomes CompilerCode, which GetHashCode relies on.
        compiledCode = SyntaxTree.ToString();
      }
      catch (Exception ex)
      {
        throw new MessageException("Formatting Failure", $"Expression could not be formatted: {ex.Message}", ex);
      }

      System.Reflection.Assembly assembly;

      try
      {
        assembly = ExpressionCs.CompileCode(SyntaxTree);
      }
      catch (Exception ex)
      {
        // A CompilationException message is passed on unchanged; other exceptions get an
        // explanatory prefix.
        if (ex is CompilationException) throw new MessageException("Compilation Failure", ex.Message, ex);
        else throw new MessageException("Compilation Failure", $"Expression could not be compiled: {ex.Message}", ex);
      }

      runtime = null;
      // The first exported type that implements IExpressionRuntime is created through its
      // parameterless constructor, and the search stops there.
      var types = assembly.GetExportedTypes();
      foreach (var type in types)
      {
        if (type.IsKindOf(typeof(IExpressionRuntime)))
        {
          runtime = Activator.CreateInstance(type) as IExpressionRuntime;
          break;
        }
      }
      if (runtime == null)
      {
        throw new MessageException("Runtime Failure", "Compiled expression could not be found in assembly.", null);
      }
    }

    #endregion

    #region Recollection

    class Recollection
    {
      public static readonly object Lock = new object();
      /// <summary>
      /// Keys are compared ordinally, so texts differing only in case or whitespace are cached
      /// separately.
      /// </summary>
      public static readonly Dictionary<string, Recollection> Table = new Dictionary<string, Recollection>(new CodeEqualityComparer());

      public string CompilerCode;
      public IExpressionRuntime Runtime;

      sealed class CodeEqualityComparer : IEqualityComparer<string>
      {
        public bool Equals(string x, string y) { return string.Equals(x, y, StringComparison.Ordinal); }
        public int GetHashCode(string obj) { return obj.GetHashCode(); }
      }
    }

    static bool Recall(string userCode, out Recollection recollection)
    {
      return Recollection.Table.TryGetValue(userCode, out recollection);
    }

    /// <summary>
    /// The first entry for a text wins; a second compilation of the same text is discarded rather
    /// than replacing it.
    /// </summary>
    static void Remember(string userCode, string compilerCode, IExpressionRuntime runtime)
    {
      lock (Recollection.Lock)
      {
        if (!Recollection.Table.ContainsKey(userCode))
          Recollection.Table.Add(userCode, new Recollection { CompilerCode = compilerCode, Runtime = runtime });
      }
    }

    /// <summary>
    /// Existing Expression instances keep the runtimes they already hold; only later TryCreate
    /// calls recompile.
    /// </summary>
    internal static void WipeCaches()
    {
      lock (Recollection.Lock)
        Recollection.Table.Clear();
    }

    #endregion

    #region Properties

    public string UserCode { get; }
    public string CompilerCode { get; }
    IExpressionRuntime Runtime { get; }

    public IEnumerable<string> Undeclareds => Runtime.Undeclareds;

    /// <summary>
    /// Returns true as soon as one needed name is not in ignoreList (ordinal match). With
    /// Undeclareds {x, y}, ignoring "x" gives true, ignoring both gives false, and no undeclareds
    /// gives false.
    /// </summary>
    public bool HasUndeclareds(params string[] ignoreList)
    {
      foreach (string undeclared in Undeclareds)
      {
        bool ignored = false;
        for (int k = 0; k < ignoreList.Length; ++k)
          if (string.Equals(undeclared, ignoreList[k], StringComparison.Ordinal)) { ignored = true; break; }
        if (!ignored) return true; // At least one undeclared variable was not ignored
      }
      return false; // All undeclared variables were ignored
    }

    #endregion

    #region Overrides

    public override string ToString()
    {
      // Only the Environment.NewLine sequence is replaced with ¶, which keeps the display on one
      // line.
      return UserCode.Replace(Environment.NewLine, "¶");
    }

    public override int GetHashCode()
    {
      // Uncompiled expressions all have empty compiler code, so they share a hash value.
      return CompilerCode.GetHashCode();
    }

    #endregion

    #region Evaluation

    public object Evaluate()
    {
      return Evaluate(Resolver.Empty);
    }

    public object Evaluate(Resolver resolver)
    {
      // A null resolver is treated as an empty one rather than passed to the runtime.
      resolver ??= Resolver.Empty;

      object value = Runtime.Process(resolver);
      // BigInteger results go through the Simplify extension; every other value is returned as
      // produced.
      if (value is BigInteger bigInt) return bigInt.Simplify();
      return value;
    }

    public object EvaluateSafe()
    {
      return EvaluateSafe(Resolver.Empty);
    }

    public object EvaluateSafe(Resolver resolver)
    {
      try
      {
        return Evaluate(resolver);
      }
      catch (Exception ex)
      {
        // Errors come back as a string value starting with "error: ", so callers cannot tell them
        // apart from a string result by type alone.
        return "error: " + ex.Message;
      }
    }

    #endregion

    #region IO

    /// <summary>
    /// Deserialization goes through TryCreate, so it benefits from the cache and the sandbox
    /// prompt. If creation fails, the stored text is kept with a runtime that yields 0.0, so the
    /// document still loads.
    /// </summary>
    public Expression(IReader reader)
    {
      string userCode = reader.String("UserCode");
      var expression = TryCreate(userCode);
      if (expression == null)
      {
        Runtime = new ZeroRuntime();
        UserCode = userCode;
        CompilerCode = string.Empty;
      }
      else
      {
        Runtime = expression.Runtime;
        UserCode = expression.UserCode;
        CompilerCode = expression.CompilerCode;
      }
    }

    void IStorable.Store(IWriter writer)
    {
      writer.String("UserCode", UserCode);
    }

    #endregion

    #region Inner Classes

    sealed class ZeroRuntime : IExpressionRuntime
    {
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield break; } }
      object IExpressionRuntime.Process(Resolver resolver)
      {
        return 0.0;
      }
    }

    sealed class IdentityRuntime : IExpressionRuntime
    {
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield return "x"; } }
      object IExpressionRuntime.Process(Resolver resolver)
      {
        // Identity reads only the name "x" from the resolver, matching its single undeclared name.
        return resolver["x"];
      }
    }

    sealed class ConstantRuntime : IExpressionRuntime
    {
      private readonly object _constant;
      public ConstantRuntime(object value) { _constant = value; }
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield break; } }
      object IExpressionRuntime.Process(Resolver resolver) { return _constant; }
    }

    sealed class VariableRuntime : IExpressionRuntime
    {
      private readonly string _name;
      /// <summary>
      /// A null name is rejected here; Variable has already trimmed it.
      /// </summary>
      public VariableRuntime(string name) { _name = name ?? throw new ArgumentNullException(nameof(name)); }
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield return _name; } }
      object IExpressionRuntime.Process(Resolver resolver) { return resolver[_name]; }
    }

    sealed class NaNRuntime : IExpressionRuntime
    {
      IEnumerable<string> IExpressionRuntime.Undeclareds { get { yield break; } }
      object IExpressionRuntime.Process(Resolver resolver) { return double.NaN; }
    }


    #endregion
  }
}
