/*
 * Flags that control data expansion. Default combines all seven named flags except None: 2 + 4 +
 * 32 + 64 + 128 + 256 + 1024 = 1510.
 */
using System;

namespace Grasshopper2.Data;

[Flags]
public enum ExpansionOptions
{
  None = 0,

  ExpandTwigs = 2,

  ExpandTrees = 4,

  Recurse = 32,

  Simplify = 64,

  GraftMixed = 128,

  RepairPears = 256,

  StandardTypes = 1024,

  Default = ExpandTwigs | ExpandTrees | Recurse | Simplify | GraftMixed | RepairPears | StandardTypes
}
