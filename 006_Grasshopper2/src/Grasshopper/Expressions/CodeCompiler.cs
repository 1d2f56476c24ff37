using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;
using Rhino.Runtime;
using GrasshopperIO;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon;
using Microsoft.Build.Utilities;

namespace Grasshopper.Expressions
{
    /// <summary>
    /// Represents a wrapper around the Microsoft.CodeAnalysis
    /// compilers. This object provides the necessary
    /// functions to generate a compilation unit from C# or 
    /// Visual Basic code and save its output in memory or on 
    /// disk as an assembly.
    /// </summary>
    public sealed class CodeCompiler
    {
        /// <summary>
        /// Paths to all assemblies that will be used as references during compilation.
        /// </summary>
        private readonly HashSet<string> _references;

        /// <summary>
        /// Cached instance of textual, parsed syntax tree that was the cause of 
        /// the last calls to CompileCSharpCode and CompileVisualBasicCode.
        /// </summary>
        private SyntaxTree[] _trees;

        /// <summary>
        /// Cached SemanticModel instances that are available after the last 
        /// call to either CompileCSharpCode or CompileVisualBasicCode.
        /// </summary>
        private SemanticModel[] _models;

        /// <summary>
        /// Cached CodeDiagnostic objects containing the exact information
        /// about errors in compilation. This information can be used by
        /// editors to highlight errors directly in code text.
        /// </summary>
        private CodeDiagnostic[] _errors;

        /// <summary>
        /// Cached CodeDiagnostic objects containing the exact information
        /// about warnings that were raised during compilation.
        /// </summary>
        private CodeDiagnostic[] _warnings;

        /// <summary>
        /// A thread lock to ensure the serial use of this compiler.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Initializes a new Code Compiler instance with a given assembly name.
        /// </summary>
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
            OutputType = CompiledOutput.Assembly;
            // Every new compiler starts with its own copy of the standard references; later calls
            // to AddReferenceAssembly change only this instance's set.
            _references = new HashSet<string>(StandardAssemblies);
        }

        /// <summary>
        /// Gets the amount of reference assemblies. Any assembly that
        /// is needed for code using the output assembly of this compiler
        /// must be referenced.
        /// </summary>
        public int ReferenceCount
        {
            get
            {
                lock (_lock)
                {
                    return _references.Count;
                }
            }
        }

        /// <summary>
        /// If true, the C# compiler is allowed to generate code that contains
        /// unsafe operations such as pointers.
        /// </summary>
        public bool AllowUnsafe
        {
            get;
            set;
        }

        /// <summary>
        /// If true, mathematical operations are allowed to overflow
        /// producing wrapped results where this is possible. In the case 
        /// that overflowing is not allowed, it will automatically pass 
        /// the '/checked' flag to the compiler.
        /// </summary>
        public bool AllowOverflow
        {
            get;
            set;
        }

        /// <summary>
        /// If true, the compiler is allowed to use concurrency 
        /// and parallelization during compilation.
        /// </summary>
        public bool AllowConcurrent
        {
            get;
            set;
        }

        /// <summary>
        /// If true, the output assembly will include debugging data.
        /// By default this option is off.
        /// </summary>
        public bool IncludeDebugData
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name that will be chosen for the output assembly.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the output path where the generated assembly will be saved.
        /// If null or empty, no assemblies will be generated on disk. This lack
        /// of a disk location will raise the GenerateInMemory flag.
        /// </summary>
        public string OutputPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether assemblies will be generated on disk or in memory.
        /// </summary>
        public bool GenerateInMemory
        {
            get
            {
                return string.IsNullOrWhiteSpace(OutputPath);
            }
        }

        /// <summary>
        /// Gets or sets the type of output assembly that will be generated.
        /// </summary>
        public CompiledOutput OutputType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets whatever assembly that was generated by the last call to
        /// Compile (or any of the other public function). This may be null
        /// if no calls have been made to allow compilation, or compilation
        /// has failed to produce an assembly.
        /// </summary>
        public Assembly GetCachedAssembly { get; private set; }

        /// <summary>
        /// Gets whatever syntax trees were generated by the last call to
        /// Compile (or any of the other public function). This will be empty
        /// if no calls have been made to allow compilation.
        /// </summary>
        public SyntaxTree[] GetCachedSyntaxTrees
        {
            // The field is copied to a local so a concurrent compile that nulls or replaces it
            // cannot change what is checked and returned.
            get
            {
                var trees = _trees;
                if (trees is null)
                    return new SyntaxTree[0];
                else
                    return trees.Duplicate();
            }
        }

