// Stand-in for the host scripting core (Rhino.Runtime.Code): a converter that makes a collection, and the type of its items.

namespace Rhino.Runtime.Code.Execution;

public interface IParamValueCollectionConverter : IParamValueConverter
{
  /// <summary>The type of the items of the collection the converter makes.</summary>
  ParamType ElementType { get; }
}
