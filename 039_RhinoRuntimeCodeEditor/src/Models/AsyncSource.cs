/*
 * A storage entry whose text is fetched on demand from a source URI, which defaults to the entry's
 * own URI. TryRead loads the text once and remembers success. CreateCode builds code from that
 * text and title, but it falls back to the base behaviour until a read has succeeded.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor.Models;

public class AsyncSource : StorageEntry
{
  protected bool m_read;
  protected Uri m_sourceUri;

  public virtual async Task<bool> TryRead()
  {
    // A successful read is never repeated. A failed fetch leaves m_read false, so a later call
    // tries again.
    if (m_read)
      return true;

    try
    {
      Text = await RhinoCode.GetStringAsync(m_sourceUri, 10);
      m_read = true;
      return true;
    }
    catch
    {
      // method doesn't throw
    }

    return false;
  }

  public override Code CreateCode()
  {
    if (m_read == false)
      return base.CreateCode();

    Code src = this.GetLanguage().CreateCode(Id, Text);
    src.Title = Title;

    return src;
  }

  protected AsyncSource()
  {
    m_sourceUri = StorageExtensions.EmptyUri;
  }

  public AsyncSource(Uri uri)
    : base(uri)
  {
    m_sourceUri = uri;
  }

  public AsyncSource(Uri sourceUri, Uri uri)
    : base(uri)
  {
    m_sourceUri = sourceUri;
  }

  public AsyncSource(LanguageSpec spec, Uri uri)
    : base(spec, uri)
  {
    m_sourceUri = uri;
  }

  public AsyncSource(Uri sourceUri, LanguageSpec spec, Uri uri)
    : base(spec, uri)
  {
    m_sourceUri = sourceUri;
  }

  /// <summary>
  /// Inputs and outputs are assigned from the given code on top of what the base constructor takes.
  /// </summary>
  public AsyncSource(ICode code)
    : base(code)
  {
    m_sourceUri = code.Uri;
    Inputs = code.Inputs;
    Outputs = code.Outputs;
  }

  public AsyncSource(Uri sourceUri, ICode code)
    : base(code)
  {
    m_sourceUri = sourceUri;
    Inputs = code.Inputs;
    Outputs = code.Outputs;
  }

  /// <summary>
  /// Equality compares only Id, title and text; null is never equal.
  /// </summary>
  public override bool Equals(ICode? other)
  {
    if (ReferenceEquals(null, other))
      return false;
    if (Id != other.Id)
      return false;

    return this.EqualsTitle(other) && this.EqualsText(other);
  }
}
