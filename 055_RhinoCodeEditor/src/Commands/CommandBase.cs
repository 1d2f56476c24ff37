/*
 * Editor command building blocks shared by the concrete commands. A console-tray toggle keeps its
 * on state matched to the editor's current console. A site filter command builds its filter
 * choices as context-menu items. There are also commands that open a URL or close their parent
 * window, a keyboard-shortcut type that compares and serializes Eto key combinations, and static
 * helpers that run any command (handing a parent window to window-aware commands), build a
 * script's relative folder path and fetch persistent settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
    /// <summary>
    /// Base for commands whose on state means "this tray is the editor's current console";
    /// subclasses supply the tray instance.
    /// </summary>
    public abstract class ConsoleTrayToggleCommand<TEditor> : EditorToggleCommand<TEditor>
       where TEditor : IEditor
    {
        protected readonly ConsoleTray m_tray;

        public ConsoleTrayToggleCommand(ConsoleTray tray) : base(false)
        {
            m_tray = tray;
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Re-evaluates Mode and CanExecute whenever the current console or the editor's
            // HasCodes flag changes, so the toggle follows changes made elsewhere.
            Bind(OnModelChanged, editor, nameof(editor.CurrentConsole));
            Bind(OnModelChanged, editor.Codes, nameof(editor.Codes.HasCodes));
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            // Turning on always makes this tray current and shows the console panel.
            if (mode)
            {
                m_editor.CurrentConsole = m_tray;
                m_editor.ShowConsole = true;
            }
            else if (m_editor.CurrentConsole == m_tray)
            {
                // Turning off only affects this tray when it is current, and it flips visibility
                // rather than forcing it hidden, so a hidden panel would be shown again; if
                // another tray is current nothing happens.
                m_editor.ShowConsole = !m_editor.ShowConsole;
            }

            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            var currentTray = m_editor.CurrentConsole;
            // Reference comparison: the toggle is on only when this exact tray instance is
            // current.
            Mode = currentTray == m_tray;

            // The command is disabled while the editor holds no scripts.
            CanExecute = m_editor.Codes.HasCodes;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Tray", 697);
    }

    /// <summary>
    /// Binds the generic site filter command to Eto ContextMenu: each Append override adds one menu
    /// item, and ShowMenu displays the finished menu.
    /// </summary>
    public abstract class SiteFilterCommand<TEditor, TAspect> : SiteFilterCommand<TEditor, TAspect, ContextMenu>
        where TEditor : IEditor
        where TAspect : ISiteAspect
    {
        protected string m_includeLanguagesDesc = Localization.LocalizeString("Only show scripts of this language", 452);
        protected string m_includeHiddenTitle = Localization.LocalizeString("Include Others", 453);
        protected string m_includeHiddenDesc = Localization.LocalizeString("Toggle showing or hiding unknown files", 454);

        protected SiteFilterCommand() : base()
        {
        }

        protected override ContextMenu CreateMenu() => new ContextMenu();

        protected override void AppendFilterResetButton(ContextMenu menu, bool enabled, bool toggled, Action onClick)
        {
            menu.AppendFilterResetMenu(m_editor.Theme, enabled, toggled, onClick);
        }

        protected override void AppendFilterLanguageButton(ContextMenu menu, LanguageIdentity id,
            bool enabled, bool toggled, Action onClick)
        {
            // The item is titled with the language's display name looked up from its identity, and
            // shares one description across all languages.
            var name = m_editor.Languages.GetLanguageName(id);
            var item = CreateToggleMenu(name, m_includeLanguagesDesc, enabled, toggled, onClick);
            menu.Items.Add(item);
        }

        protected override void AppendFilterHiddenButton(ContextMenu menu, bool enabled, bool toggled, Action onClick)
        {
            var item = CreateToggleMenu(m_includeHiddenTitle, m_includeHiddenDesc, enabled, toggled, onClick);
            menu.Items.Add(item);
        }

        protected MenuItem CreateToggleMenu(string title, string description,
           bool enabled, bool toggled, Action onClick)
        {
            return m_editor.Theme.CreateToggleMenu(title, description, enabled, toggled, onClick);
        }

        protected override void AppendSeparator(ContextMenu menu)
        {
            menu.Items.Add(new SeparatorMenuItem());
        }

        protected override void ShowMenu(ContextMenu menu)
        {
            menu.Show();
        }
    }

    /// <summary>
    /// Opens a fixed URI with the system handler; it is enabled from construction because it
    /// depends on no editor state.
    /// </summary>
    public abstract class OpenUrlCommand : EditorCommand<IEditor>
    {
        protected readonly string m_uri;
        public OpenUrlCommand(string uri)
        {
            m_uri = uri;
            CanExecute = true;
        }

        public override Task Execute(CancellationToken token)
        {
            m_uri.OpenUrl();
            return Task.CompletedTask;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening URL", 455);
    }

    public abstract class CloseWindowCommand<TEditor> :
        EditorCommand<TEditor, Window>, IWindowCommand
        where TEditor : IEditor
    {
        public override Task Execute(Window parent, CancellationToken token)
        {
            try
            {
                // A null parent window is ignored; a failure while closing is logged and reported
                // to the editor's message list instead of propagating.
                parent?.Close();
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error closing parent | {ex}");
                m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
            }

            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Drops the reference to the default arguments on explicit dispose before the base
                // class cleans up.
                m_defaultArgs = null;
            }

            base.Dispose(disposing);
        }
    }

    public class ParentAt
    {
        public Window Window { get; }
        public Point Location { get; }

        public ParentAt(Window window, Point location)
        {
            Window = window;
            Location = location;
        }
    }

    /// <summary>
    /// Shortcut stored as one Eto Keys value, split into modifier bits and the key bits selected by
    /// KeyMask.
    /// </summary>
    public class ShortKeys : CommandKeys<Keys>
    {
        const Keys ModifierMask = Keys.Shift | Keys.Alt | Keys.Control | Keys.Application;
        const Keys KeyMask = (Keys)0x0FFF;

        [DataConstructor]
        protected ShortKeys() : base()
        {
        }

        public ShortKeys(Keys keys, bool readOnly = false) :
            base(keys, readOnly, keys == Keys.None)
        {
        }

        public override bool Contains(CommandKeys other)
        {
            // An empty shortcut contains only another empty one; after this line this instance is
            // non-empty, so the next line always returns false for an empty other.
            if (IsNone) return other.IsNone;
            if (other.IsNone) return IsNone;

            if (other is ShortKeys sk)
            {
                var mods = Keys & ModifierMask;
                var key = Keys & KeyMask;
                var mods2 = sk.Keys & ModifierMask;
                var key2 = sk.Keys & KeyMask;
                bool hasMods2 = mods2 != Keys.None;
                bool hasKey2 = key2 != Keys.None;

                // A full combination must match exactly, while a partial one matches on its part
                // alone. Example: with this as Ctrl+Shift+P, other Ctrl+Shift contains via
                // modifiers only, and other P contains via key only, even though this has
                // modifiers.
                if (hasMods2 && hasKey2)
                {
                    return mods == mods2 && key == key2;
                }

                if (hasMods2)
                {
                    return mods == mods2;
                }
                return key == key2;
            }
            return false;
        }

        public override bool Equals(CommandKeys other)
        {
            if (other is ShortKeys otherK)
            {
                return Keys == otherK.Keys;
            }

            // When other is not a ShortKeys, only the empty flags are compared.
            return IsNone == other.IsNone;
        }

        public override void Read(IReader reader)
        {
            using var prim = reader.ToPrimitive<int>();
            Keys = (Keys)prim.Read();
            // IsNone is not serialized and is recomputed from the key value read.
            IsNone = Keys == Keys.None;
        }

        public override void Write(IWriter writer)
        {
            using var prim = writer.ToPrimitive<int>();
            prim.Write((int)Keys);
        }
    }

    public static class CommandHelpers
    {
        static readonly Guid s_rhinocode = new Guid("c9cba87a-23ce-4f15-a918-97645c05cde7");

        /// <summary>
        /// Null commands are skipped; window-aware commands receive the parent window, others run
        /// without it, and any exception is logged rather than rethrown to the caller.
        /// </summary>
        public async static Task ExecuteCommand(Rhino.Runtime.Code.Editor.Commands.ICommand command, Window parent, CancellationToken token)
        {
            if (command is null) return;

            try
            {
                if (command is IWindowCommand window)
                {
                    await window.Execute(parent, token);
                }
                else
                {
                    await command.Execute(token);
                }
            }
            catch (Exception ex)
            {
                RhinoCode.Logger.Error($"Error on running command ({nameof(CommandHelpers)}.{nameof(ExecuteCommand)}) | {ex}");
            }
        }

        public static string GetCodeUriString(Uri baseUri, ICode code)
        {
            // Makes the script's URI relative to baseUri, takes its parent folder and normalizes
            // it as a path; scripts without a URI yield an empty string.
            if (code.HasUri()) return code.Uri.GetRelativeUri(baseUri).GetParentUri().ToNormPath();
            return string.Empty;
        }

        public static PersistentSettings GetRhinoCodeSettings() => PersistentSettings.FromPlugInId(s_rhinocode);
    }
}
