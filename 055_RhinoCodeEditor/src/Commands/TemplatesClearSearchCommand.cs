/*
 * Binds the shared library clear-search, filter and clear-filter command bases to the editor's
 * templates aspect. Each class sets localized title and description text, returns editor.Templates
 * from its aspect hook and supplies the failure message. The clear-search command also maps that
 * aspect to its filters aspect. Unlike the examples version, the clear-search identity here
 * carries no explicit exposure argument.
 */
using RhinoCodeEditor.Aspects;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Commands
{
  // <summary>
  // Command to clear template search
  // </summary>
  [CommandIdentity("editor.templatesClearSearch")]
  public class TemplatesClearSearchCommand<TEditor> : LibraryClearSearchCommand<TEditor, IEditorTemplates> where TEditor : IEditor
  {
    public TemplatesClearSearchCommand()
    {
      Title = Localization.LocalizeString("Clear Template Search", 700);
      Description = Localization.LocalizeString("Clear template search box and show all template items", 701);
    }

    protected override IEditorTemplates GetLibraryAspect(TEditor editor) => editor.Templates;

    /// <summary>
    /// Hands the base the FiltersAspect of the templates aspect it is given, so clearing acts on
    /// the template list's filters.
    /// </summary>
    protected override ILibraryFiltersAspect GetFilters(IEditorTemplates aspect) => aspect.FiltersAspect;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Clearing Search", 702);
  }

  // <summary>
  // Command to filter templates
  // </summary>
  [CommandIdentity("editor.templatesFilter", CommandExposure.Public)]
  public class TemplatesFilterCommand<TEditor> : SiteFilterCommand<TEditor, IEditorTemplates> where TEditor : IEditor
  {
    public TemplatesFilterCommand()
    {
      Title = Localization.LocalizeString("Filter Templates", 703);
      Description = Localization.LocalizeString("Filter templates by language", 704);
    }

    /// <summary>
    /// The filter base asks for the aspect through GetSiteLibraryAspect; the clear-filter command
    /// below answers GetLibraryAspect with the same templates aspect.
    /// </summary>
    protected override IEditorTemplates GetSiteLibraryAspect(TEditor editor) => editor.Templates;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Filtering Templates", 705);
  }

  // <summary>
  // Command to clear templates filter and show all templates
  // </summary>
  [CommandIdentity("editor.templatesClearFilter", CommandExposure.Public)]
  public class TemplatesClearFilterCommand<TEditor> : SiteClearFilterCommand<TEditor, IEditorTemplates> where TEditor : IEditor
  {
    public TemplatesClearFilterCommand()
    {
      Title = Localization.LocalizeString("Show All Templates", 706);
      Description = Localization.LocalizeString("Clear templates filter and show templates of all languages", 707);
    }

    protected override IEditorTemplates GetLibraryAspect(TEditor editor) => editor.Templates;

    protected override string GetErrorMessage() => Localization.LocalizeString("Error Filtering Templates", 708);
  }
}
