/*
 * Lets the user pick a new file for the code being edited in a modify dialog and passes it to the
 * edit aspect. The aspect and code are fixed at construction. Execute asks for a storage site,
 * opens it with the subclass theme, and loads one file filtered to the code's language. If a file
 * is chosen, it calls RelinkTo on the aspect instead of changing the project directly.
 */
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ProjectRelinkCommand<TEditor, TParent>
    : EditorCommand<TEditor, TParent>
    where TEditor : IMainEditor
  {
    protected IProjectCodeAspect m_aspect;
    protected ProjectCode m_code;


    protected abstract StorageSiteTheme GetStorageSiteTheme();

    protected abstract string GetRelinkPrompt(ProjectCode code);

    protected abstract string GetAnyFilterDescription();


    protected abstract string GetSitePrompt();
    protected override abstract string GetErrorMessage();


    protected ProjectRelinkCommand(IProjectCodeAspect aspect, ProjectCode code)
    {
      m_aspect = aspect;
      m_code = code;
      CanExecute = true;
    }


    public override async Task Execute(TParent parent, CancellationToken token)
    {
      IStorageSite site = default;

      try
      {
        // Each step clears go when it has nothing to work with: no current project, or a site
        // prompt returning null, ends the command quietly.
        bool go = m_editor.Projects.Current is not null;

        if (go)
        {
          site = await m_editor.Prompts.SelectStorageSite();
          go = site is not null;
        }

        if (go)
        {
          // Cancellation is checked only after the site prompt and before the site is opened for
          // loading.
          if (token.IsCancellationRequested)
          {
            return;
          }

          using (var context = site.Open<TParent>(parent, GetStorageSiteTheme()))
          {
            var filter = StorageExtensionFilter.LoadAnyOfLanguage
            (m_code.LanguageSpec, GetAnyFilterDescription());

            var prompt = GetRelinkPrompt(m_code);

            var response = context.Load(filter, prompt);

            if (response is not null)
            {
              m_aspect.RelinkTo(response);
            }
            return;
          }
        }
      }
      catch (Exception x)
      {
        RhinoCode.Logger.Error($"Error editing project code uri (relink) | {x}");
        m_editor.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
