using Rhino.Runtime.Code.Execution;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Converters
{
  /// <summary>
  /// A converter that takes Grasshopper goo itself (and reads its script value), so GooConverter.CastFor
  /// hands it the goo instead of the value inside.
  /// </summary>
  public interface IGooConverter : IParamValueConverter { }
}
