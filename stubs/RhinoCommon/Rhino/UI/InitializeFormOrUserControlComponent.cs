// Stand-in for the host SDK: Rhino.UI.InitializeFormOrUserControlComponent, which a plug-in's Windows
// Forms form or control keeps to take the host's localization and scaling. The stand-in has no
// translations and one 100 % screen, so attaching changes nothing.
using Rhino.PlugIns;

namespace Rhino.UI
{
  public class InitializeFormOrUserControlComponent
  {
    /// <summary>Attaches the form (a Windows Forms form or user control) of the plug-in.</summary>
    public void AttachToForm(object form, PlugIn plugIn)
    {
    }
  }
}