        /// <summary>
        /// Gets whatever semantic models were generated by the last call to
        /// Compile (or any of the other public function). This will be empty
        /// if no calls have been made to allow compilation.
        /// </summary>
        public SemanticModel[] GetCachedSemanticModels
        {
            get 
            {
                var models = _models;
                if (models is null)
                    return new SemanticModel[0];
                else
                    return models.Duplicate();
            }
        }

        /// <summary>
        /// Gets whatever diagnostic errors were generated by the last call to
        /// Compile (or any of the other public function). This will be empty
        /// if no calls have been made to allow compilation.
        /// </summary>
        public CodeDiagnostic[] GetCachedErrors
        {
            get
            {
                var errors = _errors;
                if (errors is null)
                    return new CodeDiagnostic[0];
                else
                    return errors.Duplicate();
            }
        }

        /// <summary>
        /// Gets whatever diagnostic warnings were generated by the last call to
        /// Compile (or any of the other public function). This will be empty
        /// if no calls have been made to allow compilation.
        /// </summary>
        public CodeDiagnostic[] GetCachedWarnings
        {
            get
            {
                var warnings = _warnings;
                if (warnings is null)
                    return new CodeDiagnostic[0];
                else
                    return warnings.Duplicate();
            }
        }

        /// <summary>
        /// A lock used across all instances to prevent redundancy initialization.
        /// </summary>
        private static readonly object _referenceLock = new object();

        /// <summary>
        /// Storage for the default references.
        /// </summary>
        private static string[] _standardAssemblies;

        /// <summary>
        /// Gets all standard assemblies. These include
        ///   * The core C# assemblies.
        ///   * System.Dynamic
        ///   * System.Numerics
        ///   * System.Drawing
        ///   * System.Linq
        ///   * All default Grasshopper assemblies.
        ///   * RhinoCommon.dll.
        /// </summary>
        public static IEnumerable<string> StandardAssemblies
        {
            get
            {
                // The field is read once before taking the lock, so a caller that saw null still
                // builds the list inside the lock even if another thread filled it meanwhile; the
                // cached array is then replaced by an equal one.
                string[] backingstore = _standardAssemblies;
                lock (_referenceLock)
                {
                    if (backingstore is null)
                    {
                        // The list is built from several sources that may repeat a path or yield
                        // null, so nulls are dropped and a set removes duplicates before the array
                        // is cached.
                        var backingstorelist = new List<string>();
                        backingstorelist.AddRange(GetSystemReferenceAssembliesInternal());

                        backingstorelist.Add(Assembly.GetAssembly(typeof(Grasshopper.Folders)).Location);
                        backingstorelist.Add(Assembly.GetAssembly(typeof(GrasshopperIO.IO)).Location);
                        backingstorelist.Add(Assembly.GetAssembly(typeof(ZipArchive)).Location);
                        backingstorelist.Add(Assembly.GetAssembly(typeof(ZipFile)).Location);
                        backingstorelist.Add(Assembly.GetAssembly(typeof(MathNet.Numerics.Combinatorics)).Location);
                        var set = new HashSet<string>();
                        foreach (var item in backingstorelist)
                        {
                            if (item is null)
                                continue;
                            set.Add(item);
                        }
                        backingstore = set.ToArray();
                        _standardAssemblies = backingstore;
                    }
                }
                // Enumeration happens outside the lock over the local array, so a caller iterating
                // slowly never blocks other threads wanting the standard list.
                for (int i = 0; i < backingstore.Length; i++)
                {
                    yield return backingstore[i];
                }
            }
        }

