// Stand-in for the host SDK: Rhino.Runtime.LicenseUtils, licence queries. Nothing is licensed here.
using System;

namespace Rhino.Runtime
{
  public static class LicenseUtils
  {
    /// <summary>The licence type of the product as a LicenseType value; -1: no licence.</summary>
    public static int GetLicenseType(Guid productId) => -1;
  }
}
