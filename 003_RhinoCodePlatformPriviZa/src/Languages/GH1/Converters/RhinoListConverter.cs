/*
 * Declares an enumeration of expansion kinds and a parameter value converter interface that adds a
 * check for whether given data can be cast.
 */
using System.Diagnostics.CodeAnalysis;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters;

enum ExpandKind
{
  Item,
  GH_Struct,
  GH_DataTree,
  Dictionary,
  Enumerable
}

interface IRhinoListConverter : IParamValueConverter
{
  bool CanCast(object data);
}
