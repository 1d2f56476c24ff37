using Grasshopper2.Diagnostics;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Components.Standard;

/// <summary>
///   Component that can add custom log records.
/// </summary>
[IoId("00000000-7019-47cf-90df-131c1abce8ed")]
[Author("SamW")]
public sealed class LogRecord : Component
{
  /// <summary>
  ///   Initialises a new instance of the <see cref="LogRecord" /> class.
  /// </summary>
  public LogRecord() : base(new Nomen("Log Record", "Add a record to the Grasshopper log.",
    "Params", "Util", 7, Rank.Obscure))
  {
  }

  /// <summary>
  ///   Initialises a new instance of the <see cref="LogRecord" /> from archival format.
  /// </summary>
  public LogRecord(IReader reader) : base(reader)
  {
  }

  /// <summary>
  ///   Registers all input parameters for this component.
  /// </summary>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddEnum("Kind", "Ki", "Log record type. If 'None', no log record will be created.", Level.Info,
      Access.Item, Requirement.MustExist);
    inputs.AddText("Message", "Ms", "Log record message text. If empty, no log record will be created.",
      Access.Item, Requirement.MustExist).Set(string.Empty);
  }

  /// <summary>
  ///   Registers all output parameters for this component.
  /// </summary>
  protected override void AddOutputs(OutputAdder outputs)
  {
  }

  /// <summary>
  ///   This is the method that actually does the work.
  /// </summary>
  /// <param name="access">
  ///   The Data Access object is used to retrieve from inputs and store in outputs.
  /// </param>
  protected override void Process(IDataAccess access)
  {
    access.GetItem(0, out Level level);
    // None is treated as a switch that turns logging off, not as a level to record.
    if (level == Level.None)
    {
      return;
    }

    access.GetItem(1, out string message);
    // Whitespace-only messages are skipped too, so a default empty input never creates a record.
    if (string.IsNullOrWhiteSpace(message))
    {
      return;
    }

    Logger.Add(level, message);
  }
}
