/*
 * Opens one given script, either as a pick-list entry built from an ICode or from Uris dropped
 * onto the editor. The constructors store the script as CodeOpenArgs and set the title,
 * description and icon. ExecuteWith passes those arguments to the static Open. Open checks that
 * the script exists in a storage site, waits for its language, then adds it after the current tab
 * or through the plain add. TargetCodePromptItem shows each entry's title with a path beside it.
 */
using System;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Utilities;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Commands;

internal sealed class CodeOpenTargetCodeCommand : WithEditorReadyCommand,
    ICommandWithArgs<CodeOpenArgs>
{
    public CodeOpenTargetCodeCommand() { }

    /// <summary>
    /// Builds a command with no base Uri, so its prompt item shows the full path rather than a
    /// relative one. The command is enabled up front.
    /// </summary>
    public CodeOpenTargetCodeCommand(ICode icode) : this(null, icode)
    {
        this.Enabled = true;
    }

    public CodeOpenTargetCodeCommand(Uri? baseUri, ICode icode)
    {
        this.Base = baseUri;
        this.Title = $"{icode.Title} @ {icode.Uri}";
        this.Description = string.Format(Localization.LocalizeString("Open Script From {0}", 268), icode.Uri);
        Theme activeTheme = ThemeRegistry.ActiveTheme;
        // Scripts with LanguageSpec.Any get their icon from the Uri, and all others from their
        // language.
        this.IconId = icode.LanguageSpec == LanguageSpec.Any
            ? activeTheme.GetIconId(icode.Uri)
            : activeTheme.GetIconId(icode.LanguageSpec);
        // If the Uri gives no icon, the language icon is used instead.
        if (string.IsNullOrEmpty(this.IconId))
            this.IconId = activeTheme.GetIconId(icode.LanguageSpec);
        ((ICommandWithArgs<CodeOpenArgs>)this).Arguments = new CodeOpenArgs(icode);
    }

    public Uri? Base { get; }

    CodeOpenArgs? ICommandWithArgs<CodeOpenArgs>.Arguments { get; set; }

    /// <summary>
    /// One shared instance is passed to every drop-handling command rather than a new one per Uri.
    /// </summary>
    private static readonly CodeOpenDroppedArgs s_openDroppedArgs = new();

    /// <summary>
    /// Only sets drag feedback. The effect is always Move, and a description is set only when the
    /// platform supports one.
    /// </summary>
    public static void UpdateFromDragArgs(RCE rce, DragEventArgs e)
    {
        e.Effects = DragEffects.Move;
        if (!e.SupportsDropDescription)
            return;
        Uri[] uris = e.Data.Uris;
        if (uris == null)
        {
            e.SetDropDescription("Unknown Language {0}");
            return;
        }
        // The drag text is treated as a command id. If it names an active command taking
        // CodeOpenDroppedArgs, that command's title becomes the description.
        if (e.Data.Text is string commandId
            && rce.ActiveCommands.Find(commandId) is ICommandWithArgs<CodeOpenDroppedArgs> args)
            e.SetDropDescription(args.Title);
        else
            e.SetDropDescription("Open {0}");
    }

    /// <summary>
    /// Processes every dropped Uri. A command named by the drag text handles it when one is found,
    /// and otherwise the Uri is opened as a new StorageEntry.
    /// </summary>
    public static async Task OpenFromDragArgs(RCE rce, DragEventArgs e)
    {
        Uri[] uris = e.Data.Uris;
        if (uris != null)
        {
            foreach (Uri uri in uris)
            {
                if (e.Data.Text is string commandId
                    && rce.ActiveCommands.Find(commandId) is ICommandWithArgs<CodeOpenDroppedArgs> args)
                {
                    // That command gets the shared args, not the Uri, and it is run once for each
                    // dropped Uri.
                    args.Execute(s_openDroppedArgs);
                    continue;
                }
                // AddAfterActive is false here, so dropped scripts go through TryAdd rather than
                // being placed after the current tab.
                await CodeOpenTargetCodeCommand.Open(rce, new CodeOpenArgs(new StorageEntry(uri), false));
            }
        }
    }

    /// <summary>
    /// Checks first that the script exists, then that its language is ready. If either check fails,
    /// the user is notified and nothing is added.
    /// </summary>
    public static async Task Open(RCE rce, CodeOpenArgs args)
    {
        ICode code = args.Code;
        if (!RhinoCode.StorageSites.Exists(code))
        {
            rce.NotifyError(string.Format(Localization.LocalizeString("Can not find script at {0}", 269), code.Uri));
        }

        else if (await rce.GetModel().Prompts.WaitLanguageReadyAsync(code))
        {
            try
            {
                // A null AddAfterActive counts as true, so only an explicit false uses TryAdd.
                if (args.AddAfterActive.GetValueOrDefault(true))
                    rce.GetModel().Codes.TryAddAfterCurrent(code);
                else
                    rce.GetModel().Codes.TryAdd(code);
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error opening code | {ex}");
                rce.NotifyError(Localization.LocalizeString("Error opening script", 270));
            }
        }
        else
            rce.NotifyMissingLanguage(code.LanguageSpec);
    }

    public void Execute(CodeOpenArgs args)
    {
        using (new ArgsProvider<CodeOpenArgs>((ICommandWithArgs<CodeOpenArgs>)this, args))
            this.Execute();
    }

    public override async Task ExecuteWith(RCE rce)
    {
        // Does nothing when no arguments were set, as with the parameterless constructor.
        if ((ICommandWithArgs<CodeOpenArgs>)this is var commandWithArgs
            && commandWithArgs.Arguments.HasValue)
            await CodeOpenTargetCodeCommand.Open(rce, commandWithArgs.Arguments.Value);
    }

    public override LegacyCommandPromptItem CreatePromptItem()
    {
        return (LegacyCommandPromptItem)new CodeOpenTargetCodeCommand.TargetCodePromptItem(this);
    }

    /// <summary>
    /// A pick-list row that shows the script's title and, in a dimmed smaller label, where the
    /// script lives.
    /// </summary>
    private sealed class TargetCodePromptItem : LegacyCommandPromptItem
    {
        private readonly Label _filePathLabel;

        public TargetCodePromptItem(CodeOpenTargetCodeCommand command) : base(command)
        {
            Label l = new Label();
            l.Font = SystemFonts.Default(12f);
            l.TextColor = SystemColors.DisabledText;
            l.TextAlignment = TextAlignment.Left;
            _filePathLabel = l;
            ICommandWithArgs<CodeOpenArgs> commandWithArgs = (ICommandWithArgs<CodeOpenArgs>)command;
            if (commandWithArgs.Arguments.HasValue)
            {
                // Only Template codes fill in the title and path. For any other ICode this block
                // is skipped and the path label stays empty.
                Template? code = commandWithArgs.Arguments.Value.Code as Template;
                if (code is not null)
                {
                    this.m_titleLabel.Text = code.Title;
                    Uri? uri = code.Uri;
                    if (uri is not null)
                    {
                        Uri? baseUri = command.Base;
                        // With a base Uri the path is shown relative to it, and it is left out
                        // when that relative text equals the title.
                        Uri? relUri = baseUri is null ? null : baseUri.GetRelativeUri(uri);
                        if (relUri is not null)
                        {
                            string str = relUri.ToString();
                            if (str != code.Title)
                                _filePathLabel.Text = "(" + str + ")";
                        }
                        else
                        {
                            // Without a base, or with no relative form, a file Uri is shown as a
                            // local path and any other Uri as an absolute Uri.
                            string str = uri.IsFile ? uri.ToPath() : uri.AbsoluteUri;
                            _filePathLabel.Text = "(" + str + ")";
                        }
                    }
                }
            }
            // Replaces the layout with one row holding the icon, the title and the path label.
            m_layout = new TableLayout()
            {
                Rows = {
                    new TableRow()
                    {
                        Cells = {
                            this.m_imageContainer,
                            this.m_titleLabel,
                            _filePathLabel,
                        }
                    }
                },
                Spacing = new Size(Theme.LayoutSpacing, 0),
                Padding = new Padding(Theme.LayoutPadding, 5)
            };
            this.Content = m_layout;
        }
    }
}
