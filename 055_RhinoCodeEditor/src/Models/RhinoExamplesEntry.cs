/*
 * Describes one example script whose text is downloaded from a separate source URI. The text is
 * fetched at most once, and after that CreateCode builds code from it rather than deferring to the
 * base entry.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace RhinoCodeEditor.Models
{
  public class RhinoExamplesEntry : StorageEntry
  {
    protected RhinoExamplesEntry()
    {
      m_sourceUri = StorageExtensions.EmptyUri;
    }
    public RhinoExamplesEntry(Uri uri) : base(uri)
    {
      m_sourceUri = uri;
    }
    public RhinoExamplesEntry(LanguageSpec spec, Uri uri) : base(spec, uri)
    {
      m_sourceUri = uri;
    }
    public RhinoExamplesEntry(Uri sourceUri, Uri uri): base(uri)
    {
      m_sourceUri = sourceUri;
    }
    public RhinoExamplesEntry(Uri sourceUri, LanguageSpec spec, Uri uri) : base(spec, uri)
    {
      m_sourceUri = sourceUri;
    }
    /// <summary>
    /// Both code-based constructors copy inputs and outputs from the code; this one also downloads
    /// from the code's own URI.
    /// </summary>
    public RhinoExamplesEntry(ICode code): base(code.LanguageSpec, code.Uri, code.Title)
    {
      m_sourceUri = code.Uri;
      Inputs = code.Inputs;
      Outputs = code.Outputs;
    }
    public RhinoExamplesEntry(Uri sourceUri, ICode code) : base(code.LanguageSpec, code.Uri, code.Title)
    {
      m_sourceUri = sourceUri;
      Inputs = code.Inputs;
      Outputs = code.Outputs;
    }

    /// <inheritdoc />
    public override bool Equals(ICode other)
    {
      if (other is null)
      {
        return false;
      }

      // Entries with different Id are unequal even when title and text match; with equal Id both
      // must match.
      if (Id != other.Id)
      {
        return false;
      }

      return this.EqualsTitle(other) && this.EqualsText(other);
    }

    protected Uri m_sourceUri;

    public override async Task ReadAsync()
    {
      // After one successful read, later calls return without downloading again.
      if (m_read)
      {
        return;
      }

      Text = await RhinoCode.GetStringAsync(m_sourceUri, 10);
      m_read = true;
    }

    public override Code CreateCode()
    {
      if (m_read)
      {
        // Text now holds the downloaded content, so code is built from it with this entry's Id and
        // title.
        var code = this.GetLanguage().CreateCode(Id, Text);
        code.Title = Title;
        return code;
      }
      else
      {
        return base.CreateCode();
      }
    }
  }
}
