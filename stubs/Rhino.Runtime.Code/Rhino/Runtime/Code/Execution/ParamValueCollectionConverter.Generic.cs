// Stand-in for the host scripting core (Rhino.Runtime.Code): base of the converters that make a collection of a known
// type (TCollection) holding items of TItem.

namespace Rhino.Runtime.Code.Execution;

public abstract class ParamValueCollectionConverter<TCollection, TItem> : ParamValueCollectionConverter, IParamValueCollectionConverter
{
  protected ParamValueCollectionConverter(ParamConverterIdentity id)
    : base(id, new ParamType(typeof(TCollection)), new ParamType(typeof(TItem))) { }
}
