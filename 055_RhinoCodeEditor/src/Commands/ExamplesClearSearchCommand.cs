/*
 * Binds the shared library clear-search, filter and clear-filter command bases to the editor's
 * examples aspect. Each class sets its localized title and description in the constructor, returns
 * editor.Examples from its aspect hook so the base knows which library to act on, and supplies the
 * message the base reports when the command fails. Only the clear-search command also hands over a
 * filters aspect, and it takes that from the examples aspect.
 */
using RhinoCodeEditor.Aspects;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to clear examples search
  // </summary>
  [CommandIdentity("editor.examplesClearSearch", CommandExposure.Public)]
  public class ExamplesClearSearchCommand<TEditor> : LibraryClearSearchCommand<TEditor, IEditorExamples> where TEditor : IEditor
  {
    public ExamplesClearSearchCommand()
    {
      Title = Localization.LocalizeString("Clear Example Search", 791);
      Description = Localization.LocalizeString("Clear example search box and show all example items", 792);
    }

    protected override IEditorExamples GetLibraryAspect(TEditor editor) => editor.Examples;

    /// <summary>
    /// Maps the examples aspect passed in to its FiltersAspect, so the base works on the examples'
    /// own filters rather than another library's.
    /// </summary>
    protected override ILibraryFiltersAspect GetFilters(IEditorExamples aspect) => aspect.FiltersAspect;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Search", 793);
  }

  // <summary>
  // Command to filter examples
  // </summary>
  [CommandIdentity("editor.examplesFilter", CommandExposure.Public)]
  public class ExamplesFilterCommand<TEditor> : SiteFilterCommand<TEditor, IEditorExamples> where TEditor : IEditor
  {
    public ExamplesFilterCommand()
    {
      Title = Localization.LocalizeString("Filter Examples", 799);
      Description = Localization.LocalizeString("Filter examples by language", 800);
    }

    /// <summary>
    /// The filter base names its hook GetSiteLibraryAspect, while the clear-filter base below uses
    /// GetLibraryAspect; both return the same examples aspect.
    /// </summary>
    protected override IEditorExamples GetSiteLibraryAspect(TEditor editor) => editor.Examples;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Filtering Examples", 802);
  }

  // <summary>
  // Command to clear examples filter and show all examples
  // </summary>
  [CommandIdentity("editor.examplesClearFilter", CommandExposure.Public)]
  public class ExamplesClearFilterCommand<TEditor> : SiteClearFilterCommand<TEditor, IEditorExamples> where TEditor : IEditor
  {
    public ExamplesClearFilterCommand()
    {
      Title = Localization.LocalizeString("Show All Examples", 803);
      Description = Localization.LocalizeString("Clear examples filter and show examples of all languages", 804);
    }

    protected override IEditorExamples GetLibraryAspect(TEditor editor) => editor.Examples;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Filtering Examples", 805);
  }
}
