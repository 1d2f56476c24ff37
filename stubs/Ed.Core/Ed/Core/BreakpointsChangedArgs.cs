// Stand-in for the Ed (Monaco) editor control's breakpoints-changed event data (Ed.Core).
using System;

namespace Ed.Core
{
  public class BreakpointsChangedArgs : EventArgs
  {
  }
}
