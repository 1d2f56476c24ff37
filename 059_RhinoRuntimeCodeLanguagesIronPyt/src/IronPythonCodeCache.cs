/*
 * Holds one compiled IronPython script together with its compiled scope-prep code, prepared scope,
 * exec specs, references and whether print was rewired for exclusive streams. The validity checks
 * add scope validity and a matching print mode to the base cache check.
 */
using IronPython.Compiler;
using IronPython.Hosting;
using IronPython.Runtime;
using IronPython.Runtime.Operations;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.IronPython2;
using Rhino.Runtime.Code.Statements;
using Rhino.Runtime.Code.Text;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
    public class IronPythonCodeCache : CompileCache<CompiledCode>
    {
        public CompiledCode ScopePrepCodeObj { get; }
        public ExecSpecifierResult ExecSpecs { get; } = ExecSpecifierResult.NotSpecified;
        public IronPythonScopeCache ScopeCache { get; }
        public CompileReference[] References { get; }
        public bool UsingFuturePrint { get; }

        public IronPythonCodeCache(
            IronPythonCode code,
            CompiledCode codeObj,
            BuildContext context,
            CompiledCode scopePrepCode,
            IronPythonScopeCache scopeCache,
            IEnumerable<CompileReference> references,
            bool usingFuturePrint)
            : base(code, codeObj, context.TargetFramework, context.BuildKind)
        {
            ScopePrepCodeObj = scopePrepCode;
            ScopeCache = scopeCache;
            // Captured when the cache is created; UpdateSearchPaths reads this copy instead of
            // parsing the text again.
            ExecSpecs = code.Text.GetExecSpecs();
            References = references.ToArray();
            UsingFuturePrint = usingFuturePrint;
        }

        public bool IsValid(Code code, IronPythonRuntime runtime)
        {
            return IsValid(code) && ScopeCache.IsValid(runtime);
        }

        public bool IsValid(Code code, BuildContext context, IronPythonRuntime runtime)
        {
            // A cache built with ExclusiveStreams false and used for a run with true fails here,
            // because the compiled prep code has no print rewiring.
            if (UsingFuturePrint != ((context as RunContext)?.ExclusiveStreams ?? false)) { return false; }
            // The scope is checked only when the context's cache policy is RequireMatchingScope.
            return IsValid(code, context.TargetFramework, context) 
                && (CachePolicy.RequireMatchingScope != context.CachePolicy || ScopeCache.IsValid(runtime));
        }
    }
}
