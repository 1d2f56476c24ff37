// Stand-in for the host SDK: Rhino.Marketplace.WorkToReport, which recorded hour of a metering state
// file is due for reporting: the recorded hour once it is over (its used minutes times the vCPUs),
// nothing while it is still the current hour.
namespace Rhino.Marketplace
{
  public static class WorkToReport
  {
    public enum Kind
    {
      None,
      Current,
      Orphaned,
      Discard,
      Stale,
    }

    public struct Result
    {
      public Kind WorkKind;
      public long SubmitHourTicks;
      public int SubmitQuantity;
    }

    public static Result Evaluate(StateFile file, long currentHourTicks, int vcpuCount)
    {
      if (file.HourUtcTicks >= currentHourTicks)
        return new Result { WorkKind = Kind.None };
      int minutes = 0;
      for (var bits = file.MinuteBitmap; bits != 0; bits &= bits - 1)
        minutes++;
      return new Result
      {
        WorkKind = minutes == 0 ? Kind.Discard : Kind.Orphaned,
        SubmitHourTicks = file.HourUtcTicks,
        SubmitQuantity = minutes * vcpuCount,
      };
    }
  }
}
