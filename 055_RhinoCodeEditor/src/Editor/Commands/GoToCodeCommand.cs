/*
 * Moves the caret in the active script to a typed line or line:column position, and asks for that
 * text when no position was given. Prompt input is checked by CanSelect, and Select then calls
 * Execute with the parsed arguments; ExecuteWith reads them back and navigates the current code.
 */
using RhinoCodeEditor.Attributes;
using Rhino.Runtime.Code.Text;

using System.Threading.Tasks;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.gotoCodeLine", Keys.Control | Keys.G, false)]
sealed class GoToCodeCommand : WithCodeCommand, ICommandWithArgs<GoToCodeCommand.GoToCodeCommandArgs>, IPromptGetValueSelector
{
  /// <summary>
  /// The placeholder is filled with ':', so the examples read 12 and 12:20.
  /// </summary>
  public string Prompt { get; } = string.Format(Localization.LocalizeString("Enter line or line{0}column number e.g. (12 or 12{0}20)", 53), ':');

  public Result CanSelect(string value)
  {
    // A trailing colon becomes column 1, so "12:" checks as 12:1 instead of failing to parse.
    if (value.EndsWith(':'))
      value += "1";

    return TextPosition.TryParse(value, out TextPosition position) ? Result.Ok : Result.Fail(Prompt);
  }

  public void Select(string value)
  {
    if (value.EndsWith(':'))
      value += "1";

    if (TextPosition.TryParse(value, out TextPosition position))
      Execute(new GoToCodeCommandArgs(position));
  }

  public GoToCodeCommand()
  {
    Title = Localization.LocalizeString("Go To Line:Column", 172);
    Description = Localization.LocalizeString("Go to line:column on active script", 173);
  }

  public override async Task ExecuteWith(RCE rce)
  {
    // Arguments are present only when Execute(args) set them; without them, or without a current
    // code, the user is prompted instead.
    if (((ICommandWithArgs<GoToCodeCommandArgs>)this).Arguments is GoToCodeCommandArgs args)
    {
      if (rce.GetModel().Codes.Current?.Code is Code code)
      {
        await rce.GetModel().Codes.Goto(code, args.Position);
        return;
      }
    }

    await rce.PromptGetValueAsync<GoToCodeCommand>(this);
  }

  public readonly struct GoToCodeCommandArgs(TextPosition position)
  {
    public TextPosition Position { get; } = position;
  }

  GoToCodeCommandArgs? ICommandWithArgs<GoToCodeCommandArgs>.Arguments { get; set; }
  public void Execute(GoToCodeCommandArgs args)
  {
    // The using block limits the supplied arguments to this one Execute call.
    using (new ArgsProvider<GoToCodeCommandArgs>(this, args))
      Execute();
  }
}
