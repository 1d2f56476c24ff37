/*
 * Base command for narrowing the examples library to one language: enablement follows the
 * examples' HasLibrary, and subclasses call FilterByLanguage, which sets the language filter and
 * turns any failure into a logged error plus a user message.
 */
using System;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;

namespace Rhino.Runtime.Code.Editor.Commands
{
  public abstract class ExamplesFilterCommand<TEditor> : EditorCommand<TEditor> where TEditor : IEditor
  {

    protected ExamplesFilterCommand()
    {
    }

    public override void Bind(TEditor editor)
    {
      base.Bind(editor);
      Bind((bool v) => CanExecute = v, editor.Examples, nameof(ILibraryAspect<IExampleItem>.HasLibrary));
    }

    protected void FilterByLanguage(LanguageSpec spec)
    {
      try
      {
        // HasLibrary is checked again at call time; with no library the call leaves the filter
        // unchanged.
        if (m_editor.Examples.HasLibrary)
        {
          m_editor.Examples.FiltersAspect.LanguageFilter = spec;
        }
      }
      catch (Exception e)
      {
        RhinoCode.Logger.Error($"Error applying language filter to example | {e}");
        m_editor.Prompts.Messages.Push(new Message(m_msgId, GetErrorMessage(), MessageKind.Error));
      }
    }
  }
}
