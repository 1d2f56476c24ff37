using System;
using Rhino;
using Rhino.Commands;
using RhinoSplash;

/// <summary>
/// A recent file chosen on the splash while the document is modified and unsaved first runs _SaveAs
/// (CommandScheduler.SaveModifiedDoc), then marks the document unmodified, so that the open does not ask.
/// </summary>
public class SaveModifiedDocTests
{
  class SaveAs : Command
  {
    public Result Answer;
    public override string EnglishName => "SaveAs";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Answer;
  }

  static bool ModifiedAfterSaveAs(Result answer)
  {
    var doc = RhinoDoc.CreateHeadless(null);
    RhinoDoc.ActiveDoc = doc;
    doc.Modified = true;
    var saveAs = new SaveAs { Answer = answer };
    RhinoApp.ScriptRunner = (script, echo) => script == "_SaveAs" && saveAs.Execute(doc, RunMode.Interactive) == Result.Success;
    RhinoApp.HostMainWindowHandle = new IntPtr(1);
    SplashController.RhinoIsInitialized = true;
    CommandScheduler.Instance.SaveModifiedDoc();
    return doc.Modified;
  }

  [Fact]
  public void DocumentStaysModifiedWhenSaveAsIsCancelledOrFails()
  {
    Assert.True(ModifiedAfterSaveAs(Result.Cancel));
    Assert.True(ModifiedAfterSaveAs(Result.Failure));
    Assert.False(ModifiedAfterSaveAs(Result.Success));
  }
}
