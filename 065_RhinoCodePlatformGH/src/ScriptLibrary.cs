using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Serialization.Json;

// ReSharper disable once CheckNamespace
namespace RhinoCodePlatform.GH;

/// <summary>
/// Represents a collection of <see cref="SourceCode"/>.
/// </summary>
public abstract class ScriptLibrary
  : Library<SourceCode>, IScriptType, IEnumerable<SourceCode>
{
  protected ILanguageLibrary? m_library;

  /// <inheritdoc cref="IScriptType.LanguageSpec"/>
  public LanguageSpec LanguageSpec { get; set; }

  /// <summary>Gets the library base URI.</summary>
  public Uri Uri => Base;

  /// <summary>Gets the library name.</summary>
  public string Name => Base.GetNameWithoutSeparator();

  /// <summary>Create a language library from this library.</summary>
  /// <returns>A new library.</returns>
  public ILanguageLibrary CreateLibrary()
  {
    // Built once and then reused; later Add calls do not reach an existing language library.
    if (m_library is not null) return m_library;
    if (RhinoCode.Languages.TryResolveLanguage(LanguageSpec, out var language))
    {
      var source = GetCodes().ToArray();
      // A library with collected codes is built from them under its name; an empty one is created
      // from its URI, which lets the language load its contents from there.
      if (source.Length > 0)
      {
        var library = language!.CreateLibrary(Name);

        foreach (var sourceCode in source)
        {
          library.Add(sourceCode);
        }

        m_library = library;
      }
      else
      {
        m_library = language!.CreateLibrary(Uri);
      }

      // Clear events are added to whatever filter the language set, not replacing it.
      m_library.EventsFilter |= LibraryEventFilter.ClearEvents;
      return m_library;
    }

    // Thrown only when the spec resolves to no language.
    throw new LanguageMissingException(LanguageSpec);
  }

  /// <summary>Creates a new script library.</summary>
  public ScriptLibrary()
    : base(RhinoCode.Base) // unnamed
  {
    LanguageSpec = LanguageSpec.Any;
  }

  /// <summary>Creates a new script library.</summary>
  /// <param name="langSpec">The language spec.</param>
  public ScriptLibrary(LanguageSpec langSpec)
    : base(RhinoCode.Base)
  {
    LanguageSpec = langSpec;
  }

  /// <summary>Creates a new script library.</summary>
  /// <param name="basePath">The base path of the library.</param>
  public ScriptLibrary(Uri basePath)
    : base(basePath)
  {
    // Throws StorageSiteException when no storage site answers for the base path.
    LanguageSpec = QueryLanguageSpec(basePath, LanguageSpec.Any);
  }

  /// <summary>Creates a new script library.</summary>
  /// <param name="basePath">The base path of the library.</param>
  /// <param name="langSpec">The language spec.</param>
  public ScriptLibrary(Uri basePath, LanguageSpec langSpec)
    : base(basePath)
  {
    LanguageSpec = langSpec;
  }

  /// <summary>Factory method for creating a concrete <see cref="Script"/>.</summary>
  /// <param name="uri">Resource location.</param>
  /// <returns>A new script instance.</returns>
  protected abstract Script CreateScript(Uri uri);

  /// <summary>Adds a code to this library.</summary>
  /// <remarks>
  /// <see cref="SourceCode"/> only accepts checks for <see cref="ILanguage.MimeType"/>
  /// or <see cref="ILanguage.Extensions"/> when <see cref="IStorage"/> has been resolved.
  /// </remarks>
  /// <param name="code">Code instance.</param>
  public virtual void Add(ICode code) => Add(new SourceCode(code));

  /// <summary>Adds source code to this library.</summary>
  /// <param name="source">Source code instance.</param>
  public virtual void Add(SourceCode source) => LockAndAdd(source);

  /// <summary>
  /// Query library <see cref="LanguageSpec"/> from its site.
  /// </summary>
  /// <param name="basePath">The base path of the library.</param>
  /// <param name="langSpec">The language spec to query with.</param>
  /// <returns>The first specific language spec found in the library.</returns>
  protected LanguageSpec QueryLanguageSpec(Uri basePath, LanguageSpec langSpec)
  {
    // Inspect the underlying storage site
    if (RhinoCode.StorageSites.TryQuerySites(basePath, langSpec, out var library))
    {
      foreach (var source in library!.GetCodes())
      {
        // Returns the first code with a specific language; codes with spec Any are skipped.
        if (source.LanguageSpec == LanguageSpec.Any) continue;
        return source.LanguageSpec;
      }
    }
    else
    {
      throw new StorageSiteException($"Error querying library from {basePath}", basePath);
    }

    // Falls back to the langSpec argument when no code has a specific language.
    return langSpec;
  }

  #region Enumeration

  IEnumerator IEnumerable.GetEnumerator()
  {
    return GetEnumerator();
  }

  /// <summary>Provides an enumerator through the library.</summary>
  public new IEnumerator<SourceCode> GetEnumerator()
  {
    return GetCodes().GetEnumerator();
  }

  #endregion
}
