using DocumentationPlatform.Display;
using Markdig;
using System.Text;

namespace DocumentationPlatform;

/// <summary>
/// A base class for anything that represents some content. The content is usually specified in an XML file.
/// </summary>
public abstract class Content
{
     /// <summary>
     /// Gets the notes associated with this content.
     /// </summary>
     public string Notes { get; }

     /// <summary>
     /// Gets the name of the author (or authors) that created this content.
     /// </summary>
     public string Author { get; }

     /// <summary>
     /// Gets the file path to the file containing the content XML. This value may not be available.
     /// </summary>
     public string? FilePath { get; protected set; }

     /// <summary>
     /// Gets the process state of this content (for example draft or terminology review).
     /// </summary>
     public ProcessState State { get; }

     /// <summary>
     /// Gets a collection of text that may refer to internal content.
     /// </summary>
     public Strings Internal { get; }

     /// <summary>
     /// Gets a collection of text that may refer to external content.
     /// </summary>
     public Strings External { get; }

     /// <summary>
     /// Gets the HTML template that is used to output this piece of documentation.
     /// </summary>
     /// <remarks>
     /// Subclasses are expected to override this property to provide a template that formats this
     /// piece of documentation in the desired format. 
     /// </remarks>
     protected abstract string BodyTemplate { get; }

     /// <summary>
     /// Inject content into the specified HTML content.
     /// </summary>
     /// <param name="database">The database from which to read content.</param>
     /// <param name="html">The HTML content to inject other content into.</param>
     /// <returns>The resulting HTML text.</returns>
     /// <exception cref="ArgumentNullException">
     /// One or more arguments is null.
     /// </exception>
     /// <exception cref="InvalidTemplateException">
     /// The HTML content is not a valid template.
     /// </exception>
     protected abstract string InjectHtml(Database database, string html);

     /// <summary>
     /// Initializes a new instance of the <see cref="Content"/> class.
     /// </summary>
     /// <param name="notes">The notes associated with this content item.</param>
     /// <param name="author">The author (or authors) that created this content item.</param>
     /// <param name="state">The current process state of this content item.</param>
     /// <param name="internals">
     /// A collection of strings that refers to internal documentation that needs to be manually checked for consistency.
     /// </param>
     /// <param name="externals">
     /// A collection of strings that refers to external documentation that needs to be manually checked for consistency.
     /// </param>
     protected Content(string? notes, string? author, ProcessState state, Strings? internals, Strings? externals)
     {
          // Blank or null notes and author become the empty string, so these properties are never
          // null.
          if (string.IsNullOrWhiteSpace(notes))
          {
               notes = string.Empty;
          }

          if (string.IsNullOrWhiteSpace(author))
          {
               author = string.Empty;
          }

          State = state;
          Notes = notes;
          Author = author;
          Internal = internals ?? new();
          External = externals ?? new();
     }

     protected static ProcessState ParseProcessState(string entry)
     {
          try
          {
               // Spaces are removed before matching, so "Needs Review" and "NeedsReview" map to
               // the same state.
               string trimmed = entry.Replace(" ", string.Empty);

               // "ToBeDiscussed" and "Postponed" both map to Postpone. Any unknown text, or a null
               // entry (the exception is caught), falls back to Write.
               if (string.Equals(trimmed, "ToBeDiscussed", StringComparison.OrdinalIgnoreCase))
               {
                    return ProcessState.Postpone;
               }
               else if (string.Equals(trimmed, "NeedsReview", StringComparison.OrdinalIgnoreCase))
               {
                    return ProcessState.Review;
               }
               else if (string.Equals(trimmed, "Investigate", StringComparison.OrdinalIgnoreCase))
               {
                    return ProcessState.Rewrite;
               }
               else if (string.Equals(trimmed, "InProgress", StringComparison.OrdinalIgnoreCase))
               {
                    return ProcessState.Write;
               }
               else if (string.Equals(trimmed, "Postponed", StringComparison.OrdinalIgnoreCase))
               {
                    return ProcessState.Postpone;
               }
               else if (Enum.TryParse(trimmed, ignoreCase: true, out ProcessState result))
               {
                    return result;
               }
               else
               {
                    return ProcessState.Write;
               }
          }
          catch
          {
               return ProcessState.Write;
          }
     }

