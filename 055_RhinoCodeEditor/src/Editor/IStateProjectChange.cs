/*
 * Set of flags, under a Guid, telling which parts of a project changed, with AnyChanges as a
 * summary.
 */
using System;

namespace RhinoCodeEditor.Editor
{
  interface IStateProjectChange
  {
    Guid Id { get; }

    bool ProjectChanged            { get; }
    bool ProjectLibrariesChanged   { get; }
    bool ProjectResourcesChanged   { get; }
    bool ProjectStorageChanged     { get; }
    bool ProjectReadOnlyChange     { get; }

    bool AnyChanges();
  }
}
