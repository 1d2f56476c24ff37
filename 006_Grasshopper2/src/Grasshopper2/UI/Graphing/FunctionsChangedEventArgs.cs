using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// Encompassing data for the <see cref="FunctionEditorControl.FunctionsChanged"/> event.
  /// This event provides the entire set, and also the changed members.
  /// </summary>
  public sealed class FunctionsChangedEventArgs : EventArgs
  {
    private readonly FunctionUi[] _modified;
    private readonly FunctionUi[] _complete;

    public FunctionsChangedEventArgs(IEnumerable<FunctionUi> complete, IEnumerable<FunctionUi> modified)
    {
      // Both sequences are copied on construction, so later changes to the source collections do
      // not alter the event data.
      _complete = complete.ToArray();
      _modified = modified.ToArray();
    }

    /// <summary>
    /// Each read returns a fresh copy, so a handler cannot change what other handlers see.
    /// </summary>
    public FunctionUi[] All => ArrayEx.Duplicate(_complete);
    public FunctionUi[] Modified => ArrayEx.Duplicate(_modified);
  }
}
