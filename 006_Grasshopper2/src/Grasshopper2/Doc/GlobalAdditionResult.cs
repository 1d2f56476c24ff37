namespace Grasshopper2.Doc
{
  /// <summary>
  /// Enumeration of possible results returned when registering a global data from <see cref="Solution"/>.
  /// (<see cref="Solution.AddGlobal(Grasshopper2.Data.IStructureAccess, ref string, Grasshopper2.Doc.IDocumentObject)"/>).
  /// </summary>
  public enum GlobalAdditionResult
  {
    /// <summary>
    /// Failure, this could not be added, because a global with the exact same name already exists.
    /// </summary>
    AlreadyRegistered = 0,

    /// <summary>
    /// Success, the global was registered under the exact same <see cref="INomenAccess.NickName"/> as was provided.
    /// </summary>
    SuccessOriginalName = 1,

    /// <summary>
    /// Success, however the nick-name was changed to prevent a collision.
    /// </summary>
    SuccessNewName = 2
  }
}
