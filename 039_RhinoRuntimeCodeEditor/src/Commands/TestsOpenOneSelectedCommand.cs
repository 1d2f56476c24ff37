/*
 * Opens the first selected test as a code after the current one once its language is ready, and
 * copies the test's last result onto the opened code item. Enablement follows the tests'
 * HasSelected. A selected item that does not yield a StoredTest is skipped without any message. A
 * language that is not ready, or an exception, produces an error message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class TestsOpenOneSelectedCommand<TEditor> : EditorCommand<TEditor> where TEditor : IMainEditor
  {

    protected TestsOpenOneSelectedCommand()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind((bool v) => CanExecute = v, editor.Tests, nameof(ILibraryAspect<ITestItem>.HasSelected));
    }

    public override async Task Execute(CancellationToken token)
    {
      try
      {
        if (m_editor.Tests.TryGetSelected(out var selected))
        {
          var test = selected.FirstOrDefault();
          if (test is not null)
          {
            if (test.TryGet(out StoredTest code))
            {
              // Open a file that contains test code.
              // Wait till correct language is set.
              if (await m_editor.Languages.WaitLanguageReadyAsync(test.LanguageSpec))
              {
                // The item is looked up by the code's Id only after the add succeeds; if either
                // the add or the lookup fails, the result is not copied.
                if (await m_editor.Codes.TryAddAfterCurrent(code) && m_editor.Codes.TryFind(code.Id, out ICodeItem item))
                {
                  // Copy test result to code run result. 
                  item.LastResult = test.LastResult;
                }
              }
              else
              {
                m_editor.Prompts.Messages.Push(new Message(m_msgId, GetMissingLanguageErrorMessage(test.LanguageSpec), MessageKind.Error));
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error opening test | {e}");
        m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }

    protected abstract string GetMissingLanguageErrorMessage(LanguageSpec spec);
  }
}
