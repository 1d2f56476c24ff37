/*
 * Lets the user pick an open script and shows it beside the current one in a non-modal compare
 * window. Bind re-evaluates OnModelChanged whenever the number of open codes changes, so the
 * command is only enabled with at least two codes. Execute prompts for the other code, wraps both
 * in a ScriptCompare aspect and opens a themed form. The form's Closed handler stores its bounds
 * in m_bounds for the next opening and disposes the aspect.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.UI;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;
using IMainEditor = RhinoCodeEditor.Aspects.IMainEditor;

namespace RhinoCodeEditor.Commands.Main;

/// <summary>
/// Command to display comparison of two Codes in a separate window
/// </summary>
[CommandIdentity("editor.compareCode")]
public class CodeCompareCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
{
  /// <summary>
  /// The last compare window bounds, shared across executions so each new window reopens where the
  /// previous one closed; it starts at the default value.
  /// </summary>
  protected Bounds m_bounds;

  protected string m_prompt = Localization.LocalizeString("Select script to compare", 1433);

  /// <summary>
  /// Initializes a new instance of the <see cref="CodeCompareCommand{TEditor}"/> class.
  /// </summary>
  public CodeCompareCommand()
  {
    Title = Localization.LocalizeString("Compare", 1434);
    LongTitle = Localization.LocalizeString("Compare Scripts", 1435);
    Description = Localization.LocalizeString("Compare current script with another", 1436);
  }

  /// <inheritdoc/>
  public override void Bind(TEditor editor)
  {
    base.Bind(editor);
    // The command re-evaluates on Count changes only, so opening or closing a script updates
    // CanExecute without polling.
    Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.Count));
  }

  /// <inheritdoc/>
  public override async Task Execute(CancellationToken token)
  {
    try
    {
      var current = m_editor.Codes.Current?.Code;
      var codes = m_editor.Codes.GetItems(false).Select(c => c.Code).ToArray();

      // A null result ends the command without opening any window.
      var codeC = await m_editor.Prompts.SelectCode(codes, m_prompt);
      if (codeC is not null)
      {
        // The selected code goes first and the current code second; current may be null when no
        // code is active.
        var aspect = new ScriptCompare(m_editor.Languages, codeC, current);

        var form = new EditorCompareForm<IEditorScriptCompare>(m_editor.HostWindow)
        {
          DataContext = aspect,
        };
        form.SetBounds(m_bounds);

        form.ThemeBinding.Bind<ThemeRegistry>(ThemeRegistry.Service, s => s.CurrentTheme, DualBindingMode.OneWay);

        // Bounds are read before cleanup, and DataContext is cleared before the aspect is disposed
        // so the form's bindings let go of it first.
        form.Closed += (s, e) =>
        {
          m_bounds = form.GetBounds();
          form.DataContext = default;
          aspect.Dispose();
        };

        // Show does not block, so Execute finishes while the window stays open, and the cleanup
        // runs later in Closed.
        form.Show();
      }
    }
    catch (Exception ex)
    {
      // Failures, including ones from the awaited prompt, are logged and pushed to the editor's
      // messages instead of being rethrown.
      RhinoCode.Logger.Error($"Error comparing scripts | {ex}");
      var msg = new Message(m_msgId, GetErrorMessage(), MessageKind.Error);
      m_editor.Messages.Push(msg);
    }
  }

  /// <summary>
  /// Called on when property in core editor model changes. Place where command should update button/text states
  /// </summary>
  protected virtual void OnModelChanged()
  {
    // With one open code this is false; with two or more it is true.
    CanExecute = m_editor.Codes.Count > 1;
  }

  protected override string GetErrorMessage() => Localization.LocalizeString("Error Comparing Scripts", 1437);
}
