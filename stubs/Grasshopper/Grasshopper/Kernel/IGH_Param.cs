// Stand-in for the older node editor's SDK: a parameter, standalone or on a component, holding the
// data of one solution and the wires it collects it from.
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
  public interface IGH_Param : IGH_ActiveObject
  {
    GH_ParamAccess Access { get; set; }
    /// <summary>The type of the data items the parameter holds.</summary>
    Type Type { get; }
    /// <summary>Whether the parameter is an input or output of a component, or stands alone.</summary>
    GH_ParamKind Kind { get; }
    bool Obsolete { get; }
    bool Optional { get; set; }
    bool MutableNickName { get; set; }
    GH_ParamData DataType { get; }
    IList<IGH_Param> Sources { get; }
    IList<IGH_Param> Recipients { get; }
    int SourceCount { get; }
    void AddSource(IGH_Param source);
    IGH_Structure VolatileData { get; }
    int VolatileDataCount { get; }
    bool AddVolatileDataList(GH_Path path, IEnumerable list);
    bool AddVolatileDataTree(IGH_Structure tree);
  }
}
