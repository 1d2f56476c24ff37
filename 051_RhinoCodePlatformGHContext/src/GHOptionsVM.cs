using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.GH.Context
{
  /// <summary>
  /// View-Model implementation for Options as taken from Config
  /// </summary>
  public class GHOptionsVM : MiniOptionsVM<GHGeneralOptionsVM>
  {
    // Constructors
    public GHOptionsVM() : base("gh", "shared", new GHGeneralOptionsVM()) { }
  }
}
