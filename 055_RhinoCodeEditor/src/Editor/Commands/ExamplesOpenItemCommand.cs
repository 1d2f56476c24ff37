/*
 * Opens the example selected in the examples browser as code built from its template, without
 * recording it in recent files. Optional dropped-item arguments passed to Execute decide whether
 * the new tab goes after the active one; otherwise the default placement applies. UpdateState
 * overrides the base result and enables the command only while an example is selected.
 */
using System;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.UI;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Attributes;

namespace RhinoCodeEditor.Editor.Commands
{
  [CommandId("editor.examplesOpenItem", Keys.None, true, false)]
  internal sealed class ExamplesOpenItemCommand : WithExplorerCommand, ICommandWithArgs<CodeOpenDroppedArgs>
  {
    CodeOpenDroppedArgs? ICommandWithArgs<CodeOpenDroppedArgs>.Arguments { get; set; }

    public void Execute(CodeOpenDroppedArgs args)
    {
      using var _ = new ArgsProvider<CodeOpenDroppedArgs>(this, args);
      base.Execute();
    }

    public override StateScope StateScope { get; protected set; } =
      StateScope.CurrentStateChange | StateScope.BrowserSelectionChanged;

    public ExamplesOpenItemCommand()
    {
      Title = Localization.LocalizeString("Open Selected Example", 64);
      Description = Localization.LocalizeString("Open selected example", 65);
    }

    public async override Task ExecuteWith(RCE rce)
    {
      var opts = new AddOptions
      {
        AddAfterActive = ((ICommandWithArgs<CodeOpenDroppedArgs>)this).Arguments?.AddAfterActive ?? AddOptions.Default.AddAfterActive,
        AddToRecent = false
      };

      // Nothing opens unless the selection is a Template and GetCode returns a non-null code.
      if (rce.Browser.Examples.TryGetSelectedCode<Rhino.Runtime.Code.Template>(out var template) &&
          await GetCode(rce, template) is { } code)
      {
        OpenCode(rce, code, opts);
      }
    }

    public override void UpdateState(RCE rce)
    {
      base.UpdateState(rce);
      Enabled = rce.Browser.Examples.HasSelectedCode;
    }
  }
}
