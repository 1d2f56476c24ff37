// Stand-in for the host SDK: Rhino.Marketplace.TamperDetectedException, a metering state file that fails its check.
using System;

namespace Rhino.Marketplace
{
  public class TamperDetectedException : Exception
  {
    public TamperDetectedException(string message) : base(message) { }
  }
}
