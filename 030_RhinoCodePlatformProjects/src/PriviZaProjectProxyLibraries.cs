/*
 * Keeps a project's language libraries as proxies that can be serialized and moved between
 * relative and absolute locations. Stored and source libraries are wrapped in nested proxy types,
 * and ProxySerializer tags each with a type string so reading rebuilds the matching proxy.
 * ToRelative and ToAbsolute walk the set, rebasing stored proxies in place or wrapping plain
 * libraries, and return a new collection. GetLanguageLibraries and CoerceLibrary unwrap proxies
 * for callers that need the libraries themselves.
 */
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodePlatform.Projects
{
  public partial class PriviZaProjectProxyLibraries : ProjectLibraries
  {
    protected class ProxySerializer : LanguageLibrarySerializer
    {
      public override bool TryWrite(IWriter writer, ILanguageLibrary data)
      {
        switch (data)
        {
          case SourceLibraryProxy archive:
            writer.WriteString("type", "source");
            writer.Write("library", archive);
            return true;
          case StoredLibraryProxy library:
            writer.WriteString("type", "uri");
            writer.Write("library", library);
            return true;
        }
        return false;
      }

      public override bool TryRead(IReader reader, out ILanguageLibrary data)
      {
        data = null;
        // A missing or unrecognised type tag returns false with data left null.
        if (reader.TryReadString("type", out var type))
        {
          switch (type)
          {
            case "source":
              data = reader.Read<SourceLibraryProxy>("library");
              return true;
            case "uri":
              data = reader.Read<StoredLibraryProxy>("library");
              return true;
          }
        }
        return false;
      }
    }

    protected class StoredLibraryProxy : LanguageStoredLibraryProxy, IProxy
    {
      protected const string BASE_URI_KEY = "base";

      /// <summary>
      /// Relative part of the base; while it equals the empty uri, Write goes through the base
      /// writer unchanged.
      /// </summary>
      protected Uri m_subbase = StorageExtensions.EmptyUri;

      /// <summary>
      /// Writer wrapper that replaces any uri written under the base key with the uri given to its
      /// constructor, and passes every other uri through.
      /// </summary>
      protected class RW : ReWriter
      {
        protected readonly Uri m_baseUri;

        public RW(Uri baseUri, IWriter writer)
          : base(writer)
        {
          m_baseUri = baseUri;
        }

        public override void WriteUri(string name, Uri value)
        {
          if (name == StoredLibraryProxy.BASE_URI_KEY)
            base.WriteUri(StoredLibraryProxy.BASE_URI_KEY, m_baseUri);
          else
            base.WriteUri(name, value);
        }
      }

      [DataConstructor]
      public StoredLibraryProxy() : base()
      {
      }

      public StoredLibraryProxy(Uri baseUri, LanguageStoredLibrary library)
        : base(baseUri, library.LanguageSpec, library)
      {
      }

      public StoredLibraryProxy(Uri baseUri, Uri subBaseUri, LanguageStoredLibrary library)
          : base(new Uri(baseUri, subBaseUri), library.LanguageSpec, library)
      {
        m_subbase = subBaseUri;
      }

      public StoredLibraryProxy(LanguageStoredLibrary library)
        : base(library)
      {
      }

      /// <summary>
      /// Clears the sub-base so the next Write emits the full base again.
      /// </summary>
      public void ReBase(Uri baseUri)
      {
        m_base = baseUri.ToCollectionUri();
        m_subbase = StorageExtensions.EmptyUri;
      }

      public void ReBase(Uri baseUri, Uri subBaseUri)
      {
        m_base = new Uri(baseUri, subBaseUri).ToCollectionUri();
        m_subbase = subBaseUri;
      }

      public override void Write(IWriter writer)
      {
        if (m_subbase.Equals(StorageExtensions.EmptyUri))
          base.Write(writer);
        else
          base.Write(new RW(m_subbase, writer));
      }
    }

    protected class SourceLibraryProxy : LanguageSourceLibraryProxy, IProxy
    {
      [DataConstructor]
      public SourceLibraryProxy() : base()
      {
      }

      public SourceLibraryProxy(string name, LanguageSourceLibrary library)
        : base(name, library.LanguageSpec, library)
      {
      }

      public SourceLibraryProxy(LanguageSourceLibrary library)
        : base(library)
      {
      }
    }

    [DataConstructor]
    public PriviZaProjectProxyLibraries()
    {
    }

    protected PriviZaProjectProxyLibraries(IEnumerable<ILanguageLibrary> libraries)
      : base(libraries)
    {
    }

    public IEnumerable<ILanguageLibrary> GetLanguageLibraries()
    {
      return m_libraries.Select(CoerceLibrary);
    }

    /// <summary>
    /// A base under the project location becomes relative to it; any other base is passed on
    /// unchanged as the sub-base. Stored proxies are rebased in place, so entries of this
    /// collection change too.
    /// </summary>
    public PriviZaProjectProxyLibraries ToRelative(Uri projectLocation)
    {
      var list = new List<IProxy>();
      foreach (var library in m_libraries)
      {
        var location = (projectLocation.IsBaseOf(library.Base)) ? projectLocation.GetRelativeUri(library.Base) : library.Base;

        list.Add(CoerceProxyWithRelativeBase(projectLocation, location, library));
      }

      return new PriviZaProjectProxyLibraries(list);
    }

    public PriviZaProjectProxyLibraries ToAbsolute(Uri projectLocation)
    {
      var list = new List<IProxy>();
      foreach (var library in m_libraries)
      {
        var location = (library.Base.IsAbsoluteUri) ? library.Base : new Uri(projectLocation, library.Base);

        list.Add(CoerceProxyWithAbsoluteBase(location, library));
      }

      return new PriviZaProjectProxyLibraries(list);
    }

    protected static IProxy CoerceProxy(ILanguageLibrary library)
    {
      switch (library)
      {
        case IProxy proxy:
          return proxy;
        case LanguageSourceLibrary source:
          return new SourceLibraryProxy(source);
        case LanguageStoredLibrary stored:
          return new StoredLibraryProxy(stored);
        default:
          return null;
      }
    }

    /// <summary>
    /// Case order matters: StoredLibraryProxy also matches IProxy, so it is tested first to be
    /// rebased; a source proxy is returned unchanged.
    /// </summary>
    protected static IProxy CoerceProxyWithRelativeBase(Uri baseUri, Uri subBaseUri, ILanguageLibrary library)
    {
      switch (library)
      {
        case StoredLibraryProxy proxy:
          proxy.ReBase(baseUri, subBaseUri);
          return proxy;
        case IProxy proxy:
          return proxy;
        case LanguageSourceLibrary source:
          return new SourceLibraryProxy(source);
        case LanguageStoredLibrary stored:
          return new StoredLibraryProxy(baseUri, subBaseUri, stored);
        default:
          return null;
      }
    }

    protected static IProxy CoerceProxyWithAbsoluteBase(Uri baseUri, ILanguageLibrary library)
    {
      switch (library)
      {
        case StoredLibraryProxy proxy:
          proxy.ReBase(baseUri);
          return proxy;
        case IProxy proxy:
          return proxy;
        case LanguageSourceLibrary source:
          return new SourceLibraryProxy(source);
        case LanguageStoredLibrary stored:
          return new StoredLibraryProxy(baseUri, stored);
        default:
          return null;
      }
    }

    protected static ILanguageLibrary CoerceLibrary(ILanguageLibrary library)
    {
      if (library is IProxy proxy)
        return proxy.GetLibrary();
      return library;
    }

    public override void Read(IReader reader)
    {
      // The set is replaced only when an array is present, otherwise existing libraries are kept;
      // the HashSet drops entries its equality sees as duplicates.
      using (var arr = reader.ToArray<IProxy>())
      {
        if (arr.TryReadArray(out var proxies))
          m_libraries = new HashSet<ILanguageLibrary>(proxies);
      }
    }

    public override void Write(IWriter writer)
    {
      // An empty set writes nothing, which Read treats as no array and leaves its set as it was.
      if (m_libraries.Count == 0)
        return;

      using (var arr = writer.ToArray<IProxy>())
      {
        arr.WriteArray(m_libraries.Select(CoerceProxy));
      }
    }
  }
}
