using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Editor.Aspects
{
  /// <summary>Provides site deferred functionality.</summary>
  public class SiteDeferred
  {
    protected readonly Element m_element;
    protected readonly ISiteAspect m_model;

    /// <summary>Initializes a new instance.</summary>
    /// <param name="model">Site model.</param>
    /// <param name="element">Deferred element.</param>
    public SiteDeferred(ISiteAspect model, Element element)
    {
      m_model = model;
      m_element = element;
    }
    /// <summary>Open the site.</summary>
    /// <returns>True if the site is opened; false otherwise.</returns>
    public virtual async Task<bool> Open()
    {
      // The reader is disposed when Open returns, including after the awaited site open completes.
      using var reader = m_element.ToReader();
      if (reader.TryReadUri("uri", out var uri))
      {
        IReader filter = default;
        // Filters are read into the model before opening, so the site opens with them in place; a
        // missing "filter" leaves current filters unchanged.
        if (reader.TryGetReader("filter", out filter))
          m_model.FiltersAspect.Read(filter);
        return await m_model.Open(uri);
      }
      // Without a readable "uri" nothing is opened and the filters are not touched.
      return false;
    }
    /// <summary>Write the deferred open to the writer.</summary>
    /// <param name="writer">Data writer.</param>
    public void Write(IWriter writer)
    {
      // The stored element is written back as is, so a deferred site round-trips even if it was
      // never opened.
      using var element = writer.ToElement();
      element.Write(m_element);
    }
  }
}
