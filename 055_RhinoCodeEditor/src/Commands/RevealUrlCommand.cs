/*
 * Reveals one storage URI in the platform file browser. The site and URI are fixed at
 * construction, and the command is marked executable there. Execute asks the site to Reveal the
 * URI with an Eto Window as the UI type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code;

using Eto.Forms;
using Command = Rhino.Runtime.Code.Editor.Commands.Command;

namespace RhinoCodeEditor.Commands
{
  [CommandIdentity("editor.revealUrl", CommandExposure.Public)]
  public class RevealUrlCommand : Command
  {
    protected static readonly string s_title = Localization.LocalizeString(
      "Reveal in File Explorer", 943);

    protected static readonly string s_titleMacOS = Localization.LocalizeString(
      "Reveal in Finder", 944);

    protected readonly IStorageSite m_site;
    protected readonly Uri m_uri;

    public RevealUrlCommand(IStorageSite site, Uri uri)
    {
      m_site = site;
      m_uri = uri;
      Title = RhinoCode.TargetOS == TargetOS.Mac ? s_titleMacOS : s_title;
      Description = RhinoCode.TargetOS == TargetOS.Mac ? s_titleMacOS : s_title;
      CanExecute = true;
    }

    /// <summary>
    /// Failures are logged instead of thrown, and the returned task is already completed, so
    /// callers see neither an exception from Reveal nor a pending task.
    /// </summary>
    public override Task Execute(CancellationToken token)
    {
      try {
        m_site.Reveal<Window>(m_uri);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error revealing uri | {ex}");
      }

      return Task.CompletedTask;
    }
  }
}
