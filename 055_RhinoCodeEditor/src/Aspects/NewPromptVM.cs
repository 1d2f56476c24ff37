/*
 * Builds the prompt shown when creating new code, organized as three selectable groups: one
 * command per registered language with a text editor, then files from the editor's Templates site,
 * then files from its Examples site. Each group turns an entry into a command that creates code,
 * passing along whether the new item goes after the current one. The prompt text follows the
 * selected group index, which matches the order groups are added in the constructor, and events
 * are run through the Eto application's Invoke.
 */
using Eto.Forms;
using Rhino;
using Rhino.UI;
using System;
using System.Linq;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Text;
using Rhino.Runtime.Code.Editor;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands.Main;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Editor.Models;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  public partial class NewPromptVM<TEditor> : SitePromptGroupsAspect<TEditor> where TEditor : IMainEditor
  {
    protected class NewOfTemplateGroup : GroupOfSite
    {
      /// <summary>
      /// Passed to every created command to place new code after the current item.
      /// </summary>
      protected readonly bool m_afterCurrent;

      public NewOfTemplateGroup(TEditor editor, NewPromptVM<TEditor> groupsAspect, ISiteAspect libAspect, string title, bool afterCurrent, bool canEnum)
        : base(editor, groupsAspect, libAspect, title)
      {
        m_afterCurrent = afterCurrent;
        // Templates enable enumeration of projects, unknown and hidden entries; Examples disable
        // all three.
        CanEnumerateProjects = canEnum;
        CanEnumerateUnknowns = canEnum;
        CanEnumerateHidden = canEnum;
      }

      protected override bool TryCreateCommand(TEditor editor, ICode code, out ICommand command)
      {
        var options = AddOptions.New();
        var name = code.Title;
        var description = GetTemplateDescription(code);
        // With no library on the site the URI is empty rather than derived from the library base.
        var uriString = m_siteAspect.HasLibrary
          ? CommandHelpers.GetCodeUriString(m_siteAspect.Library.Base, code)
          : string.Empty;

        command = new RhinoCodeEditor.Commands.Main.CodeNewOfTemplateCommand<TEditor>(editor, code, name, description, uriString, options, m_afterCurrent);

        // Always succeeds, so every code entry offered by the site yields a command.
        return true;
      }

      protected virtual string GetTemplateDescription(ICode code)
      {
        // Looks up the latest registered language matching the code's spec; when none is found the
        // raw spec is shown in the description instead of a language name.
        var entry = RhinoCode.Languages
          .QueryRegistered()
          .QueryLatest(code.LanguageSpec);

        if (entry is not null)
        {
          var editor = m_editor;
          var langName = editor.Languages.GetLanguageName(entry.Id);
          return string.Format(Localization.LocalizeString("Create new {0} script from existing", 631), langName);
        }
        else
        {
          return string.Format(Localization.LocalizeString("Create new script from existing ({0})", 632), code.LanguageSpec);
        }
      }
    }

    protected readonly TEditor m_editor;

    protected string m_scriptTitle;
    protected string m_fileTitle;

    public NewPromptVM(TEditor editor, bool afterCurrent)
    {
      m_scriptTitle = Localization.LocalizeString("Create new empty {0} script", 815);
      m_fileTitle = Localization.LocalizeString("Create new empty {0} file", 392);

      m_editor = editor;

      // Created before the groups are added and disposed in Dispose.
      ToggleEnumerateAnyCommand = new ToggleEnumAnyOfGroupCommand(this);

      // Order matters: group indexes 0, 1 and 2 used by OnGroupIndexChanged refer to these three
      // groups in this order.
      AddGroup(new NewOfLanguageGroup(editor, this, CreateCommands(editor, m_scriptTitle, m_fileTitle, afterCurrent), afterCurrent));
      AddGroup(new NewOfTemplateGroup(editor, this, editor.Templates, editor.Templates.Title, afterCurrent, true));
      AddGroup(new NewOfTemplateGroup(editor, this, editor.Examples, editor.Examples.Title, afterCurrent, false));
    }

    protected override void OnGroupIndexChanged()
    {
      base.OnGroupIndexChanged();
      // Any other index leaves the previous Prompt text in place.
      switch (m_selectedGroup)
      {
        case 0:
          Prompt = Localization.LocalizeString("Search for new scripts or press shortcut key", 394);
          break;
        case 1:
          Prompt = Localization.LocalizeString("Search files in Templates (toggle to filter for any file)", 395);
          break;
        case 2:
          Prompt = Localization.LocalizeString("Search files in Examples", 396);
          break;
      }
    }

    protected override void InvokeEvent(Action action)
    {
      Application.Instance.Invoke(action);
    }

    protected IEditorCommand[] CreateCommands(TEditor editor, string scriptTitle, string fileTitle, bool afterCurrent)
    {
      // One options instance is shared by every language command created here.
      var options = AddOptions.New();
      var commands = RhinoCode.Languages.QueryRegisteredWithTextEditor();
      // Languages are sorted with the editor's language comparer before commands are made, which
      // fixes their order in the group.
      var ordered = commands.OrderBy(e => e.Id, editor.Languages.GetLanguageComparer());
      return ordered.Select(l =>
      {
        var name = editor.Languages.GetLanguageName(l.Id);
        var title = string.Format(Localization.LocalizeString("New {0}", 814), name);
        // Executable languages get the script wording and others the file wording, so a language
        // that cannot execute reads as creating a new empty file.
        var descr = string.Format(l.Capabilities.CanExecute ? scriptTitle : fileTitle, name);
        var shortcut = GetNewShortcut(l.Id);
        var command = new RhinoCodeEditor.Commands.Main.CodeNewOfLanguageCommand<TEditor>(editor, l.Id, title, descr, shortcut, options, afterCurrent);
        // Each command is bound to the editor before it is returned.
        command.Bind(editor);
        return command;
      }).ToArray();
    }

    protected static Keys GetNewShortcut(LanguageIdentity id)
    {
      // Only Python major versions 3 and 2 get a digit key; any other Python version and any
      // language that is neither Python nor C# fall through to Keys.None.
      if (LanguageSpec.Python.Matches(id))
      {
        switch (id.Version.Major)
        {
          case 3: return Keys.D3;
          case 2: return Keys.D2;
        }
      }
      else if (LanguageSpec.CSharp.Matches(id))
      {
        return Keys.C;
      }

      return Keys.None;
    }

    protected override void Dispose(bool disposing)
    {
      // The toggle command is disposed only on explicit disposal, before the base cleanup runs.
      if (disposing)
      {
        ToggleEnumerateAnyCommand.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
