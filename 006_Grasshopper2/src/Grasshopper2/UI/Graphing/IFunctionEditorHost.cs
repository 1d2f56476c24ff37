/*
 * Host contract for a function editor: it supplies functions, frame and ratio, and receives edited
 * functions, frame changes and an opened notice.
 */
namespace Grasshopper2.UI.Graphing;

///<summary>Owner of a function editor.</summary>
public interface IFunctionEditorHost {
  string Title { get; }
  FunctionUi[] Functions { get; }
  Grasshopper2.Eto.Forms.FrameF Frame { get; }
  double Ratio { get; }
  void FunctionsEdited(FunctionUi[] functions, Grasshopper2.Eto.Forms.FrameF frame);
  void FrameChanged(Grasshopper2.Eto.Forms.FrameF frame);
  void Opened();
}
