// Stand-in for the host SDK: Rhino.Marketplace.MeterUsageClient, the cloud marketplace's metering
// (billing) service. There is no such service here: every submission is denied (unpaid).
using System;

namespace Rhino.Marketplace
{
  public static class MeterUsageClient
  {
    public enum Result
    {
      Ok,
      Transient,
      Denied,
    }

    public static Result Submit(DateTime hourUtc, int quantity, bool isDryRun, string region, out string recordId, out string errorMessage)
    {
      recordId = null;
      errorMessage = "no metering service: usage not paid";
      return Result.Denied;
    }
  }
}
