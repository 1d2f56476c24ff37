using Grasshopper.Kernel;

namespace RhinoCodePluginGH.Parameters
{
  /// <summary>
  /// It has no meaning for the power user to change the data type here.
  /// Use this parameter if the input holding the library is a list.
  /// Otherwise the component will discard the library for not being a true library.
  /// </summary>
  public sealed class ScriptLibraryParam : BaseScriptLibraryParam
  {
    #region constructor

    /// <summary>
    /// Nickname "L"; this guid is stored in documents, so changing it stops saved parameters from
    /// loading as this type.
    /// </summary>
    public ScriptLibraryParam()
      : base(
        "b256e55c-572b-4b8a-83bf-1cb0015968f0",
        "ScriptLibraryParam",
        "Script Library",
        "L",
        "Script library parameter",
        "Maths", "Script")
    { }

    #endregion

    #region properties

    /// <summary>
    /// Hidden from the toolbar; it is meant to be created by script components, not placed by hand.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    #endregion

  }
}
