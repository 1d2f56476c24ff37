// Stand-in for the older node editor's SDK: raised when a document solution ends.
using System;

namespace Grasshopper.Kernel
{
  public class GH_SolutionEventArgs : EventArgs
  {
  }
}
