using System;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Describes the <see cref="IDocumentObject.Activity"/> state for an object.
  /// </summary>
  public enum ObjectActivity
  {
    /// <summary>
    /// Object will not be calculated and should remain dormant, as though removed from the document.
    /// </summary>
    Disabled = 0,

    /// <summary>
    /// Object will be calculated normally.
    /// </summary>
    Enabled = 1
  }
}