        private static IEnumerable<string> GetSystemReferenceAssembliesInternal()
        { 
            // On .NET Core, self discover the important bits.
            if (HostUtils.RunningInNetCore)
            {
                // On .NET Core the runtime folder is scanned instead of listing types, taking
                // System.*, Microsoft.*, mscorlib, windowsbase and netstandard while skipping any
                // file whose name contains ".Native.".
                var directory = Path.GetDirectoryName(typeof(object).Assembly.Location);
                foreach (var f in Directory.GetFiles(directory, "*.dll"))
                {
                    var name = Path.GetFileName(f);
                    if (name.IndexOf(".Native.", StringComparison.OrdinalIgnoreCase) != -1)
                        continue;

                    if (name.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
                        yield return f;
                    else if (name.StartsWith("Microsoft.", StringComparison.OrdinalIgnoreCase))
                        yield return f;
                    else if (name.ToLowerInvariant() == "mscorlib.dll" || name.ToLowerInvariant() == "windowsbase.dll" || name.ToLowerInvariant() == "netstandard.dll")
                        yield return f;
                }
            }
            else
            {
                yield return typeof(object).Assembly.Location;
                yield return typeof(Uri).Assembly.Location;
                yield return typeof(System.Xml.Formatting).Assembly.Location;
                yield return typeof(System.Xml.Linq.XText).Assembly.Location;
                yield return typeof(IQueryable).Assembly.Location;
                yield return typeof(System.Data.ConflictOption).Assembly.Location;
                yield return typeof(System.Net.AuthenticationManager).Assembly.Location;
                yield return typeof(Microsoft.CSharp.RuntimeBinder.RuntimeBinderException).Assembly.Location;
                yield return typeof(Microsoft.VisualBasic.AppWinStyle).Assembly.Location;
                yield return typeof(System.Dynamic.DynamicObject).Assembly.Location;
                yield return typeof(Complex).Assembly.Location;
                yield return typeof(ImmutableArray).Assembly.Location;

                // Some assemblies are in the facades folder on Windows Desktop
                foreach (var f in GetFacadeAssemblies())
                    yield return f;
            }

            // These references are added on both runtimes, after the runtime-specific block.
            yield return typeof(System.Drawing.Bitmap).Assembly.Location;

            yield return typeof(Rhino.RhinoApp).Assembly.Location;

            // Assembly.Load throws if Eto or Rhino.UI cannot be resolved, which would make the
            // whole standard list fail on first use.
            yield return Assembly.Load("Eto").Location;
            yield return Assembly.Load("Rhino.UI").Location;
        }

        private static IEnumerable<string> GetFacadeAssemblies()
        {
            if (HostUtils.RunningOnWindows)
            {
                // The first reference assembly folder that has a Facades subfolder wins; the fixed
                // path below is tried only when none does.
                foreach (var refasm in ToolLocationHelper.GetPathToReferenceAssemblies(".NETFramework", "4.8", string.Empty))
                {
                    var facdir = Path.Combine(refasm, "Facades");
                    if (Directory.Exists(facdir))
                        return Directory.EnumerateFiles(facdir, "*.dll");
                }

                const string facades = @"C:\Program Files (x86)\Reference Assemblies\Microsoft\Framework\.NETFramework\v4.8\Facades";

                if (Directory.Exists(facades))
                {
                    return Directory.EnumerateFiles(facades, "*.dll");
                }
            }
            // Off Windows, or when no facade folder exists, no facades are added.
            return Enumerable.Empty<string>();
        }

        public static IEnumerable<MetadataReference> StandardReferences
        {
            get
            {
                foreach (var refasm in StandardAssemblies)
                    yield return MetadataReference.CreateFromFile(refasm);
            }
        }

        /// <summary>
        /// Adds an assembly to be referenced when creating the output assembly.
        /// </summary>
        public bool AddReferenceAssembly(string path)
        {
            lock (_lock)
            {
                return _references.Add(path);
            }
        }

        /// <summary>
        /// Generate an output kind for the code compiler.
        /// </summary>
        private OutputKind GenerateOutputKind()
        {
            switch (OutputType)
            {
                case CompiledOutput.Assembly:
                    return OutputKind.DynamicallyLinkedLibrary;
                case CompiledOutput.ConsoleApplication:
                    return OutputKind.ConsoleApplication;
                case CompiledOutput.WindowsApplication:
                    return OutputKind.WindowsApplication;
                default:
                    // Reached only for a CompiledOutput value outside the three cases handled
                    // above.
                    throw new IndexOutOfRangeException("Unknown assembly output kind.");
            }
        }

        /// <summary>
        /// Generate a build flavour (optimization level) for the code compiler.
        /// </summary>
        private OptimizationLevel GenerateBuildFlavour()
        {
            // Including debug data also disables optimisation, since the same flag selects the
            // optimisation level.
            return IncludeDebugData ? OptimizationLevel.Debug : OptimizationLevel.Release;
        }

        /// <summary>
        /// Generate the assembly references for use with a Code Compiler instance.
        /// </summary>
        private IEnumerable<MetadataReference> GenerateReferences()
        {
            // Paths that do not exist on disk are skipped without any diagnostic, so a missing
            // reference shows up only as unresolved-type errors in the compiled code.
            foreach (var reference in _references)
                if (File.Exists(reference))
                    yield return MetadataReference.CreateFromFile(reference);
        }

        /// <summary>
        /// Wipe out the cached output instances of compilation.
        /// </summary>
        private void WipeCachedInstances()
        {
            GetCachedAssembly = null;

            _trees = null;
            _models = null;
            _errors = null;
            _warnings = null;
        }

        /// <summary>
        /// Generate a CSharpCompilationOptions object that will respect all
        /// parameters specified upon the owning code compiler object.
        /// </summary>
        private CSharpCompilationOptions GenerateCsOptions()
        {
            var outputkind = GenerateOutputKind();
            var reportSuppressedDiagnostics = false;

            bool allowUnsafe = AllowUnsafe;
            // AllowOverflow is inverted here because the compiler option asks whether to check,
            // not whether to allow.
            bool checkOverflow = !AllowOverflow;
            bool allowConcurrent = AllowConcurrent;

            var options = new CSharpCompilationOptions(outputKind: outputkind,
                reportSuppressedDiagnostics: reportSuppressedDiagnostics,
                moduleName: null,
                mainTypeName: null,
                scriptClassName: null,
                usings: null,
                optimizationLevel: GenerateBuildFlavour(),
                checkOverflow: checkOverflow,
                allowUnsafe: allowUnsafe,
                cryptoKeyContainer: null,
                cryptoKeyFile: null,
                cryptoPublicKey: default(ImmutableArray<byte>),
                delaySign: null,
                platform: Platform.AnyCpu,
                generalDiagnosticOption: ReportDiagnostic.Default,
                warningLevel: 4,
                specificDiagnosticOptions: null,
                concurrentBuild: allowConcurrent,
                deterministic: false,
                xmlReferenceResolver: null,
                sourceReferenceResolver: null,
                metadataReferenceResolver: null,
                assemblyIdentityComparer: null,
                strongNameProvider: null,
                publicSign: false,
                metadataImportOptions: MetadataImportOptions.Public,
                nullableContextOptions: NullableContextOptions.Disable
            );
            return options;
        }

        /// <summary>
        /// Generate a VisualBasicCompilationOptions object that will respect all
        /// parameters specified upon the owning code compiler object.
        /// </summary>
        private VisualBasicCompilationOptions GenerateVbOptions()
        {
            var outputkind = GenerateOutputKind();
            // Visual Basic gets a fixed script class name and lenient strict checking with
            // explicit declarations required; C# gets no script class.
            var scriptClassName = "Script";
            var optionstrict = OptionStrict.Off;
            var optionInfer = true;
            var optionExplicit = true;
            var optionCompareText = false;
            var embedVbCoreRuntime = false;
            var optimizeLevel = GenerateBuildFlavour();
            var checkOverflow = !AllowOverflow;
            var allowConcurrent = AllowConcurrent;

            var options = new VisualBasicCompilationOptions(outputKind: outputkind,
                moduleName: null,
                mainTypeName: null,
                scriptClassName: scriptClassName,
                globalImports: null,
                rootNamespace: null,
                optionStrict: optionstrict,
                optionInfer: optionInfer,
                optionExplicit: optionExplicit,
                optionCompareText: optionCompareText,
                parseOptions: null,
                embedVbCoreRuntime: embedVbCoreRuntime,
                optimizationLevel: optimizeLevel,
                checkOverflow: checkOverflow,
                cryptoKeyContainer: null,
                cryptoKeyFile: null,
                cryptoPublicKey: default(ImmutableArray<byte>),
                delaySign: default(bool?),
                platform: Platform.AnyCpu,
                generalDiagnosticOption: ReportDiagnostic.Default,
                specificDiagnosticOptions: null,
                concurrentBuild: allowConcurrent,
                deterministic: false,
                xmlReferenceResolver: null,
                sourceReferenceResolver: null,
                metadataReferenceResolver: null,
                assemblyIdentityComparer: null,
                strongNameProvider: null,
                publicSign: false,
                reportSuppressedDiagnostics: false,
                metadataImportOptions: MetadataImportOptions.Public
                );
            return options;
        }

        /// <summary>
        /// Converts a list of System.CodeAnalysis.Diagnostic objects to 
        /// list of <see cref="CodeDiagnostic"/> objects.
        /// </summary>
        private static CodeDiagnostic[] HarvestDiagnostics(IEnumerable<Diagnostic> diagnostics, DiagnosticSeverity severity)
        {
            var list = new List<CodeDiagnostic>();
            if (diagnostics != null)
            {
                foreach (var diag in diagnostics)
                {
                    var sev = diag.Severity;
                    if (sev != severity)
                        continue;

                    CodeDiagnostic result = null;
                    // Diagnostics without a source location get span -1 with length 0, matching
                    // the -1 that CodeDiagnostic accepts as an unknown location.
                    TextSpan span = diag.Location.SourceSpan;
                    if (diag.Location.IsInSource == false)
                        span = new TextSpan(-1, 0);
                    int line = diag.Location.GetLineSpan().StartLinePosition.Line;
                    int col = diag.Location.GetLineSpan().StartLinePosition.Character;

                    switch (diag.Severity)
                    {
                        case DiagnosticSeverity.Error:
                            result = CodeDiagnostic.CreateError(diag.GetMessage(), span.Start, span.Length, line, col);
                            break;
                        case DiagnosticSeverity.Warning:
                            result = CodeDiagnostic.CreateWarning(diag.GetMessage(), span.Start, span.Length, line, col);
                            break;
                        case DiagnosticSeverity.Info:
                            result = CodeDiagnostic.CreateHint(diag.GetMessage(), span.Start, span.Length, line, col);
                            break;
                        // Hidden diagnostics produce no entry, so they are never returned even
                        // when asked for by severity.
                        case DiagnosticSeverity.Hidden:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    if (result != null)
                        list.Add(result);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// CompileCSharpCode C# script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileCSharpCode(string code)
        {
            CodeDiagnostic[] d0, d1;
            return CompileCSharpCode(code, out d0, out d1);
        }

        /// <summary>
        /// CompileCSharpCode C# script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileCSharpCode(string code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            return CompileCSharpCode(new string[] { code }, out warnings, out errors);
        }

        /// <summary>
        /// CompileCSharpCode C# script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileCSharpCode(IEnumerable<string> code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            if (code == null)
                throw new ArgumentNullException(nameof(code));

            var trees = new List<SyntaxTree>();
            foreach (var entry in code)
            {
                // Blank entries are ignored, so a collection made only of whitespace strings ends
                // in the ArgumentException below.
                if (string.IsNullOrWhiteSpace(entry))
                    continue;

                var tree = CSharpSyntaxTree.ParseText(entry);
                if (tree is null)
                    throw new IconException("Code is not C# flavoured.");
                trees.Add(tree);
            }

            if (trees.Count == 0)
                throw new ArgumentException("At least a single bit of C# code is needed for compilation.");

            return CompileCSharpCode(trees, out warnings, out errors);
        }

        /// <summary>
        /// CompileCSharpCode C# syntax trees into an in-memory assembly.
        /// </summary>
        public Assembly CompileCSharpCode(SyntaxTree code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            return CompileCSharpCode(new SyntaxTree[] { code }, out warnings, out errors);
        }

        /// <summary>
        /// Compile C# syntax trees into an in-memory assembly.
        /// </summary>
        public Assembly CompileCSharpCode(IEnumerable<SyntaxTree> code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            if (code == null)
                throw new ArgumentNullException(nameof(code));

            var data = code.ToArray();
            // Null trees are removed before the count check, so a collection holding only nulls is
            // rejected like an empty one.
            data.RemoveAll(tree => tree is null);
            if (data.Length == 0)
                throw new ArgumentException("There must be at least a single non-null entry in the code collection.");

            // Name is read into a local before locking, so a name set on another thread during
            // compilation is not seen.
            var name = Name;
            if (string.IsNullOrWhiteSpace(name))
                throw new InvalidOperationException("An assembly name must be specified prior to called CompileCSharpCode().");

            // The lock serialises compilation so the cached trees, models and diagnostics always
            // come from a single run.
            lock (_lock)
            {
                var compilation = CSharpCompilation.Create(name, data, GenerateReferences(), options: GenerateCsOptions());
                return Compile(compilation, out warnings, out errors);
            }
        }

        /// <summary>
        /// Compile Visual Basic script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileVisualBasicCode(string code)
        {
            CodeDiagnostic[] d0, d1;
            return CompileVisualBasicCode(code, out d0, out d1);
        }

        /// <summary>
        /// Compile Visual Basic script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileVisualBasicCode(string code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            return CompileVisualBasicCode(new string[] { code }, out warnings, out errors);
        }

        /// <summary>
        /// Compile Visual Basic script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileVisualBasicCode(IEnumerable<string> code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            if (code == null)
                throw new ArgumentNullException(nameof(code));

            var trees = new List<SyntaxTree>();
            foreach (var entry in code)
            {
                if (string.IsNullOrWhiteSpace(entry))
                    continue;

                var tree = VisualBasicSyntaxTree.ParseText(entry);
                if (tree is null)
                    throw new IconException("Code is not VB flavoured.");
                trees.Add(tree);
            }

            if (trees.Count == 0)
                throw new ArgumentException("At least a single bit of VB code is needed for compilation.");

            return CompileVisualBasicCode(trees, out warnings, out errors);
        }

        /// <summary>
        /// Compile Visual Basic script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileVisualBasicCode(SyntaxTree code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            return CompileVisualBasicCode(new SyntaxTree[] { code }, out warnings, out errors);
        }

