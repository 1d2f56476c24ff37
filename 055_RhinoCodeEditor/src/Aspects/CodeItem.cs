/*
 * A code document item that supplies an Eto text editor for a code document, together with
 * localized labels for the unsaved and deleted states. Its events are raised through
 * Application.Instance.Invoke, so handlers run on the UI thread.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Markdig;

using RhinoCodeEditor.Components;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editing;
using Rhino.UI;
using Rhino.Runtime.Code.Execution.Debugging;
using Rhino.Runtime.Code.Execution.Profiling;

namespace RhinoCodeEditor.Aspects;

/// <summary>
/// A code document item that creates its text editor.
/// </summary>
public class CodeItem : CodesEditAspect<CodeItem, ICodeEditItem, ICodesList>.CodeItemEx
{
  public CodeItem(EditorCodesVM model, Code code, bool locked, bool readOnly, IDebugControls debugger, IProfiler profiler)
    : base(model, code, locked, readOnly, debugger, profiler)
  {
  }

  protected override ITextEditor CreateEditor(Code code, EditorOptions options, EditorTheme theme)
  {
    if (!code.CanEdit<Control>())
    {
      // When the code cannot produce its own Eto control editor, a MonacoEditor wraps it instead.
      return new MonacoEditor(code, options, theme);
    }

    // The control returned by the code is cast to ITextEditor, so a code-supplied editor control
    // must implement that interface.
    return (ITextEditor)code.Edit<Control>(options, theme);
  }

  protected override string GetNotSavedMessage()
  {
    return Localization.LocalizeString("[Not Saved]", 8);
  }

  protected override string GetDeletedMessage()
  {
    return Localization.LocalizeString("[Deleted]", 103);
  }

  protected override void InvokeEvent(Action action)
  {
    Application.Instance.Invoke(action);
  }
}
