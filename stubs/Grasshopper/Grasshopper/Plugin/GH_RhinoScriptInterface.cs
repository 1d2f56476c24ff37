// Stand-in for the older node editor's SDK: the editor's scripting interface for the host's commands. There is no
// editor window here: showing or loading the editor does nothing; a document runs by solving it.
using System.IO;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Commands;

namespace Grasshopper.Plugin
{
  public class GH_RhinoScriptInterface
  {
    public void DisableBanner() { }
    public void LoadEditor() { }
    public void ShowEditor() { }

    /// <summary>Opens a document file (.gh/.ghx) and makes it the active document.</summary>
    public bool OpenDocument(string path)
    {
      if (!File.Exists(path)) return false;
      var document = new GH_InteropObject().CreateDocumentFromFile(path);
      if (document is null) return false;
      Instances.DocumentServer.AddDocument(document);
      return true;
    }

    /// <summary>Solves the document as the running command <paramref name="command"/>.</summary>
    public Result RunInCommandContext(GH_Document document, Command command, RhinoDoc doc, RunMode mode)
    {
      document.NewSolution(true);
      return Result.Success;
    }
  }
}
