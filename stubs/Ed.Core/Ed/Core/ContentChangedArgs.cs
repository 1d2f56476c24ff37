// Stand-in for the Ed (Monaco) editor control's text-changed event data (Ed.Core).
using System;

namespace Ed.Core
{
  public class ContentChangedArgs : EventArgs
  {
  }
}
