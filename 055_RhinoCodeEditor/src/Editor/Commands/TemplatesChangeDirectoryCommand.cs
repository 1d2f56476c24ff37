/*
 * Changes which directory the templates browser shows, built on the shared ChangeDirectoryCommand
 * flow. CreateAction captures the current TemplatesDirectory together with the requested one.
 * SwitchTo applies a directory by storing it in the active state and shows the browser only when a
 * directory is set.
 */
using System;
using System.Threading.Tasks;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands;

/// <summary>
/// Changes current templates directory.
/// </summary>
[CommandId("editor.templatesChangeDir", showInOptions: true)]
internal sealed class TemplatesChangeDirectoryCommand : ChangeDirectoryCommand
{
  public TemplatesChangeDirectoryCommand()
  {
    Title = Localization.LocalizeString("Change Templates Directory", 110);
    Description =
      Localization.LocalizeString("Change templates directory", 111);
  }

  /// <summary>
  /// Templates-specific action type; its localized strings are a name with a {0} placeholder and a
  /// clear label.
  /// </summary>
  public sealed class Action : ChangeDirectoryCommandAction
  {
    private static readonly string s_name =
      Localization.LocalizeString("Explore Templates {0}", 657);

    private static readonly string s_clear =
      Localization.LocalizeString("Clear Templates", 658);
  }

  public override ChangeDirectoryCommandAction CreateAction(RCE rce, Uri? directoryUri)
  {
    return new Action(rce, this, rce.ActiveState.TemplatesDirectory, directoryUri);
  }

  protected override Task SwitchTo(RCE rce, Uri? directoryUri)
  {
    rce.ActiveState.TemplatesDirectory = directoryUri;
    // A null URI clears the directory and hides the browser.
    rce.ActiveOptions.ShowBrowser = directoryUri != null;
    return Task.CompletedTask;
  }

  protected override string GetSiteOpenPrompt()
  {
    return Localization.LocalizeString("Select Templates Directory", 23);
  }
}
