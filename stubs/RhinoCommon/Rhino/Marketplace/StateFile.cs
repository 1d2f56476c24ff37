// Stand-in for the host SDK: Rhino.Marketplace.StateFile, the metering state of one instance (hour,
// minutes used, heartbeats), read from and written to a locked file as plain binary fields. The
// stand-in signs nothing: a record it cannot read counts as tampered.
using System.IO;

namespace Rhino.Marketplace
{
  public class StateFile
  {
    public long InstanceBootTs { get; set; }
    public long HourUtcTicks { get; set; }
    public ulong MinuteBitmap { get; set; }
    public long LastTaskBeat { get; set; }
    public long LastRhinoCover { get; set; }
    public bool TamperPending { get; set; }

    public void MarkMinute(int minute) => MinuteBitmap |= 1UL << minute;

    public static StateFile CreateInitialRecord(long hourUtcTicks, long instanceBootTs) =>
      new StateFile { HourUtcTicks = hourUtcTicks, InstanceBootTs = instanceBootTs };

    public static StateFile ReadAndVerify(FileStream stream)
    {
      stream.Position = 0;
      if (stream.Length == 0)
        throw new FileNotFoundException("state file empty", stream.Name);
      try
      {
        var r = new BinaryReader(stream);
        return new StateFile
        {
          InstanceBootTs = r.ReadInt64(),
          HourUtcTicks = r.ReadInt64(),
          MinuteBitmap = r.ReadUInt64(),
          LastTaskBeat = r.ReadInt64(),
          LastRhinoCover = r.ReadInt64(),
          TamperPending = r.ReadBoolean(),
        };
      }
      catch (EndOfStreamException)
      {
        throw new TamperDetectedException("state file truncated");
      }
    }

    public void Write(FileStream stream)
    {
      stream.Position = 0;
      stream.SetLength(0);
      var w = new BinaryWriter(stream);
      w.Write(InstanceBootTs);
      w.Write(HourUtcTicks);
      w.Write(MinuteBitmap);
      w.Write(LastTaskBeat);
      w.Write(LastRhinoCover);
      w.Write(TamperPending);
      w.Flush();
    }
  }
}
