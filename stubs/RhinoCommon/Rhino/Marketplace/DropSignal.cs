// Stand-in for the host SDK: Rhino.Marketplace.DropSignal, a record of metered usage that was dropped
// unreported, written to the host's log.
using System;

namespace Rhino.Marketplace
{
  public static class DropSignal
  {
    public static void Record(long hourUtcTicks, int quantity, string source, string meterRecordId) =>
      Runtime.HostUtils.AppendToLog(string.Format("marketplace drop: hour={0:o} qty={1} source={2} record={3}",
        new DateTime(hourUtcTicks, DateTimeKind.Utc), quantity, source, meterRecordId ?? "-"));
  }
}
