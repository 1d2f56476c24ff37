/*
 * Adds one entry to the Grasshopper log each time it solves, using the chosen level and message
 * text. It has no outputs. A kind of None or a blank message skips logging.
 */
using Grasshopper.Diagnostics;
using Grasshopper.Parameters;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Components.Standard
{
  [IoId("00000000-7019-47cf-90df-131c1abce8ed")]
  public sealed class LogRecord : Component
  {
    public LogRecord() : base(new Nomen("Log Record",
      "Add a record to the Grasshopper log.", "Params", "Util",
      2, Rank.Obscure))
    {
    }

    public LogRecord(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddEnum<Level>("Kind", "Ki",
        "Log record type. If 'None', no log record will be created.",
        Level.Info, Access.Item, Requirement.MustExist);
      // Defaults to an empty string, which on its own produces no record.
      inputs.AddText("Message", "Ms",
        "Log record message text. If empty, no log record will be created.",
        Access.Item, Requirement.MustExist).Set(string.Empty);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Level kind);
      // Returns before reading the message, so None never logs, whatever the text.
      if (kind == Level.None) return;

      access.GetItem(1, out string text);
      // Whitespace-only text counts as empty.
      if (string.IsNullOrWhiteSpace(text)) return;

      Logger.Add(kind, text);
    }
  }
}
