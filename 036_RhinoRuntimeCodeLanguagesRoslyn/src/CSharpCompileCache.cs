/*
 * Wraps a compiled script assembly for running. The constructor looks up the type
 * __RhinoCodeScript__ and its __RunScript__ method, marks the run as async when that method has
 * AsyncStateMachineAttribute, and creates one instance that every later run reuses. IsValid adds a
 * check to the base rules: under the WhenIdentical policy, the code's URI and library signature
 * must match the ones seen at build time. Both run methods invoke the entry method with the code
 * and run context, passing DoNotWrapExceptions so a script's exception surfaces as thrown rather
 * than wrapped in TargetInvocationException.
 */
using System.Reflection;
using System.Runtime.CompilerServices;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages.Roslyn.Core;

namespace Rhino.Runtime.Code.Languages.Roslyn
{

  internal class CSharpCompileCache : RoslynCompileCache
  {
    #region Constructor
    public CSharpCompileCache(CSharpCode code, Assembly assembly, TargetFramework framework, BuildKind buildKind) :
      base(code, assembly, framework, buildKind)
    {
      if (code == null)
        throw new ArgumentNullException(nameof(code));

      if (assembly == null)
        throw new ArgumentNullException(nameof(assembly));

      m_scriptClassType = CachedObject.GetType("__RhinoCodeScript__");
      m_entryMethod = m_scriptClassType.GetMethod("__RunScript__");

      IsAsyncRunScript = m_entryMethod.CustomAttributes.Any(a => a.AttributeType == typeof(AsyncStateMachineAttribute));

      m_sourceUri = code.Uri;
      // Missing libraries count as an empty signature, so IsValid treats null and empty alike.
      m_libSignature = code.Libraries?.Signature ?? string.Empty;
      // Created once here, so state held in the script instance carries across runs.
      m_scope = Activator.CreateInstance(m_scriptClassType);
    }
    #endregion

    #region ILanguageCache
    public override bool IsValid(Rhino.Runtime.Code.Code code, TargetFramework framework, BuildContext context)
    {
      if (!base.IsValid(code, framework, context))
        return false;

      if (CachePolicy.WhenIdentical == context.CachePolicy)
      {
        if (!m_sourceUri.Equals(code.Uri))
          return false;

        if (m_libSignature != (code.Libraries?.Signature ?? string.Empty))
          return false;
      }

      return true;
    }

    public override void RunScript(IThisCode code, RunContext context)
    {
      var result = m_entryMethod.Invoke(m_scope, BindingFlags.DoNotWrapExceptions, null, new object[] { code, context }, null);
    }

    public override async Task RunScriptAsync(IThisCode code, RunContext context)
    {
      // Expects the entry method to return a Task, as when IsAsyncRunScript is true.
      var task = (Task)m_entryMethod.Invoke(m_scope, BindingFlags.DoNotWrapExceptions, null, new object[] { code, context }, null);
      await task;
    }
    #endregion

    #region Fields / Methods
    protected readonly Type m_scriptClassType;
    protected readonly MethodInfo m_entryMethod;
    protected readonly Uri m_sourceUri;
    protected readonly string m_libSignature;
    protected readonly object m_scope;
    #endregion
  }
}
