/*
 * Project path entry that adds no behaviour of its own: both constructors pass an id, a uri, an
 * optional language spec and the two read-only flags straight to the base path type.
 */
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using System;

namespace RhinoCodePlatform.Projects
{
  /// <summary>
  /// Represents a portion of the path used during execution
  /// </summary>
  public sealed class PriviZaProjectPath : ProjectPath
  {
    public PriviZaProjectPath(Guid id, Uri uri, bool readOnly = false, bool readOnlyCollection = false)
      : base(id, uri, readOnly, readOnlyCollection)
    { }

    public PriviZaProjectPath(Guid id, Uri uri, LanguageSpec languageSpec, bool readOnly = false, bool readOnlyCollection = false)
      : base(id, uri, languageSpec, readOnly, readOnlyCollection)
    { }
  }
}
