// Stand-in for the older node editor's SDK: raised when a document is enabled or disabled.
using System;

namespace Grasshopper.Kernel
{
  public class GH_DocEnabledEventArgs : EventArgs
  {
  }
}
