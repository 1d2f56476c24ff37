/*
 * Answers editor requests for IronPython code: diagnostics, signature help and member completion.
 * Diagnostics come from compiling the text with the runtime's script engine, without running it,
 * then adding package-spec diagnostics. Signature help and completion evaluate an expression by
 * running it in one shared IronPythonCode and RunContext, which hand the value back through the
 * "__pylspobj__" output. The signature or member list is then built from that object's kind, its
 * doc string or its code object. The None instance has no runtime, so Diagnose and
 * CompleteSignature return empty results and GetLibrary throws.
 */
using IronPython.Runtime;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Microsoft.Scripting.Actions;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.IronPython2.Diagnostics;
using Rhino.Runtime.Code.Languages.IronPython2.EditorLibs;
using Rhino.Runtime.Code.Runtime;
using Rhino.Runtime.Code.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public partial class IronPythonLanguageServer : PythonLangugeSupport<IronPythonCode>
  {
    /// <summary>
    /// Built with the parameterless constructor, so the runtime, code, run context and help fields
    /// stay null and Syntax is unset.
    /// </summary>
    public static IronPythonLanguageServer None { get; } = new IronPythonLanguageServer();

    /// <summary>
    /// Lazily captures the text from the first '(' up to the next ')', for example "int x, str y"
    /// from "Foo(int x, str y)". At least one character is required, so "f()" does not match.
    /// </summary>
    protected static readonly Regex s_paramsFinder = new Regex(@"\((?<params>.+?)\)");

    /// <summary>
    /// Passed to LanguageSyntax in the constructor, which mixes Python keywords and built-in names
    /// into one list.
    /// </summary>
    public static string[] Keywords { get; } = new[]
    {
      // http://docs.python.org/2/reference/lexical_analysis.html
      "and", "as", "assert", "break", "class",
      "continue", "def", "del", "elif", "else", "except",
      "False", "finally", "for", "from", "global", "if",
      "import", "in", "is", "lambda", "None", "nonlocal", "not", "or",
      "pass", "raise", "return", "True", "try", "while", "with", "yield",
      // builtins
      "abs", "divmod", "input", "open", "staticmethod", "all",
      "enumerate", "int", "ord", "str", "any", "eval", "isinstance",
      "pow", "sum", "basestring", "execfile", "issubclass", "print",
      "super", "bin", "file", "iter", "property", "tuple", "bool",
      "filter", "len", "range", "type", "bytearray", "float", "list",
      "raw_input", "unichr", "callable", "format", "locals", "reduce",
      "unicode", "chr", "frozenset", "long", "reload", "vars", "classmethod",
      "getattr", "map", "repr", "xrange", "cmp", "globals", "max",
      "reversed", "zip", "compile", "hasattr", "memoryview", "round",
      "__import__", "complex", "hash", "min", "set", "delattr", "help",
      "next", "setattr", "dict", "hex", "object", "slice", "dir", "id",
      "oct", "sorted"
    };


    /// <summary>
    /// Null only for the None instance; the public entry points check this field before doing any
    /// work.
    /// </summary>
    protected readonly IronPythonRuntime m_runtime;
    /// <summary>
    /// Scratch code object reused by every TryEvaluate call, which replaces its text each time.
    /// </summary>
    protected readonly IronPythonCode m_code;
    protected readonly RunContext m_runContext;
    protected readonly IronPythonHelp m_ironpythonHelp;

    public override SupportCapabilities Capabilities {
      get;
    }

    IronPythonLanguageServer() { }

    public IronPythonLanguageServer(IronPythonRuntime runtime, PythonLanguageSupportConfigs configs)
      : base(configs)
    {
      // Each evaluation runs without saving, debug logging, caching, undo recording or automatic
      // parameter application, so no results or document changes are kept between runs.
      m_runContext = new RunContext(saveDocument: false, createDebugLog: false)
      {
              CachePolicy = CachePolicy.None,
              RecordDocumentUndo = false,
              AutoApplyParams = false
      };
      // Declares the output slot so that TryEvaluate can read the evaluated value back after the
      // run.
      m_runContext.Outputs["__pylspobj__"] = null;

      Capabilities = SupportCapabilities.Diagnostics | SupportCapabilities.Completion;
      Syntax = new LanguageSyntax(Keywords);

      m_runtime = runtime;
      m_code = (IronPythonCode)runtime.Language.CreateCode();
      // Names the same variable as the run context's output slot, so running m_code exports its
      // value.
      m_code.Outputs.Add("__pylspobj__");

      m_ironpythonHelp = new IronPythonHelp(m_runtime);
    }

    public override EditorLibrary GetLibrary()
    {
      EnsureReady();
      return m_ironpythonHelp;
    }

    public override EditorLibrary GetLibrary(string libraryName)
    {
      EnsureReady();
      // A new help object is created on every call instead of being cached.
      return new IronPythonModuleHelp(m_runtime, libraryName);
    }


    public override LanguageSyntax Syntax {
      get;
    }

    public override IEnumerable<Diagnostic> Diagnose(SupportRequest request, IronPythonCode code, DiagnoseOptions options)
    {
      if(m_runtime == null)
      {
        return Enumerable.Empty<Diagnostic>();
      }

      DiagnosticSeverityFilter diagFilter = new DiagnosticSeverityFilter(options);
      DiagnosticsCollector collector = new DiagnosticsCollector(code.Uri);

      var text = (string)code.Text;
      // SourceCodeKind.File parses the text as a whole module, and the URI gives diagnostics their
      // document path.
      var source = m_runtime.ScriptEngine.CreateScriptSourceFromString(text, code.Uri.AbsoluteUri, SourceCodeKind.File);
      // Compiles only and never executes, reporting parse and compile errors to the collector.
      source.Compile(collector);

      // The HashSet drops duplicate diagnostics before package-spec diagnostics are merged in.
      HashSet<Diagnostic> diagnostics = collector
        .Where(d => diagFilter.Matches(d))
        .ToHashSet();

      var packageResult = code.Text.QueryPackageSpecs();
      if(packageResult.Diagnostics.Any())
      {
        diagnostics.UnionWith(packageResult.Diagnostics);
      }

      return diagnostics;
    }

    public override IEnumerable<SignatureInfo> CompleteSignature(SupportRequest request, IronPythonCode code, int position, CompleteSignatureOptions options)
    {
      if (m_runtime == null)
      {
        return Enumerable.Empty<SignatureInfo>();
      }

      var text = (string)code.Text;
      // Signature help is attempted only when the position is judged to be inside a call's
      // arguments; otherwise the result is empty.
      if (TryGetFunctionArgument(text, position, out int tokenIndex, out int paramIndex))
      {
        var results = new List<SignatureInfo>();

        if (TryCreateEvaluateSource(
              text,
              tokenIndex + 1,
              out string evalToken,
              out string pyCode))
        {
          // A failed or null evaluation still returns the empty list created above.
          if (TryEvaluate(request, code, pyCode, evalToken, out object pyObj)
              && pyObj != null)
          {
            // The object's kind sets the signature source: a type's doc string, each overload of a
            // builtin, or a Python function's code object. Other objects add nothing.
            if (pyObj is PythonType)
            {
              PythonType pyType = (PythonType)pyObj;
              results.AddRange(GetConstructorSignatures(pyType, paramIndex));
            }
            else if (pyObj is BuiltinFunction)
            {
              BuiltinFunction builtinFunc = (BuiltinFunction)pyObj;
              results.AddRange(GetFunctionSignatureInfo(builtinFunc, paramIndex));
            }
            else if (pyObj is PythonFunction)
            {
              PythonFunction pythonFunc = (PythonFunction)pyObj;
              results.AddRange(GetFunctionSignatureInfo(pythonFunc, paramIndex));
            }
          }
        }

        return results;
      }

      return Enumerable.Empty<SignatureInfo>();
    }

    protected override bool TryEvaluate<T>(SupportRequest request, IronPythonCode code, string text, string token, out T value)
    {
      value = default(T);

      // Appends an assignment to the caller's text, for example "import math" with token "math.pi"
      // becomes "import math" then "__pylspobj__=math.pi" on the next line.
      StringBuilder code0 = new StringBuilder();
      code0.AppendLine(text);
      code0.Append("__pylspobj__");
      code0.Append('=');
      code0.Append(token);

      try
      {
        m_code.Text.Set(code0.ToString());
        // If the request does not complete the invocation, the result is false and the output is
        // not read.
        if (request.TryInvoke(() => m_code.Run(m_runContext)))
        {
          return m_runContext.Outputs.TryGet("__pylspobj__", out value);
        }

        return false;
      }
      catch (Exception e)
      {
        // Any exception is logged and turned into a false result, so editor features fail quietly.
        RhinoCode.Logger.Error("Error parsing python autocompletes | " + e.Message + "\n");
      }

      return false;
    }

    protected override bool TryEvaluate<T>(SupportRequest request, IronPythonCode code, string text, string token, out IEnumerable<T> values)
    {
      values = null;

      if (TryEvaluate(request, code, text, token, out object obj))
      {
        List<T> items = new List<T>();
        // Only tuple results are unpacked, and elements that are not T are skipped. Any other
        // successful result yields an empty array with true.
        if (obj is PythonTuple)
        {
          var pyTuple = (PythonTuple)obj;
          object next;
          for (int i = 0; i < pyTuple.Count; ++i)
          {
            next = pyTuple[i];
            if (next is T)
            {
              items.Add((T)next);
            }
          }
        }

        values = items.ToArray();
        return true;
      }

      return false;
    }

    protected override IEnumerable<CompletionInfo> CompleteMembers(SupportRequest request, IronPythonCode code, object obj)
    {
      NamespaceTracker nsTracker;
      PythonModule pyMod;
      IPythonMembersList pyMembers;
      IPythonObject pyMembersObj;

      // The first matching check wins, so namespaces are tested before modules, member lists and
      // plain objects.
      if ((nsTracker = obj as NamespaceTracker) != null)
      {
        // Evaluated lazily, so each member is looked up only when the caller enumerates the
        // completions. A failed lookup keeps the Module kind.
        return nsTracker.Keys.Select(k =>
        {
          CompletionKind kind = CompletionKind.Module;
          try
          {
            if (nsTracker[k] is object member && TryGetCompletionKind(member, out var memberKind))
            {
              kind = memberKind;
            }
          }
          catch { }

          return new CompletionInfo(k, kind);
        });
      }

      if ((pyMod = obj as PythonModule) != null)
      {
        PythonDictionary dict = pyMod.Get__dict__();
        // A module-level "__complete__" list replaces the module's dictionary as the completion
        // source, and only its string entries are kept.
        if (dict.TryGetValue("__complete__", out object completeObj))
        {
          if (completeObj is PythonList completeList)
          {
            return completeList
              .OfType<string>()
              .Select(m => new CompletionInfo(m, CompletionKind.Module));
          }
        }

        return GetMembers(dict);
      }

      if ((pyMembers = obj as IPythonMembersList) != null)
      {
        return pyMembers.GetMemberNames().Select(m =>
        {
          CompletionKind kind = CompletionKind.Variable;
          try
          {
            // Indexed dynamically because member values are read through the runtime's binder. Any
            // failure leaves the kind as Variable.
            object memberValue = ((dynamic)pyMembers)[m];
            if (memberValue != null)
            {
              Type memberType = memberValue.GetType();
              // Enums are tested before IsValueType because enum types are also value types.
              if (memberType.IsEnum)
              {
                kind = CompletionKind.Enum;
              }
              else if (memberType.IsValueType)
              {
                kind = CompletionKind.Value;
              }
              else if (TryGetCompletionKind(memberValue, out CompletionKind memberKind))
              {
                kind = memberKind;
              }
            }
          }
          catch { }

          return new CompletionInfo(m, kind);
        });
      }

      if ((pyMembersObj = obj as IPythonObject) != null)
      {
        return GetMembers(pyMembersObj.Dict);
      }

      return base.CompleteMembers(request, code, obj);
    }

    /// <summary>
    /// Returns false for values it does not recognise, so callers keep their own default kind.
    /// </summary>
    protected static bool TryGetCompletionKind(object pyObj, out CompletionKind kind)
    {
      kind = default;

      TypeTracker pyType;
      if((pyType = pyObj as TypeTracker) != null)
      {
        // Enum is tested first for the same reason as above, and any non-value type is reported as
        // TypeParameter.
        if(pyType.Type.IsEnum)
        {
          kind = CompletionKind.Enum;
        }
        else if(pyType.Type.IsValueType)
        {
          kind = CompletionKind.Value;
        }
        else
        {
          kind = CompletionKind.TypeParameter;
        }
        return true;
      }

      if(pyObj is PythonFunction || pyObj is BuiltinFunction)
      {
        kind = CompletionKind.Function;
        return true;
      }

      // Bound methods and builtin method descriptors are reported as variables, not functions.
      if(pyObj is Method || pyObj is BuiltinMethodDescriptor)
      {
        kind = CompletionKind.Variable;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Yields lazily. Entries that are not key/value tuples, names starting with "_", and types or
    /// namespaces are all skipped.
    /// </summary>
    protected static IEnumerable<CompletionInfo> GetMembers(PythonDictionary dict)
    {
      var kvps = dict.items().ToList();
      for(int i = 0; i < kvps.Count; ++i)
      {
        if(kvps[i] is PythonTuple kvp && kvp.Count > 1)
        {
          string k = kvp[0].ToString();
          if (k.StartsWith("_"))//python private
            continue;

          var value = kvp[1];
          if(value is PythonModule)
          {
            yield return new CompletionInfo(k, CompletionKind.Module);
          }
          else if(value is PythonType || value is NamespaceTracker)//types
          {
            continue;
          }
          else
          {
            yield return new CompletionInfo(k, CompletionKind.Variable);
          }
        }
      }
    }

    private void EnsureReady()
    {
      if (m_runtime == null)
      {
        throw new LanguageException("Failed creating IronPython library, possibly due to runtime initialization error.");
      }
    }

    #region Signature Completion

    public static IEnumerable<SignatureInfo> GetConstructorSignatures(PythonType pyType, int parameterIndex)
    {
      dynamic dynType = pyType;
      // A missing name becomes empty, and every line starts with the empty string, so every
      // non-blank doc line would then count as a signature.
      string typeName = dynType.__name__ ?? string.Empty;
      string overloads = dynType.__doc__ ?? string.Empty;
      string[] lines = overloads
        .ToLinesLazy(trimStart: true, trimEnd: false)
        .ToArray();

      // Collect signature overload lines; all other lines make up the description.
      HashSet<string> signatureLines = new HashSet<string>();
      StringBuilder description = new StringBuilder();
      foreach (string line in lines)
      {
        if (!string.IsNullOrWhiteSpace(line))
        {
          if (line.TrimStart().StartsWith(typeName))
          {
            // The HashSet removes repeated overload lines, so the yield order follows set
            // enumeration, not doc order.
            signatureLines.Add(line);
          }
          else
          {
            description.AppendLine(line);
          }
        }
      }

      // Every overload from one type shares the same description text.
      var desc = description.ToString();
      foreach (string signature in signatureLines)
      {
        yield return new SignatureInfo(signature, desc, GetParametersInfo(signature), parameterIndex);
      }
    }

    public static IEnumerable<SignatureInfo> GetFunctionSignatureInfo(BuiltinFunction func, int parameterIndex)
    {
      // Each overload is a separate function object, and its own doc string supplies that
      // overload's signature lines.
      foreach (dynamic overloadObj in func.Overloads.Functions)
      {
        foreach (SignatureInfo signInfo in GetFunctionObjectOverloadsInfo(overloadObj, parameterIndex))
        {
          yield return signInfo;
        }
      }
    }

    public static IEnumerable<SignatureInfo> GetFunctionSignatureInfo(PythonFunction func, int parameterIndex)
    {
      string name = func.__name__;
      string description = (func.__doc__ as string)?.Trim() ?? string.Empty;

      StringBuilder signatureBuilder = new StringBuilder(name);
      List<SignatureParamInfo> paramInfoList = new List<SignatureParamInfo>();
      signatureBuilder.Append('(');
      // Index of the last parameter, used so no separator is written after it; for example, with
      // co_argcount 2 and varnames (x, y, tmp) the result is "f(x, y)".
      int numberOfArgs = func.__code__.co_argcount - 1;
      // co_varnames lists parameters first and then locals, so only the first co_argcount names
      // are parameters.
      for (int i = 0; i < func.__code__.co_argcount; i++)
      {
        string param = func.__code__.co_varnames[i] as string;
        signatureBuilder.Append(param);
        paramInfoList.Add(new SignatureParamInfo(param, null));
        if (i < numberOfArgs)
        {
          signatureBuilder.Append(',');
          signatureBuilder.Append(' ');
        }
      }
      signatureBuilder.Append(')');

      // Always exactly one signature, with no per-parameter descriptions.
      yield return new SignatureInfo(signatureBuilder.ToString(), description, paramInfoList, parameterIndex);
    }

    public static IEnumerable<SignatureInfo> GetFunctionObjectOverloadsInfo(dynamic func, int parameterIndex)
    {
      string funcName = func.__name__;
      string overloads = func.__doc__;

      string[] lines = overloads
        .ToLinesLazy(trimStart: true, trimEnd: false)
        .ToArray();

      // Collect signature overload lines; all other lines make up the description.
      HashSet<string> signatureLines = new HashSet<string>();
      StringBuilder description = new StringBuilder();
      foreach (string line in lines)
      {
        if (!string.IsNullOrWhiteSpace(line))
        {
          // Unlike the constructor version, the line is matched as returned by ToLinesLazy without
          // another TrimStart.
          if (line.StartsWith(funcName))
          {
            signatureLines.Add(line);
          }
          else
          {
            description.AppendLine(line);
          }
        }
      }

      var desc = description.ToString();
      foreach (string signature in signatureLines)
      {
        yield return new SignatureInfo(signature, desc, GetParametersInfo(signature), parameterIndex);
      }
    }

    /// <summary>
    /// Get the parameter list for a given Python signature.
    /// </summary>
    public static IEnumerable<SignatureParamInfo> GetParametersInfo(string signature)
    {
      // Gives one entry per comma-separated piece, trimmed, for example "a, b=1" gives "a" and
      // "b=1". A signature without a match gives no parameters.
      var match = s_paramsFinder.Match(signature);
      if(match.Success)
      {
        return match.Groups["params"].Value
          .Split(',')
          .Select(p => new SignatureParamInfo(p.Trim(), null));
      }

      return Enumerable.Empty<SignatureParamInfo>();
    }

    #endregion
  }
}
