// Stand-in for the older node editor's SDK: a parameter holding file paths.
using System;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Parameters
{
  public class Param_FilePath : GH_PersistentParam<GH_String>
  {
    public Param_FilePath() : base("File Path", "File", "Contains a collection of file paths", "Params", "Primitive") { }

    public override Guid ComponentGuid => new Guid("06953bda-1d37-4d58-9b38-4b3c74e54c8f");
  }
}
