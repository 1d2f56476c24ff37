// Stand-in for the host scripting core (Rhino.Runtime.Code): the stage file of a code (unsaved edits kept aside).
using Rhino.Runtime.Code.Storage.Local;

namespace Rhino.Runtime.Code.Storage;

public class StageStorage : FileStorage
{
  public StageStorage(Uri uri) : base(uri.LocalPath) { }
}
