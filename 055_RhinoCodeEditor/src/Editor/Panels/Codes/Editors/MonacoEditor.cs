/*
 * Serves code editing only to callers that ask for an Ed control or one of its base types, and
 * hands each such request to a new MonacoEditContext.
 */
using Ed.Eto;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editing;
using Rhino.Runtime.Code.Serialization;
using RhinoCodeEditor.UI.Eto;
using System;

namespace RhinoCodeEditor.Editor.Panels.Codes.Editors;

internal sealed class MonacoEditor : CodeEditor
{
  public MonacoEditor() : base() { }

  public override EditorIdentity Id { get; } = new("Monaco", "teltera.vscodemonaco.eto");

  public override bool CanEdit<TControl>()
  {
    return typeof(TControl).IsAssignableFrom(typeof(Ed));
  }

  public override ICodeEditContext Edit<TControl>(
    Code code, EditorOptions options, EditorTheme theme)
  {
    if (code is null)
    {
      throw new ArgumentNullException(nameof(code));
    }

    // This is the same test as CanEdit, so any other control type gets null. A null code still
    // throws before the test is reached.
    if (typeof(TControl).IsAssignableFrom(typeof(Ed)))
    {
      return new MonacoEditContext(Id, code, options, theme);
    }

    return null;
  }
}
