using System;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to renders markdown as html in webview for a Code in separate window, depending on language (only markdown)
/// </summary>
[CommandIdentity("editor.renderCode")]
public class CodeRenderCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
{
  protected Bounds m_bounds;

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeRenderCommand{TEditor}"/> class.
  /// </summary>
  public CodeRenderCommand()
  {
    Title = Localization.LocalizeString("Show Markdown Preview", 635);
    Description = Localization.LocalizeString("Show markdown preview window", 636);
  }

  /// <inheritdoc/>
  public override void Bind(TEditor editor)
  {
    base.Bind(editor);
    // Availability follows the active script, not the script count.
    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Current));
  }

  /// <inheritdoc/>
  public override Task Execute(CancellationToken token)
  {
    try
    {
      // This may be null when there is no active script. CanExecute normally prevents that, but
      // the render model receives whatever is found here.
      var code = m_editor.Codes.Current?.Code;
      var md = new MarkdownPreview();
      // The preview text follows the render model's Text one way, so edits to the script refresh
      // the preview.
      md.MarkdownTextBinding.BindDataContext<ScriptRender>(m => m.Text, DualBindingMode.OneWay);
      md.ThemeBinding.Bind<ThemeRegistry>(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);

      var aspect = new ScriptRender(m_editor.Languages, code);

      var form = new EditorRenderForm<IEditorScriptRender>(m_editor.HostWindow, md)
      {
        DataContext = aspect
      };
      form.SetBounds(m_bounds);

      form.ThemeBinding.Bind<ThemeRegistry>(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);

      // Both the preview control and the model are released on close, after the bounds are saved
      // and the context is cleared.
      form.Closed += (s, e) =>
      {
        m_bounds = form.GetBounds();
        form.DataContext = default;
        md.Dispose();
        aspect.Dispose();
      };
      form.Show();
    }
    catch (Exception ex)
    {
      RhinoCode.Logger.Error($"Error previewing markdown | {ex}");
      var msg = new Message(m_msgId, GetErrorMessage(), MessageKind.Error);
      m_editor.Messages.Push(msg);
    }

    // The work is synchronous, so a completed task is returned even when an exception was caught.
    return Task.CompletedTask;
  }

  /// <summary>
  /// Called on when property in core editor model changes. Place where command should update button/text states
  /// </summary>
  protected virtual void OnModelChanged()
  {
    // The command is enabled only when a script is active and its language is markdown.
    CanExecute = m_editor.Codes.TryGetCurrent(out Code code)
      && LanguageSpec.Markdown.Matches(code.Language.Id);
  }

  protected override string GetErrorMessage() => Localization.LocalizeString("Error Showing Preview", 638);
}
