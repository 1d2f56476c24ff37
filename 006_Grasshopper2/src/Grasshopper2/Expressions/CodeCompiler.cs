using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Xml.Linq;
using System.Data;
using System.Net;
using Microsoft.Build.Utilities;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using MathNet.Numerics;
using Rhino;
using Rhino.Runtime;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Expressions
{
  /// <summary>
  /// Implements an API to
  /// - Reference external .NET assemblies.
  /// - Compile C# code.
  /// </summary>
  public sealed class CodeCompiler
  {
    #region fields
    /// <summary>
    /// Guards the reference set and the whole compile-and-cache sequence for this instance.
    /// </summary>
    private readonly object _lock = new object();
    private readonly HashSet<string> _references;
    /// <summary>
    /// Process-wide cache of the standard reference paths. It is filled once, under _referenceLock.
    /// </summary>
    private static string[] _standardAssemblies;

    // Cached items ------
    private SyntaxTree[] _trees;
    private SemanticModel[] _models;
    private CodeDiagnostic[] _errors;
    private CodeDiagnostic[] _warnings;
    #endregion

    #region constructors
    /// <summary>
    /// Create a new CSharp code compiler instance.
    /// </summary>
    /// <param name="name">A reasonable name for the compiler instance. This name will be used as the base name for all output assemblies.</param>
    /// <exception cref="ArgumentException">Exception is thrown if <paramref name="name"/> is <c>null</c> or <see cref="string.Empty"/> or whitespace.</exception>
    public CodeCompiler(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException("An actual, honest to goodness name must be provided.");

      Name = name;

      AllowUnsafe = false;
      AllowOverflow = true;
      IncludeDebugData = false;
      AllowConcurrent = true;
      OutputPath = null;

      // Each instance starts with a copy of the standard paths. Added references go into this set
      // only, not the shared cache.
      _references = new HashSet<string>(StandardAssemblies);
    }
    #endregion

    #region properties
    /// <summary>
    /// Gets the number of assembly references stored in the compiler.
    /// </summary>
    public int ReferenceCount { get { lock (_lock) { return _references.Count; } } }

    /// <summary>
    /// Gets or sets whether to generate an assembly that allows for unsafe code.
    /// Default value is false.
    /// </summary>
    public bool AllowUnsafe { get; set; }
    /// <summary>
    /// Gets or sets whether the code generator is allowed to check for integer overflow on every calculation.
    /// Default value is true.
    /// </summary>
    public bool AllowOverflow { get; set; }
    /// <summary>
    /// Gets or sets whether to concurrent code generation is enabled.
    /// Default value is true.
    /// </summary>
    public bool AllowConcurrent { get; set; }

    /// <summary>
    /// Gets or sets whether to include debug information in the compiled C# code.
    /// Default value is false.
    /// </summary>
    public bool IncludeDebugData { get; set; }

    /// <summary>
    /// Gets or sets the name that will be given to new assembly files that are generated on disk.
    /// Names will be appended with an underscore character '_' and an index.
    /// This property has no effect if <see cref="OutputPath"/> is set to null, empty or contains only whitespace characters.
    /// </summary>
    public string Name { get; set; }
    /// <summary>
    /// Gets or sets the output directory into which assembly files will be placed.
    /// </summary>
    /// <remarks>
    /// Setting this property to <b>null</b>, <see cref="string.Empty"/> or something containing only whitespace characters
    /// instructs the code compiler to load assemblies into memory, instead of writing them to disk.
    /// </remarks>
    public string OutputPath { get; set; }

    /// <summary>
    /// Gets whether new assemblies will be compiled in memory or written to disk.
    /// If <c>true</c>, newly generated assemblies will be loaded into memory.
    /// If <c>false</c>, newly generated assemblies will be written to specific files on disk.
    /// </summary>
    /// <remarks>
    /// This property is not setable, instead you have to set <see cref="OutputPath"/>.
    /// </remarks>
    public bool GenerateInMemory => string.IsNullOrWhiteSpace(OutputPath);

    /// <summary>
    /// Gets the most recently cached assembly.
    /// </summary>
    public Assembly GetCachedAssembly { get; private set; }
    /// <summary>
    /// Gets the most recently generated syntax trees.
    /// </summary>
    public SyntaxTree[] GetCachedSyntaxTrees => _trees?.Duplicate() ?? Array.Empty<SyntaxTree>();
    /// <summary>
    /// Gets the most recently generated semantic models.
    /// </summary>
    public SemanticModel[] GetCachedSemanticModels => _models?.Duplicate() ?? Array.Empty<SemanticModel>();
    /// <summary>
    /// Gets the most recently encountered errors.
    /// </summary>
    public CodeDiagnostic[] GetCachedErrors => _errors?.Duplicate() ?? Array.Empty<CodeDiagnostic>();
    /// <summary>
    /// Gets the most recently encountered warnings.
    /// </summary>
    public CodeDiagnostic[] GetCachedWarnings => _warnings?.Duplicate() ?? Array.Empty<CodeDiagnostic>();

    /// <summary>
    /// Gets a collection of paths for references that should generally be present in CSharp assemblies created by this library.
    /// </summary>
    public static IEnumerable<string> StandardAssemblies
    {
      get
      {
        // The cache is read before the lock is taken. Under the lock, only a null snapshot
        // triggers building the list, which is then published to the static field.
        var staticRef = _standardAssemblies;
        lock (_referenceLock)
        {
          if (staticRef == null)
          {
            var paths = new List<string>();
            paths.AddRange(GetSystemReferenceAssembliesInternal());
            paths.Add(Assembly.GetAssembly(typeof(Folders)).Location);
            paths.Add(Assembly.GetAssembly(typeof(GrasshopperIO.IO)).Location);

            paths.Add(Assembly.GetAssembly(typeof(ZipArchive)).Location);
            paths.Add(Assembly.GetAssembly(typeof(ZipFile)).Location);

            paths.Add(Assembly.GetAssembly(typeof(Combinatorics)).Location);

            // A hash set also eliminates duplicate entries.
            var references = new HashSet<string>();
            foreach (var p in paths)
            {
              // Assemblies with no location, such as those loaded from bytes, report null or
              // empty. Null entries are skipped here.
              if (p == null) { continue; }
              references.Add(p);
            }

            staticRef = references.ToArray();
            _standardAssemblies = staticRef;
          }
        }

        // The array is walked outside the lock. Enumeration is lazy, so no work happens until the
        // caller iterates.
        foreach (var reference in staticRef)
        {
          yield return reference;
        }
      }
    }

    private static IEnumerable<string> GetSystemReferenceAssembliesInternal()
    {
      // On .NET Core, the candidates are every System.*, Microsoft.* and a few core facade DLLs
      // found next to the core library.
      if (HostUtils.RunningInNetCore)
      {
        // === Let's grab all .NET base assemblies installed
        var dotnetInstallationPath = Path.GetDirectoryName(typeof(object).Assembly.Location);
        var assemblies = Directory.GetFiles(dotnetInstallationPath, "*.dll");
        foreach (var assemblyPath in assemblies)
        {
          var file = Path.GetFileName(assemblyPath);
          // Files containing ".Native." are skipped, since these are not managed assemblies usable
          // as metadata references.
          if (file.IndexOf(".Native.", StringComparison.OrdinalIgnoreCase) != -1) { continue; }
          if (file.StartsWith("System.", StringComparison.OrdinalIgnoreCase)) { yield return assemblyPath; continue; }
          if (file.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase)) { yield return assemblyPath; continue; }
          var fileLower = file.ToLowerInvariant();
          if (fileLower == "mscorlib.dll" || fileLower == "windowsbase.dll" || fileLower == "netstandard.dll") { yield return assemblyPath; continue; }
        }
      }
      else
      {
        // === Like, boom boom pow, references
        yield return typeof(object).Assembly.Location;
        yield return typeof(Uri).Assembly.Location;
        yield return typeof(System.Xml.Formatting).Assembly.Location;
        yield return typeof(XText).Assembly.Location;
        yield return typeof(IQueryable).Assembly.Location;
        yield return typeof(ConflictOption).Assembly.Location;
        yield return typeof(Authorization).Assembly.Location;
        yield return typeof(Microsoft.CSharp.RuntimeBinder.RuntimeBinderException).Assembly.Location;
        yield return typeof(Microsoft.VisualBasic.AppWinStyle).Assembly.Location;
        yield return typeof(System.Dynamic.DynamicObject).Assembly.Location;
        yield return typeof(Complex).Assembly.Location;
        yield return typeof(ImmutableArray).Assembly.Location;
        foreach (var fa2 in GetFacadeAssemblies()) { yield return fa2; }
      }

      // System.Drawing.Common is only referenced if it is already loaded with a real file
      // location.
      var systemDrawingCommon = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "System.Drawing.Common");
      if (systemDrawingCommon != null && !string.IsNullOrEmpty(systemDrawingCommon.Location))
        yield return systemDrawingCommon.Location;

      yield return typeof(RhinoApp).Assembly.Location;
      // Assembly.Load throws if Eto cannot be resolved, which would fail the whole enumeration.
      yield return Assembly.Load("Eto").Location;
      yield return typeof(Rhino.UI.EtoExtensions).Assembly.Location;
    }

    private static IEnumerable<string> GetFacadeAssemblies()
    {
      if (HostUtils.RunningOnWindows)
      {
        // The first reference-assembly root that has a Facades folder wins. Later roots are not
        // consulted.
        foreach (var targetFrameworkReferenceAssemblies in ToolLocationHelper.GetPathToReferenceAssemblies(".NETFramework", "4.8", string.Empty))
        {
          var facadesPath = Path.Combine(targetFrameworkReferenceAssemblies, "Facades");
          if (Directory.Exists(facadesPath))
            return Directory.EnumerateFiles(facadesPath, "*.dll");
        }

        // Fallback reference assemblies for Windows
        var fallbackPath = @"C:\Program Files (x86)\Reference Assemblies\Microsoft\Framework\.NETFramework\v4.8\Facades";
        if (Directory.Exists(fallbackPath))
          return Directory.EnumerateFiles(fallbackPath, "*.dll");
      }
      // Non-Windows hosts, or a machine with no facades found, contribute no facade references.
      return Enumerable.Empty<string>();
    }

    /// <summary>
    /// Gets all the standard references that are expected in assemblies compiled through this library.
    /// </summary>
    public static IEnumerable<MetadataReference> StandardReferences
    {
      get
      {
        foreach (var path in StandardAssemblies)
        {
          // Each enumeration creates fresh metadata references from disk. A missing file throws
          // here.
          yield return MetadataReference.CreateFromFile(path);
        }
      }
    }
    #endregion

    #region methods
    /// <summary>
    /// Add an assembly reference to the compiler instance.
    /// </summary>
    /// <param name="path">A valid (but anytown, really) file path.</param>
    /// <returns>true if a reference was added, false otherwise. Reference may not be added if the path is already present in the reference set.</returns>
    public bool AddReferenceAssembly(string path) { lock (_lock) { return _references.Add(path); } }

    /// <summary>
    /// IncludeDebugData selects the Debug optimization level. Otherwise the Release level is used.
    /// </summary>
    private OptimizationLevel GenerateBuildFlavour() { return IncludeDebugData ? OptimizationLevel.Debug : OptimizationLevel.Release; }

    private IEnumerable<MetadataReference> GenerateReferences()
    {
      foreach (var reference in _references)
      {
        // Paths that no longer exist are skipped silently, so a stale reference drops out instead
        // of failing the compilation.
        if (!File.Exists(reference)) { continue; }
        yield return MetadataReference.CreateFromFile(reference);
      }
    }

    /// <summary>
    /// Clears every cached result, so values from an earlier compilation never mix with the current
    /// one.
    /// </summary>
    private void WipeCachedInstances()
    {
      GetCachedAssembly = null;
      _trees = null;
      _models = null;
      _errors = null;
      _warnings = null;
    }
    private CSharpCompilationOptions GenerateCsOptions()
    {
      var kind = OutputKind.DynamicallyLinkedLibrary;
      var reportSuppressed = false;
      var unsafe_ = AllowUnsafe;
      // Roslyn's checkOverflow receives the inverse of AllowOverflow, so with the default of true
      // arithmetic is unchecked.
      var check = !AllowOverflow;
      var parallel = AllowConcurrent;

      var options = new CSharpCompilationOptions(kind,
        reportSuppressedDiagnostics: reportSuppressed, moduleName: null, mainTypeName: null,
        scriptClassName: null, usings: null, optimizationLevel: GenerateBuildFlavour(),
        checkOverflow: check, allowUnsafe: unsafe_, cryptoKeyContainer: null,
        cryptoKeyFile: null, cryptoPublicKey: default, delaySign: null, platform: Platform.AnyCpu,
        generalDiagnosticOption: ReportDiagnostic.Default, warningLevel: 4,
        specificDiagnosticOptions: null, concurrentBuild: parallel, deterministic: false,
        xmlReferenceResolver: null, sourceReferenceResolver: null, metadataReferenceResolver: null,
        assemblyIdentityComparer: null, strongNameProvider: null, publicSign: false,
        metadataImportOptions: MetadataImportOptions.Public,
        nullableContextOptions: NullableContextOptions.Disable);

      return options;
    }
    /// <summary>
    /// Keeps only diagnostics of the requested severity. Hidden ones never produce an entry, so
    /// results contain only errors, warnings or hints.
    /// </summary>
    private static CodeDiagnostic[] HarvestDiagnostics(IEnumerable<Diagnostic> diagnostics, DiagnosticSeverity severity)
    {
      var list = new List<CodeDiagnostic>();

      if (diagnostics != null)
        foreach (var diagnostic in diagnostics)
        {
          if (diagnostic.Severity != severity)
            continue;

          CodeDiagnostic problem = null;

          var span = diagnostic.Location.SourceSpan;
          // Diagnostics outside source, such as missing references, get location -1 and length 0,
          // which CodeDiagnostic accepts as "no position".
          if (!diagnostic.Location.IsInSource)
            span = new Microsoft.CodeAnalysis.Text.TextSpan(-1, 0);

          // Line and column are zero-based, as reported by Roslyn's line span.
          var line = diagnostic.Location.GetLineSpan().StartLinePosition.Line;
          var column = diagnostic.Location.GetLineSpan().StartLinePosition.Character;

          switch (diagnostic.Severity)
          {
            case DiagnosticSeverity.Error:
              problem = CodeDiagnostic.CreateError(diagnostic.GetMessage(), span.Start, span.Length, line, column);
              break;
            case DiagnosticSeverity.Warning:
              problem = CodeDiagnostic.CreateWarning(diagnostic.GetMessage(), span.Start, span.Length, line, column);
              break;
            case DiagnosticSeverity.Info:
              problem = CodeDiagnostic.CreateHint(diagnostic.GetMessage(), span.Start, span.Length, line, column);
              break;
            case DiagnosticSeverity.Hidden:
              // Ignore hidden diagnostics.
              break;
            default:
              // An unknown severity value throws rather than being silently dropped.
              throw new ArgumentOutOfRangeException();
          }

          if (problem != null)
            list.Add(problem);
        }

      return list.ToArray();
    }

    /// <summary>
    /// Compiles an in-memory assembly from preprocessed C# code.
    /// </summary>
    /// <param name="code">Code to compile.</param>
    /// <returns>An <see cref="Assembly"/> instance on success, or <c>null</c> on error.</returns>
    public Assembly CompileCSharpCode(string code)
    {
      return CompileCSharpCode(code, out _, out _);
    }
    /// <summary>
    /// Compiles an in-memory assembly from preprocessed C# code.
    /// </summary>
    /// <param name="code">Code to compile.</param>
    /// <param name="warnings">List of non-error code issues.</param>
    /// <param name="errors">List of all code issues that are errors.</param>
    /// <returns>An <see cref="Assembly"/> instance on success, or <c>null</c> on error.</returns>
    /// <exception cref="ArgumentNullException">Exception is thrown when <paramref name="code" /> is <c>null</c>.</exception>
    public Assembly CompileCSharpCode(string code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
    {
      // A single string is wrapped into a list, so null or whitespace-only code ends in the "at
      // least a single bit" ArgumentException.
      return CompileCSharpCode(new[] { code }, out warnings, out errors);
    }

    /// <summary>
    /// Compiles an in-memory assembly from preprocessed C# code.
    /// </summary>
    /// <param name="code">Code fragments to compile.</param>
    /// <param name="warnings">List of non-error code issues.</param>
    /// <param name="errors">List of all code issues that are errors.</param>
    /// <returns>An <see cref="Assembly"/> instance on success, or <c>null</c> on error.</returns>
    /// <exception cref="ArgumentNullException">Exception is thrown when <paramref name="code" /> is <c>null</c>.</exception>
    public Assembly CompileCSharpCode(IEnumerable<string> code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
    {
      if (code == null)
        throw new ArgumentNullException(nameof(code));

      var trees = new List<SyntaxTree>();
      foreach (var fragment in code)
      {
        // Blank fragments are skipped rather than parsed into empty trees.
        if (string.IsNullOrWhiteSpace(fragment)) continue;

        var tree = CSharpSyntaxTree.ParseText(fragment);
        if (tree == null)
          throw new IconException("Code is not C# flavoured.");

        trees.Add(tree);
      }

      // Throws when every fragment was blank. In that case, no compilation runs and the cache is
      // left untouched.
      if (trees.Count == 0)
        throw new ArgumentException("At least a single bit of C# code is needed for compilation.");

      return CompileCSharpCode(trees, out warnings, out errors);
    }

    /// <summary>
    /// Create an in-memory assembly from C# code.
    /// </summary>
    /// <returns>A <see cref="Assembly"/> instance on success, or <c>null</c> on error.</returns>
    /// <exception cref="ArgumentNullException">Exception is thrown when <paramref name="code" /> is <c>null</c>.</exception>
    public Assembly CompileCSharpCode(SyntaxTree code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
    {
      return CompileCSharpCode(new[] { code }, out warnings, out errors);
    }

    /// <summary>
    /// Create an in-memory assembly from C# code.
    /// </summary>
    /// <returns>A <see cref="Assembly"/> instance on success, or <c>null</c> on error.</returns>
    /// <exception cref="ArgumentNullException">Exception is thrown when <paramref name="code" /> is <c>null</c>.</exception>
    public Assembly CompileCSharpCode(IEnumerable<SyntaxTree> code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
    {
      if (code == null)
        throw new ArgumentNullException(nameof(code));

      var treeArray = code.ToArray();
      // Null trees are removed before the emptiness check, so a collection of only nulls throws.
      treeArray = treeArray.RemoveAll(tree => tree == null);

      if (treeArray.Length == 0)
        throw new ArgumentException("There must be at least a single non-null entry in the code collection.");

      var assemblyName = Name;
      // Name can be set to blank after construction, so it is checked again here.
      if (string.IsNullOrWhiteSpace(assemblyName))
        throw new InvalidOperationException("An assembly name must be specified prior to called CompileCSharpCode().");

      // Compilation and all cache writes happen under the instance lock. Concurrent calls on one
      // compiler therefore run one after another.
      lock (_lock)
      {
        var compilation = CSharpCompilation.Create(assemblyName, treeArray, GenerateReferences(), GenerateCsOptions());
        return Compile(compilation, out warnings, out errors);
      }
    }


    private Assembly Compile(Compilation compilation, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
    {
      // Caches are wiped before emitting, so a failed build leaves no assembly from the previous
      // build.
      WipeCachedInstances();
      _trees = compilation.SyntaxTrees.ToArray();

      EmitResult result;
      if (GenerateInMemory)
      {
        using (var stream = new MemoryStream())
        {
          // Emit writes nothing useful on errors. The load below then throws, the exception is
          // written to the console, and the cached assembly stays null.
          result = compilation.Emit(stream);
          stream.Seek(0, SeekOrigin.Begin);
          try
          {
            GetCachedAssembly = Assembly.Load(stream.ToArray());
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex);
          }
        }
      }
      else
      {
        // Files are named after Name plus '_' and the first index not yet used in OutputPath.
        // The .pdb and .xml files sit beside the assembly file.
        var index = 0;
        string basePath;
        do { basePath = Path.Combine(OutputPath, Name + "_" + index++); } while (File.Exists(basePath + ".dll"));
        var dllPath = basePath + ".dll";
        var pdbPath = basePath + ".pdb";
        var xmlPath = basePath + ".xml";

        result = compilation.Emit(dllPath, pdbPath, xmlPath);
      }

      // Semantic models are built for every tree whether or not emit succeeded, so callers can
      // inspect code that has errors.
      _models = new SemanticModel[_trees.Length];
      for (var i = 0; i < _trees.Length; i++)
        _models[i] = compilation.GetSemanticModel(_trees[i]);

      // Only errors and warnings are kept. Info diagnostics are not collected here.
      _errors = HarvestDiagnostics(result.Diagnostics, DiagnosticSeverity.Error);
      _warnings = HarvestDiagnostics(result.Diagnostics, DiagnosticSeverity.Warning);

      errors = _errors;
      warnings = _warnings;
      // Null for in-memory builds that failed to load. Always null when writing to disk, since
      // nothing is loaded in that case.
      return GetCachedAssembly;
    }


    private static readonly object _referenceLock = new object();
    #endregion
  }
}
