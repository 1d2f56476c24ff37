using Grasshopper.Kernel;

namespace RhinoCodePluginGH.Parameters
{
  /// <summary>
  /// Use this parameter if the input holding the script is a list.
  /// Otherwise the component will discard the script for not being a true script.
  /// </summary>
  public sealed class ScriptParam : BaseScriptParam
  {
    #region constructor

    /// <summary>
    /// Nickname "S"; the guid identifies saved parameters, so it must not change.
    /// </summary>
    public ScriptParam() 
      : base(
        "0b057941-4ed8-4cde-9c90-bacf7ba51cb7", 
        "ScriptParam",
        "Script Source", 
        "S",
        "Script source parameter",
        "Maths", "Script")
    { }

    #endregion

    #region properties

    /// <summary>
    /// Hidden so the parameter is not offered on the toolbar, only on components.
    /// </summary>
    public override GH_Exposure Exposure => GH_Exposure.hidden;

    #endregion

  }
}
