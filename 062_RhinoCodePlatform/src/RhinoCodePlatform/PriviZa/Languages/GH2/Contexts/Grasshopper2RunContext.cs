/*
 * A run context holding the component's data access for the script. With an iteration count it is
 * titled from dataAccess.Index, e.g. index 0 of 2 is "Run Script (1 of 2)"; otherwise the base
 * identity applies.
 */
using Grasshopper2.Components;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Contexts;

public sealed class Grasshopper2RunContext : RunContext, IGrasshopper2ProcessContext
{
  public IDataAccess DataAccess
  {
    get;
  }

  public Grasshopper2RunContext(IDataAccess dataAccess, bool defaultOutputStream = false, bool defaultErrorStream = false) : base(defaultOutputStream, defaultErrorStream)
  {
    DataAccess = dataAccess;
  }

  public Grasshopper2RunContext(IDataAccess dataAccess, int iterations, bool defaultOutputStream = false, bool defaultErrorStream = false) :
    base(new Grasshopper2ContextIdentity(dataAccess.Index, iterations), defaultOutputStream, defaultErrorStream)
  {
    DataAccess = dataAccess;
  }
}
