// Stand-in for the older node editor's SDK: a script editor window, made by
// GH_ScriptEditor.CreateScriptEditor (a plug-in may set it) for one script component.
using System;
using System.Threading.Tasks;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Script
{
  public interface IGH_ScriptEditor
  {
    event Action SourceCodeChanged;
    void Initialize(GH_ScriptEditor editor, GH_ScriptLanguage language, IGH_DocumentObject owner);
    void SetSourceCode(GH_CodeBlocks code);
    Task<GH_CodeBlocks> GetSourceCodeAsync();
    void Show(object owner);
  }
}
