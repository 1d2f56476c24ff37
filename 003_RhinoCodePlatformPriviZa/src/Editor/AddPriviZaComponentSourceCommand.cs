/*
 * Lets the user pick a file from a storage site and add it as a source entry to the current
 * project at a fixed project path. Execute waits for the Grasshopper 1 language to be ready, then
 * prompts for a site, opens it, loads a file and adds it to the project, stopping quietly at any
 * step that yields null. The language given to the constructor only names the language in the
 * prompt; the file-type filters come from all registered Grasshopper languages. Any exception is
 * logged and shown as an editor error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.Projects;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;

using StorageFilters = Rhino.Runtime.Code.Storage.StorageExtensionFilter;

using Loc = Rhino.UI.Localization;

namespace RhinoCodePlatform.PriviZa.Editor;

[CommandIdentity("editor.projectAddGhSource")]
public class AddPriviZaComponentSourceCommand : EditorCommand<RhinoCodeEditor.Aspects.IMainEditor, Window>, IWindowCommand
{
    protected readonly IProjectsAspect m_aspect;
    /// <summary>
    /// Every file this command loads is added at this same location inside the project.
    /// </summary>
    protected readonly ProjectPath m_path;
    /// <summary>
    /// Used only to name the language in the open prompt, through GetNameWithMajor.
    /// </summary>
    protected readonly LanguageIdentity m_language;
    
    public AddPriviZaComponentSourceCommand(string id, string title, string description, RhinoCodeEditor.Aspects.IMainEditor editor,
        IProjectsAspect aspect, ProjectPath path, LanguageIdentity langId)
    {
        m_editor = editor;
        m_aspect = aspect;
        m_path = path;
        m_language = langId;
        
        Id = id;
        Title = title;
        Description = description;
        // The command is always enabled; a missing project or language that is not ready is
        // handled inside Execute instead.
        CanExecute = true;
    }

    public override async Task Execute(Window? parent, CancellationToken token)
    {
        try
        {
            var ready = await m_editor.Languages.WaitLanguageReadyAsync(ScriptSpecs.Grasshopper1);
            // If the language never becomes ready, project stays null and the command ends without
            // adding anything or showing a message.
            var project = ready ? m_editor.Projects.Current : null;

            if (project is not null)
            {
                var site = await m_editor.Prompts.SelectStorageSite();
                if (site is not null)
                {
                    // The context is disposed when this block ends, so it stays open through the
                    // Load call below.
                    using var context = site.Open(parent, GetStorageSiteTheme());
                    
                    var file = context.Load(GetStorageFilters(), GetOpenPrompt());
                    if (file is not null)
                    {
                        var source = new StorageEntry(file);
                        project.Add(m_path, source);
                    }
                }
            }
        }
        catch (Exception e)
        {
            RhinoCode.Logger.Error($"Error adding component source to project | {e}");
            // The user sees only the generic localized text; the exception details go to the log
            // line above.
            m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
        }
    }
    
    protected override string GetErrorMessage()
    {
        return Loc.LocalizeString("Error Editing Project Script",
            3);
    }

    protected virtual StorageSiteTheme GetStorageSiteTheme()
    {
        return ThemeRegistry.Service.GetStorageSiteTheme();
    }

    protected virtual string GetOpenPrompt()
    {
        var language = m_language.GetNameWithMajor();
        // Open {0} File
        return string.Format(Loc.LocalizeString("Open {0} File", 
            5), language);
    }

    /// <summary>
    /// Builds the dialog's filter list: first one merged filter titled Any Language that covers
    /// every registered Grasshopper language, then each language's own specifiers. With two such
    /// languages, the list is the merged filter followed by all specifiers of the first language
    /// and then of the second.
    /// </summary>
    protected static IEnumerable<IStorageFilter> GetStorageFilters()
    {
        var knownLanguages = RhinoCode.Languages.QueryRegistered().WherePasses(ScriptSpecs.Grasshopper);
        var anyLanguage = StorageFilters.Merge(StorageFilters.OfLanguages(knownLanguages), "Any Language (*.*)");
        
        // only filter known files
        return new IStorageFilter[] { anyLanguage }.Concat(knownLanguages.SelectMany(e => e.Specifiers));
    }
}
