/*
 * Reverts the current script to one of its recorded storage states. Run without arguments, it
 * sorts every state newest first and wraps each one in its own instance of this command, which
 * carries that state as its arguments. The user then picks one through a dynamic command prompt.
 * The picked instance runs with its arguments set and calls Revert on the current code with that
 * state. Each such instance also supplies a prompt row that shows its title next to the state's
 * URI.
 */
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Eto.Drawing;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.revertStateCode", Keys.None, true, true)]
sealed class CodeRevertToStateCommand : WithCodeWriteCommand, ICommandWithArgs<CodeRevertToStateCommand.RevertToStateArgs>
{
    public readonly struct RevertToStateArgs
    {
        public StorageState State { get; }
        public RevertToStateArgs(StorageState state)
        {
            State = state;
        }
    }

    /// <summary>
    /// A prompt row with the command's icon container and title, plus a smaller greyed label
    /// holding the state's URI in parentheses. The label stays empty when the command carries no
    /// state.
    /// </summary>
    private sealed class RevertToStatePromptItem : LegacyCommandPromptItem
    {
        private readonly Label _filePathLabel;
        public RevertToStatePromptItem(CodeRevertToStateCommand command)
            : base(command)
        {
            _filePathLabel = new Label
            {
                Font = SystemFonts.Default(12),
                TextColor = SystemColors.DisabledText,
                TextAlignment = TextAlignment.Left,
            };

            if (((ICommandWithArgs<RevertToStateArgs>)command).Arguments is { State: { } state })
            {
                m_titleLabel.Text = command.Title;
                _filePathLabel.Text = $"({state.Uri})";
            }
            m_layout = new TableLayout
            {
                Spacing = new Size(Theme.LayoutSpacing, 0),
                Padding = new Padding(Theme.LayoutPadding, 5),
                Rows =
                {
                    new TableRow
                    {
                        Cells = { m_imageContainer, m_titleLabel, _filePathLabel }
                    }
                }
            };
            Content = m_layout;
        }
    }

    RevertToStateArgs? ICommandWithArgs<RevertToStateArgs>.Arguments
    {
        get;
        set;
    }

    public void Execute(RevertToStateArgs args)
    {
        using (new ArgsProvider<RevertToStateArgs>(this, args))
            Execute();
    }

    public CodeRevertToStateCommand()
    {
        Title = Localization.LocalizeString("Revert To State", 288);
        Description = Localization.LocalizeString("Revert active script to specific state", 289);
    }

    /// <summary>
    /// Builds a pickable entry whose title is the time of day followed by the event kind. For
    /// example, a save at 14:05:30 gives "14:05:30 - Save", with fractional seconds appended when
    /// present. Event kinds other than the three listed leave only the time and the dash.
    /// </summary>
    public CodeRevertToStateCommand(StorageState state)
    {
        Title = $"{state.TimeStamp.TimeOfDay} - ";

        switch (state.Event)
        {
            case StorageEvent.Load:
                Title += "Load";
                break;
            case StorageEvent.Save:
                Title += "Save";
                break;
            case StorageEvent.ChangeOutOfEditor:
                Title += "Changed Outside Of Editor";
                break;
        }

        Description = $"{string.Format(Localization.LocalizeString("Revert to {0}", 290), state.TimeStamp)}";

        ((ICommandWithArgs<RevertToStateArgs>)this).Arguments = new RevertToStateArgs(state);
        // Enabled is set to true here regardless of the current script's state.
        Enabled = true;
    }

    public override LegacyCommandPromptItem CreatePromptItem()
    {
        return new RevertToStatePromptItem(this);
    }

    public override async Task ExecuteWith(RCE rce)
    {
        var item = rce.GetModel().Codes.Current;
        var code = item.Code;
        if (((ICommandWithArgs<RevertToStateArgs>)this).Arguments is { } args)
        {
            code.Revert(args.State);
            return;
        }

        var states = code.Storage.States;
        // A single recorded state leaves nothing to go back to, so at least two are required
        // before the list is offered.
        if (states is not null && states.Count() > 1)
        {
            var items = states.OrderByDescending(s => s.TimeStamp)
                .Select(s => new CodeRevertToStateCommand(s));

            await rce.PromptPickDynamicCommandAsync(items);
        }
        else
            rce.NotifyWarning(Localization.LocalizeString("Script has not been saved yet", 291));
    }
}
