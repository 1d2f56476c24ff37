/*
 * Counts modifications; ModifiedChanged fires only when the count moves between zero and non-zero.
 */
namespace Grasshopper2.Doc;

public partial class Document
{
  public bool Modified => Modifications > 0;
  public int Modifications { get; private set; }

  public void Modify()
  {
    var modifications = Modifications;

    if (modifications == 0)
    {
      Modifications = 1;
      ModifiedChanged?.Invoke(this, new DocumentModifiedEventArgs(this, false, true));
    }
    else
      Modifications = modifications + 1;

    // Clearing the cached hash makes Hash recompute from the stored contents next time.
    _hashId = Guid.Empty;
  }

  public void Unmodify()
  {
    if (Modifications > 0)
    {
      Modifications = 0;
      ModifiedChanged?.Invoke(this, new DocumentModifiedEventArgs(this, true, false));
      File.DeleteAutoSaveFile();
    }
  }
}
