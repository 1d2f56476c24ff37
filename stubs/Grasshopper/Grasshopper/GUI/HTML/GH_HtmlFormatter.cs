// Stand-in for the older node editor's SDK: builds an object's help page: title, description, remarks
// and a contact link, as plain HTML (the texts may hold HTML of their own).
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Grasshopper.GUI.HTML
{
  public class GH_HtmlFormatter
  {
    readonly List<(string text, GH_HtmlFormatterPalette background, GH_HtmlFormatterPalette foreground)> m_remarks = new List<(string, GH_HtmlFormatterPalette, GH_HtmlFormatterPalette)>();

    public GH_HtmlFormatter() { }

    /// <summary>A page about the object: its name and description to begin with.</summary>
    public GH_HtmlFormatter(Grasshopper.Kernel.IGH_DocumentObject owner)
    {
      Title = owner?.Name;
      Description = owner?.Description;
    }

    public string Title { get; set; }
    public string Description { get; set; }
    public string ContactURI { get; set; }

    public void AddRemark(string text, GH_HtmlFormatterPalette background, GH_HtmlFormatterPalette foreground) => m_remarks.Add((text, background, foreground));

    public string HtmlFormat()
    {
      var html = new StringBuilder();
      html.Append("<html><head><title>").Append(WebUtility.HtmlEncode(Title ?? string.Empty)).AppendLine("</title></head><body>");
      html.Append("<h1>").Append(WebUtility.HtmlEncode(Title ?? string.Empty)).AppendLine("</h1>");
      html.Append("<p>").Append(Description).AppendLine("</p>");
      foreach (var (text, background, foreground) in m_remarks)
        html.Append("<div class=\"remark ").Append(background.ToString().ToLowerInvariant()).Append(' ').Append(foreground.ToString().ToLowerInvariant()).Append("\">").Append(text).AppendLine("</div>");
      if (!string.IsNullOrEmpty(ContactURI))
        html.Append("<p><a href=\"").Append(WebUtility.HtmlEncode(ContactURI)).AppendLine("\">Contact</a></p>");
      html.AppendLine("</body></html>");
      return html.ToString();
    }
  }
}
