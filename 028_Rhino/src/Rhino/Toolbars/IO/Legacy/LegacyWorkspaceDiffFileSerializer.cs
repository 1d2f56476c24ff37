/*
 * Reuses the legacy workspace file serializer as is, overriding nothing.
 */
using Rhino.Toolbars.IO.Legacy;

namespace Rhino.Toolbars.IO.Legacy
{
  class LegacyWorkspaceDiffFileSerializer : LegacyWorkspaceFileSerializer
  {
    /// <summary>
    /// Only forwards to the base constructor.
    /// </summary>
    public LegacyWorkspaceDiffFileSerializer() : base()
    {
    }
  }
}
