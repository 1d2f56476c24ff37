/*
 * Downloads a CSV index of examples and turns each usable row into an entry. Column one is a path
 * relative to the repository base, column two the absolute download URI, and optional columns
 * three and four a language and its version.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Text;

namespace RhinoCodeEditor.Models
{
  public class RhinoExamplesLibrary : SiteLibrary<RhinoExamplesEntry>
  {
    public static async Task<RhinoExamplesLibrary> CreateAsync(CancellationToken token)
    {
      var source = $"https://github.com/teltera/rhino-developer-samples/raw/refs/heads/ein/{RhinoApp.Version.Major}.x/examples/Examples.csv";
      var csv = await RhinoCode.GetStringAsync(new Uri(source), 10);
      // Cancellation is checked only after the download finishes; a cancelled request returns null
      // rather than a library.
      if (token.IsCancellationRequested)
        return null;

      return new RhinoExamplesLibrary(new Uri("https://github.com/teltera/rhino-developer-samples"), csv!);
    }

    protected RhinoExamplesLibrary(Uri baseUri, string csvindex) : base(baseUri)
    {
      const int MinSegments = 2;
      
      var lines = csvindex.ToLines();
      // The first line is treated as a header and skipped.
      foreach (var line in lines.Skip(1))
      {
        if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
          continue;
        
        // Rows are split on every comma, with quotes and spaces trimmed from the URI columns.
        var segments = line.Split(',');
        if (segments.Length < MinSegments)
          continue;

        var localUrl = segments[0].Trim('"', ' ').ToUri(UriKind.Relative);
        if (localUrl is null)
          continue;

        var remoteUrl = segments[1].Trim('"', ' ').ToUri();
        if (remoteUrl is null)
          continue;

        if (segments.Length >= 3)
        {
          var language = segments[2].Trim();
          // With exactly four columns, "python" and "3" become "python@3"; a row whose spec fails
          // to parse is dropped.
          if (segments.Length == 4) // Version specified.
            language += "@" + segments[3].Trim();

          if (LanguageSpec.TryParse(language, out var spec))
            m_codes.Add(new RhinoExamplesEntry(remoteUrl, spec, new Uri(Base, localUrl)));
        }
        else
        {
          m_codes.Add(new RhinoExamplesEntry(remoteUrl, new Uri(Base, localUrl)));
        }
      }
    }

    /// <inheritdoc />
    public override bool IsHidden(ILibraryPath code) => false;
    /// <inheritdoc />
    public override bool IsHidden(RhinoExamplesEntry code) => false;
  }
}