     /// <summary>
     /// Format to the internal links collection.
     /// </summary>
     protected string FormatInternalLinks()
     {
          if (Internal == null|| Internal.Count==0)
          {
               return string.Empty;
          }

          StringBuilder result = new();
          foreach (string raw in Internal.Values)
          {
               result.Append(Markdown.ToHtml(raw));
          }

          return result.ToString();
     }

     /// <summary>
     /// Format to the external links collection.
     /// </summary>
     protected string FormatExternalLinks()
     {
          if (External == null|| External.Count==0)
          {
               return string.Empty;
          }

          StringBuilder result = new();
          foreach (string raw in External.Values)
          {
               result.Append(Markdown.ToHtml(raw));
          }

          return result.ToString();
     }

     /// <summary>
     /// Create the full HTML content for this content item, including the HTML HEAD and BODY
     /// elements and any styles and inner content that are required.
     /// </summary>
     /// <param name="database">The content database that contains this content item.</param>
     /// <returns>The full HTML of this content item.</returns>
     /// <param name="content">One or more content objects to create the HTML for.</param>
     public static string CreateFullHtml(Database database, params Content[] content)
     {
          string css = database.CssStyling;
          if (string.IsNullOrWhiteSpace(css))
          {
               // When the database has no stylesheet, standard CSS built from default settings is
               // used.
               css = CssBuilder.Standard(new(), new()).ToString();
          }

          HtmlBuilder builder = new(includeHtmlCode: true);

          using (builder.BeginHtml())
          {
               using (builder.BeginHead())
               {
                    builder.AppendElement("title", ContentTitle(content));
               }

               using (builder.BeginBody())
               {
                    bool first = true;
                    foreach (var item in content)
                    {
                         if (!first)
                         {
                              // Separates consecutive content items, with no rule before the first
                              // one.
                              builder.AppendLine("<hr/>");
                         }

                         first = false;
                         builder.AppendLine(item.CreateBodyHtml(database));
                    }
               }
          }

          // The {{{css}}} placeholder is replaced after the builder has produced its text. Term
          // popups are injected last, so that they also cover body text already rendered from
          // markdown.
          string html = builder.ToString();
          html = html.Replace("{{{css}}}", css);
          html = database.InjectTermPopups(html);
          return html;
     }

     private static string ContentTitle(params Content[] content)
     {
          if (content == null)
          {
               return "none";
          }

          if (content.Length == 0)
          {
               return "none";
          }

          if (content.Length == 1)
          {
               // Only a single item gets a specific title. More than one item gets "various", and
               // null or empty gets "none".
               switch (content[0])
               {
                    case Spec spec:
                         return "Specification: " + spec.SafeName;
                    case Term term:
                         return "Glossary: " + term.Word;
                    case Topic topic:
                         return "Topic: " + topic.Title;
                    default:
                         return "unknown";
               }
          }

          return "various";
     }

     /// <summary>
     /// Create the HTML for the body of this content item only.
     /// </summary>
     /// <param name="database">The content database that contains this content item.</param>
     /// <returns>The body HTML of this content item.</returns>
     public string CreateBodyHtml(Database database)
     {
          string html = BodyTemplate;
          // Subclass placeholders are filled in first. The shared {{{internals}}} and
          // {{{externals}}} placeholders are replaced afterwards, so a subclass template can still
          // contain them.
          html = InjectHtml(database, html);
          html = html.Replace("{{{internals}}}", FormatInternalLinks());
          html = html.Replace("{{{externals}}}", FormatExternalLinks());
          return html;
     }

     /// <summary>
     /// Weak test for equality between two pieces of content. A weak equality is equality, but only on a high
     /// level. For example a weak equality for specs just means Ids are equal. Weak equality for a term means text
     /// without considering the contents. Weak equality for a topic just considers the title of the topic.
     /// </summary>
     /// <param name="a">One of the pieces of content to compare.</param>
     /// <param name="b">One of the pieces of content to compare.</param>
     /// <returns>True if the content should be considered equal, false otherwise.</returns>
     internal static bool WeakEquals(Content? a, Content? b)
     {
          // Different content kinds never weakly match, even when their names are the same.
          if (a is Term ta && b is Term tb)
          {
               return string.Equals(ta.Word, tb.Word, StringComparison.InvariantCulture);
          }

          if (a is Spec sa && b is Spec sb)
          {
               return sa.Id == sb.Id;
          }

          if (a is Topic pa && b is Topic pb)
          {
               return string.Equals(pa.Title, pb.Title, StringComparison.InvariantCulture);
          }

          return false;
     }
}
