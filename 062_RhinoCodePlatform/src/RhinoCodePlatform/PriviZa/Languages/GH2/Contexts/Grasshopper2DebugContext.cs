/*
 * A debug context that carries the component's data access for the script. The iterations overload
 * titles the context from dataAccess.Index, e.g. "Run Script (1 of 4)" for index 0, while the
 * other overload keeps the base identity.
 */
using Grasshopper2.Components;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Contexts;

public sealed class Grasshopper2DebugContext : DebugContext, IGrasshopper2ProcessContext
{
  public IDataAccess DataAccess
  {
    get;
  }

  public Grasshopper2DebugContext(IDataAccess dataAccess, bool defaultOutputStream = false, bool defaultErrorStream = false) : base(defaultOutputStream, defaultErrorStream)
  {
    DataAccess = dataAccess;
  }

  public Grasshopper2DebugContext(IDataAccess dataAccess, int iterations, bool defaultOutputStream = false, bool defaultErrorStream = false) :
    base(new Grasshopper2ContextIdentity(dataAccess.Index, iterations), defaultOutputStream, defaultErrorStream)
  {
    DataAccess = dataAccess;
  }
}
