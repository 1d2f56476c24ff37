/*
 * A project server that provides nothing. Both GetArguments overloads return an empty sequence
 * whatever input they get. Every TryPrepareContext overload returns false without touching the
 * context it is given.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Platform;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Testing;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodePlatform.Projects.Surrogates
{
  public sealed class SurrogateProjectServer : BasePriviZaProjectServer
  {
    public override IEnumerable<Param> GetArguments(LanguageSpec languageSpec)
    {
      return Enumerable.Empty<Param>();
    }

    public override IEnumerable<Param> GetArguments(IProject project, Rhino.Runtime.Code.Code code)
    {
      return Enumerable.Empty<Param>();
    }

    public override bool TryPrepareContext(LanguageSpec languageSpec, RunContext context)
    {
      // Returning false reports that no context was prepared for this language.
      return false;
    }

    public override bool TryPrepareContext(IProject project, Rhino.Runtime.Code.Code code, RunContext context)
    {
      return false;
    }

    public override bool TryPrepareContext(IStoredTestsLibrary tests, StoredTest test, RunContext context)
    {
      return false;
    }

    public override bool TryInvoke(string endpoint, InvokeContext context)
    {
      throw new System.NotImplementedException();
    }
  }
}
