/*
 * Base for Roslyn-backed script code that turns text into a loaded assembly and runs it.
 * TryCompile gathers references from the runtime, the platform, packages, explicit references and
 * built libraries, puts the transformed text ahead of any extra text sources, and hands everything
 * to the language-specific compiler. TryCompileAndCache then loads the resulting bytes into a
 * RoslynLoadContext and wraps them in a RoslynCompileCache. Execute and ExecuteAsync call into
 * that cache, so a successful compile must come before them. Around each run, console output and
 * error are redirected under a static lock and afterwards reset according to the context's policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Rhino.Runtime.Code.Diagnostics;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Roslyn;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Languages.Roslyn.Core
{
    public abstract class RoslynCode<TLangVersion> : Rhino.Runtime.Code.Code
    {

        /// <summary>
        /// Static because Console.Out and Console.Error are process-wide, so every instance
        /// redirects them under the same lock.
        /// </summary>
        protected static readonly object s_iolock = new object();

        /// <summary>
        /// Null until a successful TryCompileAndCache; ExpireCache disposes it and sets it back to
        /// null.
        /// </summary>
        protected RoslynCompileCache m_cache;

        /// <summary>
        /// Writers that were active before redirection, saved so that ResetWithPrev can restore
        /// them.
        /// </summary>
        protected TextWriter m_stdout_prev;
        protected TextWriter m_stderr_prev;

        /// <summary>
        /// Stops a second BeginStreams from overwriting the saved writers, and makes EndStreams a
        /// no-op when nothing was redirected.
        /// </summary>
        protected bool m_hasStreams;

        /// <summary>
        /// Language version of the selected language
        /// </summary>
        public TLangVersion LanguageVersion { get; protected set; }

        protected RoslynCode(ILanguage lang, string text, bool readOnly)
          : base(lang)
        {
            Text.Set(text);
            Text.IsReadOnly = readOnly;
        }

        /// <summary>
        /// False when there is no cache; otherwise the cache decides whether it still matches this
        /// code.
        /// </summary>
        public override bool IsCached()
        {
            return m_cache?.IsValid(this) ?? false;
        }

        /// <summary>
        /// Also checks the cache against the context's target framework and build settings.
        /// </summary>
        public override bool IsCached(BuildContext context)
        {
            return m_cache?.IsValid(this, context.TargetFramework, context) ?? false;
        }

        public sealed override void ExpireCache()
        {
            m_cache?.Dispose();
            m_cache = null;
        }

        public abstract void BeginSupport();

        public abstract void EndSupport();

        /// <summary>
        /// Each redirect writer uses AutoFlush so script output reaches the context stream without
        /// an explicit flush.
        /// </summary>
        protected override void BeginStreams(RunContext context)
        {
            lock (s_iolock)
            {
                if (m_hasStreams)
                    return;

                if (context.HasOutputStream)
                {
                    m_stdout_prev = Console.Out;
                    Console.SetOut(new StreamWriter(context.OutputStream) { AutoFlush = true });
                }

                if (context.HasErrorStream)
                {
                    m_stderr_prev = Console.Error;
                    Console.SetError(new StreamWriter(context.ErrorStream) { AutoFlush = true });
                }

                // True if either stream was redirected, which arms the matching reset in
                // EndStreams.
                m_hasStreams = (context.HasOutputStream || context.HasErrorStream);
            }
        }

        protected override void EndStreams(RunContext context)
        {
            lock (s_iolock)
            {
                if (!m_hasStreams)
                    return;

                // ResetWithNew disposes the saved writers and installs fresh platform writers.
                // ResetWithPrev puts the saved writers back, or the runtime defaults if none were
                // saved. Any other policy disposes the saved writers and installs the runtime
                // defaults. Each policy touches only the streams the context redirected.
                switch (context.ResetStreamsPolicy)
                {
                    case ResetStreamPolicy.ResetWithNew:
                        {
                            if (context.HasOutputStream)
                            {
                                DisposePrevStdOutStream();
                                Console.SetOut(new StreamWriter(PlatformStream.CreateOutput()) { AutoFlush = true });
                            }

                            if (context.HasErrorStream)
                            {
                                DisposePrevStdErrStream();
                                Console.SetError(new StreamWriter(PlatformStream.CreateError()) { AutoFlush = true });
                            }
                        }
                        break;
                    case ResetStreamPolicy.ResetWithPrev:
                        {
                            if (context.HasOutputStream)
                            {
                                Console.SetOut(m_stdout_prev ?? RoslynLanguageRuntime.DefaultStandardOutput);
                                m_stdout_prev = null;
                            }

                            if (context.HasErrorStream)
                            {
                                Console.SetError(m_stderr_prev ?? RoslynLanguageRuntime.DefaultStandardError);
                                m_stderr_prev = null;
                            }
                        }
                        break;
                    case ResetStreamPolicy.ResetWithDefault:
                    default:
                        {
                            if (context.HasOutputStream)
                            {
                                DisposePrevStdOutStream();
                                Console.SetOut(RoslynLanguageRuntime.DefaultStandardOutput);
                            }

                            if (context.HasErrorStream)
                            {
                                DisposePrevStdErrStream();
                                Console.SetError(RoslynLanguageRuntime.DefaultStandardError);
                            }
                        }
                        break;
                }

                // Cleared whichever policy ran, so the next BeginStreams saves and redirects
                // again.
                m_hasStreams = false;
            }
        }

        /// <summary>
        /// Disposes the saved writer only when it is a StreamWriter that is not the runtime's
        /// default output, which stays open for later runs.
        /// </summary>
        private void DisposePrevStdOutStream()
        {
            if (ReferenceEquals(m_stdout_prev, RoslynLanguageRuntime.DefaultStandardOutput) == false)
                (m_stdout_prev as StreamWriter)?.Dispose();

            m_stdout_prev = null;
        }

        /// <summary>
        /// Follows the same rule as the output writer, but compares against the runtime's default
        /// error writer.
        /// </summary>
        private void DisposePrevStdErrStream()
        {
            if (ReferenceEquals(m_stderr_prev, RoslynLanguageRuntime.DefaultStandardError) == false)
                (m_stderr_prev as StreamWriter)?.Dispose();

            m_stderr_prev = null;
        }

        protected override void BeginTrace(IExecTracer tracer)
        {
            RoslynTracer.Tracker.BeginTrack(this, tracer);
        }

        protected override void EndTrace()
        {
            RoslynTracer.Tracker.EndTrack(this);
        }

        protected abstract IEnumerable<CompileSource> GetTextReferenceSources();

        protected abstract RoslynCompileCache CreateCache(Assembly assembly, TargetFramework framework, BuildKind buildKind);

        protected abstract bool TryCompile(BuildContext context, ICollection<CompileSource> sources, ICollection<CompileReference> refs, out byte[] data, out Diagnosis diagnosis);

        protected abstract bool CheckIsolateRefs(BuildContext context);

        protected abstract AssemblyLoadContext GetHostLoadContext();

        /// <summary>
        /// Produces a binary without loading it. On failure, the diagnostics are mapped back
        /// through the text transformers to positions in the user's text and raised as a
        /// CompileException.
        /// </summary>
        protected override SourceBinary CompileSource(BuildContext context)
        {
            if (TryCompile(context, out byte[] data, out _, out IEnumerable<Diagnostic> diagnostics))
            {
                return new SourceBinary(Title, data, targetFramework: context.TargetFramework);
            }
            else
            {
                var positions = Text.Transformers.ConvertPositions(context.BuildKind, diagnostics);
                throw new CompileException(positions);
            }
        }

        /// <summary>
        /// Compiles and loads into m_cache. Failure maps diagnostics to source positions just as
        /// CompileSource does, and leaves any existing cache in place.
        /// </summary>
        protected override void Compile(BuildContext context)
        {
            if (TryCompileAndCache(context, out var diags) == false)
            {
                var positions = Text.Transformers.ConvertPositions(context.BuildKind, diags);
                throw new CompileException(positions);
            }
        }

        protected override void Execute(RunContext context)
        {
            // save thread culture
            var cc = Thread.CurrentThread.CurrentCulture;
            // Scripts run under the runtime's culture; the caller's culture is restored in finally
            // even when the script throws.
            Thread.CurrentThread.CurrentCulture = Language.Runtime.CurrentCulture;

            try
            {
                // Requires m_cache from an earlier successful compile.
                m_cache.RunScript(This, context);
            }
            catch (Exception ex)
            {
                // Only Run builds trace exceptions that TryParseKnownException does not recognize;
                // the original exception is rethrown in every case.
                if (context.BuildKind == BuildKind.Run)
                {
                    if (TryParseKnownException(context, ex, out var ex_known) == false)
                        RoslynTracer.TraceCatch(Id, Uri ,ex);
                }
                throw;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cc;
            }
        }

        protected override async Task ExecuteAsync(RunContext context)
        {
            // save thread culture
            var cc = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = Language.Runtime.CurrentCulture;

            try
            {
                // A cache without an async entry falls back to the synchronous Execute.
                if (m_cache.IsAsyncRunScript)
                {
                    await m_cache.RunScriptAsync(This, context);
                }
                else
                    Execute(context);
            }
            catch (Exception ex)
            {
                if (context.BuildKind == BuildKind.Run)
                {
                    if (TryParseKnownException(context, ex, out var ex_known) == false)
                        RoslynTracer.TraceCatch(Id, Uri, ex);
                }
                throw;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cc;
            }
        }

        /// <summary>
        /// The checks run in order: recognized exceptions first, then compile errors converted
        /// directly, then a generic traced exception.
        /// </summary>
        protected override ExecuteException ParseException(RunContext context, Exception exception)
        {
            if (TryParseKnownException(context, exception, out var exception_known))
                return RoslynTracer.CreateKnownException(this, context.BuildKind, exception_known);

            if (exception is CompileException exec_ex)
                return exec_ex.ToExecuteException();

            return RoslynTracer.CreateException(this, context.BuildKind, exception);
        }

        /// <summary>
        /// On success, the old cache is disposed before a new load context and cache replace it; on
        /// failure, m_cache is left untouched.
        /// </summary>
        protected bool TryCompileAndCache(BuildContext context, out IEnumerable<Diagnostic> diags)
        {
            if (TryCompile(context, out var data, out var refs, out diags))
            {
                // clean
                m_cache?.Dispose();

                var isolateRefs = CheckIsolateRefs(context);

                // The load context is named after the code's Id, uses the host context as its
                // parent, and receives only the non-default references gathered by TryCompile.
                var ctx = new RoslynLoadContext(Id.ToString(), GetHostLoadContext(), refs.ToArray(), isolateRefs);

                using (var stream = new MemoryStream(data))
                {
                    var assembly = ctx.LoadFromStream(stream);
                    // Lets the loaded assembly resolve native libraries through this context.
                    ctx.BindNativeResolver(assembly);

                    m_cache = CreateCache(assembly, context.TargetFramework, context.BuildKind);
                    // Binds the load context to the cache, which then owns the loaded assembly.
                    m_cache.BindLoadContext(ctx);

                    return true;
                }
            }
            else
                return false;
        }

        protected bool TryCompile(BuildContext context, out byte[] data, out IEnumerable<CompileReference> references, out IEnumerable<Diagnostic> diagnostics)
        {
            // The source is the text after TransformText for this build kind, tagged with the
            // code's Uri.
            var source = new CompileSource(TransformText(context), Uri.ToString());

            return TryCompile(context, source, out data, out references, out diagnostics);

        }

        /// <summary>
        /// compileRefs feeds the compiler, while refs collects only package, explicit and library
        /// references for the load context. For example, 3 runtime and 2 platform references, 1
        /// package and 2 explicit paths of which one exists give 1+3+2+1+1 = 8 compile references
        /// but only 2 in refs.
        /// </summary>
        protected bool TryCompile(BuildContext context, CompileSource source, out byte[] data, out IEnumerable<CompileReference> references, out IEnumerable<Diagnostic> diagnostics)
        {
            data = null;
            references = null;
            diagnostics = null;

            var refs = new List<CompileReference>();
            var diags = new List<Diagnostic>();

            // Must run before context.TargetFramework is read below.
            context.ResolveTargetFramework(this);

            // The assembly that contains RoslynCode is always a compile reference.
            var compileRefs = new List<CompileReference> {
                    CompileReference.FromAssembly(typeof(RoslynCode<>)),
                };

            // add default library references
            foreach (var compileRef in Language.Runtime.GetReferences(context.TargetFramework).ToArray())
                compileRefs.Add(compileRef);

            foreach (var compileRef in RhinoCode.Platforms.GetReferences(context.TargetFramework))
                compileRefs.Add(compileRef);

            // add package references
            if (QueryPackages(context)
            .TryGetReferences(context.TargetFramework, out var packageRefs))
            {
                compileRefs.AddRange(packageRefs);
                refs.AddRange(packageRefs);
            }

            // add referenced assemblies

            foreach (var compileRef in References.GetReferences(context.TargetFramework))
            {
                // Explicit references whose files are missing are skipped without a diagnostic.
                if (compileRef.PathExists)
                {
                    compileRefs.Add(compileRef);
                    refs.Add(compileRef);
                }
            }

            // add library assemblies

            foreach (var compileRef in Libraries.Build(new LibraryBuildContext(context)
            {
                BuildPath = Libraries.BuildPath
            }))
            {
                // Built library outputs are kept only if they load.
                if (compileRef.TryLoad())
                {
                    compileRefs.Add(compileRef);
                    refs.Add(compileRef);
                }
            }

            var compileSources = new List<CompileSource>(GetTextReferenceSources());
            // Inserted at index 0, so the main source comes before the extra text sources.
            compileSources.Insert(0, source);

            if (TryCompile(context, compileSources, compileRefs, out data, out var diagnosis))
            {
                references = refs.ToArray();
                return true;
            }
            else
            {
                // If diagnosis is empty, diagnostics stays null.
                if (diagnosis.Length > 0)
                    diagnostics = Enumerable.Concat(diags, diagnosis);

                return false;
            }
        }
    }
}
