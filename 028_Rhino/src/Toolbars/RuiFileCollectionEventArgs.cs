using System;

namespace Toolbars
{
  /// <summary>A toolbar file that was added to or removed from a file collection.</summary>
  class RuiFileCollectionEventArgs : EventArgs
  {
    public RuiFileCollectionEventArgs(RuiFile file)
    {
      File = file;
      FileId = file.ID;
    }

    public RuiFile File { get; }
    public Guid FileId { get; }
  }
}
