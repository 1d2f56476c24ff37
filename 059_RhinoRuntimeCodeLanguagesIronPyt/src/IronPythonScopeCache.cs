/*
 * Pairs a `ScriptScope` with the `Id` of the runtime that created it; `IsValid` compares that `Id`
 * with the current one, which `Reload` replaces, so scopes from before a reload report invalid.
 */
using IronPython.Hosting;
using IronPython.Compiler;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;

using Rhino.Runtime.Code.Execution;

using System;

namespace Rhino.Runtime.Code.Languages.IronPython2
{
  public class IronPythonScopeCache
  {
    private readonly Guid _id;

    #region Properties

    public ScriptScope Scope { get; }

    #endregion

    #region Constructors

    public IronPythonScopeCache(IronPythonRuntime runtime, ScriptScope scope)
    {
      _id = runtime.Id;
      Scope = scope;
    }
    #endregion

    #region Methods

    public bool IsValid(IronPythonRuntime runtime)
    {
      return _id.Equals(runtime.Id);
    }
    #endregion
  }
}
