// Stand-in for the older node editor's SDK: the script of a script component: its using lines (when
// custom), the body of RunScript, the additional members and the referenced assembly files.
using System.Collections.Generic;

namespace Grasshopper.GUI.Script
{
  public class ScriptSource
  {
    public bool CustomUsing { get; set; }
    public string UsingCode { get; set; } = string.Empty;
    public string ScriptCode { get; set; } = string.Empty;
    public string AdditionalCode { get; set; } = string.Empty;
    public List<string> References { get; set; } = new List<string>();

    public ScriptSource Duplicate() => new ScriptSource
    {
      CustomUsing = CustomUsing,
      UsingCode = UsingCode,
      ScriptCode = ScriptCode,
      AdditionalCode = AdditionalCode,
      References = new List<string>(References),
    };
  }
}
