// Stand-in for the older node editor's SDK: the documents open in the editor.
using System.Collections;
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  public class GH_DocumentServer : IEnumerable<GH_Document>
  {
    public delegate void DocumentRemovedEventHandler(GH_DocumentServer sender, GH_Document doc);
    public delegate void DocumentAddedEventHandler(GH_DocumentServer sender, GH_Document doc);

    private readonly List<GH_Document> m_documents = new List<GH_Document>();

    public event DocumentRemovedEventHandler DocumentRemoved;
    public event DocumentAddedEventHandler DocumentAdded;

    /// <summary>
    /// The document added last is the active one.
    /// </summary>
    internal GH_Document ActiveDocument => m_documents.Count == 0 ? null : m_documents[m_documents.Count - 1];

    public void AddDocument(GH_Document document)
    {
      if (document is null || m_documents.Contains(document))
        return;
      m_documents.Add(document);
      document.Context = GH_DocumentContext.Loaded;
      DocumentAdded?.Invoke(this, document);
    }

    public bool Contains(GH_Document document) => m_documents.Contains(document);

    public void RemoveDocument(GH_Document document)
    {
      if (document is null || !m_documents.Remove(document))
        return;
      DocumentRemoved?.Invoke(this, document);
    }

    public IEnumerator<GH_Document> GetEnumerator() => m_documents.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
