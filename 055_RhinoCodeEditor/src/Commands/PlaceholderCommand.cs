#pragma warning disable CS1591

using System.Threading;
using System.Threading.Tasks;

using Rhino.UI;
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Controls;

using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Commands
{
  /// <summary>
  /// Command to test a command.
  /// </summary>
  [CommandIdentity("editor.controls.placeholder", CommandExposure.Public)]
  public class PlaceholderCommand<TEditor> : EditorCommand<TEditor>
    where TEditor : IEditor
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceholderCommand{TEditor}"/>.
    /// </summary>
    public PlaceholderCommand() : base()
    {
      // Each localized string carries its own numeric key; both classes share the same English
      // text but use different keys, so changing one key does not retitle the other command.
      Title = Localization.LocalizeString("Placeholder", 546);
      Description = Localization.LocalizeString("Temporary command for what is coming next", 547);
      // CanExecute is set once here and never changed, so the menu entry stays enabled for the
      // life of the command.
      CanExecute = true;
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    public override Task Execute(CancellationToken token)
    {
      // The notice is pushed under m_msgId, the same id Switch uses in the toggle command.
      m_editor.Messages.Push(new Message(m_msgId, "Works!", MessageKind.Information));
      return Task.CompletedTask;
    }

    /// <summary>
    /// Override to provide a command-specific error message.
    /// </summary>
    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString("How Does a Placeholder Command Throw Error?!", 548);
    }
  }


  /// <summary>
  /// Command to test a toggle command.
  /// </summary>
  [CommandIdentity("editor.controls.placeholder", CommandExposure.Public)]
  public class PlaceholderToggleCommand<TEditor> : EditorToggleCommand<TEditor>
    where TEditor : IEditor
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceholderToggleCommand{TEditor}"/> class.
    /// </summary>
    public PlaceholderToggleCommand() : base(false)
    {
      Title = Localization.LocalizeString("Placeholder", 554);
      Description = Localization.LocalizeString("Temporary command for what is coming next", 555);
      CanExecute = true;
    }

    /// <summary>
    /// Executes the command.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    public override Task Switch(bool mode, CancellationToken token)
    {
      m_editor.Messages.Push(new Message(m_msgId, "Toggled!", MessageKind.Information));
      // Mode is inverted from its current value, so the mode argument passed to Switch is never
      // read; the posted notice and the flip happen whatever mode the caller asked for.
      Mode = !Mode;
      return Task.CompletedTask;
    }

    /// <summary>
    /// Override to provide a command-specific error message.
    /// </summary>
    protected override string GetErrorMessage()
    {
      return Localization.LocalizeString("How Does a Placeholder Command Throw Error?!", 556);
    }
  }
}
