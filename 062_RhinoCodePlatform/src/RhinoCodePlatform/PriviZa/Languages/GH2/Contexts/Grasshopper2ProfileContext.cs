/*
 * A profiling context that carries the component's data access for the script. Given an iteration
 * count, it is titled from dataAccess.Index, e.g. index 1 of 3 reads "Run Script (2 of 3)";
 * without one, the base identity is kept.
 */
using Grasshopper2.Components;

using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Profiling;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Contexts;

public sealed class Grasshopper2ProfileContext : ProfileContext, IGrasshopper2ProcessContext
{
  public IDataAccess DataAccess
  {
    get;
  }
  
  public Grasshopper2ProfileContext(IDataAccess dataAccess, bool defaultOutputStream = false, bool defaultErrorStream = false) : base(defaultOutputStream, defaultErrorStream)
  {
    DataAccess = dataAccess;
  }
  
  public Grasshopper2ProfileContext(IDataAccess dataAccess, int iterations, bool defaultOutputStream = false, bool defaultErrorStream = false) : 
    base(new Grasshopper2ContextIdentity(dataAccess.Index, iterations), defaultOutputStream, defaultErrorStream)
  {
    DataAccess = dataAccess;
  }
}
