/*
 * Adds C# scripting to the Roslyn language framework. `CSharp<TCode>` is the language entry point.
 * It pins the language version to C# 10 and creates C#-specific libraries and a language server.
 * `CSharpCode` is the per-script object. Its constructor registers script, trace and support
 * transformers on the text. `TryCompile` builds a DLL from the transformed sources plus a
 * generated assembly-info source. The editor features share a workspace and a completion provider.
 * These are created by `BeginSupport` and released by the last matching `EndSupport`. Hovers,
 * completions, signatures and resolution each pass the text through `GetSupportText` before
 * blocking on the provider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp;
using Rhino.Runtime.Code.Languages.Roslyn.Core;
using Rhino.Runtime.Code.Execution;
using System.Collections.Generic;
using Rhino.Runtime.Code.Storage;
using System.Linq;
using Rhino.Runtime.Code.Environments;
using System.IO;
using Rhino.Runtime.Code.Execution.Roslyn;
using Rhino.Runtime.Code.Diagnostics;
using System.Text;
using Rhino.Runtime.Code.Text;

namespace Rhino.Runtime.Code.Languages.Roslyn
{
    /// <summary>
    /// Language definition passed to the base as version 10.0 with the short code "CS"; typed code
    /// objects must derive from `CSharpCode`.
    /// </summary>
    public abstract class CSharp<TCode> : RoslynLanguage<TCode, LanguageVersion> where TCode : CSharpCode
    {
        protected ISupport s_roslynCSServer;
        public CSharp(string name, string taxonomy) : base(name, taxonomy, new Version(10, 0), "CS")
        {
        }

        /// <summary>
        /// Both library factories pass `CSharpVersion`, so stored and source libraries parse with
        /// the same language version as the language itself.
        /// </summary>
        public override LanguageStoredLibrary CreateLibrary(Uri uri)
        {
            return new CSharpLibrary(LanguageSpec.CSharp, uri, CSharpVersion);
        }

        public override LanguageSourceLibrary CreateLibrary(string name)
        {
            return new CSharpSourceLibrary(LanguageSpec.CSharp, name, CSharpVersion);
        }

        protected override RoslynLanguageServer<TCode, LanguageVersion> CreateLanguageServer()
        {
            return new CSharpLanguageServer<TCode>();
        }

        /// <summary>
        /// Fixed at C# 10, matching the 10.0 version handed to the base constructor.
        /// </summary>
        public LanguageVersion CSharpVersion { get; } = LanguageVersion.CSharp10;
    }

    public abstract class CSharpCode : RoslynCode<LanguageVersion>
    {
        /// <summary>
        /// Context option keys. Optimize and unsafe default to false in
        /// `GetContextOptionsDefaults`, and isolate defaults to false in `CheckIsolateRefs`.
        /// </summary>
        protected const string CSHARP_COMPILER_OPTIMIZE = "csharp.compiler.optimize";
        protected const string CSHARP_COMPILER_UNSAFE = "csharp.compiler.unsafe";
        protected const string CSHARP_RESOLVER_ISOLATE = "csharp.resolver.isolate";
        /// <summary>
        /// Editor-support builds use the Run kind. `GetDiagnostics` also picks the Run transformers
        /// to match this context.
        /// </summary>
        protected const BuildKind CSHARP_SUPPORT_BUILD_KIND = BuildKind.Run;

        protected readonly ITextTransformer m_scriptTransformer;
        protected readonly ITextTransformer m_scriptTraceTransformer;
        protected readonly ISupportTextTransformer m_completeTransformer;
        protected readonly ICodeSpecifier<ReferenceSpecResult> m_referenceSpecifier;
        /// <summary>
        /// Shared context for editor-support compiles. `GetDiagnostics` merges the script's
        /// exec-spec options into this same instance on every call.
        /// </summary>
        protected readonly BuildContext m_supportBuildCtx = new BuildContext(CSHARP_SUPPORT_BUILD_KIND);
        /// <summary>
        /// Null until `BeginSupport` succeeds and again after the last `EndSupport`; every use
        /// below is null-conditional or null-checked.
        /// </summary>
        protected ICSharpWorkspace m_workspace;
        protected ICSharpCompletionProvider m_completionProvider;
        /// <summary>
        /// Counts `BeginSupport` calls not yet matched by `EndSupport`; changed only through
        /// `Interlocked`.
        /// </summary>
        private int _supportRefs;

        public ICSharpWorkspace Workspace => m_workspace;

        /// <summary>
        /// The factory methods are virtual and called here, so a subclass override runs before that
        /// subclass's own constructor body has executed.
        /// </summary>
        public CSharpCode(ILanguage lang, LanguageVersion langVersion, string text, bool readOnly) : base(lang, text, readOnly)
        {
            LanguageVersion = langVersion;
            Title = Rhino.Runtime.Code.Code.DefaultTitle + ".cs";

            m_referenceSpecifier = CreateReferenceSpecifier();
            m_scriptTransformer = CreateScriptTransformer();
            m_scriptTraceTransformer = CreateTracerTransformer();
            m_completeTransformer = CreateSupportTransformer();

            // The support transformer goes on the support stack. The script and trace transformers
            // are registered under their own source groups.
            Text.Transformers.Support.Push(m_completeTransformer);
            Text.Transformers.Push(SourceGroup.Script, m_scriptTransformer);
            Text.Transformers.Push(SourceGroup.ScriptTrace, m_scriptTraceTransformer);
        }

        /// <summary>
        /// Returns the sources named by `load` lines, as found by the reference specifier.
        /// </summary>
        protected override IEnumerable<SourceCode> GetReferencedSources()
        {
            return m_referenceSpecifier.Specify(this).Sources;
        }

        public override ReadOnlyContextOptions GetContextOptionsDefaults()
        {
            return new ReadOnlyContextOptions(new Dictionary<string, object>
            {
                { CSHARP_COMPILER_OPTIMIZE, false },
                { CSHARP_COMPILER_UNSAFE, false }
            });
        }

        /// <summary>
        /// Directives in each referenced source are commented out first, so `#r`/`#load` lines
        /// never reach the compiler.
        /// </summary>
        protected override IEnumerable<CompileSource> GetTextReferenceSources()
        {
            foreach (SourceCode refCode in Text.References)
            {
                string text = CSharpCodeScriptTransformer.TransformCompilerDirectives(refCode.Text);
                yield return new CompileSource(text, refCode.Uri);
            }
        }

        protected override RoslynCompileCache CreateCache(System.Reflection.Assembly cache, TargetFramework framework,
            BuildKind buildKind)
        {
            return new CSharpCompileCache(this, cache, framework, buildKind);
        }

        protected override bool CheckIsolateRefs(BuildContext context)
        {
            return context.Options.Get(CSHARP_RESOLVER_ISOLATE, false);
        }

        /// <summary>
        /// Adds an assembly-info source to the caller's `sources` collection, and on .NET Framework
        /// also the polyfill, before compiling. The output name is the lower-cased `Id` plus
        /// ".dll".
        /// </summary>
        protected override bool TryCompile(BuildContext context, ICollection<CompileSource> sources,
            ICollection<CompileReference> references, out byte[] data, out Diagnosis diagnosis)
        {
            bool optimize = context.Options.Get(CSHARP_COMPILER_OPTIMIZE, false);
            bool unsafeCode = context.Options.Get(CSHARP_COMPILER_UNSAFE, false);

            string assemblyName = Id.ToString().ToLower();
            string outputName = assemblyName + ".dll";

            var version = BuildContext.GetVersionFromTimeStamp(0, (int) context.BuildKind);
            var assemblyBuilder = CSharpCompiler.CreateAssemblyInfoBuilder(Id, outputName, version, context.TargetFramework, Id);
            sources.Add(assemblyBuilder.GetCompileSource());

            // On .NET Framework the polyfill supplies `IsExternalInit`, which the compiler needs
            // for `init` accessors.
            if (TargetRuntime.FullFramework == RhinoCode.TargetRuntime)
            {
                sources.Add(s_netfxPolyfill);
            }

            var request = new CSharpCompileRequest(context,
                LanguageVersion, outputName, sources, references, null, optimize, unsafeCode);

            bool result = CSharpCompiler.TryCompile(request, out data, out Diagnosis diagSpan);
            // Diagnostics whose IDs are in `s_skippedMessages` are dropped. The returned success
            // flag is still the compiler's own result.
            diagnosis = new Diagnosis(diagSpan.Where(d => !s_skippedMessages.Contains(d.Id)));
            return result;
        }

        /// <summary>
        /// Reference-counted start of editor support; each call must be paired with an
        /// `EndSupport`.
        /// </summary>
        public override void BeginSupport()
        {
            static void CreateCodeSupport(CSharpCode ds)
            {
                ds.m_workspace = new CSharpWorkspace(ds);
                ds.m_workspace.SetReferences(
                    ds.GetSupportReferences().Concat(ds.GetSupportPackageSpecsReferences()));
                ds.m_completionProvider = ds.CreateCompletionProvider();
            }

            // The count is raised before the null check, so calls that find the workspace already
            // built still need their own `EndSupport`. If creation throws, the error is only
            // logged and any fields already assigned remain.
            Interlocked.Increment(ref _supportRefs);
            if (m_workspace != null) return;
            try
            {
                CreateCodeSupport(this);
            }
            catch(Exception e)
            {
                RhinoCode.Logger.Error($"Error creating C# completion provider | {e}");
            }
        }

        /// <summary>
        /// Releases the workspace and provider only when the count drops to zero or below. A
        /// negative count, such as -1 after an unmatched call, is reset to 0.
        /// </summary>
        public override void EndSupport()
        {
            int count = Interlocked.Decrement(ref _supportRefs);
            if (count > 0) return;
            if (count < 0) Interlocked.CompareExchange(ref _supportRefs, 0, count);
            
            m_completionProvider = null;
            m_workspace?.Dispose();
            m_workspace = null;
        }

        /// <summary>
        /// Builds the text the way a Run build would, compiles it with the support context, and
        /// returns package-spec diagnostics plus, on failure, compile errors mapped back to user
        /// positions.
        /// </summary>
        public IEnumerable<Diagnostic> GetDiagnostics()
        {
            ExpireRestoreCache();

            m_workspace?.SetReferences(
                GetSupportReferences().Concat(GetSupportPackageSpecsReferences()));

            if (Text.GetExecSpecs().TryGetContextOptions(out var opts))
            {
                m_supportBuildCtx.Options.Merge(opts);
            }

            var transformerStack = new TransformerStack();

            // Registered Run transformers are re-pushed in reverse under the script group. The
            // stored script transformer is replaced by a fresh instance, so the position converter
            // set during this transform does not overwrite the registered one.
            foreach (var transformer in Text.Transformers.OfSource(BuildKind.Run).Reverse())
            {
                if (ReferenceEquals(transformer, m_scriptTransformer))
                {
                    transformerStack.Push(SourceGroup.Script, new CSharpCodeScriptTransformer(this));
                }
                else
                {
                    transformerStack.Push(SourceGroup.Script, transformer);
                }
            }

            transformerStack.Transform(m_supportBuildCtx, this, Text, out string transformedText);

            var source = new CompileSource(transformedText, Uri.ToString());
            // A set, so a diagnostic reported by both the package specs and the compiler appears
            // once.
            var diagnostics = new HashSet<Diagnostic>();
            var pkgSpecs = Text.QueryPackageSpecs();
            if (pkgSpecs.Diagnostics.Any())
            {
                diagnostics.UnionWith(pkgSpecs.Diagnostics);
            }

            // Compile errors are added only when compilation fails, after `ConvertPositions` maps
            // them from transformed text back to the editor text.
            if (!TryCompile(m_supportBuildCtx, source, out _, out IEnumerable<CompileReference> _, out IEnumerable<Diagnostic> diags))
            {
                diagnostics.UnionWith(transformerStack.ConvertPositions(BuildKind.Run, diags));
            }

            return diagnostics;
        }

        /// <summary>
        /// Returns nothing before `BeginSupport` or after a failed setup. If the text has a
        /// transformed form at `position`, that text and its mapped position are used; otherwise
        /// the raw text is used. The provider's async call is then awaited synchronously.
        /// </summary>
        public IEnumerable<HoverInfo> GetHovers(int position, HoverOptions options)
        {
            if (m_completionProvider is null)
            {
                return Enumerable.Empty<HoverInfo>();
            }

            string xformedCode;
            int xformedPosition;

            if (Text.TryGetTransformed(position, out xformedCode, out xformedPosition))
            {
                xformedCode = GetSupportText(xformedCode, xformedPosition, out xformedPosition);
            }
            else
            {
                xformedCode = GetSupportText(Text, position, out xformedPosition);
            }
            
            return TaskExtensions.RunSync(() => m_completionProvider.GetHoverInfosAsync(xformedCode, xformedPosition));
        }

        /// <summary>
        /// Same as the explicit overload with `isExplicit` false.
        /// </summary>
        public IEnumerable<CompletionInfo> GetCompletions(int position, CompleteOptions options)
        {
            return GetCompletions(position, options, false);
        }

        public IEnumerable<CompletionInfo> GetCompletions(int position, CompleteOptions options, bool isExplicit)
        {
            if (m_completionProvider is null)
            {
                return Enumerable.Empty<CompletionInfo>();
            }

            // Snippets are off unless requested. `BeforeTyping` falls back to the global
            // `RhinoCode.CompleteBeforeTyping` setting.
            bool includeSnippets = options.Snippets ?? false;

            bool beforeTyping = options.BeforeTyping ?? RhinoCode.CompleteBeforeTyping;
            var explicitProvider = m_completionProvider as ICSharpExplicitCompletion;

            string xformedCode;
            int xformedPosition;

            if (Text.TryGetTransformed(position, out xformedCode, out xformedPosition))
            {
                xformedCode = GetSupportText(xformedCode, xformedPosition, out xformedPosition);
            }
            else
            {
                xformedCode = GetSupportText(Text, position, out xformedPosition);
            }

            // The explicit-completion path is taken only when the provider implements
            // `ICSharpExplicitCompletion` and the request is explicit or before-typing; otherwise
            // the plain provider call is used.
            Func<Task<IEnumerable<CompletionInfo>>> getItems = (isExplicit || beforeTyping) && (explicitProvider is ICSharpExplicitCompletion cse) ?
            () => cse.GetCompletionItemsAsync(
                xformedCode, 
                xformedPosition,
                includeSnippets,
                // Deferred to avoid needless operation on other code paths
                () => Text.TryGetPosition(position, out var x) ? x : TextPosition.None,  
                isExplicit,
                beforeTyping) :
            () => m_completionProvider.GetCompletionItemsAsync(
                xformedCode, 
                xformedPosition,
                includeSnippets,
                // Deferred to avoid needless operation on other code paths
                () => Text.TryGetPosition(position, out var x) ? x : TextPosition.None);

            return TaskExtensions.RunSync(getItems);
        }

        /// <summary>
        /// Same text and position mapping as the hovers; returns nothing when no provider exists.
        /// </summary>
        public IEnumerable<SignatureInfo> GetSignatures(int position, CompleteSignatureOptions options)
        {
            if (m_completionProvider is null)
            {
                return Enumerable.Empty<SignatureInfo>();
            }

            string xformedCode;
            int xformedPosition;

            if (Text.TryGetTransformed(position, out xformedCode, out xformedPosition))
            {
                xformedCode = GetSupportText(xformedCode, xformedPosition, out xformedPosition);
            }
            else
            {
                xformedCode = GetSupportText(Text, position, out xformedPosition);
            }

            return TaskExtensions.RunSync(() => m_completionProvider.GetSignatureItems(xformedCode, xformedPosition));
        }

        /// <summary>
        /// Returns `completion` unchanged when the provider cannot resolve. This includes a null
        /// provider, since the `is not` pattern fails on null.
        /// </summary>
        internal CompletionInfo ResolveCompletion(int position, CompletionInfo completion, CompleteOptions options)
        {
            if (m_completionProvider is not ICSharpCompletionResolver resolver)
            {
                return completion;
            }

            string xformedCode;
            int xformedPosition;

            if (Text.TryGetTransformed(position, out xformedCode, out xformedPosition))
            {
                xformedCode = GetSupportText(xformedCode, xformedPosition, out xformedPosition);
            }
            else
            {
                xformedCode = GetSupportText(Text, position, out xformedPosition);
            }

            return TaskExtensions.RunSync(() => resolver.ResolveCompletionAsync(xformedCode, xformedPosition, completion));
        }

        /// <summary>
        /// Rewrites directives while adjusting the position. Any referenced sources are then
        /// appended after the user text, each followed by a ";" line. Example: text "x" with one
        /// reference "y" gives "x", ";", "y", ";" on separate lines, with the position still inside
        /// "x".
        /// </summary>
        protected string GetSupportText(string text, int position, out int xformedPosition)
        {
            text = CSharpCompleteTransformer.TransformCompilerDirectives(text, position, out xformedPosition);
            var sources = GetTextReferenceSources().ToArray();
            if (sources.Length > 0)
            {
                var refTexts = new StringBuilder();
                refTexts.AppendLine(text);
                refTexts.AppendLine(";");
                foreach (var source in sources)
                {
                    refTexts.AppendLine(source.Text);
                    refTexts.AppendLine(";");
                }
                return refTexts.ToString();
            }
            return text;
        }

        /// <summary>
        /// Reference add, remove and reset events are mirrored into the workspace whenever one
        /// exists.
        /// </summary>
        protected override void OnReferenceAdded(CompileReference item)
        {
            base.OnReferenceAdded(item);
            m_workspace?.AddReference(item.Path);
        }

        protected override void OnReferenceRemoved(CompileReference item)
        {
            base.OnReferenceRemoved(item);
            m_workspace?.RemoveReference(item.Path);
        }

        protected override void OnReferencesReset()
        {
            base.OnReferencesReset();
            m_workspace?.SetReferences(
                GetSupportReferences().Concat(GetSupportPackageSpecsReferences()));
        }

        protected virtual ICodeSpecifier<ReferenceSpecResult> CreateReferenceSpecifier()
        {
            return new CSharpCodeReferenceSpecifier();
        }

        protected virtual ITextTransformer CreateScriptTransformer()
        {
            return new CSharpCodeScriptTransformer(this);
        }

        protected virtual ITextTransformer CreateTracerTransformer()
        {
            return new CSharpCodeTracerTransformer(this);
        }

        protected virtual ISupportTextTransformer CreateSupportTransformer()
        {
            return new CSharpCompleteTransformer(LanguageVersion);
        }

        protected virtual ICSharpCompletionProvider CreateCompletionProvider()
        {
            return new CSharpCompletionProvider(this);
        }

        /// <summary>
        /// Yields package reference paths for the support target framework, skipping files that do
        /// not exist. Yields nothing if the packages give no references for that framework.
        /// </summary>
        protected virtual IEnumerable<string> GetSupportPackageSpecsReferences()
        {
            var fw = m_supportBuildCtx.TargetFramework;

            if (QuerySupportPackages().TryGetReferences(fw, out var refs))
            {
                foreach (var r in refs.Select(r => r.Path))
                {
                    if (File.Exists(r))
                    {
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// Yields this code's reference paths for the support target framework that exist on disk.
        /// </summary>
        protected virtual IEnumerable<string> GetSupportReferences()
        {
            var fw = m_supportBuildCtx.TargetFramework;
            var refs = References.GetReferences(fw).Select(r => r.Path);
            foreach (var r in refs)
            {
                if (File.Exists(r))
                {
                    yield return r;
                }
            }
        }

        /// <summary>
        /// Resolves the code's package spec entries against its storage directory.
        /// </summary>
        protected CompilePackageSet QuerySupportPackages()
        {
            var storageResolver = new SearchPathResolver(GetStorageDirectory());
            var pkg = QueryPackageSpecEntries();
            return pkg.QueryPackages(this, storageResolver);
        }

        /// <summary>
        /// Extra compile source declaring `IsExternalInit`, added only for .NET Framework targets.
        /// </summary>
        protected static readonly CompileSource s_netfxPolyfill
            = new CompileSource(
                s_netfxPolyfillPattern);

        const string s_netfxPolyfillPattern =
@"namespace System.Runtime.CompilerServices { internal static class IsExternalInit {} }";

        /// <summary>
        /// Compiler diagnostic IDs removed from every `TryCompile` result.
        /// </summary>
        protected static readonly HashSet<string> s_skippedMessages = new HashSet<string>
        {
            "CS1633",
            "CS7011",
            "CS8097",
            "CS8805",
        };
    }

    /// <summary>
    /// Result of scanning for `load` lines. The private constructor backs `NotSpecified` with an
    /// empty `Sources` array, and the public one copies the given paths into an array.
    /// </summary>
    public class ReferenceSpecResult : CodeSpecifierResult
    {
        private ReferenceSpecResult() : base(false)
        {
            Sources = Array.Empty<SourceCode>();
        }

        public ReferenceSpecResult(bool found, IEnumerable<SourceCode> path, ICode code) : base(found, code)
        {
            Sources = path.ToArray();
        }

        public static ReferenceSpecResult NotSpecified { get; } = new ReferenceSpecResult();

        public SourceCode[] Sources { get; }
        /// <summary>
        /// Mirrors the base class's `m_specified` flag.
        /// </summary>
        public bool IsValid => m_specified;
    }
}
