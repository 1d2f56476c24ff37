/*
 * Contract for component logic: create the input and output parameters, then run Execute against
 * supplied data access.
 */
using Grasshopper2.Parameters;

namespace Grasshopper2.Components.Descriptive;

public abstract class AiComponentLogic
{
  public abstract IParameter[] CreateInputParameters();
  public abstract IParameter[] CreateOutputParameters();

  public abstract void Execute(IDataAccess access);
}
