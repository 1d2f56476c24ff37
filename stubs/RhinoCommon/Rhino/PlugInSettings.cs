// Stand-in for the host SDK: Rhino.PlugInSettings, the settings of one plug-in (or of the application),
// known by the plug-in's id.
using System;

namespace Rhino
{
  public class PlugInSettings
  {
    public PlugInSettings(Guid plugInId)
    {
      PlugInId = plugInId;
    }

    public Guid PlugInId { get; }
  }
}
