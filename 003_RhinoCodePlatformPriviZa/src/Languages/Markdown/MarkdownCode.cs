/*
 * Markdown text code titled with the default title plus ".md"; its Edit builds a Markdown editor
 * for Panel-based hosts.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;

using RhinoCodePlatform.PriviZa.Languages.Text;

namespace RhinoCodePlatform.PriviZa.Languages.Markdown;

/// <summary>
/// Provides a markdown code implementation.
/// </summary>
internal sealed class MarkdownCode : TextCode
{
  public MarkdownCode(ILanguage lang) : base(lang)
  {
    Title = DefaultTitle + ".md";
  }

  public override Rhino.Runtime.Code.Editing.IEditContext? Edit<TControl>(Rhino.Runtime.Code.Editing.EditorOptions options, Rhino.Runtime.Code.Editing.EditorTheme theme)
  {
    // Panel or any of its base types passes; any other control type gets null.
    if (typeof(TControl).IsAssignableFrom(typeof(Eto.Forms.Panel)))
    {
      return new MarkdownEditContext(this, options, theme);
    }

    return null;
  }
}
