// Stand-in for the host SDK: Rhino.Runtime.LicenseStateChangedEventArgs, sent when the licence state changes.
using System;

namespace Rhino.Runtime
{
  public class LicenseStateChangedEventArgs : EventArgs
  {
  }
}
