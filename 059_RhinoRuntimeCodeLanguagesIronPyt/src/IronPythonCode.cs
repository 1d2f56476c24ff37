/*
 * Runs a script text as IronPython code. Compile turns the text into a cache through CreateCache:
 * the compiled module, a compiled scope-preparation snippet and a scope already prepared with it.
 * Execute then chooses a scope through GetExecuteScope, updates the module search paths, fills the
 * scope from the run context's inputs and outputs, optionally installs a trace function, runs the
 * cached module and copies declared outputs back to the context. Static locks shared by every
 * instance serialize changes to the runtime's output and error streams, to tracing and to search
 * paths. BeginStreams must come before EndStreams, and EndStreams does nothing unless BeginStreams
 * redirected a stream.
 */
using IronPython.Compiler;
using IronPython.Runtime;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Parsing;
using Rhino.Runtime.Code.Statements;
using Rhino.Runtime.Code.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Diagnostics;
using System.IO;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    public abstract class IronPythonCode : Code
    {
        /// <summary>
        /// Run option keys read by GetExecuteScope; GetContextOptionsDefaults sets both to false.
        /// </summary>
        protected const string IRONPY_RELOAD_ENGINE = "python.reloadEngine";
        protected const string IRONPY_KEEP_SCOPE = "python.keepScope";

        /// <summary>
        /// One marshaller instance serves Marsh and the parameterless CreateListMarshaller; the
        /// overload that takes an item converter builds a new one.
        /// </summary>
        protected static readonly IronPythonListMarsh s_listMarshaller = new IronPythonListMarsh();
        /// <summary>
        /// Allows recursion so a thread that already holds the write lock can enter
        /// UpdateSearchPaths again without deadlocking.
        /// </summary>
        protected static readonly ReaderWriterLockSlim s_scopeLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        protected static readonly object s_tracelock = new object();
        protected static readonly object s_iolock = new object();

        public override bool CanMarsh { get; } = true;
        public override bool CanMarshLists { get; } = true;

        protected readonly ITextTransformer m_futureTransformer;
        protected readonly IronPythonRuntime m_runtime;

        /// <summary>
        /// Null until Compile runs and again after ExpireCache; the IsCached overloads return false
        /// while it is null.
        /// </summary>
        protected IronPythonCodeCache m_cache;
        /// <summary>
        /// Streams that were active before BeginStreams redirected them, kept for EndStreams to
        /// restore or dispose; m_hasStreams stops a second BeginStreams from overwriting them.
        /// </summary>
        protected Stream m_stdout_prev;
        protected Stream m_stderr_prev;
        protected bool m_hasStreams;

        public IronPythonCode(ILanguage lang, string text, bool readOnly) : base(lang)
        {
            m_runtime = (IronPythonRuntime)lang.Runtime;
            Text.Set(text);
            Text.IsReadOnly = readOnly;
            Title = DefaultTitle + ".py";

            m_futureTransformer = new IronPythonFutureTransformer();
            // Pushed onto the core source group so that TransformText in CreateCache applies it
            // before compiling.
            Text.Transformers.Push(SourceGroup.Core, m_futureTransformer);
        }

        protected override TextContainer CreateTextContainer()
        {
            return new TextContainer(this, new IronPythonPackageSpecifier((IronPythonEnvirons)Language.Environs));
        }

        public override bool IsCached()
        {
            return m_cache?.IsValid(this, m_runtime) ?? false;
        }

        public override bool IsCached(BuildContext context)
        {
            return m_cache?.IsValid(this, context, m_runtime) ?? false;
        }

        public override void ExpireCache()
        {
            m_cache = null;
        }

        public ScriptScope GetScope() { return m_cache?.ScopeCache.Scope; }

        protected override void OnStorageSet(CodeStorageSetEventArgs args)
        {
            base.OnStorageSet(args);
            // The compiled file path and __file__ come from the storage path, so a new storage
            // location makes the cache stale.
            ExpireCache();
        }

        protected override void BeginTrace(IExecTracer tracer)
        {
            IronPythonTracer.Tracker.BeginTrack(this, tracer);
        }

        protected override void EndTrace()
        {
            IronPythonTracer.Tracker.EndTrack(this);
        }

        protected override void BeginStreams(RunContext context)
        {
            lock (s_iolock)
            {
                // A nested call returns here, so the streams saved by the first call are the ones
                // restored.
                if (m_hasStreams) { return; }

                m_hasStreams = false;
                if (context.HasOutputStream)
                {
                    m_stdout_prev = m_runtime.ScriptRuntime.IO.OutputStream;
                    m_runtime.ScriptRuntime.IO.SetOutput(context.OutputStream, Encoding.Default);
                }
                if (context.HasErrorStream)
                {
                    m_stderr_prev = m_runtime.ScriptRuntime.IO.ErrorStream;
                    m_runtime.ScriptRuntime.IO.SetErrorOutput(context.ErrorStream, Encoding.Default);
                }
                // False when the context supplies neither stream, so the matching EndStreams
                // returns at once.
                m_hasStreams = context.HasOutputStream || context.HasErrorStream;
            }
        }

        protected override void EndStreams(RunContext context)
        {
            lock (s_iolock)
            {
                if (!m_hasStreams) { return; }

                // ResetWithNew and the default case dispose the saved streams and then install
                // fresh platform streams or the runtime defaults. ResetWithPrev puts the saved
                // streams back without disposing them and falls back to the defaults when none
                // were saved.
                switch (context.ResetStreamsPolicy)
                {
                    case ResetStreamPolicy.ResetWithNew:
                        if (context.HasOutputStream)
                        {
                            DisposePrevStdOutStream();
                            m_runtime.ScriptRuntime.IO.SetOutput(PlatformStream.CreateOutput(), Encoding.Default);
                        }
                        if (context.HasErrorStream)
                        {
                            DisposePrevStdErrStream();
                            m_runtime.ScriptRuntime.IO.SetErrorOutput(PlatformStream.CreateError(), Encoding.Default);
                        }
                        break;

                    case ResetStreamPolicy.ResetWithDefault:
                    default:
                        if (context.HasOutputStream)
                        {
                            DisposePrevStdOutStream();
                            m_runtime.ScriptRuntime.IO.SetOutput(IronPythonRuntime.DefaultOutputStream, Encoding.Default);
                        }
                        if (context.HasErrorStream)
                        {
                            DisposePrevStdErrStream();
                            m_runtime.ScriptRuntime.IO.SetErrorOutput(IronPythonRuntime.DefaultErrorStream, Encoding.Default);
                        }
                        break;

                    case ResetStreamPolicy.ResetWithPrev:
                        if (context.HasOutputStream)
                        {
                            m_runtime.ScriptRuntime.IO.SetOutput(m_stdout_prev ?? IronPythonRuntime.DefaultOutputStream, Encoding.Default);
                        }
                        if (context.HasErrorStream)
                        {
                            m_runtime.ScriptRuntime.IO.SetErrorOutput(m_stderr_prev ?? IronPythonRuntime.DefaultErrorStream, Encoding.Default);
                        }
                        break;
                }

                m_hasStreams = false;
            }
        }

        private void DisposePrevStdOutStream()
        {
            // The runtime's default stream is installed again on later resets, so it is never
            // disposed, only dropped from the field.
            if (m_stdout_prev != IronPythonRuntime.DefaultOutputStream) { m_stdout_prev?.Dispose(); }
            m_stdout_prev = null;
        }

        private void DisposePrevStdErrStream()
        {
            if (m_stderr_prev != IronPythonRuntime.DefaultErrorStream) { m_stderr_prev?.Dispose(); }
            m_stderr_prev = null;
        }

        public override ReadOnlyContextOptions GetContextOptionsDefaults()
        {
            var options = new ReadOnlyContextOptions(new Dictionary<string, object>() 
            {
                { IRONPY_RELOAD_ENGINE, false },
                { IRONPY_KEEP_SCOPE, false }
            });

            return options;
        }

        protected override void Compile(BuildContext context)
        {
            // A ScopePrep that rewires print is generated only for a RunContext with
            // ExclusiveStreams; a plain BuildContext yields false.
            var useContextPrint = (context as RunContext)?.ExclusiveStreams ?? false;
            m_cache = CreateCache(context, useContextPrint);
        }

        protected override Task ExecuteAsync(RunContext context)
        {
            return Task.Run(() => { Execute(context); });
        }

        protected override void Execute(RunContext context)
        {
            var scope = GetExecuteScope(context);
            // A BuildKind above zero means a tracing run; CreateCache uses the same test to
            // compile without optimization.
            var withTracing = context.BuildKind > 0;

            // Inside a run group, BeginRunGroup has already set the search paths once for the
            // whole group.
            if (!m_inRunGroup) UpdateSearchPaths();
            // Every auto-declared input is bound, to None when the context has no value, so the
            // script can refer to the name without a NameError.
            foreach (var input in Inputs)
            {
                if (!input.AutoDeclare) { continue; }

                if (context.Inputs.TryGet(input, out var value))
                {
                    scope.SetVariable(input.Name, value);
                }
                else
                {
                    scope.SetVariable(input.Name, null);
                }
            }
            // Parameters that are both input and output are skipped here, so the input value bound
            // above is not replaced by the output slot's value.
            foreach (var output in Outputs.Except(Inputs))
            {   
                if (!output.AutoDeclare) { continue; }

                if (context.Outputs.TryGet(output, out var value))
                {
                    scope.SetVariable(output.Name, value);
                }
                else
                {
                    scope.SetVariable(output.Name, null);
                }
            }

            // Runs after the parameters are bound, so __id__, __file__, __this__ and
            // __transformers__ win over a parameter with the same name.
            PrepareScope(scope);
            try
            {
                if (withTracing)
                {
                    lock (s_tracelock)
                    {
                        // The begin-trace snippet leaves __ironpy_tracefunc__ in the scope, and
                        // that object is what gets installed as the runtime's trace function.
                        m_runtime.BeginTraceCode.Execute(scope);
                        scope.TryGetVariable("__ironpy_tracefunc__", out var t);
                        m_runtime.SetTracing(t);
                    }
                }

                BeginRun(context, scope);
                m_cache.CachedObject.Execute(scope);
                EndRun(context, scope);
            }
            finally
            {
                // Runs even when the script throws, so tracing never stays switched on for later
                // runs.
                if (withTracing)
                {
                    lock (s_tracelock)
                    {
                        m_runtime.SetTracing(null);
                        m_runtime.EndTraceCode.Execute(scope);
                    }
                }
            }

            // Reached only when execution did not throw; outputs whose variable is missing from
            // the scope are left unchanged in the context.
            foreach (var output in Outputs)
            {
                if (output.AutoDeclare && scope.TryGetVariable(output.Name, out var val))
                {
                    context.Outputs.Set(output, val, true, true);
                }
            }
        }

        /// <summary>
        /// Checks known exceptions first, then compile errors, then formats the exception through
        /// the engine. When the formatted text parses as a Python traceback, the trace log is
        /// attached; otherwise the whole formatted text becomes the message.
        /// </summary>
        protected override ExecuteException ParseException(RunContext context, Exception exception)
        {
            if (TryParseKnownException(context, exception, out var knownEx))
            {
                return knownEx;
            }

            // check Compile Exception
            if (exception is CompileException compileEx)
            {
                return compileEx.ToPythonExecuteException();
            }

            // check Execute Exception
            var formatted = m_runtime.ScriptEngine.GetService<ExceptionOperations>().FormatException(exception);
            if (ExecuteTrace.TryParsePythonTrace(this, context.BuildKind, formatted, out var tracelog))
            {
                return new ExecuteException(exception.Message, tracelog, exception);
            }
            return new ExecuteException(formatted, exception);
        }

        #region private methods

        /// <summary>
        /// With reloadEngine true the cached scope is never reused, even with keepScope true. With
        /// keepScope alone and a cache, the cached scope is returned as it stands. Otherwise a new
        /// scope is created, and the scope-prep code runs in it only when a cache exists.
        /// </summary>
        private ScriptScope GetExecuteScope(RunContext context)
        {
            var allow = true;

            // reload everything
            if (context.Options.Get(IRONPY_RELOAD_ENGINE, false))
            {
                m_runtime.Reload();
                allow = false;
            }

            if (allow && context.Options.Get(IRONPY_KEEP_SCOPE, false))
            {
                if (m_cache != null)
                {
                    return m_cache.ScopeCache.Scope;
                }
            }

            var s = m_runtime.ScriptEngine.CreateScope();
            PrepareNewScope(s, m_cache?.ScopePrepCodeObj);

            return s;
        }

        /// <summary>
        /// Both compilations share one option set taken from a new scope. Syntax errors become
        /// diagnostic IPYC02 with a mapped position; any other failure becomes IPYC01 without a
        /// position.
        /// </summary>
        private IronPythonCodeCache CreateCache(BuildContext context, bool useContextPrint)
        {
            try
            {
                var preparedSource = TransformText(context);
                var withTracing = context.BuildKind > 0;

                var preScope = m_runtime.ScriptEngine.CreateScope();
                var preOpts = (PythonCompilerOptions)m_runtime.ScriptEngine.GetCompilerOptions(preScope);
                // Optimization is turned off for tracing builds.
                preOpts.Optimized = !withTracing;
                // Naming the module __main__ makes a script's "if __name__ == '__main__'" block
                // run.
                preOpts.ModuleName = "__main__";
                preOpts.Module |= ModuleOptions.Initialize;

                var libBuildContext = new LibraryBuildContext(context)
                {
                    BuildPath = Libraries.BuildPath
                };
                // Libraries are built before the prep source is generated, because that source
                // adds references to their assemblies.
                var librefs = Libraries.Build(libBuildContext).ToArray();

                var scopePrepSource = GetScopePrepSource(context, useContextPrint, librefs);
                var scopePrepCode = m_runtime.ScriptEngine
                    .CreateScriptSourceFromString(scopePrepSource, SourceCodeKind.Statements)
                    .Compile(preOpts);

                // Compiled as a file under the absolute storage path, so tracebacks name that
                // path.
                var compiled = m_runtime.ScriptEngine
                    .CreateScriptSourceFromString(preparedSource, GetAbsoluteStoragePath(), SourceCodeKind.File)
                    .Compile(preOpts);

                var scopeCache = new IronPythonScopeCache(m_runtime, preScope);
                // Prepares the cached scope now, so a keepScope run can use it without running the
                // prep code again.
                PrepareNewScope(scopeCache.Scope, scopePrepCode);
                return new IronPythonCodeCache(this, compiled, context, scopePrepCode, scopeCache, librefs, useContextPrint);
            }
            catch (SyntaxErrorException pyEx)
            {
                // The error position refers to the transformed text; the transformers map it back
                // to the user's text for this build kind.
                var pos = Text.Transformers.ConvertPosition(context.BuildKind, new TextPosition(pyEx.RawSpan.Start.Line, pyEx.RawSpan.Start.Column));
                var refr = new CodeReference(Uri, pos);
                var d = new Diagnostic("IPYC02", DiagnosticSeverity.Error, pyEx.Message, refr);
                throw new CompileException(d);
            }
            catch (Exception ex)
            {
                var d = new Diagnostic("IPYC01", DiagnosticSeverity.Error, ex.Message);
                throw new CompileException(d);
            }
        }

        /// <summary>
        /// Search paths are updated in both branches. When there is a context and a cached scope,
        /// that scope is prepared and, if the group traces, tracing is switched on once for the
        /// whole group rather than for each run.
        /// </summary>
        protected override void BeginRunGroup(RunGroup runGroup)
        {
            base.BeginRunGroup(runGroup);

            if (runGroup.HasContext)
            {
                this.UpdateSearchPaths();
                var scope = m_cache?.ScopeCache.Scope;
                if (scope != null)
                {
                    PrepareScope(scope);
                    if (runGroup.IsTracing)
                    {
                        m_runtime.BeginTraceCode.Execute(scope);
                        scope.TryGetVariable("__ironpy_tracefunc__", out var t);
                        m_runtime.SetTracing(t);
                    }
                }
            }
            else
            {
                this.UpdateSearchPaths();
            }
        }

        protected override void EndRunGroup(RunGroup runGroup)
        {
            // Mirrors BeginRunGroup: tracing is cleared before the end-trace snippet runs and
            // before the base class finishes the group.
            if (runGroup.HasContext)
            {
                var scope = m_cache?.ScopeCache.Scope;
                if (scope != null && runGroup.IsTracing)
                {
                    m_runtime.SetTracing(null);
                    m_runtime.EndTraceCode.Execute(scope);
                }
            }
            base.EndRunGroup(runGroup);
        }

        protected virtual void BeginRun(RunContext context, ScriptScope scope) { }
        protected virtual void EndRun(RunContext context, ScriptScope scope) { }

        #endregion

        #region private methods

        private void PrepareScope(ScriptScope scope)
        {
            scope.SetVariable("__id__", Id);
            scope.SetVariable("__file__", GetAbsoluteStoragePath());
            scope.SetVariable("__this__", This);
            scope.SetVariable("__transformers__", Text.Transformers);
        }

        #endregion

        public override object Marsh(ConvertDirection direction, object data)
        {
            // Null values, outgoing values and Python lists pass through unchanged. Only an
            // incoming generic List<> is converted, and only when the list marshaller's Cast
            // succeeds; otherwise the original object is returned.
            if (data == null) { return data; }

            if (direction == ConvertDirection.Outgoing) { return data; }
            if (data is PythonList) { return data; }

            if (ParamType.IsGenericType(data.GetType(), typeof(List<>)))
            {
                if (s_listMarshaller.Cast(direction, data, out var cast)) { return cast; }
            }
            return data;
        }

        public override IParamValueMarshaller CreateListMarshaller() { return s_listMarshaller; }
        public override IParamValueMarshaller CreateListMarshaller(IParamValueConverter itemConverter) { return new IronPythonListMarsh(itemConverter); }

        #region private methods

        private static void PrepareNewScope(ScriptScope scope, CompiledCode scopePrep)
        { 
            if (scopePrep != null) { scopePrep.Execute(scope); }
        }

        /// <summary>
        /// Collects paths in this order: the stored file's folder, exec-spec paths, environ paths,
        /// folders of path references, cached non-library references, environs paths and runtime
        /// paths. Cached library references are loaded instead of added. Distinct keeps only the
        /// first copy of each path.
        /// </summary>
        private void UpdateSearchPaths()
        {
            s_scopeLock.EnterWriteLock();
            try
            {
                var paths = new List<string>();
                if (HasStorage && Uri.IsFile) { paths.Add(Path.GetDirectoryName(Uri.LocalPath)); }

                // After a build, the exec specs captured in the cache are used; before one, they
                // are parsed from the current text.
                if ((m_cache?.ExecSpecs ?? Text.GetExecSpecs()).TryGetSearchPaths(out var execPaths))
                {
                    paths.AddRange(execPaths);
                }

                if (Environ is IronPythonEnviron ipyenv)
                {
                    paths.AddRange(ipyenv.GetSearchPaths());
                }

                foreach (var refr in References.GetPathReferences())
                {
                    paths.Add(Path.GetDirectoryName(refr.Path));
                }

                if (m_cache != null)
                {
                    foreach (var refr in m_cache.References)
                    {
                        if (refr.IsLibrary) { refr.TryLoad(); }
                        else { paths.Add(Path.GetDirectoryName(refr.Path)); }
                    }
                }

                paths.AddRange(m_runtime.Environs.SearchPaths);
                paths.AddRange(m_runtime.SearchPaths);
                m_runtime.SetSearchPaths(paths.Distinct());
            }
            finally
            {
                // Releases the lock only if it is held, so the finally block cannot fail when
                // entering the lock threw.
                if (s_scopeLock.IsWriteLockHeld)
                {
                    s_scopeLock.ExitWriteLock();
                }
            }
        }

        private string GetScopePrepSource(BuildContext context, bool useContextPrint, CompileReference[] librefs)
        {
            // Python requires a __future__ import at the very start of the source, so it begins
            // the buffer before anything else is appended.
            var scopePrep = new StringBuilder(useContextPrint
                ? "from __future__ import print_function;\n"
                : string.Empty);

            void addReference(string t) { scopePrep.AppendLine($"__ironpy_clr__.AddReference('{t}')"); }

            // The __ironpy_ prefix keeps the sys and clr aliases apart from user names; exit is
            // bound to sys.exit.
            scopePrep.Append($@"
import sys as __ironpy_sys__
import clr as __ironpy_clr__
__ironpy_clr__.AddReference('System')
exit = __ironpy_sys__.exit
");

            // References are added in order: runtime libraries, platform references, package
            // references, this code's library references and built libraries.
            foreach (var sysref in m_runtime.GetReferences(context.TargetFramework).Where(r => r.IsLibrary))
            {
                addReference(sysref.Name);
            }

            foreach (var platref in RhinoCode.Platforms.GetReferences(context.TargetFramework))
            {
                addReference(platref.Name);
            }

            IEnumerable<CompileReference> pkgrefs = default;
            if (QueryPackages(context).TryGetReferences(context.TargetFramework, out pkgrefs))
            {
                foreach (var pkgref in pkgrefs) { addReference(pkgref.Name); }
            }

            foreach (var langref in this.References.GetReferences(context.TargetFramework).Where(r => r.IsLibrary))
            {
                // A reference is added only after it loads, so failed loads are left out of the
                // prep source.
                if (langref.TryLoad()) { addReference(langref.Name); }
            }

            foreach (var libref in librefs)
            {
                if (libref.TryLoad(out var lib)) { addReference(lib.GetName().Name); }
            }

            if (useContextPrint)
            {
                // The print replacement writes to the run context when no file argument is given
                // and the context has exclusive streams; otherwise it calls the original print
                // saved as __print__. __this__ is looked up only at call time, so PrepareScope may
                // set it after this code has run.
                scopePrep.AppendLine($@"
def __ironpy_context_print__(*args, **kwargs):
  file = kwargs.get('file', None)
  __res__, __ctx__ = __this__.TryGetContext()
  if not file and __res__ and __ctx__.ExclusiveStreams:
    sep = kwargs.get('sep', ' ')
    end = kwargs.get('end', '\n')
    __ctx__.TryWrite(sep.join(str(o) for o in args) + end)
  else:
    __print__(*args, **kwargs)
__print__, print = print, __ironpy_context_print__
");
            }

            return scopePrep.ToString();
        }

        #endregion
    }
}