        /// <summary>
        /// CompileCSharpCode Visual Basic script code into an in-memory assembly.
        /// </summary>
        public Assembly CompileVisualBasicCode(IEnumerable<SyntaxTree> code, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            if (code == null)
                throw new ArgumentNullException(nameof(code));

            var data = code.ToArray();
            data.RemoveAll(tree => tree is null);
            if (data.Length == 0)
                throw new ArgumentException("There must be at least a single non-null entry in the code collection.");

            var name = Name;
            if (string.IsNullOrWhiteSpace(name))
                throw new InvalidOperationException("An assembly name must be specified prior to called CompileVisualBasicCode().");

            lock (_lock)
            {
                var compilation = VisualBasicCompilation.Create(name, data, GenerateReferences(), options: GenerateVbOptions());
                return Compile(compilation, out warnings, out errors);
            }
        }

        private Assembly Compile(Compilation compilation, out CodeDiagnostic[] warnings, out CodeDiagnostic[] errors)
        {
            // Caches are cleared first so that a failed emit or load never leaves the previous
            // run's assembly or diagnostics visible.
            WipeCachedInstances();

            _trees = compilation.SyntaxTrees.ToArray();

            EmitResult emitResult;
            if (GenerateInMemory)
            {
                using (var stream = new MemoryStream())
                {
                    emitResult = compilation.Emit(stream);
                    // The stream is rewound before loading; the bytes are taken with ToArray,
                    // which copies the whole buffer regardless of position.
                    stream.Seek(0, SeekOrigin.Begin);

                    try
                    {
                        // A load failure is written to the console and swallowed, so the method
                        // then returns null while errors may still be empty.
                        GetCachedAssembly = Assembly.Load(stream.ToArray());
                    }
#pragma warning disable CA1031 // Do not catch general exception types
                    catch (Exception ex)
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                        System.Console.WriteLine(ex);
                    }
                }
            }
            else
            {
                // Debug and documentation files sit next to the output with only the extension
                // changed, for example "lib.dll" gives "lib.pdb" and "lib.xml".
                var dbg = Path.ChangeExtension(OutputPath, "pdb");
                var doc = Path.ChangeExtension(OutputPath, "xml");
                emitResult = compilation.Emit(OutputPath, pdbPath: dbg, xmlDocumentationPath: doc);
            }

            // Models are built for every tree even when emit failed, so an editor can still query
            // symbols in broken code.
            _models = new SemanticModel[_trees.Length];
            for (int i = 0; i < _trees.Length; i++)
            {
                var tree = _trees[i];
                _models[i] = compilation.GetSemanticModel(tree, false);
            }

            // Info diagnostics are never harvested here, so hints are not returned by compilation.
            _errors = HarvestDiagnostics(emitResult.Diagnostics, DiagnosticSeverity.Error);
            _warnings = HarvestDiagnostics(emitResult.Diagnostics, DiagnosticSeverity.Warning);
            errors = _errors;
            warnings = _warnings;
            return GetCachedAssembly;
        }
    }
}
