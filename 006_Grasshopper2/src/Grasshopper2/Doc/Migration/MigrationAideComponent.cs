using System;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Doc.Migration
{
  /// <summary>
  /// A component that only exists to keep a file migrated from Grasshopper 1 working,
  /// and is useless to place by hand.
  /// </summary>
  public abstract class MigrationAideComponent : Components.Component
  {
    /// <summary>
    /// The help panel header for every migration aide, stating their shared purpose.
    /// </summary>
    public const string Purpose = "Migration aide, present only to keep a file migrated from Grasshopper 1 working.";
    /// <summary>
    /// The pass-through indices name the input and output which cleanup may join straight across
    /// when this aide turns out to be redundant.
    /// </summary>
    protected MigrationAideComponent(string name, string info, string chapter, string section, int passThroughInput, int passThroughOutput)
    : base(new Nomen(name, info + Environment.NewLine + Purpose, chapter, section, 0, Rank.Hidden, null))
    {
      Tag(passThroughInput, passThroughOutput);
    }
    /// <summary>
    /// Tag runs after reading, so the indices given here replace whatever relay values were read.
    /// </summary>
    protected MigrationAideComponent(IReader reader, int passThroughInput, int passThroughOutput) : base(reader)
    {
      Tag(passThroughInput, passThroughOutput);
    }
    /// <summary>
    /// Without pass-through indices the component is never tagged as a relay, so cleanup never
    /// removes it.
    /// </summary>
    protected MigrationAideComponent(string name, string info, string chapter, string section)
    : base(new Nomen(name, info + Environment.NewLine + Purpose, chapter, section, 0, Rank.Hidden, null))
    {
    }
    protected MigrationAideComponent(IReader reader) : base(reader)
    {
    }
    void Tag(int input, int output)
    {
      // MigrationCleanup reads these three keys back by name; renaming any of them stops relay
      // detection.
      CustomValues.Set("MigrationRelay", true);
      CustomValues.Set("MigrationRelayInput", input);
      CustomValues.Set("MigrationRelayOutput", output);
    }
    protected override UI.Icon.IIcon IconInternal => UI.Icon.AbstractIcon.FromName("MigrationComponent");
  }
}
