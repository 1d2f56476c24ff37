using System.Collections;
using System.Collections.Generic;

namespace Grasshopper2.UI.ContentBrowser;

///<summary>A collection of options with selection states.</summary>
public interface IOptions : IEnumerable<Option> {

  ///<summary>Convenience method for getting the raw data.</summary>
  void ToArrays(out Option[] options, out bool[] selected);

  ///<summary>Contained Option count.</summary>
  int Count { get; }

  ///<summary>Read only indexer.</summary>
  (Option Option, bool Selected) this[int index] { get; }

  ///<summary>Whether the named option is selected.</summary>
  bool IsSelected(string name);

  ///<summary>If possible selects the named option, and returns true. If not returns false.</summary>
  bool Select(string name);

  ///<summary>If possible deselects the named option, and returns true. If not returns false.</summary>
  bool Deselect(string name);
}
