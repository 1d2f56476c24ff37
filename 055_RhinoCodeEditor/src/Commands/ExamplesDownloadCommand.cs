/*
 * Starts browsing the Rhino examples library through the editor's examples aspect. The command is
 * enabled only while Rhino examples are absent and the library is not changing. Any failure is
 * logged and shown as a warning instead of reaching the caller.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Commands;

/// <summary>
/// Download rhino examples library
/// </summary>
[CommandIdentity("editor.getRhinoExamples")]
public class ExamplesDownloadCommand : EditorCommand<IMainEditor>
{
  public override void Bind(IMainEditor editor)
  {
    base.Bind(editor);
    // Both bindings write CanExecute, and each reads the other property live, so whichever changes
    // last recomputes the full rule. For example, HasRhinoExamples false with IsLibraryChanging
    // true gives false.
    Bind<bool>(v => CanExecute = !v && !editor.Examples.IsLibraryChanging, editor.Examples, nameof(IExamplesAspect.HasRhinoExamples));
    Bind<bool>(v => CanExecute = !v && !editor.Examples.HasRhinoExamples, editor.Examples, nameof(IExamplesAspect.IsLibraryChanging));
  }

  /// <summary>
  /// Download rhino examples
  /// </summary>
  public ExamplesDownloadCommand()
  {
    Title = Rhino.UI.Localization.LocalizeString("Download Rhino Examples", 827) /* Download Rhino Examples */;
    Description = Rhino.UI.Localization.LocalizeString("Download and browse Rhino script examples library", 828) /* Download and browse Rhino script examples library */;
  }

  /// <inheritdoc />
  public override async Task Execute(CancellationToken token)
  {
    try
    {
      await m_editor.Examples.ExploreRhinoExamples();
    }
    catch (Exception e)
    {
      // The exception is swallowed after logging, so the awaiting caller sees a completed task.
      RhinoCode.Logger.Error($"Error opening rhino examples library | {e}");
      m_editor.Prompts.Messages.Push(new(m_msgId, Rhino.UI.Localization.LocalizeString("Error Exploring Rhino Examples", 829) /* Error Exploring Rhino Examples */, MessageKind.Warning));
    }
  }

  /// <inheritdoc />
  protected override string GetErrorMessage() => Rhino.UI.Localization.LocalizeString("Error Downloading Examples", 830) /* Error Downloading Examples */;
}
